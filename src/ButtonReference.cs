/*
 * Builds a GameButtonUI from a prefab as a child of this object and applies the configured text,
 * click target, size, depth, collider offset, highlight and disabled state. Creation is lazy:
 * Awake or the instance getter calls Init, which builds the button only while none is cached.
 * OnEnable and OnLocalize reapply the text to the cached button.
 */
using UnityEngine;

public class ButtonReference : MonoBehaviour
{
	public GameButtonUI buttonPrefab;
	public int depthOffset;
	public int colliderOffset;

	public string text;
	public int width;
	public int height;
	
	public bool isHighlight;
	public bool isDisabled;

	public GameObject target;
	public string targetFunction;

	public GameButtonUI instance
	{
		get
		{
			// Builds the button on first access even before Awake has run, so callers get null
			// only when buttonPrefab is unset.
			Init();
			return _instance;
		}
	}

	void Awake()
	{
		Init();
	}

	private void Init()
	{
		if (_instance != null)
			return;

		// Clears every existing child before spawning, so only the newly built button sits under
		// this object.
		Utils.DestroyChildren(transform);
		
		_instance = UpdateButton();
	}

	public void OnEnable()
	{
		UpdateText();
	}

	public void OnLocalize()
	{
		UpdateText();
	}

	public GameButtonUI UpdateButton()
	{
		if (buttonPrefab == null)
			return null;

		GameObject newButtonObj = Instantiate(buttonPrefab.gameObject) as GameObject;
		newButtonObj.name = name;
		newButtonObj.transform.parent = transform;
		newButtonObj.transform.localPosition = Vector3.zero;
		newButtonObj.transform.localRotation = Quaternion.identity;
		newButtonObj.transform.localScale = Vector3.one;

		GameButtonUI newButton = newButtonObj.GetComponent<GameButtonUI>();
		if (!string.IsNullOrEmpty(text))
		{
			newButton.SetText(text, true);
		}
		// A target is set only when both the object and the function name are given; otherwise, if
		// the prefab has a button message, the missing target is logged.
		if (target != null && !string.IsNullOrEmpty(targetFunction))
		{
			newButton.SetTarget(target, targetFunction);
		}
		else if (newButton.buttonMessage != null)
		{
			string reference = string.Empty;
			// Walks from this object up to the root, excluding the root, and prepends each name.
			// For Root/Panel/Button the result is "Panel.Button.", which locates the misconfigured
			// button.
			for (Transform t = transform; t != transform.root; t = t.parent)
			{
				reference = t.name + "." + reference;
			}
			Debug.LogError("Button reference without target: " + reference);
		}
		
		// Zero or negative width and height keep the prefab's own size.
		if (width > 0)
		{
			newButton.SetWidth(width);
		}
		if (height > 0)
		{
			newButton.SetHeight(height);
		}
		
		if (depthOffset != 0)
		{
			UIUtils.IncreaseWidgetDepth(newButtonObj, depthOffset);
		}
		
		if (colliderOffset != 0 && newButton.colliderToResize != null)
		{
			// Moves only the collider's center along z by colliderOffset; the visuals stay in
			// place.
			Vector3 old = newButton.colliderToResize.center;
			old.z += colliderOffset;
			newButton.colliderToResize.center = old;
		}

		if (isHighlight)
		{
			newButton.SetHighlight(true);
		}

		if (isDisabled)
		{
			newButton.SetEnabled(false);
		}

		return newButton;
	}

	private void UpdateText()
	{
		// Does nothing before the button is built or when no text is configured.
		if (_instance != null && !string.IsNullOrEmpty(text))
		{
			_instance.SetText(text, true);
		}
	}
	
	
	private GameButtonUI _instance;
}

/*
 * Turns the hint window on and off through the object's active state and shows a localized text.
 * It activates one arrow by using the Arrow value as an index into arrows.
 */
using UnityEngine;

/// <summary>
/// A hint window: localized text, one of its arrows, and a close collider.
/// </summary>
public class HintUI : MonoBehaviour
{
	public enum Arrow { None, LeftUp, LeftDown, RightUp, RightDown }

	public UILabel label;
	public Collider closeCollider;
	public GameObject[] arrows;

	private bool _enabled;

	public bool IsEnabled()
	{
		return _enabled;
	}

	public void SetEnabled(bool isEnabled)
	{
		_enabled = isEnabled;
		UIUtils.SetActive(gameObject, isEnabled);
	}

	public void SetText(string textId)
	{
		if (label != null)
			label.text = textId == null ? "" : Localization.Get(textId);
	}

	public void SetArrowVisible(Arrow arrow)
	{
		for (int i = 0; arrows != null && i < arrows.Length; i++)
			UIUtils.SetActive(arrows[i], i == (int)arrow);
	}

	public void StartAnimateAlpha()
	{
		var tween = GetComponent<TweenAlpha>();
		if (tween != null)
		{
			// The tween is reset first so each call replays the fade from the start.
			tween.ResetToBeginning();
			tween.Play(true);
		}
	}
}

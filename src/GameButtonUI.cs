/*
 * Wraps a button built from a sprite, child labels, a collider, a message sender, and an optional
 * highlight, marker and disabled overlay. Enabling keeps its own flag. Disabling hides the
 * highlight but remembers whether it was requested, and swaps the click sound for a disabled
 * sound. Text is re-applied from the text field on Start, OnEnable and OnLocalize so the labels
 * follow the current language. Width and height changes resize every child sprite, the
 * shrink-to-fit labels and the collider together.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameButtonUI : MonoBehaviour
{
	public BoxCollider colliderToResize;
	public UISprite image;
	public GameObject highlight;
	public GameObject marker;
	public GameObject disableOverlay;
	public UIButtonMessage buttonMessage;
	/// <summary>
	/// When set, SetEnabled leaves the message component on, so clicks are still sent while the
	/// button looks disabled.
	/// </summary>
	public bool leaveMessageEnabled;
  public UIPlaySound playSound;
  public AudioClip soundWhenDisabled;
	[Range(0.1f, 1.0f)]
	public float textBoundsPart = 1.0f;
  public string text;

	/// <summary>
	/// The click sound and switchSounds are captured the first time the button becomes disabled
	/// with a disabled sound set, and restored when it is re-enabled.
	/// </summary>
	private AudioClip _originalSound;
  private bool _isEnabled = true;
  private bool _isHighlight = false;
  private bool _originalSwitchSounds;

  public void Start()
  {
      if (!string.IsNullOrEmpty(text))
          SetText(text);
  }

  public void OnEnable()
  {
      if (!string.IsNullOrEmpty(text))
          SetText(text);
  }

  public void OnLocalize()
  {
      if (!string.IsNullOrEmpty(text))
          SetText(text);
  }

	public void SetVisible(bool isVisible)
	{
		gameObject.SetActive(isVisible);
	}
	
	public bool IsEnabled()
	{
		return _isEnabled;
	}
	
	public void SetEnabled(bool isEnabled)
	{
        if (buttonMessage != null && !leaveMessageEnabled)
        {
	        buttonMessage.enabled = isEnabled;
	    }

        if (disableOverlay != null)
        {
            disableOverlay.SetActive(!isEnabled);
        }

        // Sounds are swapped only on a real state change, so repeated calls keep the captured
        // original.
        if (_isEnabled != isEnabled && playSound != null && soundWhenDisabled != null)
        {
            if (_originalSound == null)
            {
                _originalSound = playSound.audioClip;
                _originalSwitchSounds = playSound.switchSounds;
            }
            playSound.audioClip = isEnabled ? _originalSound : soundWhenDisabled;
            playSound.switchSounds = isEnabled ? _originalSwitchSounds : false;
        }

        // SetHighlight overwrites _isHighlight, so the value is saved and restored. Disabling
        // hides the highlight, and re-enabling shows it again if it was wanted.
        bool currentIsHightlight = _isHighlight;
        SetHighlight(isEnabled && _isHighlight);
        _isHighlight = currentIsHightlight;
        _isEnabled = isEnabled;
	}
	
	public void SetHighlight(bool isHighlight)
	{
		_isHighlight = isHighlight;
		
		if (highlight != null)
			UIUtils.SetActive(highlight.gameObject, isHighlight);
	}
	
    public bool IsHighlight()
	{
		return _isHighlight;
	}
	
	public void SetImageName(string imageName)
	{
		if (image != null)
			image.spriteName = imageName;
	}
	
	public void SetText(string text, bool doLocalize = true)
	{
		// Every UILabel under the button gets the same text, passed through LocalizationUtils
		// unless doLocalize is false.
		List<UILabel> textLabels = Utils.GetComponentsInChildren<UILabel>(transform);
		foreach (UILabel textLabel in textLabels)
		{
            if (doLocalize)
                LocalizationUtils.SetLabelText(textLabel, text);
            else
                textLabel.text = text;
		}
	}
	
	public void SetWidth(int width)
	{
		List<UISprite> sprites = Utils.GetComponentsInChildren<UISprite>(transform);
		foreach (UISprite sprite in sprites)
		{
			sprite.width = width;
		}
		
		List<UILabel> labels = Utils.GetComponentsInChildren<UILabel>(transform);
		foreach (UILabel label in labels)
		{
			if (label.overflowMethod == UILabel.Overflow.ShrinkContent)
			{
				// Example: a width of 200 with textBoundsPart 0.8 gives shrink-to-fit labels a
				// width of 160.
				label.width = (int)(width * textBoundsPart);
			}
		}
		
		if (colliderToResize != null)
		{
			Vector3 size = colliderToResize.size;
			size.x = width;
			colliderToResize.size = size;
		}
	}
	
    public void SetHeight(int height)
	{
		List<UISprite> sprites = Utils.GetComponentsInChildren<UISprite>(transform);
		foreach (UISprite sprite in sprites)
		{
			sprite.height = height;
		}
		
		List<UILabel> labels = Utils.GetComponentsInChildren<UILabel>(transform);
		foreach (UILabel label in labels)
		{
			if (label.overflowMethod == UILabel.Overflow.ShrinkContent)
			{
				label.height = (int)(height * textBoundsPart);
			}
		}
		
		if (colliderToResize != null)
		{
			Vector3 size = colliderToResize.size;
			size.y = height;
			colliderToResize.size = size;
		}
	}
	
	public void SetTarget(GameObject target, string functionName)
	{
		if (buttonMessage == null)
			return;
		
		buttonMessage.target = target;
		buttonMessage.functionName = functionName;
	}
	
	public void SetMarkerVisible(bool isVisible)
	{
		UIUtils.SetActive(marker, isVisible);
	}
}

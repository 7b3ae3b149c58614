/*
 * Dialogue box that shows a portrait, a speaker name and text, and is scaled on high-DPI devices.
 * On the first message the labels are hidden while the background alpha tween plays.
 * OnEndAnimateBackground, or EndAnimation when skipping, shows them again, and EndAnimation also
 * jumps the tween to its end.
 */
using System;
using UnityEngine;

public class GameMessageUI : MonoBehaviour
{
	public Texture[] portraits;
	public UILabel nameLabel;
	public UILabel textLabel;
	public UITexture portrait;
	public UISprite portraitFrame;
	public UISprite background;
    public GameObject windowRoot;
    public float windowScaleForHighDPI = 1.0f;

    private void Awake()
    {
        if (windowRoot != null)
        {
            float scale = DeviceInfo.IsHighDPI() ? windowScaleForHighDPI : 1.0f;
            windowRoot.transform.localScale = new Vector3(scale, scale, scale);
        }
    }

    public void SetPortrait(string portraitName)
	{
		if (portrait != null)
		{
			// Matches by texture name. An unknown name leaves the current portrait unchanged.
			Texture tex = Array.Find(portraits, t => t.name == portraitName);
			if (tex != null)
				portrait.mainTexture = tex;
		}
	}
	
	public void SetNameAndText(string nameStr, string textStr)
	{
		LocalizationUtils.SetLabelText(nameLabel, nameStr);
        LocalizationUtils.SetLabelText(textLabel, textStr);
	}
	
	public void SetEnabled(bool val, bool isFirstMessage = false)
	{
		gameObject.SetActive(val);
		if (val && isFirstMessage)
        {
            nameLabel.gameObject.SetActive(false);
            textLabel.gameObject.SetActive(false);
			StartAnimateBackground();
		}
	}
	
	public bool IsEnabled()
	{
		return gameObject.activeSelf;
	}
	
	public bool IsAnimate()
	{
		TweenAlpha tween = background.GetComponent<TweenAlpha>();
		// A background without a TweenAlpha counts as not animating.
		return tween != null && tween.enabled;
	}
	
	public void EndAnimation()
	{
		TweenAlpha tween = background.GetComponent<TweenAlpha>();
		if (tween)
		{
			// Sampling at 1 puts the background at its final alpha before the tween is stopped.
			tween.Sample(1.0f, true);
			tween.enabled = false;
		}
		OnEndAnimateBackground();
	}
	
	public void OnEndAnimateBackground()
	{
        nameLabel.gameObject.SetActive(true);
        textLabel.gameObject.SetActive(true);
    }

	private void StartAnimateBackground()
	{
		TweenAlpha tween = background.GetComponent<TweenAlpha>();
		if (tween == null)
			return;

		tween.ResetToBeginning();
		tween.enabled = true;
	}
}

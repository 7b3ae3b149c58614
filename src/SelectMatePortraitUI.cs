using UnityEngine;

/// <summary>
/// A mate button's portrait in the mate selection: portrait, icon, level; "no portrait" shows the
/// empty slot.
/// </summary>
public class SelectMatePortraitUI : MonoBehaviour
{
	public UITexture portrait;
	public UISprite icon;
	public GameObject levelPanel;
	public UILabel levelLabel;
	public GameObject noPortrait;

	public void SetNoPortrait(bool isNoPortrait)
	{
		UIUtils.SetActive(noPortrait, isNoPortrait);
		if (portrait != null)
			UIUtils.SetActive(portrait.gameObject, !isNoPortrait);
	}
}

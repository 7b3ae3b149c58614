using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level-up banner after a battle: shows the level for a while, then hides and calls back.
/// </summary>
public class LevelUpUI : MonoBehaviour
{
	public UILabel levelLabel;
	public float showTime = 2f;

	public void Show(int level, Action onEnd)
	{
		UIUtils.SetActive(gameObject, true);
		if (levelLabel != null)
			levelLabel.text = level.ToString();
		StartCoroutine(HideLater(onEnd));
	}

	private IEnumerator HideLater(Action onEnd)
	{
		yield return new WaitForSeconds(showTime);
		UIUtils.SetActive(gameObject, false);
		if (onEnd != null)
			onEnd();
	}
}

/*
 * Shows the lock only while the account has not unlocked the armour. LaunchAnimation queues the
 * unlock, and Update starts it as a coroutine unless dontStartAnimation is set. After
 * animationTime seconds of tweens, the lock hides and both callbacks run.
 */
using System;
using System.Collections;
using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// The lock over a locked armour; its unlock animation hides it, then calls the callbacks.
/// </summary>
public class ArmorLockUI : MonoBehaviour
{
	public float animationTime = 1f;
	public bool dontStartAnimation;
	public Action animEndCallback;

	private Action _onUnlocked;
	private bool _pending;

	public void Setup(AccountData.ArmorType armorType, Action onUnlocked = null)
	{
		_onUnlocked = onUnlocked;
		UIUtils.SetActive(gameObject, !ServerRequest.account.IsArmorUnlocked(armorType));
	}

	public void LaunchAnimation()
	{
		_pending = true;
		if (!gameObject.activeInHierarchy)
			Unlocked();
	}

	void Update()
	{
		if (_pending && !dontStartAnimation)
		{
			_pending = false;
			StartCoroutine(Animate());
		}
	}

	private IEnumerator Animate()
	{
		UIUtils.PlayTweens(gameObject, true, true, true);
		yield return new WaitForSeconds(animationTime);
		Unlocked();
	}

	private void Unlocked()
	{
		_pending = false;
		UIUtils.SetActive(gameObject, false);
		if (_onUnlocked != null)
			_onUnlocked();
		if (animEndCallback != null)
			animEndCallback();
		animEndCallback = null;
	}
}

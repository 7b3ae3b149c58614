/*
 * Shows one daily reward slot. Setup picks the icon and amount from the reward data and decides
 * whether the account can claim the reward now. RunAnimation plays the slot's tweens and sound and
 * keeps a callback that the list uses to chain animations from slot to slot. The callback fires
 * from OnAnimationFinished, or is replayed from Update if the tween stopped before the callback
 * was used.
 */
using System;
using UnityEngine;
using SelroVan.GameData;

public class DailyRewardContainerUI : MonoBehaviour
{
	public UILabel rewardText;

	public UILabel loginNumText;

	public GameObject iconCredits;

	public GameObject iconParts;

	public GameObject iconReviveRunes;

	public GameObject iconCraftRunes;

	public GameObject iconBoosters;

	public GameObject unavailableOverlay;

	private int _rewardId;

	private Action<DailyRewardContainerUI> _onAnimationFinished;

	private UITweener _tweener;

	private bool _isAvailable = true;

	/// <summary>
	/// Without a tweener the component disables itself, since Update and the replay logic depend on
	/// it.
	/// </summary>
	private void Awake()
	{
		_tweener = GetComponent<UITweener>();
		if (_tweener == null)
		{
			base.enabled = false;
			Log.Error("Missing tweener");
		}
	}

	private void Update()
	{
		if (_tweener == null)
		{
			base.enabled = false;
		}
		else if (_onAnimationFinished != null && !_tweener.enabled)
		{
			Action<DailyRewardContainerUI> onAnimationFinished = _onAnimationFinished;
			_onAnimationFinished = null;
			RunAnimation(onAnimationFinished);
		}
	}

	public void Setup(DailyRewardData rewardData, AccountData account)
	{
		if (account == null || rewardData == null)
		{
			base.gameObject.SetActive(false);
			Log.Debug("Null parameters: reward: " + (rewardData == null) + " account: " + (account == null));
			return;
		}
		_rewardId = rewardData.id;
		// An expirationDays of 0 means the reward never expires. Example: with requiredDays 3 and
		// expirationDays 7, a daysInGame of 5 is available, while 2 or 7 is not.
		_isAvailable = account.daysInGame >= rewardData.requiredDays && (rewardData.expirationDays == 0 || account.daysInGame < rewardData.expirationDays);
		UIUtils.SetActive(unavailableOverlay, !_isAvailable, false);
		UIUtils.SetActive(iconCredits, false, false);
		UIUtils.SetActive(iconParts, false, false);
		UIUtils.SetActive(iconReviveRunes, false, false);
		UIUtils.SetActive(iconCraftRunes, false, false);
		UIUtils.SetActive(iconBoosters, false, false);
		// Only the first nonzero amount is shown, checked in the order credits, parts, revive
		// runes, craft runes, boosters. If all are zero, the text stays empty and no icon is
		// shown.
		string amountText = string.Empty;
		if (rewardData.credits != 0)
		{
			amountText = rewardData.credits.ToString();
			UIUtils.SetActive(iconCredits, true, false);
		}
		else if (rewardData.parts != 0)
		{
			amountText = rewardData.parts.ToString();
			UIUtils.SetActive(iconParts, true, false);
		}
		else if (rewardData.reviveRunes != 0)
		{
			amountText = rewardData.reviveRunes.ToString();
			UIUtils.SetActive(iconReviveRunes, true, false);
		}
		else if (rewardData.craftRunes != 0)
		{
			amountText = rewardData.craftRunes.ToString();
			UIUtils.SetActive(iconCraftRunes, true, false);
		}
		else if (rewardData.boosters != 0)
		{
			amountText = rewardData.boosters.ToString();
			UIUtils.SetActive(iconBoosters, true, false);
		}
		rewardText.text = amountText;
		if (loginNumText != null)
		{
			loginNumText.text = LocalizationUtils.LocalizeText("label_daily_logins_num", rewardData.requiredDays);
			// The login count is shown only on slots that are unavailable.
			loginNumText.gameObject.SetActive(!_isAvailable);
		}
	}

	public int GetRewardId()
	{
		return _rewardId;
	}

	public bool IsAvailable()
	{
		return _isAvailable;
	}

	public void RunAnimation(Action<DailyRewardContainerUI> onAnimationFinished = null, float increaseTweenDuration = 0f)
	{
		if (_tweener != null)
		{
			// The increase is added to the current duration and kept, so repeated calls slow this
			// slot's tween further each time.
			_tweener.duration += increaseTweenDuration;
		}
		UIUtils.PlayTweens(base.gameObject, true, true, true);
		_onAnimationFinished = onAnimationFinished;
		UIPlaySound playSound = GetComponent<UIPlaySound>();
		if (playSound != null)
		{
			playSound.Play();
		}
	}

	public void OnAnimationFinished()
	{
		// The callback is cleared after it runs, so it fires once per run.
		if (_onAnimationFinished != null)
		{
			_onAnimationFinished(this);
			_onAnimationFinished = null;
		}
	}
}

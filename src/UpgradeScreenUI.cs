/*
 * Base screen for upgrading one target type, with one UpgradeContainerUI per tier, each offering
 * two alternative upgrades. Subclasses call Setup, which loads the account's selections into
 * _selectedUpgrades and refreshes the tiers. Container clicks select an upgrade or start an
 * unlock: unlocking runs checks, a cost dialog, a cash check and a server request. Pending
 * selections are applied by SaveIfRequired when Setup runs again or on back.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public abstract class UpgradeScreenUI : SwitchableScreen, UpgradeContainerUI.IListener
{
	public UpgradeContainerUI[] upgradeSlots;
	public UISprite infoImage;
	public UILabel infoHeader;
	public UILabel infoText;
	public GameObject infoWhenNoUpgrade;
	public UILabel unitLevelLabel;

	protected SelroVan.GameData.AccountData _account;
	protected SelroVan.GameData.UpgradeData.TargetType _targetType;
	/// <summary>
	/// -1 means no tier or upgrade is selected.
	/// </summary>
	protected int _selectedSlot = -1;
	protected int _selectedUpgrade = -1;

	/// <summary>
	/// Holds the chosen upgrade ids for all tiers, both saved and pending.
	/// </summary>
	private List<int> _selectedUpgrades = new List<int>();

	protected override void Prepare()
	{
		_account = SingletonOneScene<LobbyLogic>.Instance().GetUserAccount();
		foreach (UpgradeContainerUI upgradeContainer in upgradeSlots)
			upgradeContainer.SetListener(this);
	}
	
	public void OnUnlockSlot(UpgradeContainerUI container)
	{
		// Unlock state is keyed by the tier's first upgrade id.
		_selectedSlot = Array.IndexOf(upgradeSlots, container);
		_selectedUpgrade = container.GetUpgrade(true);
		if (_account.IsUpgradeSlotUnlocked(_selectedUpgrade))
			return;
		UnlockUpgradeSlot();
	}

	public void OnSelectSlot(UpgradeContainerUI container, bool first)
	{
		if (_account == null || container == null || !upgradeSlots.Contains(container))
		{
			return;
		}

		_selectedSlot = Array.IndexOf(upgradeSlots, container);
		_selectedUpgrade = container.GetUpgrade(first);
		// Selecting in a locked tier only shows its info.
		if (!_account.IsUpgradeSlotUnlocked(_selectedUpgrade))
		{
			UpdateUpgradeInfo();
			return;
		}
		// The list holds at most one id per tier, so the tier's other upgrade is dropped first.
		_selectedUpgrades.Remove(container.GetUpgrade(!first));
		if (!_selectedUpgrades.Contains(_selectedUpgrade))
			_selectedUpgrades.Add(_selectedUpgrade);
		// Only the clicked container is refreshed.
		upgradeSlots[_selectedSlot].UpdateSelection(_selectedUpgrades);
		UpgradeSelected();
	}
	
	private void UnlockUpgradeSlot()
	{
		SelroVan.GameData.UpgradeSlotData slotData = SelroVan.GameData.UpgradeSlotsDB.Get(SelroVan.GameData.UpgradesDB.Get(_selectedUpgrade));
		if (_selectedUpgrade == -1 || slotData == null)
		{
			Debug.LogError("Missing upgrade");
			return;
		}
		if (!_account.IsSuitable(slotData, _targetType))
		{
			Debug.Log("Account is not suitable: targetType=" + _targetType + ", level=" + _account.GetLevelOf(_targetType) + ", requiredLevel=" + slotData.level);
			string lowLevelMessage = LocalizationUtils.LocalizeText("dialog_text_low_level", slotData.level);
			LobbyUI.ShowPopup(lowLevelMessage, true);
			return;
		}
		if (_account.IsUpgradeSlotUnlocked(_selectedUpgrade))
		{
			Debug.LogError("Already unlocked");
			return;
		}
		// Tiers unlock in order: tier 2 can be bought only once tier 1 is unlocked.
		if (_selectedSlot > 0)
		{
			if (!_account.IsUpgradeSlotUnlocked(upgradeSlots[_selectedSlot - 1].GetUpgrade(true)))
			{
				LobbyUI.ShowPopup("dialog_text_previous_slot_locked", true);
				return;
			}
		}

		int[] cost = OperationsCalculator.GetUpgradeSlotCost(slotData);
		string message = LocalizationUtils.LocalizeText("dialog_text_offer_unlock_slot", Utils.CashToString(cost));
		// Confirming continues in OnUnlockSlotConfirm; back has no callback.
		MessageBox.ShowMessage(false, message, null, null, "button_unlock", OnUnlockSlotConfirm, "button_back", null);
	}
	
	protected virtual void UpdateUpgradeInfo()
	{
		bool hasUpgrade = _selectedUpgrade != -1;
		UIUtils.SetActive(infoHeader.gameObject, hasUpgrade, false);
		UIUtils.SetActive(infoImage.gameObject, hasUpgrade, false);
		UIUtils.SetActive(infoText.gameObject, hasUpgrade, false);

		UIUtils.SetActive(infoWhenNoUpgrade, !hasUpgrade, false);
		if (!hasUpgrade)
			return;

		SelroVan.GameData.UpgradeData upgradeData = SelroVan.GameData.UpgradesDB.Get(_selectedUpgrade);
		infoImage.spriteName = upgradeData.imageName;
		LocalizationUtils.LocalizeLabel(infoHeader, _selectedUpgrade);

		SelroVan.GameData.CardData card = null;
		// For buff bonuses the description fills its placeholders from the buff's card values.
		if (upgradeData.bonusType == SelroVan.GameData.UpgradeData.BonusTypes.AddBuff
			|| upgradeData.bonusType == SelroVan.GameData.UpgradeData.BonusTypes.AddHeroBuffOnMates)
		{
			SelroVan.GameData.BuffData buff = SelroVan.GameData.BuffsDB.Get(upgradeData.value);
			card = SelroVan.GameData.CardsDB.Get(buff.cardId);
		}

		if (card == null)
		{
			LocalizationUtils.LocalizeLabel(infoText, _selectedUpgrade);
		}
		else
		{
			LocalizationUtils.LocalizeCardData(infoText, card, _selectedUpgrade);
		}
	}
	
	private void UpgradeSelected()
	{
		UpdateUpgradeInfo();

		OnSetUpgrade(_selectedUpgrade);
	}
	
	/// <summary>
	/// Slot data and cost are recomputed from _selectedUpgrade, which must not change while the
	/// dialog is open.
	/// </summary>
	private void OnUnlockSlotConfirm()
	{
		SelroVan.GameData.UpgradeSlotData slotData = SelroVan.GameData.UpgradeSlotsDB.Get(SelroVan.GameData.UpgradesDB.Get(_selectedUpgrade));
		int[] cost = OperationsCalculator.GetUpgradeSlotCost(slotData);
		CreditsUtil.CheckEnoughCash(cost, PerformUnlockSlot);
	}
	
	private void PerformUnlockSlot()
	{
		// Reports analytics, sends the request, updates and saves the local account, then closes
		// the dialog.
		SingletonCrossScene<AnalyticsHelper>.Instance().OnUnlcokHeroUpgrade(_account, _targetType, _selectedSlot);
		ServerRequest.UnlockUpgradeSlot(_selectedSlot, _targetType, _selectedUpgrade);
		AccountUtils.UnlockUpgradeSlot(_account, _targetType, _selectedSlot, _selectedUpgrade);
		Utils.SaveAccount();
		MessageBox.HideMessage();

		// The new tier's first upgrade becomes selected.
		AutomaticUpgradeApplied(_selectedUpgrade);
		
		OnSlotUnlocked();
	}

	protected virtual void OnSlotUnlocked()
	{
	}

	protected void AutomaticUpgradeApplied(int upgradeId)
	{
		_selectedUpgrade = upgradeId;
		_selectedUpgrades.Add(upgradeId);
		UpdateSlots();
		UpgradeSelected();
	}

	protected void Setup(SelroVan.GameData.UpgradeData.TargetType targetType)
	{
		// Applies the previous target's pending selections before they are cleared.
		SaveIfRequired();
		_selectedSlot = -1;
		_selectedUpgrade = -1;
		_selectedUpgrades.Clear();
		UpdateUpgradeInfo();

		_targetType = targetType;
		Dictionary<int, List<int>> upgrades = Utils.FindAllUpgrades(targetType);
		for (int i = 0; i < upgradeSlots.Length; i++)
		{
			UpgradeContainerUI container = upgradeSlots[i];
			// A tier with no upgrades is deactivated, and UpdateSlots skips inactive containers.
			if (!upgrades.ContainsKey(i))
			{
				container.gameObject.SetActive(false);
				Debug.LogError("No upgrades for slot " + i);
				continue;
			}
			List<int> upgradeIds = upgrades[i];
			if (upgradeIds.Count != 2)
			{
				// Such a tier is logged and its upgrades are not set.
				Debug.LogError("Upgrade slot " + i + " has " + upgradeIds.Count + " upgrades!");
				continue;
			}
			if (_account.IsUpgradeSelected(upgradeIds[0]))
				_selectedUpgrades.Add(upgradeIds[0]);
			if (_account.IsUpgradeSelected(upgradeIds[1]))
				_selectedUpgrades.Add(upgradeIds[1]);
			container.SetUpgrades(upgradeIds[0], upgradeIds[1]);
		}

		UpdateSlots();
	}
	
	private void UpdateSlots()
	{
		int currentLevel = _account.GetLevelOf(_targetType);
		string levelText = "label_unit_level";
		if (currentLevel >= _account.GetMaxLevelOf(_targetType))
			levelText = "label_upgrades_screen_unit_level_max";
		unitLevelLabel.text = LocalizationUtils.LocalizeText(levelText, currentLevel);

		// Only the first locked tier shows its lock, and later tiers are greyed. With tiers 0–1
		// unlocked and 2 locked, tiers 0–1 show selections, tier 2 shows the unlock button and
		// tier 3 is disabled.
		bool atLeastOneLocked = false;
		for (int i = 0; i < upgradeSlots.Length; i++)
		{
			UpgradeContainerUI container = upgradeSlots[i];
			if (!container.gameObject.activeSelf)
			{
				continue;
			}
			if (atLeastOneLocked)
			{
				container.SetLocked(false);
				container.SetAvailable(false);
			}
			else
			{
				container.SetAvailable(true);
				bool containerLocked = !_account.IsUpgradeSlotUnlocked(container.GetUpgrade(true));
				container.SetLocked(containerLocked);
				if (containerLocked)
				{
					atLeastOneLocked = true;
					container.SetAvailable(false);
				}
				else
				{
					container.UpdateSelection(_selectedUpgrades);
				}
			}
		}
	}

	/// <summary>
	/// Only ids the account has not yet applied are sent to the server, but the whole list is
	/// applied locally. With {5, 9} selected and 5 already applied, the server gets {9}.
	/// </summary>
	private void SaveIfRequired()
	{
		List<int> upgradesToApply = new List<int>();
		foreach (int upgrade in _selectedUpgrades)
		{
			if (_account.IsUpgradeSelected(upgrade))
				continue;
			else
				upgradesToApply.Add(upgrade);
		}

		if (upgradesToApply.Count == 0)
			return;
		
		AccountUtils.ApplyUpgrades(_account, _selectedUpgrades.ToArray());
		Utils.SaveAccount();
		ServerRequest.ApplyUpgrades(upgradesToApply.ToArray());
	}

	public override void OnBackClick()
	{
		SaveIfRequired();
		CloseScreen();
	}

	protected virtual void OnSetUpgrade(int upgradeId)
	{
	}
}

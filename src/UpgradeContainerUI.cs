/*
 * One upgrade tier shown as two alternative slot buttons plus lock, glow, level-lock and connector
 * visuals. SetUpgrades must run before SetLocked, which reads the first upgrade to find the tier's
 * slot data. _isLocked and _isAvailable together decide the connector, and clicks are forwarded to
 * the listener.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UpgradeContainerUI : MonoBehaviour
{
	public interface IListener
	{
		/// <summary>
		/// `first` is true for any slot other than slot2.
		/// </summary>
		void OnSelectSlot(UpgradeContainerUI container, bool first);
		void OnUnlockSlot(UpgradeContainerUI container);
	}
	
	public ButtonReference slot1;
	public ButtonReference slot2;
	public GameObject slot1Connector;
	public GameObject slot2Connector;

	public GameObject lockButton;
	public GameObject connectorOn;
	public GameObject connectorOff;
	public GameObject glow;
	public GameObject levelLock;

	public UILabel labelLevelRequirement;
	
	/// <summary>
	/// Upgrade ids for slot1 and slot2; the first one also identifies the tier for unlocking.
	/// </summary>
	private int _upgrade1;
	private int _upgrade2;
	
	private IListener _listener;
	
	private bool _isLocked;
	private bool _isAvailable;
	private bool _isInsufficientLevel;
	
	public void SetListener(IListener listener)
	{
		_listener = listener;
	}
	
	/// <summary>
	/// When locked, the glow shows if the account meets the tier's level and the level lock shows
	/// otherwise, with the required level on the label.
	/// </summary>
	public void SetLocked(bool locked)
	{
		if (locked)
		{
			SelroVan.GameData.UpgradeData upgradeData = SelroVan.GameData.UpgradesDB.Get(_upgrade1);
			SelroVan.GameData.UpgradeSlotData slotData = SelroVan.GameData.UpgradeSlotsDB.Get(upgradeData);
			bool suitable = ServerRequest.account.IsSuitable(slotData, upgradeData.targetType);
			UIUtils.SetActive(glow, suitable, false);
			UIUtils.SetActive(levelLock, !suitable, false);

			labelLevelRequirement.text = slotData.level.ToString();

			UIUtils.SetActive(slot1Connector, false, false);
			UIUtils.SetActive(slot2Connector, false, false);
		}
		UIUtils.SetActive(lockButton, locked, false);
		UIUtils.SetActive(lockButton, locked, false);

		// UpdateConnector below overrides this.
		UIUtils.SetActive(connectorOn, locked, false);
		_isLocked = locked;
		UpdateConnector();
	}
	
	public void SetAvailable(bool isAvailable)
	{
		slot1.instance.SetEnabled(isAvailable);
		slot2.instance.SetEnabled(isAvailable);
		if (!isAvailable)
		{
			UIUtils.SetActive(slot1Connector, false, false);
			UIUtils.SetActive(slot2Connector, false, false);
		}
		_isAvailable = isAvailable;
		
		UpdateConnector();
	}
	
	private void UpdateConnector()
	{
		// The path shows as on for a locked tier (the next to unlock) or an available one, and off
		// only when the tier is neither.
		bool isWayOn = _isLocked || _isAvailable;
		UIUtils.SetActive(connectorOn, isWayOn, false);
		UIUtils.SetActive(connectorOff, !isWayOn, false);
	}
	
	public void OnSelectSlot(GameObject slot)
	{
		if (_listener != null)
			_listener.OnSelectSlot(this, slot != slot2.instance.gameObject);
	}

	public void OnUnlockClick()
	{
		if (_listener != null)
			_listener.OnUnlockSlot(this);
	}
	
	public void SetUpgrades(int upgradeId1, int upgradeId2)
	{
		_upgrade1 = upgradeId1;
		SetupUpgradeButton(slot1, SelroVan.GameData.UpgradesDB.Get(upgradeId1));

		_upgrade2 = upgradeId2;
		SetupUpgradeButton(slot2, SelroVan.GameData.UpgradesDB.Get(upgradeId2));
	}
	
	private void SetupUpgradeButton(ButtonReference slotButton, SelroVan.GameData.UpgradeData data)
	{
		// Each slot button must be an UpgradeButtonUI.
		UpgradeButtonUI upgradeButton = slotButton.instance as UpgradeButtonUI;
		upgradeButton.SetImage(data.imageName);
	}
	
	public int GetUpgrade(bool isFirstSlot)
	{
		return isFirstSlot ? _upgrade1 : _upgrade2;
	}

	/// <summary>
	/// Highlights each slot and shows its connector when its id is in the list.
	/// </summary>
	public void UpdateSelection(List<int> selectedUpgrades)
	{
		bool slot1Selected = selectedUpgrades.Contains(_upgrade1);
		bool slot2Selected = selectedUpgrades.Contains(_upgrade2);
		slot1.instance.SetHighlight(slot1Selected);
		slot2.instance.SetHighlight(slot2Selected);
		UIUtils.SetActive(slot1Connector, slot1Selected, false);
		UIUtils.SetActive(slot2Connector, slot2Selected, false);
	}
}

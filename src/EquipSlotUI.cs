/*
 * Shows one equipment slot of a unit, using a large visual for two-handed cards and a normal one
 * otherwise. UpdateEquip reads the card at index from the unit's equipment, switches the visual,
 * then fills in the icon, ammo count and ammo type. It dims the slot when the card is not an
 * active equip or is out of ammo. The chosen visual is kept in _currentSlot, which SetEnabled and
 * SetHighlight act on, so those calls affect whichever visual Awake or the last UpdateEquip
 * picked. Clicks are forwarded to the UIButtonMessage only while it is enabled.
 */
using UnityEngine;
using System;

using SelroVan.GameData;
using static SelroVan.ServerUnit;

public class EquipSlotUI : MonoBehaviour
{
	[Serializable]
	public class EquipSlotVisual
	{
		public GameObject root;
		public UITexture icon;
		public UISprite iconBack;
		public GameObject normalBorder;
		public GameObject highlightedBorder;
		public GameObject dimmer;
		public GameObject ammoPanel;
		public UISprite ammoLabel;
		public UISprite ammoType;
		public GameObject rageFire;
	}
	
	public int index;
	public EquipSlotVisual normalSlot;
	public EquipSlotVisual bigSlot;
	public EquipSlotUI neighborSlot;
	public string ammoTypePrefix;

	/// <summary>
	/// Set by SetCurrentEquipSlotVisual. Awake starts it at normalSlot because a null card does not
	/// count as two-handed.
	/// </summary>
	private EquipSlotVisual _currentSlot;

	private UIButtonMessage _messager;
	
	private void Awake()
	{
		this.enabled = false;
		_messager = GetComponent<UIButtonMessage>();
        SetCurrentEquipSlotVisual(null);
	}
	
	private void Start()
	{
	}
	
	public void UpdateEquip(Unit unit)
	{
		if (unit == null)
		{
			gameObject.SetActive(false);
			return;
		}
		// While the neighbor slot shows its big visual, this slot stays hidden.
		if (neighborSlot != null && neighborSlot.bigSlot != null && neighborSlot.bigSlot.root.activeSelf)
		{
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		
		SelroVan.ServerUnit.EquipmentSlot slot = unit.GetEquipment()[index];
		CardData card = slot.card;
		SetCurrentEquipSlotVisual(card);
		
		if (card != null && !string.IsNullOrEmpty(card.imageName))
		{
			_currentSlot.icon.gameObject.SetActive(true);
			_currentSlot.iconBack.gameObject.SetActive(true);
			CardUI.SetupCardImage(_currentSlot.icon, card);
			_currentSlot.iconBack.spriteName = CardUI.GetCardBackSpriteName(card.rarity);
		}
		else
		{
			_currentSlot.icon.gameObject.SetActive(false);
			_currentSlot.iconBack.gameObject.SetActive(false);
		}
		
		if (card != null && card.ammoCapacity > 0)
		{
			_currentSlot.ammoPanel.SetActive(true);
			// The count is shown as a sprite whose name is the slot's current ammo number, so a
			// value of 3 selects the sprite named "3".
			_currentSlot.ammoLabel.spriteName = slot.ammoCapacity.ToString();
			if (card.weapon != null && card.weapon.ammoType != Ammo.None)
			{
				_currentSlot.ammoType.gameObject.SetActive(true);
				_currentSlot.ammoType.spriteName = ammoTypePrefix + card.weapon.ammoType;
			}
			else
			{
				_currentSlot.ammoType.gameObject.SetActive(false);
			}
		}
		else
		{
			_currentSlot.ammoPanel.SetActive(false);
		}
		
		SetEnabled(card != null && card.IsActiveEquip());
		// This runs after SetEnabled, so an active equip with no ammo stays dimmed while its
		// button still sends clicks.
		if (card != null && card.IsActiveEquip() && !slot.HasAmmo())
		{
			_currentSlot.dimmer.SetActive(true);
		}
		SetHighlight(false);
	}
	
	public void SetEnabled(bool isEnabled)
	{
		_messager.enabled = isEnabled;
        _currentSlot.dimmer.SetActive(!isEnabled);
    }
	
	public void SetHighlight(bool highlight)
	{
		_currentSlot.normalBorder.SetActive(!highlight);
		_currentSlot.highlightedBorder.SetActive(highlight);
		UIUtils.PlayTweens(_currentSlot.highlightedBorder, forward: true);
		// Highlighting forces the button on and the dimmer off. Unhighlighting leaves both as they
		// were.
		if (highlight)
			SetEnabled(true);
	}
	
    public void SetCancelEnabled(bool isEnabled)
    {
        Debug.LogWarning("Depricated");
    }
	
	public void SetRageFireVisible(bool visible)
	{
		if (bigSlot.rageFire != null)
			UIUtils.SetActive(bigSlot.rageFire, visible);
		if (normalSlot.rageFire != null)
			UIUtils.SetActive(normalSlot.rageFire, visible);
	}

    private void SetCurrentEquipSlotVisual(CardData card)
    {
        bool isBig = card != null && card.handType == CardData.HandType.TwoHanded;
        _currentSlot = isBig ? bigSlot : normalSlot;
        bigSlot.root.SetActive(isBig);
        normalSlot.root.SetActive(!isBig);
    }
	
	private void OnSlotClick()
	{
		if (_messager.enabled)
			_messager.SendMessage("OnClick");
	}
}

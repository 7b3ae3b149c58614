/*
 * Renders a card's data on its face and backside and handles turning the card over. SetCard fills
 * the face once for each new card. SetupText, which SetCard, UpdateText and SetUseBigHeader all
 * call, localizes the name, the description with its hints, and the backside info. While
 * SetCanRotate(true) is in effect, Update shows or hides the backside from the container's Y
 * rotation. Clicks are forwarded to listener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using CardData = SelroVan.GameData.CardData;
using Object = UnityEngine.Object;

public class CardUI : MonoBehaviour
{
	public GameObject containerRoot;
	public List<ActionTypeUI> actionTypes;
	public UISprite ammoType;
	public UISprite ammoTypeBack;
	public string ammoSpritePrefix;
	public UISprite[] armorTypes;
	public string armorTypePrefix;
	public GameObject dimmer;
	public UILabel effort;
	public UILabel typeLabel;
	public UILabel nameLabel;
	public UILabel secondNameLabel;
	public UILabel descriptionLabel;
	public UILabel[] descriptionTypeDamage;
	public UILabel[] descriptionTypeDamageAndText;
	public UISprite imageBack;
	public UITexture image;
	public GameObject noActionsOverlay;
	public GameObject noAmmoOverlay;
	public UISprite rarity;
	public string raritySpritePrefix;
	public int levelWidthPerLevel;
	public int levelWidthBase;
	public UISprite levelBackground;
	public bool levelIconsRightToLeft;
	public GameObject[] levelIcons;
	public GameObject[] levelDisabledIcons;
	public GameObject bigHeader;
	public GameObject normalHeader;
	public GameObject rageFire;
	public int nameLabelToCenterDistance;
	public bool isSingleLineName;
	
	public GameObject backsied;
	public UILabel backsideInfo;
	public UILabel backsideText;
	
	public GameObject descriptionHintRoot;
	public UIGrid descriptionHintGrid;
	public CardHintUI[] descriptionHints;
	public Vector2 descriptionHintSizeHighDPI;
	public int descriptionHintCellHeightHighDPI;
	
	public IListener listener;

	/// <summary>
	/// Last card applied by SetCard. SetUseBigHeader and UpdateText re-render from it, and
	/// SetUseBigHeader tolerates it being null.
	/// </summary>
	private CardData _card;
	private UIFixedRotate _rotator;
	private bool _canRotate;
	/// <summary>
	/// Original collider size, captured in Awake and restored when rotation is switched off.
	/// </summary>
	private Vector3 _oldColliderSize;
	private bool _isDescriptionVisible = true;
	private bool _isDescriptionHintsDisabled;
	/// <summary>
	/// Remembered so Update can undim the backside and restore the dim when the face returns.
	/// </summary>
	private bool _isDepleted;
	private UIWidget _widget;



	void Awake()
	{
		_rotator = gameObject.GetComponent<UIFixedRotate>();
		// Prefers a BoxCollider's local size and otherwise uses the world bounds size of whatever
		// collider is attached.
		if (collider != null)
		{
			BoxCollider boxCollider = GetComponent<BoxCollider>();
			if (boxCollider != null)
			{
				_oldColliderSize = boxCollider.size;
			}
			else
			{
				_oldColliderSize = collider.bounds.size;
			}
		}

		// Starts with the normal header and rotation off. The header switch also rebinds typeLabel
		// and effort to that header's children.
		SetUseBigHeader(false);
		SetCanRotate(false);

		// On devices that need a larger UI, every hint background takes the high-DPI size and the
		// grid is re-laid out with the taller cell height.
		if (DeviceInfo.NeedIncreaseUiSize() && descriptionHintGrid != null && descriptionHints.Length > 0)
		{
			foreach (CardHintUI hint in descriptionHints)
			{
				if (hint.background != null)
				{
					hint.background.width = (int)descriptionHintSizeHighDPI.x;
					hint.background.height = (int)descriptionHintSizeHighDPI.y;
				}
			}

			descriptionHintGrid.cellHeight = descriptionHintCellHeightHighDPI;
			descriptionHintGrid.repositionNow = true;
		}
	}

	void Update()
	{
		// The component disables itself whenever rotation is off, so this code runs only while
		// rotation is allowed.
		enabled = _canRotate;
		if (!enabled)
			return;
		
		Vector3 euler = containerRoot.transform.localRotation.eulerAngles;
		float angleY = Utils.ClampAngle(euler.y);

		// The backside shows while the clamped Y angle lies between 85 and 275 degrees. For
		// example, 180 shows it and 30 hides it.
		bool showBacksied = angleY >= 85f && angleY <= 275f;
		if (backsied.activeSelf != showBacksied)
		{
			backsied.SetActive(showBacksied);
			
			// A depleted card is dimmed only on its face. The backside is shown at full alpha, and
			// SetDepleted(true) reapplies the dim when the face turns back.
			if (_isDepleted && _widget != null)
			{
				if (showBacksied)
				{
					_widget.alpha = 1;
				}
				else
				{
					SetDepleted(true);
				}
			}
		}
	}
	
	public void SetUseBigHeader(bool isBigHeader)
	{
		if (normalHeader != null)
		{
			normalHeader.SetActive(!isBigHeader);
		}
		if (bigHeader != null)
		{
			bigHeader.SetActive(isBigHeader);
		}

		GameObject header = isBigHeader ? bigHeader : normalHeader;
		if (header != null)
		{
			// The labels are looked up by the child names "LabelType" and "LabelEffort" in the
			// now-active header, so both headers need these children. The text is then rewritten
			// into the newly bound labels.
			typeLabel = header.transform.FindChild("LabelType").GetComponent<UILabel>();
			effort = header.transform.FindChild("LabelEffort").GetComponent<UILabel>();
		}

		SetupText(_card);
		if (effort != null && _card != null)
		{
			effort.text = _card.effort.ToString();
		}
		SetupActionType(_card, bigHeader != null && bigHeader.activeSelf);
	}

	public void SetCard(CardData card)
	{
		SetupText(card);
		
		// SetupText runs before this check, so passing the same card again refreshes the localized
		// text but skips the rest of the setup.
		if (card == null || card == _card)
			return;
		
		_card = card;

		SetupActionType(_card, bigHeader != null && bigHeader.activeSelf);
		
		if (effort != null)
		{
			effort.text = _card.effort.ToString();
		}
		SetupCardImage(image, card);
		if (imageBack != null)
		{
			imageBack.spriteName = GetCardBackSpriteName(card.rarity);
		}
		if (ammoType != null && !string.IsNullOrEmpty(ammoSpritePrefix))
		{
			if (card.weapon != null && card.weapon.ammoType != SelroVan.GameData.Ammo.None)
			{
				ammoTypeBack.gameObject.SetActive(true);
				ammoType.gameObject.SetActive(true);
				// The sprite name is the prefix followed by the ammo enum's name. The background
				// and icon are hidden together when there is no weapon or no ammo.
				ammoType.spriteName = ammoSpritePrefix + card.weapon.ammoType;
			}
			else
			{
				ammoType.gameObject.SetActive(false);
				ammoTypeBack.gameObject.SetActive(false);
			}
		}
		
		int cardLevel = card.level;
		// maxLevel is treated as zero-based: maxLevel 2 gives 3 slots. Levels show only with 8 or
		// fewer slots, and the background widens by levelWidthPerLevel for each slot beyond the
		// first.
		int cardMaxLevel = card.maxLevel + 1;
		bool isShowLevel = cardMaxLevel <= 8;
		if (levelBackground != null)
		{
			levelBackground.gameObject.SetActive(isShowLevel);
			levelBackground.width = levelWidthBase + ((cardMaxLevel - 1) * levelWidthPerLevel);
		}
		if (levelIcons != null && levelIcons.Length > 0)
		{
			if (!levelIconsRightToLeft)
			{
				for (int i = 0; i < levelIcons.Length; ++i)
				{
					// Left-to-right mode lights the last cardLevel+1 of the available slots. With
					// 3 slots and level 1, indices 1 and 2 are active.
					levelIcons[i].SetActive(i >= (cardMaxLevel - (cardLevel + 1)) && i < cardMaxLevel && isShowLevel);
				}
			}
			else
			{
				for (int i = 0; i < levelIcons.Length; ++i)
				{
					// Right-to-left mode lights from index 0, so level 1 lights icons 0 and 1.
					levelIcons[i].SetActive(i <= cardLevel && isShowLevel);
				}
			}
		}
		if (levelDisabledIcons != null && levelDisabledIcons.Length > 0)
		{
			for (int i = 0; i < levelDisabledIcons.Length; ++i)
			{
				levelDisabledIcons[i].gameObject.SetActive(i < cardMaxLevel && isShowLevel);
			}
		}
		
		if (rarity != null && !string.IsNullOrEmpty(raritySpritePrefix))
		{
			rarity.spriteName = raritySpritePrefix + (int)card.rarity;
		}
		
		// Each compatible armor index fills the next sprite slot, named prefix plus index. For
		// example, compatibility [true, false, true] shows sprites named prefix0 and prefix2. If
		// every armor type is compatible, all sprites are hidden.
		if (armorTypes.Length > 0)
		{
			bool allCompatible = true;

			int spritesActive = 0;
			for (int i = 0; i < card.armorCompatibility.Length; ++i)
			{
				allCompatible &= card.armorCompatibility[i];
				if (card.armorCompatibility[i])
				{
					armorTypes[spritesActive].spriteName = armorTypePrefix + i;
					spritesActive++;
				}
			}

			if (allCompatible)
			{
				spritesActive = 0;
			}

			for (int i = 0; i < armorTypes.Length; ++i)
			{
				UIUtils.SetActive(armorTypes[i].gameObject, i < spritesActive, false);
			}
		}
	}

	public static void SetupCardImage(UITexture imageContainer, CardData card)
	{
		bool isImageFound = false;
		// Looks up a MaterialManager texture whose name matches the card's image name. If the name
		// is empty or no texture matches, the shared empty texture is shown.
		if (imageContainer != null && !string.IsNullOrEmpty(card.imageName))
		{
			MaterialManager materialManager = SingletonOneScene<MaterialManager>.Instance();
			
			foreach (Texture cardImage in materialManager.cardTextures)
			{
				if (cardImage.name == card.imageName)
				{
					imageContainer.mainTexture = cardImage;
					isImageFound = true;
					break;
				}
			}
		}
		if (imageContainer != null && !isImageFound)
		{
			imageContainer.mainTexture = SingletonOneScene<MaterialManager>.Instance().cardEmptyTexture;
		}
	}

	public void UpdateText()
	{
		SetupText(_card);
	}
	
	public CardData GetCard()
	{
		return _card;
	}

	public void SetDescriptionHintsVisible(bool visible)
	{
		if (descriptionHintRoot != null)
		{
			descriptionHintRoot.SetActive(visible);
			if (visible)
			{
				UIUtils.PlayTweens(descriptionHintRoot, true, true, false);
			}
		}
	}

	public void DisableDescriptionHints(bool disabled)
	{
		_isDescriptionHintsDisabled = disabled;
	}
	
	public void SetDimmed(bool isDimmed)
	{
		UIUtils.SetActive(dimmer, isDimmed, false);
	}
	
	public void SetLevelVisible(bool visible)
	{
		if (levelDisabledIcons != null)
		{
			foreach (GameObject levelIcon in levelDisabledIcons)
			{
				levelIcon.SetActive(visible);
			}
		}

		if (levelIcons != null)
		{
			foreach (GameObject levelIcon in levelIcons)
			{
				levelIcon.SetActive(visible);
			}
		}

		if (levelBackground != null)
		{
			levelBackground.gameObject.SetActive(visible);
		}
	}
	
	public void SetNoActions(bool isNoActions)
	{
		UIUtils.SetActive(noActionsOverlay, isNoActions, false);
	}
	
	public void SetNoAmmo(bool isNoAmmo)
	{
		UIUtils.SetActive(noAmmoOverlay, isNoAmmo, false);
	}

	public void SetRageFireVisible(bool visible)
	{
		if (rageFire != null)
		{
			UIUtils.SetActive(rageFire, visible, false);
		}
	}

	public void SetDescriptionVisible(bool visible)
	{
		_isDescriptionVisible = visible;
		
		if (descriptionLabel != null)
		{
			// A label stays hidden while its text is empty even when visible is true, which
			// matches SetupDescription clearing the labels it does not use.
			descriptionLabel.gameObject.SetActive(visible && !string.IsNullOrEmpty(descriptionLabel.text));
		}
		if (descriptionTypeDamage != null)
		{
			Array.ForEach(descriptionTypeDamage, o => o.gameObject.SetActive(visible && !string.IsNullOrEmpty(o.text)));
		}
		if (descriptionTypeDamageAndText != null)
		{
			Array.ForEach(descriptionTypeDamageAndText, o => o.gameObject.SetActive(visible && !string.IsNullOrEmpty(o.text)));
		}
	}

	public void SetCanRotate(bool val)
	{
		if (_rotator == null)
			return;
		
		// Without a UIFixedRotate nothing changes, including this component's enabled state.
		_canRotate = val;
		_rotator.enabled = val;
		enabled = val;
		
		BoxCollider c = (BoxCollider)collider;
		if (_canRotate)
		{
			// While rotatable, the collider keeps its x and y but its depth is set to 20. The
			// saved size is restored when rotation is switched off.
			c.size = new Vector3(_oldColliderSize.x, _oldColliderSize.y, 20);
		}
		else
		{
			c.size = _oldColliderSize;
		}
	}

	public void ResetRotation(bool smooth = false)
	{
		// Only acts while rotation is allowed. The smooth path uses RotateToStart; otherwise the
		// rotator's OnEnable is called directly.
		if (_rotator != null && _canRotate)
		{
			if (smooth)
			{
				_rotator.RotateToStart();
			}
			else
			{
				_rotator.OnEnable();
			}
		}
	}

	private void SetupText(CardData card)
	{
		if (card == null)
			return;

		if (typeLabel != null)
		{
			LocalizationUtils.LocalizeLabel(typeLabel, (int)card.type);
		}
		if (nameLabel != null)
		{
			LocalizationUtils.LocalizeLabel(nameLabel, card.id);

			if (secondNameLabel != null)
			{
				LocalizationUtils.LocalizeLabel(secondNameLabel, card.secondNameId);

				// With an empty second name, the name label moves up by nameLabelToCenterDistance,
				// and it moves back down when a second name appears. isSingleLineName tracks the
				// current placement so each change shifts the label once. For example, with
				// distance 10, going from two lines to one adds 10 to y.
				bool isSingleLine = string.IsNullOrEmpty(secondNameLabel.text);
				if (isSingleLineName != isSingleLine)
				{
					Vector3 positon = nameLabel.transform.localPosition;
					positon.y += (isSingleLine ? 1 : -1) * nameLabelToCenterDistance;
					nameLabel.transform.localPosition = positon;
					isSingleLineName = isSingleLine;
				}
			}
		}
		SetupDescription(card);
		if (backsideInfo != null)
		{
			// The backside info is built one line per applicable fact, each line ending in a
			// newline. Facts that do not apply add nothing.
			string info = string.Empty;

			if (card.range > 0)
			{
				info += Localization.Get("CardBackside_Distance") + ": " + card.range + "\n";
			}
			
			if (card.IsUse() || card.IsActiveEquip())
			{
				if (card.IsWeapon())
				{
					if (card.targetsNum == SelroVan.GameData.CardData.TargetsNum.All)
					{
						info += Localization.Get("CardBackside_AOE") + "\n";
					}
					else
					{
						info += Localization.Get("CardBackside_Single") + "\n";
					}
				}
			}

			if (card.IsWeapon() && card.radius > 0)
			{
				info += Localization.Get("CardBackside_Radius") + ": " + card.radius + "\n";
			}

			if (card.IsEquip())
			{
				info += (card.handType == SelroVan.GameData.CardData.HandType.TwoHanded 
					? Localization.Get("CardBackside_TwoHanded") 
					: Localization.Get("CardBackside_OneHanded")) + "\n";
				if (card.ammoCapacity > 0)
				{
					info += Localization.Get("CardBackside_AmmoCapacity") + ": " + card.ammoCapacity + "\n";
				}
			}
			else if (card.IsUse() && card.IsWeapon() && card.handType == SelroVan.GameData.CardData.HandType.TwoHanded)
			{
				info += Localization.Get("CardBackside_TwoHandedWeapon") + "\n";
			}

			if (card.IsApplyStatus())
			{
				int statusDuration = card.GetStatusDuration();
				// A duration of -1 adds no status line.
				if (statusDuration != -1)
				{
					info += LocalizationUtils.LocalizeText("CardBackside_StatusDuration", statusDuration) + "\n";
				}
			}
			
			backsideInfo.text = info;
		}
		if (backsideText != null)
		{
			LocalizationUtils.LocalizeLabel(backsideText, card.backsideTextId);
		}
	}

	private void SetupDescription(CardData card)
	{
		// If any description label or array is missing or empty, the whole description step is
		// skipped, including the hints.
		if (descriptionLabel == null || descriptionTypeDamage == null || descriptionTypeDamage.Length == 0
			|| descriptionTypeDamageAndText == null || descriptionTypeDamageAndText.Length == 0)
			return;

		LocalizationUtils.LocalizeCardData(descriptionLabel, card, card.descriptionTemplateId);
		
		// Post-processing
		string description = descriptionLabel.text;
		string damage = string.Empty;
		string text = string.Empty;
		
		// A description starting with "&" carries a damage line: everything before the first
		// newline is the damage, and the rest, without that newline, is the text. For example,
		// "&5\nDraw 1" gives damage "&5" and text "Draw 1", while "&5" alone gives damage only.
		if (description.StartsWith("&"))
		{
			int amperIndex = description.IndexOf("\n");
			if (amperIndex == -1)
			{
				amperIndex = description.Length;
			}
			damage = description.Substring(0, amperIndex);
			text = description.Substring(damage.Length);

			if (!string.IsNullOrEmpty(text))
			{
				text = text.Remove(0, 1);
			}
		}
		else
		{
			text = description;
		}

		bool hasDamage = !string.IsNullOrEmpty(damage);
		bool hasText = !string.IsNullOrEmpty(text);

		// Text starting with "^" is wrapped in the NGUI color tag [70372F]...[-]. Every "&" and
		// "¦" marker in the damage line gets the same color.
		if (hasText && text.StartsWith("^"))
		{
			text = "[70372F]" + text + "[-]";
		}
		
		if (hasDamage)
		{
			damage = damage.Replace("&", "[70372F]&[-]");
			damage = damage.Replace("¦", "[70372F]¦[-]");
		}
		
		// At most one layout is shown: the plain label for text only, descriptionTypeDamage for
		// damage only, and descriptionTypeDamageAndText for both. All labels are cleared first so
		// text from a previous card does not remain.
		descriptionLabel.gameObject.SetActive(_isDescriptionVisible && !hasDamage && hasText);
		descriptionLabel.text = string.Empty;
		
		Array.ForEach(descriptionTypeDamage, o =>
		{
			o.gameObject.SetActive(_isDescriptionVisible && hasDamage && !hasText);
			o.text = string.Empty;
		});
		
		Array.ForEach(descriptionTypeDamageAndText, o =>
		{
			o.gameObject.SetActive(_isDescriptionVisible && hasDamage && hasText);
			o.text = string.Empty;
		});
		
		if (hasDamage && !hasText)
		{
			// Only the first label of descriptionTypeDamage is filled. The combined layout uses
			// its first two labels, damage then text.
			descriptionTypeDamage[0].text = damage;
		}
		else if (hasDamage && hasText)
		{
			descriptionTypeDamageAndText[0].text = damage;
			descriptionTypeDamageAndText[1].text = text;
		}
		else
		{
			descriptionLabel.text = text;
		}

		if (!_isDescriptionHintsDisabled)
		{
			CardHintUI.HintType[] hints = CardHintUI.FindHints(card);
			// Hint slots beyond the number of hints are hidden, and any hints beyond the number of
			// slots are dropped. While hints are disabled, the slots keep their previous state.
			for (int i = 0; i < descriptionHints.Length; ++i)
			{
				if (i < hints.Length)
				{
					descriptionHints[i].ShowHint(hints[i]);
				}
				else
				{
					descriptionHints[i].Hide();
				}
			}
		}
	}
	
	private void SetupActionType(CardData card, bool useBigHeader)
	{
		if (card == null || actionTypes == null)
			return;

		// Use wins over Move, and Move wins over Equip. A card matching none of these maps to
		// None, which is still looked up like any other type.
		ActionTypeUI.Type type = ActionTypeUI.Type.None;
		if (card.IsUse())
		{
			type = ActionTypeUI.Type.Use;
		}
		else if (card.IsMove())
		{
			type = ActionTypeUI.Type.Move;
		}
		else if (card.IsEquip())
		{
			type = ActionTypeUI.Type.Equip;
		}
		ActionTypeUI currentActType = actionTypes.Find(delegate(ActionTypeUI obj) { return obj.type == type; });
		// When no entry has the chosen type, the current activation is left unchanged.
		if (currentActType == null)
			return;

		actionTypes.ForEach(delegate(ActionTypeUI obj) { obj.Activate(false); });
		if (currentActType != null)
		{
			currentActType.Activate(true);
			currentActType.SetUseBigHeader(useBigHeader);
		}
	}
	
	private void OnCardClick()
	{
		// Without a listener the click is ignored.
		if (listener != null)
		{
			listener.OnCardClick(this);
		}
	}


	[Serializable]
	public class ActionTypeUI
	{
		public Type type;
		public GameObject actionUI;
		public GameObject bigHeader;
		public GameObject normalHeader;
		public UISprite[] sprites;
		public string[] spriteNames;

		public enum Type
		{
			None,
			Move,
			Equip,
			Use,
		}

		public void Activate(bool val)
		{
			// On activation, sprites receive their configured names pairwise up to the shorter
			// array, skipping null sprites and empty names. actionUI is toggled only when both
			// arrays are empty, so a sprite-based entry is not hidden by Activate(false).
			if (val == true && sprites != null && spriteNames != null)
			{
				for (int i = 0; i < sprites.Length && i < spriteNames.Length; ++i)
				{
					if (sprites[i] == null || string.IsNullOrEmpty(spriteNames[i]))
						continue;
					sprites[i].spriteName = spriteNames[i];
				}
			}
			if (sprites.Length == 0 && spriteNames.Length == 0 && actionUI != null)
			{
				actionUI.SetActive(val);
			}	
		}

		public void SetUseBigHeader(bool useBigHeader)
		{
			// Each header is toggled only when its state differs from the requested one.
			if (bigHeader != null && bigHeader.activeSelf != useBigHeader)
			{
				bigHeader.SetActive(useBigHeader); 
			}
			if (normalHeader != null && normalHeader.activeSelf == useBigHeader)
			{
				normalHeader.SetActive(!useBigHeader); 
			}
		}
	}
	
	public interface IListener
	{
		void OnCardClick(CardUI cardUI);
	}
	
	public void SetDepleted(bool isDepleted)
	{
		if (_widget == null)
		{
			_widget = GetComponent<UIWidget>();
		}

		if (_widget != null)
		{
			// A depleted card is drawn at 70% alpha. If its backside is showing at that moment,
			// the rotation is reset through ResetRotation.
			_widget.alpha = isDepleted ? .7f : 1;
			_isDepleted = isDepleted;
			
			if (_isDepleted && backsied != null
				&& backsied.activeSelf)
			{
				ResetRotation();
			}
		}
	}

	public static string GetCardBackSpriteName(CardData.Rarity rarity)
	{
		// Any rarity other than Epic or Legendary uses the first back sprite.
		string spriteName = "card_back_01";

		switch (rarity)
		{
			case CardData.Rarity.Epic:
				spriteName = "card_back_02";
				break;
			
			case CardData.Rarity.Legendary:
				spriteName = "card_back_03";
				break;
		}
		
		return spriteName;
	}
}

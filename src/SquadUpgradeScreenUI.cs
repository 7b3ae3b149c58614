/*
 * Upgrade screen for one squad mate, built on the shared upgrade screen. Setup picks the mate's 3D
 * model, lets the base class set up the upgrade target, applies owned visual upgrades and names
 * the mate. Activation shows the characters camera, backdrop and model and refreshes the level-up
 * button; deactivation hides them. Level-up goes through a confirm dialog, a cash check, a local
 * level-up with any automatic upgrade for the new level, a server request and a save.
 */
using UnityEngine;

using SelroVan.GameData;
using SelroVan.Operations;


public class SquadUpgradeScreenUI : UpgradeScreenUI
{
	public GameObject		charactersCamera;
	public GameObject		backDecorations;
	
	public UILabel			mateNameLabel;
	
	public GameButtonUI 	levelUpButton;
	
	public GameObject		cardsHolder;
	
	public CardUI 			firstCard;
	public CardUI 			secondCard;
	public UILabel 			cardsNumLabel;

	public GameObject		upgradeStatsRoot;
	public UILabel			currentHP;
	public UILabel			levelUpHP;
	
	private AccountData.Mate	_mate;
	private GameObject			_model;
	
	private bool _firstCardSetup = true;

	protected override void Prepare()
	{
		windowFrame.SetLeftButtonListener(this.gameObject, BACK_FUNCTION_NAME);

		base.Prepare();

		// Both cards are raised above the screen, and the second is also raised by the first
		// card's whole depth range so it always draws on top. For example, if the first card spans
		// 5 depths, the second is raised by 7.
		UIUtils.IncreaseWidgetDepth(firstCard.gameObject, 2);
		UIUtils.IncreaseWidgetDepth(secondCard.gameObject, 2 + UIUtils.GetDepthSize(firstCard.gameObject));
		firstCard.SetDimmed(true);
	}

	protected override void OnActivated()
	{
		UIUtils.SetActive(charactersCamera, true);
		UIUtils.SetActive(backDecorations, true);
		SetCurrentModelVisible(true);
		
		UpdateLevelUpButton();
	}

	protected override void OnDeactivated()
	{
		UIUtils.SetActive(charactersCamera, false);
		UIUtils.SetActive(backDecorations, false);
		SetCurrentModelVisible(false);
	}

	public void Setup(AccountData.Mate mate)
	{
		this._mate = mate;
		
		// The model is fetched on the characters camera's layer so that this camera renders it.
		int mateUnitDataId = _account.GetPlayerUnitDataId(AccountData.MateToPlayerUnit(_mate));
		_model = SingletonOneScene<CharactersModelsManager>.Instance().GetModel(mateUnitDataId, charactersCamera.layer);

		base.Setup(AccountData.MateToTarget(mate));
		
		SetupVisualUpgrades();
		
		LocalizationUtils.LocalizeLabel(mateNameLabel, (int)this._mate);
	}

	private void SetCurrentModelVisible(bool isVisible)
	{
		UIUtils.SetActive(_model, isVisible);
	}

	protected override void OnSetUpgrade(int upgradeId)
	{
		base.OnSetUpgrade(upgradeId);

		if (_model == null)
		{
			Debug.LogWarning("Can't find model to set upgrade!");
			return;
		}

		UpgradeData upgrade = UpgradesDB.Get(upgradeId);

		// A value of -1 marks an upgrade with no visual part. Otherwise the paired upgrade's
		// accessory is taken off before this one's is put on.
		if (upgrade.visualBonus != -1)
		{
			UnitAccessories accessories = _model.GetComponent<UnitAccessories>();
			if (accessories != null)
			{
				UpgradeData pair = UpgradesDB.Get(UpgradesDB.GetPairedUpgrade(upgradeId));
				accessories.RemoveAccessory((UnitAccessories.Type)pair.visualBonus);
				accessories.EquipAccessory((UnitAccessories.Type)upgrade.visualBonus);
				
				// Moves the newly equipped accessory onto the camera layer along with the rest of
				// the model.
				Utils.SetLayerRecursively(_model, charactersCamera.layer);
			}
		}
	}

	private void SetupVisualUpgrades()
	{
		if (_model == null)
		{
			Debug.LogWarning("Can't find model to setup upgrades!");
			return;
		}
		
		Utils.UpdateUnitsVisualUpgrades(_account, _model, _targetType);
		Utils.SetLayerRecursively(_model, charactersCamera.layer);
	}

	protected override void UpdateUpgradeInfo()
	{
		// A value of -1 means nothing is selected, and then only the no-upgrade info is shown.
		bool hasSelectedUpgrade = (_selectedUpgrade != -1);
		
		UIUtils.SetActive(infoHeader.gameObject, hasSelectedUpgrade);
		UIUtils.SetActive(infoImage.gameObject, hasSelectedUpgrade);
		UIUtils.SetActive(cardsHolder, hasSelectedUpgrade);

		UIUtils.SetActive(infoWhenNoUpgrade, !hasSelectedUpgrade);
		
		if (!hasSelectedUpgrade)
			return;

		UpgradeData upgradeData = UpgradesDB.Get(_selectedUpgrade);
		
		infoImage.spriteName = upgradeData.imageName;
		
		// Squad upgrades must grant cards. value is the card id, and value2 is the card count
		// shown in the label.
		if (upgradeData.bonusType != UpgradeData.BonusTypes.AddCards)
		{
			Log.Error("Wrong upgrade bonus type for squad member");
			return;
		}

		CardData card = CardsDB.Get(upgradeData.value);
		if (card == null)
		{
			Log.Error("Can't find card: " + upgradeData.value + " for upgrade: " + upgradeData.id);
			return;
		}

		// Header style and rotation are set only once, on the first card shown.
		if (_firstCardSetup)
		{
			firstCard.SetUseBigHeader(false);
			secondCard.SetUseBigHeader(false);
			
			_firstCardSetup = false;
			secondCard.SetCanRotate(true);
		}
		
		firstCard.SetCard(card);
		secondCard.SetCard(card);
		
		// Every new selection resets the second card's rotation.
		secondCard.ResetRotation(false);
		
		cardsNumLabel.text = upgradeData.value2.ToString();
	}

	public void OnLevelUpClick()
	{
		string priceText = Utils.CashToString(OperationsCalculator.GetMateLevelUpPrice(_account, _mate));
		
		string confirmText = LocalizationUtils.LocalizeText("dialog_text_confirm_mate_levelup", (int) this._mate, priceText);
		
		MessageBox.ShowMessage(false, confirmText, null, null, "button_ok", OnLevelUpConfirmed, "button_cancel", null);
	}

	private void OnLevelUpConfirmed()
	{
		// The price is computed again at confirmation instead of being reused from the dialog
		// text.
		CreditsUtil.CheckEnoughCash(OperationsCalculator.GetMateLevelUpPrice(_account, _mate), PerformLevelUp);
	}

	private void PerformLevelUp()
	{
		// Analytics runs before the level-up, so the current level plus one is the level being
		// bought.
		SingletonCrossScene<AnalyticsHelper>.Instance().OnPurchaseMateLevelUp(
			ServerRequest.account,
			AccountData.MateToPlayerUnit(_mate),
			ServerRequest.account.GetMateData(_mate).level + 1
			);
		
		int newUpgradeId;
		// Looks up the upgrade for the next level; if there is none, 0 stands for no automatic
		// upgrade. For example, a level-3 mate with no level-4 upgrade sends 0 to the server.
		UpgradeData upgradeData = UpgradesDB.Get(_targetType, ServerRequest.account.GetMateData(_mate).level + 1);
		if (upgradeData == null)
		{
			newUpgradeId = 0;
		}
		else
		{
			newUpgradeId = upgradeData.id;
		}
		
		AccountUtils.LevelUpMate(ServerRequest.account, _mate, newUpgradeId);

		if (newUpgradeId != 0)
		{
			AutomaticUpgradeApplied(newUpgradeId);
		}
		
		// Refreshed after the level-up so that the button and health preview hide once max level
		// is reached.
		UpdateLevelUpButton();
		
		ServerRequest.UpgradeMate(_mate, newUpgradeId);
		Utils.SaveAccount();
	}
	
	private void UpdateLevelUpButton()
	{
		bool maxLevelReached = _account.GetMateData(_mate).IsMaxLevelReached();
		
		if (!maxLevelReached)
		{
			int[] price = OperationsCalculator.GetMateLevelUpPrice(_account, _mate);
			string priceText = LocalizationUtils.LocalizeText("label_mate_levelup_price", Utils.CashToString(price));
			
			levelUpButton.SetText(priceText, false);

			AccountData.PlayerUnits unit = AccountData.MateToPlayerUnit(_mate);
			AccountData.MateConfig mateConfig = _account.GetMateData(_mate);
			UnitData unitData = UnitsDB.Get(_account.GetPlayerUnitDataId(unit));
			
			// Shows health at the current level next to health at the next level, each behind a
			// coloured NGUI markup prefix.
			currentHP.text = "[AA903A]*[-]" + OperationsCalculator.GetUnitHealth(unitData.health, mateConfig.level, unitData.maxHealthCoeff1, unitData.maxHealthCoeff2);
			levelUpHP.text = "[AA903A]*[-]" + OperationsCalculator.GetUnitHealth(unitData.health, mateConfig.level + 1, unitData.maxHealthCoeff1, unitData.maxHealthCoeff2);
		}
		
		// At max level the button and health preview are hidden, and their labels are not updated.
		UIUtils.SetActive(levelUpButton.gameObject, !maxLevelReached);
		UIUtils.SetActive(upgradeStatsRoot, !maxLevelReached);
	}
}

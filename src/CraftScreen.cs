/*
 * Runs the card craft screen: the player picks a craft level, sees the chance bars, price and fail
 * chance, may turn on enhanced craft, and then crafts. OnCraftClick charges the cost locally,
 * sends the request and starts the craft animation. OnCraftResponse records the card and, if
 * ShowCard already ran before the response arrived, plays the reveal that was held back. Cash
 * change notifications rerun CheckEnoughCash, which also turns enhancement off when no runes are
 * left.
 */
using System.Globalization;

using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

public class CraftScreen : SwitchableScreen {

	public Transform chanceLabels;
	public UILabel priceLabel;
	public ProgressBarUI failLabel;
	public UILabel enhancersLabel;
	public GameButtonUI enhancedCraftButton;
	public Transform craftLevelsButtonsContainer;
	public GameButtonUI craftButton;
	public CardUI craftedCardPreview;
	public CardUI unfinishedCardPreview;
	public GameObject craftCardAnimation;
	public GameObject craftSuccessAnimation;
	public GameObject craftFailAnimation;
	public GameObject controlsBlocker;

	private AccountUtils.CraftLevel _craftLevel;
	private GameButtonUI _craftLevelButton;
	private CardData _craftedCard;
	private AccountData _account;
	private bool _isEnhancedCraft;
	private float _craftChanceMult;
	private bool _isEnoughCash;
	private bool _isCraftSucceeded;
	private bool _isWaitingForResponse;

	protected override void Prepare() {
		windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);

		_account = LobbyLogic.Instance().GetUserAccount();

		craftButton.SetHighlight(true);
		craftedCardPreview.gameObject.SetActive(false);

		int maxChance = 0;
		foreach (Transform child in craftLevelsButtonsContainer) {
			// Only children with single-character names are parsed as level numbers; the others
			// are skipped.
			if (child.name.Length > 1) {
				continue;
			}
			AccountUtils.CraftLevel level = (AccountUtils.CraftLevel)int.Parse(child.name);
            int[] chances = CraftChancesDB.Get(level).ToSimpleArray();
			foreach (int chance in chances) {
				if (maxChance < chance) {
					maxChance = chance;
				}
			}
		}

		// The largest chance over all levels maps to a full bar. Example: with a largest chance of
		// 400 the multiplier is 0.25, so a chance of 200 gives a progress of 50. The value 1000 is
		// used when all chances are zero.
		if (maxChance == 0) {
			maxChance = 1000;
		}

		_craftChanceMult = 100.0f / maxChance;
		// _craftLevel still holds its default value here, so the screen opens on that level.
		SetCraftLevel(_craftLevel);

		LobbyLogic.Instance().AddCashChangeListener(CheckEnoughCash);
	}

	protected override void OnActivated() {
		CheckEnoughCash();
        if ((_craftedCard != null) && (craftedCardPreview != null) && craftedCardPreview.gameObject.activeSelf && (craftedCardPreview.GetCard() != null)) {
            craftedCardPreview.SetCard(craftedCardPreview.GetCard());
        }
	}

	private void SetCraftLevel(AccountUtils.CraftLevel craftLevel) {
		_craftLevel = craftLevel;
		if (_craftLevelButton != null) {
			_craftLevelButton.SetHighlight(false);
		}
		string levelName = ((int)craftLevel).ToString(CultureInfo.InvariantCulture);
		// The level buttons are found by having the level number as their name.
		_craftLevelButton = craftLevelsButtonsContainer.FindChild(levelName).GetComponent<ButtonReference>().instance;
		_craftLevelButton.SetHighlight(true);

        int[] chances = CraftChancesDB.Get(craftLevel).ToSimpleArray();
		foreach (Transform child in chanceLabels) {
			if (child.name.Length > 1) {
				continue;
			}
			int level = int.Parse(child.name);
			// Each single-character label name indexes the chances array for this level.
			child.GetComponent<ProgressBarUI>().SetProgress(chances[level] * _craftChanceMult, false);
		}
		UpdateFailChance();

		int[] parts = OperationsCalculator.GetCraftCost(craftLevel, false);
		priceLabel.text = Utils.CashToString(parts);

		CheckEnoughCash();
	}

	private void UpdateFailChance() {
		int failChance = 0;
		if (!_isEnhancedCraft) {
            failChance = CraftChancesDB.Get(_craftLevel).failChance;
		}
		// Chances are on a scale of 1000, and the bar shows success as a percentage. Example: a
		// fail chance of 250 gives (1000 - 250) / 10 = 75; enhanced craft counts as no fail
		// chance, which gives 100.
		failLabel.SetProgress((1000 - failChance) / 10.0f, false);
		CheckEnhanceButton();
	}

	public void ShowCard() {
		// If the response has not arrived, a progress dialog is shown, and OnCraftResponse repeats
		// this call and ShowCraftResult when the response comes.
		if (_craftedCard == null) {
			_isWaitingForResponse = true;
			ProgressDialogUI.ShowProgress("label_status_connecting", true);
			return;
		}
		UIUtils.SetActive(unfinishedCardPreview.gameObject, true, false);
	}

	public void ShowFinishedCard() {
		UIUtils.SetActive(unfinishedCardPreview.gameObject, false, false);
		UIUtils.SetActive(craftedCardPreview.gameObject, true, false);
	}

	public void HideCard() {
		UIUtils.SetActive(craftedCardPreview.gameObject, false, false);
		UIUtils.SetActive(unfinishedCardPreview.gameObject, false, false);
	}

	public void ShowCraftResult() {
		// Returns without changing any animation while no crafted card is known; OnCraftResponse
		// calls it again.
		if (_craftedCard == null) {
			return;
		}

		craftCardAnimation.SetActive(false);

		if (_isCraftSucceeded) {
			craftSuccessAnimation.SetActive(true);
		}
		else {
			craftFailAnimation.SetActive(true);
		}
	}

	public void CraftResultAnimationEnded() {
		craftSuccessAnimation.SetActive(false);
		craftFailAnimation.SetActive(false);
		SetControlsEnabled(true);
	}

	private void OnCraftLevelClick(GameObject clickedButton) {
		AccountUtils.CraftLevel craftLevel = (AccountUtils.CraftLevel)int.Parse(clickedButton.name);
		// Clicking the level that is already selected does nothing.
		if (craftLevel == _craftLevel) {
			return;
		}

		SetCraftLevel(craftLevel);
	}

	private void OnCraftEnhancerClick() {
		// The toggle runs only inside the callback given to CreditsUtil.CheckEnoughCash with the
		// enhance price.
		CreditsUtil.CheckEnoughCash(OperationsCalculator.GetCraftEnhancePrice(), delegate {
			CheckEnoughCash();	// притворимся, что только что проверили наличие энхансеров
			SetEnhancedCraft(!_isEnhancedCraft);
		});
	}

	private void SetEnhancedCraft(bool isEnhanced) {
		if (_isEnhancedCraft == isEnhanced) {
			return;
		}
		_isEnhancedCraft = isEnhanced;
		enhancedCraftButton.SetHighlight(_isEnhancedCraft);
		UpdateFailChance();
	}

	private void OnCraftClick() {
		// Without enough parts, only a popup is shown and nothing is sent.
		if (!_isEnoughCash) {
			LobbyUI.ShowPopup("popup_no_parts", true);
			return;
		}

		// Controls stay blocked until CraftResultAnimationEnded.
		SetControlsEnabled(false);
		HideCard();
		ServerRequest.SetOneTimeResponseListener(OnCraftResponse);
		// Clearing _craftedCard makes ShowCard and ShowCraftResult wait for this craft's response.
		_craftedCard = null;
		_isWaitingForResponse = false;

		ServerRequest.CraftCard(_craftLevel, _isEnhancedCraft);

		craftCardAnimation.SetActive(true);

		// The enhanced flag changes the cost charged here, while the price label and the cash
		// check use the plain cost.
		_account.ChargeCash(OperationsCalculator.GetCraftCost(_craftLevel, _isEnhancedCraft));
	}

	private void SetControlsEnabled(bool isEnabled) {
		controlsBlocker.SetActive(!isEnabled);
	}

	private void CheckEnoughCash() {
		int[] parts = OperationsCalculator.GetCraftCost(_craftLevel, false);
		_isEnoughCash = _account.HasEnoughCash(parts);
		// The price label is shown only while the player lacks the parts for this level.
		UIUtils.SetActive(priceLabel.gameObject, !_isEnoughCash, false);

		int runes = OperationsCalculator.GetCraftRunes(_account.cash);
		enhancersLabel.text = Utils.CashToString(runes, 3);
		// The runes label shows only when there are no runes, and then enhancement is switched
		// off.
		UIUtils.SetActive(enhancersLabel.gameObject, runes == 0, false);
		if (runes == 0) {
			SetEnhancedCraft(false);
		}

		CheckEnhanceButton();
	}

	private void CheckEnhanceButton() {
        int failChance = CraftChancesDB.Get(_craftLevel).failChance;
		// A level with no fail chance has nothing to enhance, so the button is disabled.
		enhancedCraftButton.SetEnabled(failChance != 0);
	}

	public void OnCraftResponse(AbstractResponse response) {
		CraftCardResponse r = (CraftCardResponse)response;
		_craftedCard = CardsDB.Get(r.cardId);
		// A card id unknown to CardsDB marks a failed craft. A card from AccountUtils.CreateCard
		// for this level is then shown instead, and only a successful card is added to the account
		// here.
		if (_craftedCard != null) {
			AccountUtils.AddAccountCard(_account, _craftedCard.id, 1);
			_isCraftSucceeded = true;
		}
		else {
			_craftedCard = CardsDB.Get(AccountUtils.CreateCard(_craftLevel, _account, false));
			_isCraftSucceeded = false;
		}

		unfinishedCardPreview.SetCard(_craftedCard);
		craftedCardPreview.SetCard(_craftedCard);
		// The account is saved after the change; CheckEnoughCash then refreshes the labels for the
		// cash that was charged.
		Utils.SaveAccount();

		CheckEnoughCash();

		if (_isWaitingForResponse) {
			_isWaitingForResponse = false;
			ProgressDialogUI.Hide();
			ShowCard();
			ShowCraftResult();
		}
		SingletonCrossScene<AnalyticsHelper>.Instance().OnCardCrafted(_craftLevel, _isEnhancedCraft);
	}
}

/*
 * Shows the player's collected cards and runs two panel workflows on them: upgrade, where two
 * copies of a card become one copy of its greater card, and disassemble, where a card becomes
 * parts. OnActivated fills the collection table from the account, and a card click opens the panel
 * for the current mode with the table hidden. While a panel is open, card counts change only on
 * screen, and disassemble rewards go into the account cash one click at a time. Pending counters
 * track clicks whose effects have not finished. ClosePanel commits the net card change to the
 * account, saves it, updates the table and sends the server request.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SelroVan.Operations;
using SelroVan.GameData;

/**
 * Экран списка карточек собранных в игре.
 */
public class CardsScreenUI : SwitchableScreen {

	public CardsCollectionUI cardsTable;
	public GameButtonUI upgradeModeButton;
	public GameButtonUI disassembleModeButton;

	public GameObject upgradePanel;
	public CardUI sourceCard1;
	public CardUI sourceCard2;
	public CardContainer sourceCards;
	public CardContainer resultCard;
	public GameObject upgradeEffect;
	public GameObject sourceCard1RebornEffect;
	public GameObject sourceCard2RebornEffect;

	public GameObject bigCardPanel;
	public CardContainer bigCard;

	public GameObject disassemblePanel;
	public CardContainer sourceCard;
	public GameButtonUI disassembleButton;
	public GameButtonUI undoButton;
	public UILabel partsReward;
	public GameObject ghostCard;
	public GameObject disassembleEffectPrefab;
	public GameObject numbersIncreaseEffect;
	public UILabel partsLabel;

	private List<CardLevelsContainer> _userCards;
	/// <summary>
	/// Effect instances made by SpawnEffect, kept so that ClosePanel can destroy them when a
	/// disassemble panel closes.
	/// </summary>
	private List<GameObject> _createdEffects;
	private AccountData _account;

	private bool _isDisassembleMode;

	private bool _isCardOpened;
	private bool _isNotUpgradableCardView; // этот экран используется для отображения собранных карт, в том числе и тех, которые нельзя улучшить

	/// <summary>
	/// Disassemble clicks whose copy has not yet been taken off sourceCard by
	/// DisassembleDecreaseCardsCount; ClosePanel adds these to the copies it removes.
	/// </summary>
	private int _disassembleCardsPending;
	/// <summary>
	/// Disassemble clicks whose parts reward has not yet been credited by
	/// DisassembleShowRewardFlash; ClosePanel credits the rest in one AddCash call.
	/// </summary>
	private int _disassembleCashPending;
	/// <summary>
	/// Copies of the open card that are left for upgrading, including the two shown in sourceCard1
	/// and sourceCard2; each finished upgrade lowers it by two.
	/// </summary>
	private int _upgradeSourceCardsCount;

	/// <summary>
	/// Table entry that was clicked; its cardsNum keeps the count from before the panel opened, and
	/// ClosePanel and OnUndoClick compare against it.
	/// </summary>
	private CardContainer _selectedCard;

	protected override void Prepare() {
		windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);

		_userCards = new List<CardLevelsContainer>();
		_createdEffects = new List<GameObject>();
		_account = LobbyLogic.Instance().GetUserAccount();

		// корректный depth виджетов для анимации улучшения и спавнеров
		sourceCards.Init();
		sourceCards.SetDimmed(true);
		// Lowers the remaining-copies stack and raises sourceCard2 by one card prefab's depth
		// range plus one, so the widgets of these cards do not share depth values.
		UIUtils.IncreaseWidgetDepth(sourceCards.gameObject, -(UIUtils.GetDepthSize(sourceCard.cardPrefab.gameObject) + 1));
		UIUtils.IncreaseWidgetDepth(sourceCard2.gameObject, UIUtils.GetDepthSize(sourceCard.cardPrefab.gameObject) + 1);

		bigCard.Init();
		bigCard.card.SetCanRotate(true);

		// Keeps partsLabel current while disassemble rewards are credited and refunded.
		LobbyLogic.Instance().AddCashChangeListener(OnCashChanged);
	}

	protected override void OnActivated() {
		// Entries with a count of zero are skipped, so cards the player no longer owns get no
		// table slot.
		foreach (AccountData.AccountCard accountCard in _account.cardsOwned.Values) {
			if (accountCard.count == 0) {
				continue;
			}
			AddCard(accountCard.cardId, accountCard.count);
		}

		cardsTable.Reposition();
		cardsTable.SetCardClickCallback(OnCardClick);

		// Each activation starts in upgrade mode.
		SetDisassembleMode(false);
	}

	protected override void OnDeactivated() {
		cardsTable.Clear();
		// Each pooled container is cleared before it goes back to the shared pool, and the list is
		// then emptied so the next activation starts fresh.
		ObjectsPool<CardLevelsContainer> pool = LobbyUI.GetCardLevelsContainersPool();
		_userCards.ForEach(delegate(CardLevelsContainer card) {
			card.Clear();
			pool.Return(card);
		});
		_userCards.Clear();
    }

	// возвращает true, если репозиция будет обновлена позже
	private bool AddCard(int cardId, int cardsCount) {
		bool result = false;
		// Adds the copies to the table's data collection; the table lays them out only when
		// Reposition is called, which OnActivated and ClosePanel do.
		CardsCollectionData data = cardsTable.GetCollection();
		data.AddToCollection(cardId, cardsCount);

		return result;
	}

	/// <summary>
	/// When the whole container, which can hold several card ids, reaches zero, it is dropped from
	/// the collection. When only this card's entry reaches zero, the empty entry is removed. Both
	/// cases set repositionNow, which ClosePanel checks. FindContainer must find the id here,
	/// because the result is used without a null check.
	/// </summary>
	private void CardsRemoved(int cardId, int cardsCount) {
		CardLevelsContainerData container = FindContainer(cardId);
		container.DecreaseCardsNum(cardId, cardsCount);
		if (container.GetCardsNum() == 0) {
			cardsTable.GetCollection().RemoveFromCollection(container);
			cardsTable.repositionNow = true;
		}
		else if (container.GetCardsNum(cardId) == 0) {
			container.RemoveEmptyCards();
			cardsTable.repositionNow = true;
		}
	}

	/// <summary>
	/// Closing first commits any open panel's changes under the old mode before the mode switches.
	/// </summary>
	public void OnModeClick(GameObject button) {
		ClosePanel();
		SetDisassembleMode(button == disassembleModeButton.gameObject);
	}

	private void SetDisassembleMode(bool isDisassembleMode) {
		_isDisassembleMode = isDisassembleMode;
		upgradeModeButton.SetHighlight(!_isDisassembleMode);
		disassembleModeButton.SetHighlight(_isDisassembleMode);
        cardsTable.SetMode(isDisassembleMode ? CardsCollectionUI.Mode.Disassemble : CardsCollectionUI.Mode.Evolve);
    }

	private void UpdateCardsLimit(CardContainer container) {
		// A disassemble needs one free copy and an upgrade needs two; a card that cannot be
		// upgraded needs none, so it is never limited in upgrade mode. Example: 3 copies with 2
		// used by the account leave 1 free, which is limited for upgrade but not for disassemble.
		int numAllowed = _isDisassembleMode ? 1 : (container.GetCard().IsUpgradable() ? 2 : 0);
		bool isLimited = container.cardsNum - _account.HowManyCardsUsed(container.GetCard().id) < numAllowed;
		container.SetLimitCardsVisible(isLimited);
		container.SetUpgradable(false);	// по умолчанию

		if (_isDisassembleMode) {
			// затонирование выполняется здесь, потому что анимация контейнера может перебить указанные значения
			if (container == sourceCard) {
				SetCardDepleted(container.card, container.cardsNum == 0);
			}
		}

		else {
			if (container == sourceCards) {
				// The two slots stand for the pair the next upgrade consumes, so sourceCard1 greys
				// out at zero copies and sourceCard2 below two.
				SetCardDepleted(sourceCard1, _upgradeSourceCardsCount == 0);
				SetCardDepleted(sourceCard2, _upgradeSourceCardsCount < 2);
			}
			else {
				// A table entry shows the upgrade marker only when the card has a greater level
				// and enough free copies.
				container.SetUpgradable(container.GetCard().IsUpgradable() && !isLimited);
			}
		}
	}

	public void OnCardClick(CardLevelsContainerData cardLevelsContainer, CardContainer container) {
		_selectedCard = container;
		CardData card = container.GetCard();

		if (_isDisassembleMode) {
			UIUtils.SetActive(disassemblePanel, true, false);
			sourceCard.SetCard(card, container.cardsNum); // вместо карточки предыдущего уровня отображается текущая
			UpdateCardsLimit(sourceCard);
			// The reward shown is the one for a single copy, which is what each click credits.
			int[] parts = OperationsCalculator.GetDisassembleReward(card.id, 1);
			partsReward.text = OperationsCalculator.GetParts(parts).ToString();

			// Undo starts with its collider active but the button disabled until a disassemble
			// happens.
			SetUndoBlocked(false);
			undoButton.SetEnabled(false);

			UIUtils.UpdateCashLabel(partsLabel, OperationsCalculator.GetParts(_account.cash), false);
		}
		else {
			if (card.IsUpgradable()) {
				UIUtils.SetActive(upgradePanel, true, false);
				sourceCard1.SetCard(card);
				sourceCard2.SetCard(card);
				_upgradeSourceCardsCount = container.cardsNum;
				sourceCards.SetCard(card, container.cardsNum < 3 ? 0 : container.cardsNum - 2);  // вычесть две карты, задействованные в улучшении
				// Example: with 5 copies the two slots show two and the stack shows 3; with 2
				// copies the stack shows 0 and is hidden.
				sourceCards.gameObject.SetActive(sourceCards.cardsNum > 0);
				UpdateCardsLimit(sourceCards);

				// отобразить количество улучшенных карт
				int cardsGotten = 0;
				// cardsGotten stays 0 when no container holds the greater card yet.
				CardLevelsContainerData upgradedContainer = FindContainer(card.greaterCardId);
				if (upgradedContainer != null && upgradedContainer.Contains(card.greaterCardId)) {
					cardsGotten = upgradedContainer.GetCardsNum(card.greaterCardId);
				}
				resultCard.SetCard(CardsDB.Get(card.greaterCardId), cardsGotten);

				UIUtils.SetActive(sourceCard1.gameObject, true, false);
				UIUtils.SetActive(sourceCard2.gameObject, true, false);
			}
			else {
				// A card without a greater level opens the rotatable large view instead.
				UIUtils.SetActive(bigCardPanel, true, false);
				bigCard.SetCard(card, _selectedCard.cardsNum);
				bigCard.card.ResetRotation(false);
			}

			// ClosePanel reads this flag, so closing the large view never commits an upgrade.
			_isNotUpgradableCardView = !card.IsUpgradable();
		}

		cardsTable.SetVisible(false);
		_isCardOpened = true;
	}

	public override void OnBackClick() {
		// Back closes an open panel first, then a card selected in the table, and only then leaves
		// the screen.
		if (ClosePanel()){
            return;
        }

        if (cardsTable.CloseSelectedCard()) {
            return;
        }

        base.OnBackClick();
	}

	// возвращает true, если панель была открыта
	private bool ClosePanel() {
		if (!_isCardOpened) {
			return false;
		}

		_isCardOpened = false;
		UIUtils.SetActive(upgradePanel, false, false);
		UIUtils.SetActive(disassemblePanel, false, false);
		UIUtils.SetActive(bigCardPanel, false, false);
		cardsTable.SetVisible(true);

		int cardId = _selectedCard.GetCard().id;
		// The panel never changes the table entry, so oldCount is the count from before the panel
		// opened.
		int oldCount = _selectedCard.cardsNum;
		if (_isDisassembleMode) {
			// Copies to remove are those already taken off sourceCard plus clicks whose removal
			// has not run yet. Example: 5 copies, 3 clicks and 2 removals done leave sourceCard at
			// 3 and pending at 1, so 5 - 3 + 1 = 3 copies are removed. An undo adds one copy back
			// to sourceCard and so lowers the result by one.
			int finalCount = oldCount - sourceCard.cardsNum + _disassembleCardsPending;
			_disassembleCardsPending = 0;
			if (finalCount > 0) {
				// Clicks whose reward step has not run are credited here in one call; reward steps
				// that did run have already added their cash.
				_account.AddCash(OperationsCalculator.GetDisassembleReward(sourceCard.GetCard().id, _disassembleCashPending));
				_disassembleCashPending = 0;

				// The account is changed and saved first, then the table data, and the server
				// request is sent last.
				AccountUtils.RemoveAccountCards(_account, sourceCard.GetCard().id, finalCount);
				Utils.SaveAccount();
				CardsRemoved(sourceCard.GetCard().id, finalCount);
				MessageBox.HideMessage();
				ServerRequest.DisassembleCard(sourceCard.GetCard().id, finalCount);
			}

			// Destroys every effect in the list, including ones still playing, and then empties
			// the list.
			foreach (GameObject obj in _createdEffects) {
				GameObject.DestroyObject(obj);
			}
			_createdEffects.Clear();
		}

		else {
			UIUtils.SetActive(sourceCard1.gameObject, false, false);
			UIUtils.SetActive(sourceCard2.gameObject, false, false);

			// если количество изменилось, сохранить изменения
			if (oldCount != _upgradeSourceCardsCount && !_isNotUpgradableCardView) {
				// Each upgrade consumes two copies, so the drop in count is halved. Example: a
				// card opened with 6 copies and left with 2 gives 2 upgrades, which add 2 greater
				// cards and remove 4 source copies.
				int deltaCount = (oldCount - _upgradeSourceCardsCount) / 2;
				AccountUtils.UpgradeCard(_account, cardId, deltaCount);
				Utils.SaveAccount();
				AddCard(resultCard.GetCard().id, deltaCount);
				cardsTable.repositionNow = true;
				CardsRemoved(cardId, 2 * deltaCount);
				MessageBox.HideMessage();
				// Turns off the upgrade effect and animation so they do not keep running on the
				// hidden panel.
				upgradeEffect.SetActive(false);
				upgradePanel.GetComponent<Animation>().enabled = false;
				ServerRequest.UpgradeCard(cardId, deltaCount);
			}
		}

		// One layout pass covers all changes flagged by CardsRemoved or the upgrade branch.
		if (cardsTable.repositionNow) {
			cardsTable.Reposition();
		}

		return true;
	}

	/**
	 * Возвращает false, если карту нельзя улучшить.
	 */
	private bool CheckCanUpgrade(bool checkOnlyUpgradability = false) {
		// Both checks count the copies in the slots. The second check also subtracts copies the
		// account has in use: 3 copies with 2 in use fail it, since only 1 is free.
		if (_upgradeSourceCardsCount < 2) {
			LobbyUI.ShowPopup("popup_upgrade_no_cards", true);
			return false;
		}
		if (_upgradeSourceCardsCount - _account.HowManyCardsUsed(sourceCard1.GetCard().id) < 2) {
			LobbyUI.ShowPopup("popup_upgrade_cards_used", true);
			return false;
		}

		return true;
	}

	private bool CheckCanDisassemble() {
		// Clicks not yet taken off sourceCard are subtracted, so fast repeated clicks cannot go
		// past the available copies.
		if (sourceCard.cardsNum - _disassembleCardsPending == 0) {
			LobbyUI.ShowPopup("popup_disassemble_no_cards", true);
			return false;
		}
		if (sourceCard.cardsNum - _disassembleCardsPending - _account.HowManyCardsUsed(sourceCard.GetCard().id) < 1) {
			LobbyUI.ShowPopup("popup_disassemble_cards_used", true);
			return false;
		}
		return true;
	}

	public void OnUpgradeClick() {
		if (!CheckCanUpgrade()) {
			return;
		}

		// The panel animation plays the upgrade, and the coroutine restores the slots and the
		// stack once the animation stops.
		upgradeEffect.SetActive(true);
		upgradePanel.GetComponent<Animation>().enabled = true;
		upgradePanel.GetComponent<Animation>().Play();
		StartCoroutine(WaitAnimationFinish(upgradePanel.GetComponent<Animation>()));
	}

	public IEnumerator WaitAnimationFinish(Animation animation)	{
		// Checks once per frame until the animation stops playing.
		while (animation.isPlaying){
            yield return null;
        }
		// The stack gives two more copies to the slots, or drops to 0 when it has fewer than
		// three. Example: a stack of 3 becomes 1, and a stack of 2 becomes 0 and is hidden.
		sourceCards.SetCardsNum(sourceCards.cardsNum < 3 ? 0 : sourceCards.cardsNum - 2);
		sourceCards.gameObject.SetActive(sourceCards.cardsNum > 0);
		UpdateCardsLimit(sourceCards);
		UIUtils.SetActive(sourceCard1.gameObject, true, false);
		UIUtils.SetActive(sourceCard2.gameObject, true, false);
	}

	public void OnHideUpgradeSourceCards() {
		// The upgrade is counted here: two source copies leave and the greater card's count rises
		// by one. ClosePanel later turns the total drop into account changes.
		_upgradeSourceCardsCount -= 2;
		resultCard.IncreaseCardsNum();
		SpawnEffect(numbersIncreaseEffect, resultCard.cardsNumLabel.transform);

		UIUtils.SetActive(sourceCard1.gameObject, false, false);
		UIUtils.SetActive(sourceCard2.gameObject, false, false);
		sourceCard1.gameObject.SetActive(false);
		sourceCard2.gameObject.SetActive(false);
	}

	public void OnDisassembleClick() {
		if (!CheckCanDisassemble()) {
			return;
		}

		// Each click raises both pending counters; DisassembleDecreaseCardsCount and
		// DisassembleShowRewardFlash lower them by one each.
		undoButton.SetEnabled(true);
		GameObject effect = SpawnEffect(disassembleEffectPrefab, disassemblePanel.transform);
		effect.GetComponent<MessageSender>().target = gameObject;
		_disassembleCardsPending++;
		_disassembleCashPending++;
		// Undo stays blocked until every pending reward is credited.
		SetUndoBlocked(true);
	}

	public void OnUndoClick() {
		// Reverses one finished disassemble: one copy goes back to sourceCard and one copy's
		// reward is charged back. Undo is disabled again once sourceCard is back at the count the
		// panel opened with.
		CardData card = sourceCard.GetCard();
		sourceCard.IncreaseCardsNum();
		UpdateCardsLimit(sourceCard);
		_account.ChargeCash(OperationsCalculator.GetDisassembleReward(card.id, 1));
		SpawnEffect(numbersIncreaseEffect, sourceCard.cardsNumLabel.transform);
		if (sourceCard.cardsNum == _selectedCard.cardsNum) {
			undoButton.SetEnabled(false);
		}
	}

	public void DisassembleDecreaseCardsCount() {
		// забрать карточку
		sourceCard.DecreaseCardsNum();
		UpdateCardsLimit(sourceCard);
		// костыло-поплыло
		UIUtils.PlayTweens(ghostCard, true, true, true);
		// This click's card step is done, so ClosePanel no longer adds it on its own.
		_disassembleCardsPending--;
	}

	public void DisassembleShowRewardFlash() {
		// Credits one copy's reward now; when the last pending reward is credited, undo is
		// unblocked.
		_account.AddCash(OperationsCalculator.GetDisassembleReward(sourceCard.GetCard().id, 1));
		_disassembleCashPending--;
		if (_disassembleCashPending == 0) {
			SetUndoBlocked(false);
		}
		UpdateCardsLimit(sourceCard);
	}

	private void SetUndoBlocked(bool isBlocked) {
		// Acts on the collider only, separately from undoButton.SetEnabled.
		undoButton.colliderToResize.enabled = !isBlocked;
	}

	private GameObject SpawnEffect(GameObject effectPrefab, Transform parent) {
		GameObject effect = (GameObject)Instantiate(effectPrefab);
		// Tracked so that ClosePanel can destroy it.
		_createdEffects.Add(effect);
		Utils.ParentTo(effect, parent);
		return effect;
	}

	private void SetCardDepleted(CardUI card, bool isDepleted) {
		card.SetDepleted(isDepleted);
	}

	private void ResetScrollView(UIScrollView scrollView) {
		if (scrollView != null) {
			scrollView.ResetPosition();
		}
	}

	private void OnCashChanged() {
		// Only the disassemble panel uses partsLabel, so other modes ignore cash changes; here the
		// flag is true, unlike the call in OnCardClick.
		if (_isDisassembleMode) {
			Debug.Log("CardsScreen: OnCashChanged");
			UIUtils.UpdateCashLabel(partsLabel, OperationsCalculator.GetParts(_account.cash), true);
		}
	}

	private CardLevelsContainerData FindContainer(int cardId) {
		// Can return null when no container holds the id, which OnCardClick checks for.
		return cardsTable.GetCollection().FindContainerData(cardId);
	}

}

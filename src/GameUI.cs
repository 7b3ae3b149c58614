/*
 * Drives the in-battle HUD. Awake builds the six hand-card slots, the big-card preview and the
 * popups. Clicks on cards, equipment slots, targets and dialog buttons become GameLogic calls, and
 * the HUD redraws itself from the current Unit through ResetUnitUI. While card slides or the
 * ghost-card tween play, input is blocked by disabling the UICamera, and Update turns it back on
 * when they finish. _cardIndex and _equipmentSlotIndex mark the card in focus (-1 for none), and
 * the equip, reload and drop flags decide how the next card or slot click is read. It also runs
 * the PvP turn timer, a queue of character messages, the end-of-level dialogs and the used-card
 * animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using SelroVan.GameData;
using SelroVan.GameEvents;
using SelroVan.QuestEvents;
using static SelroVan.ServerUnit;

/// <summary>
/// Acts as the quest listener so that QuestChanged is called back whenever the quest state changes.
/// </summary>
public class GameUI : MonoBehaviour, QuestEventManager.IQuestListener
{
    /// <summary>
    /// Turn start time handed in from outside; StartTimer uses it once and then sets it back to 0,
    /// so 0 means "take the current time instead".
    /// </summary>
    public static long timerStartTime;
    public MessageBox messageBox;
    public ProgressDialogUI progressDialog;
    public PopupMessageUI popupMessage;
    public PopupRewardMessageUI popupRewardMessage;

    public GameObject unitControls;

    public GameObject bigCardContainer;
    /// <summary>
    /// One preview card, built in Awake. It shows whichever hand or equipment card is in focus,
    /// together with its action buttons.
    /// </summary>
    private CardUI _bigCardWithActions;
    public GameObject bigCardGhost;
    public GameObject bigCardMask;

    public GameObject currentUseCardContainer;
    public UILabel currentUseCardType;
    public GameObject currentUseCardPanel;
    public GameObject currentUseCardCancel;
    /// <summary>
    /// Copy of the card being played. It sits in the current-use panel, and the ghost card flies
    /// toward it.
    /// </summary>
    private CardUI _currentUseCard;

    public Transform cardsPanel;
    public Transform cardsComingFromPosition;

    public GameObject moveButton;
    public GameObject useButton;
    public GameObject equipButton;
    public GameObject reloadButton;
    public GameObject cancelButton;

    public GameObject endTurn;
    public GameObject dropCardsButton;

    public GameObject dropCardsConfirmDialog;
    public GameObject dropCardsHintDialog;
    public GameObject endTurnConfirmDialog;
    public GameObject equipConfirmDialog;
    public GameObject reloadHintDialog;
    public GameObject equipHintDialog;
    public GameObject menuDialog;

    public GameObject waitingOpponentAndTimerDialog;

    public Transform popupsRoot;
    public UILabel waitingOpponentAndTimerLabel;

    private UICamera _uiCamera;

    public EquipSlotUI[] equipSlots;
    public TargetSelectionUI[] targetsIcons;

    public CardUI cardPrefab;
    public SmallCardContainer smallCardContainerPrefab;

    public GameObject defeatDialog;
    public PopupFxUI popupDefeatFx;
    public GameObject reviveButton;
    public GameObject restartButton;
    public GameObject abandonButton;

    public GameObject victoryDialog;
    public PopupFxUI popupVictoryFx;
    public float victoryScreenShowDuration = 2.0f;

    public UISprite actionsLeft;
    public UISprite actionsTotal;
    public UILabel actionsLeftLabel;

    public GameObject endTurnButton;
    public GameObject endTurnNormal;
    public GameObject endTurnHighlight;

    public UILabel mainQuestLabel;
    public GameMessageUI gameMessage;

    public RageBarUI rageBar;
    public PopupFxUI popupRageFx;
    public PopupFxUI popupOverwatchFx;

    public PopupFxUI popupYourTurnFx;
    public PopupFxUI popupEnemyTurnFx;

    public VictoryChallengesScreenUI victoryChallengeScreen;

    public UsedCardsUI usedCardsUI;
    public UsedCardsUI enemyUsedCardsUI;

    public GameObject gameSpeedButton;
    public GameSpeed gameSpeedController;

    public MissionObjectivesUI missinObjectives;

    public GameObject settingsMenu;

    public GameObject smallMoveHint;

    public GameObject timerPanel;
    public UILabel timerLabel;

    public UILabel pvpPlayerName;
    public UILabel pvpPlayerEnemyName;

    /// <summary>
    /// Same time base as GameUtils.CurrentTime. Update computes the time left as pvpTurnTime minus
    /// the time elapsed since this value, so moving it forward adds time to the turn.
    /// </summary>
    private long _timerStart;
    private bool _isAfk;
    /// <summary>
    /// True while the low-time warning tween is playing on the timer label, so the tween is started
    /// or reset only once per crossing.
    /// </summary>
    private bool _isTimerTweenActivated;
    /// <summary>
    /// Set when StartTimer is called while the waiting/start-countdown dialog is visible; the
    /// countdown coroutine then calls StartTimer itself once it ends.
    /// </summary>
    private bool _needEnableTimer;

    /// <summary>
    /// Exactly six slots, created in Awake. Every index check and loop in this class relies on that
    /// count.
    /// </summary>
    private SmallCardContainer[] _cards;
    /// <summary>
    /// Index into _cards of the hand card in focus, or -1. SetBigCardVisible and
    /// SetCurrentUseCardVisible read -1 to mean that the focus is on an equipment slot instead.
    /// </summary>
    private int _cardIndex = -1;

    /// <summary>
    /// Equipment slot in focus, or -1. Only meaningful while _cardIndex is -1, or as the target
    /// slot during equip or reload.
    /// </summary>
    private int _equipmentSlotIndex = -1;

    private Unit _unit;

    private bool _isEquipState;
    private bool _isReloadEquip;
    private bool _isDropCardsState;

    /// <summary>
    /// Slot indices picked while in drop-cards mode. OnCardClick stops accepting picks at two and
    /// sends them to GameLogic.DropCards on confirm.
    /// </summary>
    private List<int> _selectedCards;

    /// <summary>
    /// Receiver for the target icon clicks, set by SetTargets.
    /// </summary>
    private UnitSelectLogic _targetsCallback;
    private bool _gameEnded;
    private bool _isVictory;

    private QuestEventManager _questManager;

    /// <summary>
    /// Messages waiting to be shown, oldest first; ShowGameMessages takes them from the front.
    /// </summary>
    private List<GameMessageEvent> _gameMessages;

    /// <summary>
    /// Set after input is locked for card slide animations. Update unlocks input and clears it once
    /// every slot reports its animation finished.
    /// </summary>
    private bool _waitEndCardsAnim;
    /// <summary>
    /// Set while the ghost card tween plays. Update then shows the current-use panel and unlocks
    /// input.
    /// </summary>
    private bool _isWaitingGhostCard;

    /// <summary>
    /// Passed to the message panel so that the first message of a burst can be shown differently.
    /// It is reset to true once the queue runs dry.
    /// </summary>
    private bool _isFirstGameMessage = true;

    private bool _pvpStartTimerWasActivated = false;
    /// <summary>
    /// Cached result of Utils.FindLastMission; -1 means it has not been looked up yet.
    /// </summary>
    private int _lastMissionId = -1;

    /// <summary>
    /// Team whose turn popup played last. A repeat for the same team is skipped, so a turn popup
    /// appears only when the team changes.
    /// </summary>
    private int _lastTeamPopupFx = -1;

    public void Awake()
    {
        _uiCamera = (UICamera)FindObjectOfType(typeof(UICamera));

        // The preview card is rotatable, unlike the hand copies set up below.
        _bigCardWithActions = (CardUI)Instantiate(cardPrefab);
        _bigCardWithActions.transform.parent = bigCardContainer.transform;
        _bigCardWithActions.transform.localPosition = Vector3.zero;
        _bigCardWithActions.transform.localScale = Vector3.one;
        _bigCardWithActions.SetCanRotate(true);

        // Slots are spaced 280 units apart, starting at 140, so their local x values run 140, 420,
        // 700, 980, 1260, 1540.
        _cards = new SmallCardContainer[6];
        for (int i = 0; i < 6; i++)
		{
			_cards[i] = (SmallCardContainer)Instantiate(smallCardContainerPrefab);
		    _cards[i].gameUI = this;
		    Transform trans = _cards[i].transform;
		    trans.parent = cardsPanel;
		    trans.localScale = Vector3.one;
		    trans.localPosition = new Vector3(140 + 280 * i, 0, 0);

            // Each slot gets its own CardUI instance under its cardHolder. Hand copies use the big
            // header, never show rage fire here and have description hints disabled.
            _cards[i].card = (CardUI)Instantiate(cardPrefab);
		    Transform cardTrans = _cards[i].card.transform;
		    cardTrans.parent = _cards[i].cardHolder;
		    cardTrans.localPosition = Vector3.zero;
		    cardTrans.localScale = Vector3.one;
		    _cards[i].card.SetUseBigHeader(true);
            _cards[i].card.SetRageFireVisible(false);
            _cards[i].card.DisableDescriptionHints(true);
        }

        _selectedCards = new List<int>();

        _currentUseCard = (CardUI)Instantiate(cardPrefab);
        Utils.ParentTo(_currentUseCard.gameObject, currentUseCardContainer.transform);

        _gameMessages = new List<GameMessageEvent>();

        victoryDialog.transform.FindChild("OkButton").gameObject.SetActive(false);
        victoryDialog.transform.FindChild("RestartButton").gameObject.SetActive(false);

        // Abandon only exists outside PvP when the game was entered from the lobby. Restart and
        // Revive are hidden in PvP, and Revive is also hidden in the tutorial.
        abandonButton.SetActive(ServerRequest.isPlayingFromLobby && !IsPvp());
        restartButton.SetActive(!IsPvp());
        SetReviveButtonVisible(!ServerRequest.isTutorial && !IsPvp());

        GameObject lobbyButton = menuDialog.transform.FindChild("ButtonLobby").gameObject;
        GameButtonUI gameButtonLobby = lobbyButton.GetComponent<GameButtonUI>();
        // The menu's lobby button is greyed out through GameButtonUI when that component is
        // present; otherwise the whole object is hidden.
        if (gameButtonLobby != null)
        {
            gameButtonLobby.SetEnabled(ServerRequest.isPlayingFromLobby);
        }
        else
        {
            lobbyButton.SetActive(ServerRequest.isPlayingFromLobby);
        }

        if (IsPvp())
        {
            GameObject restartButton = menuDialog.transform.FindChild("ButtonRestart").gameObject;
            GameButtonUI gameButtonRestart = restartButton.GetComponent<GameButtonUI>();
            Debug.Log("Restart " + (restartButton != null) + " gameButtonRestart " + (gameButtonRestart != null));
            if (gameButtonRestart != null)
            {
                gameButtonRestart.SetEnabled(false);
            }
        }

        //Popups.
        messageBox = Utils.InstatiateAndParent(messageBox, popupsRoot, false);
        MessageBox.SetInstance(messageBox);

        progressDialog = Utils.InstatiateAndParent(progressDialog, popupsRoot, false);
        ProgressDialogUI.SetInstance(progressDialog);

        popupMessage = Utils.InstatiateAndParent(popupMessage, popupsRoot, false);

        popupRewardMessage = Utils.InstatiateAndParent(popupRewardMessage, popupsRoot, false);

        // These four popups are optional. A null prefab stays null, and the ShowPopup methods
        // below then fall back to calling the callback at once or to doing nothing.
        if (popupRageFx != null)
        {
            popupRageFx = Utils.InstatiateAndParent(popupRageFx, popupsRoot, false);
        }

        if (popupOverwatchFx != null)
        {
            popupOverwatchFx = Utils.InstatiateAndParent(popupOverwatchFx, popupsRoot, false);
        }

        if (popupYourTurnFx != null)
        {
            popupYourTurnFx = Utils.InstatiateAndParent(popupYourTurnFx, popupsRoot, false);
        }

        if (popupEnemyTurnFx != null)
        {
            popupEnemyTurnFx = Utils.InstatiateAndParent(popupEnemyTurnFx, popupsRoot, false);
        }

        // The victory and defeat effects are parented under their own dialogs rather than under
        // popupsRoot.
        popupVictoryFx = Utils.InstatiateAndParent(popupVictoryFx, victoryDialog.transform, true);
        popupDefeatFx = Utils.InstatiateAndParent(popupDefeatFx, defeatDialog.transform, true);
    }

    public void Start()
    {
        // Registers as listener and pulls the quest text at once, so the label is filled before
        // the first quest change arrives.
        _questManager = GameLogic.Instance().GetLevel().questEventManager;
        _questManager.SetListener(this);
        QuestChanged();

        // Works out where the ghost card tween ends. The ghost is placed at the world position of
        // the current-use card, that local position is stored as the tween target, and the ghost
        // goes back to zero. This needs _currentUseCard, which Awake creates, to already be in
        // place.
        TweenPosition tween = bigCardGhost.GetComponent<TweenPosition>();
        if (tween != null)
        {
            bigCardGhost.transform.position = _currentUseCard.transform.position;
            tween.to = bigCardGhost.transform.localPosition;
            bigCardGhost.transform.localPosition = Vector3.zero;
        }

        currentUseCardPanel.SetActive(false);

        if (IsPvp() && ServerRequest.account != null && ServerRequest.opponentData != null)
        {
            pvpPlayerName.text = ServerRequest.account.name;
            pvpPlayerEnemyName.text = ServerRequest.opponentData.name;
        }

        UIUtils.SetActive(pvpPlayerName.gameObject, IsPvp());
        UIUtils.SetActive(pvpPlayerEnemyName.gameObject, IsPvp());

        HardwareButtonController.Instance().Reset();
    }

    public void Update()
    {
        // Both checks must pass: input is still locked (camera disabled) and every slot has
        // finished sliding. Only then is input given back.
        if (_waitEndCardsAnim && !_uiCamera.enabled && IsCardAnimationEnd())
        {
            SetLockInput(false);
            _waitEndCardsAnim = false;
        }

        // The ghost card has arrived. The real current-use panel replaces it, and its text is
        // refreshed now that it is visible.
        if (_isWaitingGhostCard && !UIUtils.IsTweensPlay(bigCardGhost))
        {
            _isWaitingGhostCard = false;
            SetLockInput(false);
            UIUtils.SetActive(currentUseCardPanel, true);
            _currentUseCard.UpdateText();
        }

        if (timerPanel.activeSelf)
        {
            // Time left is clamped at zero for display. For example, with a turn time of 90, the
            // warning tween starts once time left drops below 30 and is reset when it rises above
            // 30, for instance after UnitRecievedActionPoints moves the start time.
            long timeLeft = GameParameters.pvpTurnTime - (GameUtils.CurrentTime() - _timerStart);
            if (timeLeft < 0)
            {
                timeLeft = 0;
            }
            timerLabel.text = UIUtils.CreateTimeLabel(timeLeft);

            int timeCriticalPersent = GameParameters.pvpTurnTime / 3;
            if (!_isTimerTweenActivated && timeLeft < timeCriticalPersent)
            {
                _isTimerTweenActivated = true;
                UIUtils.PlayTweens(timerLabel.gameObject, true);
            }

            if (_isTimerTweenActivated && timeLeft > timeCriticalPersent)
            {
                _isTimerTweenActivated = false;
                UIUtils.ResetTweens(timerLabel.gameObject);
            }
        }
    }

    /// <summary>
    /// Input is locked by disabling the UICamera as a whole. If no camera was found in Awake, the
    /// call has no effect.
    /// </summary>
    public void SetLockInput(bool lockInput)
    {
        if (_uiCamera == null)
        {
            return;
        }

        _uiCamera.enabled = !lockInput;
    }

    /// <summary>
    /// A null unit is ignored, so the previous unit and its UI stay in place.
    /// </summary>
    public void SetUnit(Unit unit)
    {
        if (unit == null)
        {
            return;
        }

        _unit = unit;

        UIUtils.SetActive(endTurn, true);
        UIUtils.SetActive(endTurnNormal, true);
        UIUtils.SetActive(endTurnHighlight, false);

        SetBigCardVisible(false);
    }

    /// <summary>
    /// Clears the equip and reload modes and stops the focused slot's animation. After the level
    /// has ended, nothing else is redrawn.
    /// </summary>
    public void LogicEnded()
    {
        _isEquipState = false;
        _isReloadEquip = false;
        if (_cardIndex != -1)
        {
            _cards[_cardIndex].ResetAnim();
        }

        if (_gameEnded)
        {
            return;
        }

        ResetUnitUI();
        UIUtils.SetActive(endTurn, true);
    }

    /// <summary>
    /// Plays a slide for the cards to the right of the removed one. Each slot animates from the
    /// next slot's position to its own. For example, removing index 1 with four cards left slides
    /// slots 1, 2 and 3 in from the positions of slots 2, 3 and 4. Input stays locked until Update
    /// sees the slides end.
    /// </summary>
    public void CardRemoved(int cardIndex)
    {
        if (cardIndex < 0 || cardIndex >= 6)
        {
            return;
        }

        for (int i = cardIndex; i < _unit.GetHand().Count && i + 1 < _cards.Length; i++)
        {
            _cards[i].StartMoveAnimation(_cards[i + 1].transform.localPosition, _cards[i].transform.localPosition);
        }

        SetLockInput(true);
        _waitEndCardsAnim = true;
    }

    /// <summary>
    /// offsets[i] counts the removed indices at or before slot i, up to the current hand size. Slot
    /// i then slides in from slot i + offsets[i]. For example, dropping indices 1 and 3 with four
    /// cards left gives offsets [0,1,1,2].
    /// </summary>
    private void CardsRemoved(int[] cards)
    {
        int[] offsets = new int[6 - cards.Length];
        foreach (int card in cards)
        {
            for (int i = card; i < _unit.GetHand().Count; i++)
            {
                offsets[i]++;
            }
        }

        for (int i = 0; i < _unit.GetHand().Count; i++)
        {
            if (offsets[i] == 0)
            {
                continue;
            }

            _cards[i].StartMoveAnimation(_cards[i + offsets[i]].transform.localPosition, _cards[i].transform.localPosition);
        }

        SetLockInput(true);
        _waitEndCardsAnim = true;
    }

    /// <summary>
    /// New cards are at the end of the hand. Each of the last cardsCount slots slides in
    /// horizontally from cardsComingFromPosition to its own place.
    /// </summary>
    public void CardsAdded(int cardsCount)
    {
        //Do not animate if we're not seeing the controls.
        if (!unitControls.activeSelf)
        {
            return;
        }

        int cardIndex = _unit.GetHand().Count - 1;
        for (int i = 0; i < cardsCount; i++)
        {
            Vector3 finalPos = _cards[cardIndex - i].transform.localPosition;
            Vector3 startPos = new Vector3(cardsComingFromPosition.localPosition.x, finalPos.y, finalPos.z);
            _cards[cardIndex - i].StartMoveAnimation(startPos, finalPos);
        }
        SetLockInput(true);
        _waitEndCardsAnim = true;
    }

    /// <summary>
    /// Redraws every control from the unit's current state and clears the focus. Slots are filled
    /// in hand order; once the hand runs out, every remaining slot is hidden, so a hand of four
    /// shows slots 0-3 and hides 4 and 5.
    /// </summary>
    public void ResetUnitUI()
    {
        if (_unit == null)
        {
            return;
        }

        _cardIndex = -1;
        _equipmentSlotIndex = -1;

        var hand = _unit.GetHand();
        var handEnumerator = hand.GetEnumerator();
        bool isHandEmpty = false;
        for (int i = 0; i < _cards.Length; i++)
        {
            var cardSlot = _cards[i];
            var card = cardSlot.card;
            if (!isHandEmpty && handEnumerator.MoveNext())
            {
                cardSlot.SetEnabled(true);
                cardSlot.SetVisible(true);
                card.SetCard(handEnumerator.Current);
                card.SetDimmed(false);
                card.SetRageFireVisible(CardNeedRageFire(card.GetCard()));
            }
            else
            {
                isHandEmpty = true;
                cardSlot.SetVisible(false);
            }
        }

        for (int i = 0; i < equipSlots.Length; i++)
        {
            var slot = equipSlots[i];
            slot.UpdateEquip(_unit);
            // Rage fire on an equipment slot also needs that slot's ammo; see CardNeedRageFire.
            slot.SetRageFireVisible(CardNeedRageFire(_unit.GetCardFromEquipment(slot.index), true, slot.index));
        }

        // The "left / total" label is hidden when no actions remain, and the End Turn highlight is
        // switched on further down.
        if (_unit.GetActionsLeft() != 0)
        {
            UIUtils.SetActive(actionsLeftLabel.gameObject, true);
            actionsLeftLabel.text = _unit.GetActionsLeft() + " / " + _unit.GetActionsCount();
        }
        else
        {
            UIUtils.SetActive(actionsLeftLabel.gameObject, false);
        }

        UIUtils.SetActive(dropCardsButton, _unit.CanDropCards());

        for (int i = 0; i < targetsIcons.Length; i++)
        {
            targetsIcons[i].SetTarget(null);
        }

        if (_unit.GetActionsLeft() == 0)
        {
            UIUtils.SetActive(endTurnHighlight, true);
        }
        SetRageProgressVisible(true);

        SetCurrentUseCardVisible(false, 0);

        UpdateMoveHint(true);
    }

    /// <summary>
    /// Returns whether the controls were visible before the call. Showing them locks input and
    /// marks a wait for card animations, which Update clears. The speed button is shown only while
    /// the controls are hidden and the caller has not asked to hide it; in PvP it is always hidden.
    /// Whenever it is hidden, speed is lowered through DecreaseSpeed.
    /// </summary>
    public bool SetControlsVisible(bool isVisible, bool hideGameSpeedButton=false)
    {
        if (IsPvp())
        {
            hideGameSpeedButton = true;
        }
        bool result = unitControls.gameObject.activeSelf;
        UIUtils.SetActive(unitControls, isVisible);
        if (isVisible)
        {
            enabled = true;

            SetLockInput(true);
            ResetUnitUI();
            _waitEndCardsAnim = true;
        }

        bool speedControlsVisible = !isVisible && !hideGameSpeedButton;
        if (!speedControlsVisible && gameSpeedController != null)
        {
            gameSpeedController.DecreaseSpeed();
        }
        UIUtils.SetActive(gameSpeedButton, speedControlsVisible);

        SetRageProgressVisible(isVisible);

        return result;
    }

    public bool IsUnitControlsVisible()
    {
        return (unitControls != null) && unitControls.activeInHierarchy;
    }

    public void SetRageProgressVisible(bool visible)
    {
        if (rageBar == null)
        {
            return;
        }

        // The rage bar is refreshed through GameLogic only for the main hero. For other units a
        // visible request does nothing, while a hidden request always hides the bar.
        if (visible)
        {
            if (_unit != null && _unit.IsMainHero())
            {
                GameLogic.Instance().UpdateRageProgress(_unit);
            }
        }
        else
        {
            rageBar.Hide();
        }
    }

    public void SetRageProgress(float ragePercent)
    {
        if (rageBar == null)
        {
            return;
        }

        rageBar.SetRageProgress(ragePercent);
        // The bar is shown with a flag that is true while the unit controls are hidden.
        rageBar.Show(!unitControls.activeSelf);
    }

    #region Callbacks

    /// <summary>
    /// A click during running logic or equip mode first cancels that logic. In drop mode a click
    /// toggles the card's selection. Otherwise a click on the focused card closes the preview, and
    /// a click on another card hides that slot, puts the old one back and opens the preview.
    /// </summary>
    public void OnCardClick(SmallCardContainer cardButton)
    {
        //LogicProcessor is working (ui lock), cancel current logic.
        if (NeedCancelLogic())
        {
            OnCancelLogicClick();
        }

        int oldCardIndex = _cardIndex;
        _cardIndex = Array.IndexOf(_cards, cardButton);

        if (_isDropCardsState)
        {
            // Unpicking a card re-enables every slot and goes back from the confirm dialog to the
            // hint dialog.
            if (_selectedCards.Contains(_cardIndex))
            {
                _selectedCards.Remove(_cardIndex);
                _cards[_cardIndex].card.SetDimmed(false);
                foreach (var card in _cards)
                {
                    card.SetEnabled(true);
                }
                UIUtils.SetActive(dropCardsHintDialog, true);
                UIUtils.SetActive(dropCardsConfirmDialog, false);
            }
            else
            {
                _selectedCards.Add(_cardIndex);
                _cards[_cardIndex].card.SetDimmed(true);
            }

            // At two picks, every other slot is disabled and the confirm dialog appears, so no
            // more than two can be picked.
            if (_selectedCards.Count == 2)
            {
                for (int i = 0; i < _cards.Length; i++)
                {
                    if (_selectedCards.Contains(i))
                    {
                        continue;
                    }
                    _cards[i].SetEnabled(false);
                }
                UIUtils.SetActive(dropCardsHintDialog, false);
                UIUtils.SetActive(dropCardsConfirmDialog, true);
            }
            return;
        }

        // A hand card now has focus, so the equipment focus is cleared. SetBigCardVisible reads
        // the hand card because _cardIndex is not -1.
        _equipmentSlotIndex = -1;
        if (oldCardIndex == _cardIndex)
        {
            OnCancelCardClick();
            return;
        }

        _cards[_cardIndex].Hide();
        if (oldCardIndex != -1)
        {
            _cards[oldCardIndex].Show();
        }
        SetBigCardVisible(true, true);

        HardwareButtonController.Instance().Subscribe(OnCancelCardClick);
    }

    public void OnMoveClick()
    {
        OnUseCard(true);
    }

    /// <summary>
    /// Only Use registers the hardware-button cancel. Move goes through OnUseCard the same way but
    /// without that subscription.
    /// </summary>
    public void OnUseClick()
    {
        OnUseCard(false);
        HardwareButtonController.Instance().Subscribe(OnCancelLogicClick);
    }

    /// <summary>
    /// Enters equip mode: the chosen card leaves the preview for the current-use panel, and every
    /// equipment slot is highlighted. The next slot click is then handled by the equip branch of
    /// OnEquipSlotClick.
    /// </summary>
    public void OnEquipClick()
    {
        _isEquipState = true;
        SetBigCardVisible(false);
        SetCurrentUseCardVisible(true, 2); // Equip.
        _cards[_cardIndex].SetEnabled(false);
        UIUtils.SetActive(endTurn, false);
        UIUtils.SetActive(dropCardsButton, false);

        for (int i = 0; i < equipSlots.Length; i++)
        {
            equipSlots[i].SetHighlight(true);
        }

        UIUtils.SetActive(equipHintDialog, true);

        HardwareButtonController.Instance().Subscribe(OnCancelLogicClick);
    }

    /// <summary>
    /// Reload is a kind of equip mode. Slots that cannot take this card are disabled and the rest
    /// are highlighted.
    /// </summary>
    public void OnReloadClick()
    {
        _isEquipState = true;
        _isReloadEquip = true;
        SetBigCardVisible(false);
        SetCurrentUseCardVisible(true, 3); // Reload.
        UIUtils.SetActive(endTurn, false);
        UIUtils.SetActive(dropCardsButton, false);
        _cards[_cardIndex].SetEnabled(false);
        SelroVan.GameData.CardData card = _unit.GetCardFromHand(_cardIndex);

        for (int i = 0; i < equipSlots.Length; i++)
        {
            if (!_unit.CanReload(card, i))
            {
                equipSlots[i].SetEnabled(false);
            }
            else
            {
                equipSlots[i].SetHighlight(true);
            }
        }

        UIUtils.SetActive(reloadHintDialog, true);
        HardwareButtonController.Instance().Subscribe(OnCancelLogicClick);
    }

    public void OnMenuClick()
    {
        UIUtils.SetActive(menuDialog, true);
        UIUtils.PlayTweens(menuDialog, true, true, true);
        HardwareButtonController.Instance().Subscribe(menuDialog);
    }

    public void OnRotateClick()
    {
        if (GameLogic.Instance().GetCameraMovement() != null)
        {
            GameLogic.Instance().GetCameraMovement().Rotate(90, true, false);
        }
    }

    /// <summary>
    /// In drop mode this only leaves that mode. Otherwise the UI is reset only if GameLogic reports
    /// that it cancelled something or an equip/reload was pending, so a cancel with nothing to undo
    /// changes nothing.
    /// </summary>
    public void OnCancelLogicClick()
    {
        HardwareButtonController.Instance().Unsubscribe(OnCancelLogicClick);
        if (_isDropCardsState)
        {
            EndThrowCards();
            UIUtils.SetActive(endTurn, true);
            return;
        }

        if (GameLogic.Instance().CancelCurrentLogic() || _isEquipState)
        {
            UIUtils.SetActive(endTurn, true);
            if (_cardIndex != -1)
            {
                _cards[_cardIndex].Show();
            }
            _isEquipState = false;
            _isReloadEquip = false;
            // The drop button comes back only when the unit has not used any cards.
            UIUtils.SetActive(dropCardsButton, !_unit.HasUsedCards());
            UIUtils.SetActive(reloadHintDialog, false);
            UIUtils.SetActive(equipHintDialog, false);
            UIUtils.SetActive(equipConfirmDialog, false);
            SetCurrentUseCardVisible(false, 0);
            ResetUnitUI();
        }
    }

    /// <summary>
    /// Closes the preview without acting: the focused slot is shown again, and the full redraw
    /// clears both focus indices.
    /// </summary>
    private void OnCancelCardClick()
    {
        HardwareButtonController.Instance().Unsubscribe(OnCancelCardClick);

        _equipmentSlotIndex = -1;
        if (_cardIndex != -1)
        {
            _cards[_cardIndex].Show();
        }
        SetBigCardVisible(false, true);
        ResetUnitUI();
    }

    public void OnEndTurnClick()
    {
        // While actions remain, the turn is not passed at once. The confirm dialog appears, and
        // OnEndTurnConfirmClick passes it.
        if (_unit.GetActionsLeft() > 0)
        {
            //Show confirmation.
            UIUtils.SetActive(endTurnConfirmDialog, true);
            HardwareButtonController.Instance().Subscribe(OnEndTurnCancelClick);
            return;
        }

        GameLogic.Instance().PassTurn();
    }

    public void OnEndTurnConfirmClick()
    {
        HardwareButtonController.Instance().Unsubscribe(OnEndTurnCancelClick);
        UIUtils.SetActive(endTurnConfirmDialog, false);
        // The timer is stopped on a confirmed pass. A pass with no actions left, in
        // OnEndTurnClick, leaves the timer panel as it is.
        timerPanel.SetActive(false);
        GameLogic.Instance().PassTurn();
    }

    public void OnEndTurnCancelClick()
    {
        HardwareButtonController.Instance().Unsubscribe(OnEndTurnCancelClick);
        UIUtils.SetActive(endTurnConfirmDialog, false);
    }

    /// <summary>
    /// The same button enters drop mode and confirms it. On the second press the picked indices go
    /// to GameLogic, the mode is cleared, and the remaining cards slide into place.
    /// </summary>
    public void OnDropCardsClick()
    {
        if (_isDropCardsState)
        {
            int[] throwCards = _selectedCards.ToArray();
            GameLogic.Instance().DropCards(throwCards);
            EndThrowCards();
            CardsRemoved(throwCards);
            return;
        }

        _isDropCardsState = true;
        Log.Debug("dropCardsHintDialog activated");
        UIUtils.SetActive(dropCardsHintDialog, true);
        UIUtils.SetActive(dropCardsButton, false);
        UIUtils.SetActive(endTurn, false);
        // Equipment slots are disabled so that, in drop mode, only hand cards can be clicked.
        foreach (var slot in equipSlots)
        {
            slot.SetEnabled(false);
        }

        HardwareButtonController.Instance().Subscribe(OnCancelLogicClick);
    }

    private void EndThrowCards()
    {
        HardwareButtonController.Instance().Unsubscribe(OnCancelLogicClick);
        UIUtils.SetActive(dropCardsHintDialog, false);
        UIUtils.SetActive(dropCardsConfirmDialog, false);
        _selectedCards.Clear();
        _isDropCardsState = false;
        ResetUnitUI();
    }

    /// <summary>
    /// In equip or reload mode the clicked slot is the target. Otherwise the click focuses the card
    /// equipped there. Running logic is cancelled first only outside those modes, so a pending
    /// equip is not lost.
    /// </summary>
    private void OnEquipSlotClick(GameObject obj)
    {
        //LogicProcessor is working (ui lock), cancel current logic.
        if (NeedCancelLogic() && !_isEquipState && !_isReloadEquip)
        {
            OnCancelLogicClick();
        }

        var slot = obj.GetComponent<EquipSlotUI>();
        _equipmentSlotIndex = slot.index;

        if (_isEquipState)
        {
            // A plain equip that would displace equipped cards needs confirming first;
            // OnEquipConfirmClick then sends the same equip. Reloads skip this check.
            if (!_isReloadEquip && _unit.NeedRemoveEquippedCardsToEquip(_unit.GetHand()[_cardIndex], _equipmentSlotIndex))
            {
                UIUtils.SetActive(equipConfirmDialog, true);
                UIUtils.SetActive(equipHintDialog, false);
                return;
            }

            UIUtils.SetActive(reloadHintDialog, false);
            UIUtils.SetActive(equipHintDialog, false);
            GameLogic.Instance().EquipCard(_cardIndex, _equipmentSlotIndex, _isReloadEquip);
        }
        else
        {
            //Select card on equip slot.
            SelroVan.GameData.CardData card = _unit.GetCardFromEquipment(_equipmentSlotIndex);
            // Only active equipment with a card can be focused. An empty slot, or a card that is
            // not active equipment, clears the slot focus and does nothing.
            if (card == null || !card.IsActiveEquip())
            {
                //Empty slot or isActionEquip card.
                _equipmentSlotIndex = -1;
                return;
            }

            if (_cardIndex != -1)
            {
                _cards[_cardIndex].Show();
            }

            // Setting _cardIndex to -1 switches SetBigCardVisible to equipment mode for this slot.
            _cardIndex = -1;

            equipSlots[_equipmentSlotIndex].SetHighlight(true);
            SetBigCardVisible(true, true);

            HardwareButtonController.Instance().Subscribe(OnCancelCardClick);
        }
    }

    public void OnEquipConfirmClick()
    {
        HardwareButtonController.Instance().Unsubscribe(OnCancelCardClick);
        UIUtils.SetActive(equipConfirmDialog, false);
        // Always sent as a plain equip, because the confirm dialog only appears for non-reload
        // equips.
        GameLogic.Instance().EquipCard(_cardIndex, _equipmentSlotIndex, false);
    }

    public void OnEquipCancelClick()
    {
        HardwareButtonController.Instance().Unsubscribe(OnCancelCardClick);
        UIUtils.SetActive(equipConfirmDialog, false);
        UIUtils.SetActive(equipHintDialog, true);
    }

    /// <summary>
    /// Shows or hides the preview. When shown, it loads the card in focus (from equipment when
    /// _cardIndex is -1) and decides which action buttons appear. The drop button is the opposite
    /// of the preview's visibility, and the move hint is updated only when withAnim is true.
    /// </summary>
    private void SetBigCardVisible(bool visible, bool withAnim=false)
    {
        UIUtils.SetActive(bigCardMask, visible);
        UIUtils.SetActive(bigCardContainer, visible);
        _bigCardWithActions.ResetRotation(!visible && withAnim);
        _bigCardWithActions.SetDescriptionHintsVisible(visible);
        if (!withAnim)
        {
            bigCardContainer.SetActive(false);
        }

        if (withAnim)
        {
            if (visible)
            {
                UIUtils.PlayTweens(bigCardContainer, true, true);
            }
        }

        if (withAnim)
        {
            UpdateMoveHint(!visible);
        }

        UIUtils.SetActive(dropCardsButton, !visible);

        if (!visible)
        {
            //No card to show.
            return;
        }

        bool isEquip = _cardIndex == -1;
        CardData card = isEquip ? _unit.GetCardFromEquipment(_equipmentSlotIndex) : _unit.GetCardFromHand(_cardIndex);
        _bigCardWithActions.SetCard(card);

        // For equipment, Use needs an active item with ammo in its slot. An empty slot instead
        // marks the card "no ammo", but only while the unit has actions. Equipment can never be
        // equipped, reloaded or used as a move from here.
        bool canUse = card.IsUse();
        bool needReload = false;
        if (isEquip)
        {
            canUse = card.IsActiveEquip() && _unit.GetEquipment()[_equipmentSlotIndex].HasAmmo();
            needReload = !_unit.GetEquipment()[_equipmentSlotIndex].HasAmmo();
        }
        bool canEquip = !isEquip && card.IsEquip();
        bool canReload = false;
        // Reload is offered if at least one equipment slot accepts this hand card.
        if (!isEquip)
        {
            for (int i = 0; i < _unit.GetEquipment().Length; i++)
            {
                if (_unit.CanReload(card, i))
                {
                    canReload = true;
                    break;
                }
            }
        }
        // With no actions left every button is hidden and the card is marked as having no actions,
        // although the preview itself still shows.
        bool hasActions = _unit.GetActionsLeft() > 0;

        _bigCardWithActions.SetNoActions(!hasActions);
        _bigCardWithActions.SetNoAmmo(needReload && hasActions);
        UIUtils.SetActive(useButton, hasActions && canUse);
        UIUtils.SetActive(equipButton, hasActions && canEquip);
        UIUtils.SetActive(reloadButton, hasActions && canReload);
        UIUtils.SetActive(moveButton, hasActions && !isEquip && card.CanBeUsedAsMove());
        UIUtils.PlayTweens(useButton, true, true, true);
        UIUtils.PlayTweens(equipButton, true, true, true);
        UIUtils.PlayTweens(moveButton, true, true, true);
        UIUtils.PlayTweens(reloadButton, true, true, true);

        for (int i = 0; i < equipSlots.Length; i++)
        {
            // Only the focused slot keeps its highlight, which clears the highlights set by
            // OnEquipClick or OnReloadClick.
            equipSlots[i].SetHighlight(i == _equipmentSlotIndex);
        }
    }

    // 0 - Move, 1 - Use, 2 - Equip, 3 - Reload
    private void SetCurrentUseCardVisible(bool visible, int useType = 0)
    {
        if (_currentUseCard == null || currentUseCardPanel == null)
        {
            return;
        }
        // Showing starts the ghost card tween and locks input; Update shows the panel itself once
        // the tween stops. Hiding takes the panel down at once.
        UIUtils.SetActive(bigCardGhost, visible);
        UpdateMoveHint(!visible);

        if (!visible)
        {
            UIUtils.SetActive(currentUseCardPanel, false);
            return;
        }

        bool isEquip = _cardIndex == -1;
        CardData card = isEquip ? _unit.GetCardFromEquipment(_equipmentSlotIndex) : _unit.GetCardFromHand(_cardIndex);
        _currentUseCard.SetCard(card);
        // useType picks the caption: 0 Move, 1 Use, 2 Equip, 3 Reload.
        LocalizationUtils.LocalizeLabel(currentUseCardType, useType);
        SetLockInput(true);
        _isWaitingGhostCard = true;
    }

    /// <summary>
    /// Plays the focused hand card, or else the focused equipment, and disables that slot. With
    /// nothing in focus it returns before changing any UI.
    /// </summary>
    private void OnUseCard(bool asMove)
    {
        if (_cardIndex != -1)
        {
            GameLogic.Instance().UseCard(_cardIndex, asMove);
            _cards[_cardIndex].SetEnabled(false);
        }
        else if (_equipmentSlotIndex != -1)
        {
            GameLogic.Instance().UseEquip(_equipmentSlotIndex);
            equipSlots[_equipmentSlotIndex].SetEnabled(false);
        }
        else
        {
            return;
        }

        HardwareButtonController.Instance().Unsubscribe(OnCancelLogicClick);
        HardwareButtonController.Instance().Unsubscribe(OnCancelCardClick);
        SetBigCardVisible(false);
        SetCurrentUseCardVisible(true, (asMove)? 0:1);
        UIUtils.SetActive(endTurn, false);
        UIUtils.SetActive(dropCardsButton, false);
    }

    /// <summary>
    /// Marks the level as ended. LogicEnded and ShowChallengeCompletePopupMessage read this flag
    /// and return early.
    /// </summary>
    public void ShowLevelEnd(bool victory)
    {
        _gameEnded = true;
        _isVictory = victory;
        SetControlsVisible(false, true);
        SetLockInput(false);
        SetMainObjectiveVisible(false);
        missinObjectives.Hide();
        // After a victory, the effect's end always opens the challenge screen. After a defeat this
        // happens only in PvP; otherwise the defeat dialog stays up for revive, restart or exit.
        if (victory)
        {
            popupVictoryFx.Show(OnEndShowVictoryScreen);
            UIUtils.PlayTweens(victoryDialog, true, true);
            UIUtils.SetActive(victoryDialog, true);
        }
        else
        {
            Action endAnimHandler = OnEndShowVictoryScreen;
            if (!IsPvp())
            {
                endAnimHandler = null;
            }
            popupDefeatFx.Show(endAnimHandler);
            UIUtils.SetActive(defeatDialog, true);
            UIGridCentered grid = defeatDialog.GetComponentInChildren<UIGridCentered>();
            if (grid != null)
            {
                grid.Reposition();
            }
        }
    }

    /// <summary>
    /// Undoes ShowLevelEnd, for example after a revive. The controls come back through GameLogic,
    /// not through SetControlsVisible here.
    /// </summary>
    public void HideLevelEnd()
    {
        _gameEnded = false;
        _isVictory = false;
        SetMainObjectiveVisible(true);
        GameLogic.Instance().SetUnitControlsVisible(true, false);
        UIUtils.SetActive(victoryDialog, false);
        UIUtils.SetActive(defeatDialog, false);
    }

    public void SetReviveButtonVisible(bool visible)
    {
        if (reviveButton == null)
        {
            return;
        }
        reviveButton.SetActive(visible);
        //Reposition buttons in grid.
        UIGridCentered grid = defeatDialog.GetComponentInChildren<UIGridCentered>();
        if (grid != null)
        {
            grid.Reposition();
        }
    }

    public void SetMenuDialogVisible(bool visible)
    {
        UIUtils.SetActive(menuDialog, visible);
    }

    public void SetObjectivesDialogVisible(bool visible)
    {
        if (missinObjectives != null)
        {
            if (visible)
            {
                OnObjectivesClick();
            }
            else
            {
                missinObjectives.Hide();
            }
        }
    }

    public void SetMainObjectiveVisible(bool visible)
    {
        if (mainQuestLabel != null)
        {
            // If the label sits inside a container other than this object, that container is
            // toggled so its background goes with it.
            if (mainQuestLabel.transform.parent != this.transform)
            {
                mainQuestLabel.transform.parent.gameObject.SetActive(visible);
            }
            else
            {
                mainQuestLabel.gameObject.SetActive(visible);
            }
        }
    }

    public void OnResumeClick()
    {
        UIUtils.SetActive(menuDialog, false);
    }

    /// <summary>
    /// Does nothing in PvP. After the level has ended it restarts at once; during play it asks for
    /// confirmation first.
    /// </summary>
    public void OnRestartClick()
    {
        if (IsPvp())
        {
            return;
        }

        if (_gameEnded)
        {
            ServerRequest.RestartGame();
            return;
        }

        MessageBox.ShowMessage("dialog_text_restart_mission", null, null, "button_ok", ServerRequest.RestartGame, "button_cancel", null);
    }

    public void OnReviveClick(GameObject button)
    {
        if (IsPvp())
        {
            return;
        }

        // Revive can be paid for in more than one currency, so the price is an array; the rune
        // figure is used only for the confirmation text. With enough cash the player confirms
        // first, and the cash check runs again after that. Without enough cash, CheckEnoughCash is
        // called directly.
        int[] price = OperationsCalculator.GetReviveCost();
        int rubies = OperationsCalculator.GetReviveRunes(price);

        if (CreditsUtil.HasEnoughCash(price))
        {
            string confirmMessage = LocalizationUtils.LocalizeText("dialog_text_revive_confirm", rubies, OperationsCalculator.GetReviveRunes(ServerRequest.account.cash));
            MessageBox.ShowMessage(confirmMessage, null, null, "button_ok", delegate () { CreditsUtil.CheckEnoughCash(price, ReviveConfirmed); }, "button_cancel", null);
        }
        else
        {
            CreditsUtil.CheckEnoughCash(price, ReviveConfirmed);
        }
    }

    /// <summary>
    /// The revive button is hidden for the rest of the level, and the end screen is taken down
    /// before the server request.
    /// </summary>
    private void ReviveConfirmed()
    {
        SetReviveButtonVisible(false);
        HideLevelEnd();
        ServerRequest.ReviveMainHero();
    }

    /// <summary>
    /// PvP after the end, or a finished victory, goes straight to the Lobby scene. Any unfinished
    /// game, and a non-PvP defeat, asks to abort first.
    /// </summary>
    public void OnExitClick()
    {
        if (IsPvp() && _gameEnded)
        {
            SceneLoaderLogic.LoadScene("Lobby");
            return;
        }

        if (!_gameEnded || !_isVictory)
        {
            MessageBox.ShowMessage("dialog_text_abort_mission", null, null, "button_ok", AbortConfirmed, "button_cancel", null);
            return;
        }

        SceneLoaderLogic.LoadScene("Lobby");
    }

    /// <summary>
    /// In PvP after the end, no abort is sent. In PvP during play, the abort is sent and the menu
    /// closes, but the scene stays. Outside PvP, mates are retired and the account saved before
    /// returning to the Lobby.
    /// </summary>
    private void AbortConfirmed()
    {
        if (!IsPvp() || !_gameEnded)
        {
            ServerRequest.AbortGame();
            UIUtils.SetActive(menuDialog, false);
        }
        if (!IsPvp())
        {
            AccountUtils.RetireMates(ServerRequest.account);
            Utils.SaveAccount();
            SceneLoaderLogic.LoadScene("Lobby");
        }
    }
    public void OnObjectivesClick()
    {
        if (missinObjectives != null && !IsPvp())
        {
            missinObjectives.Show(_questManager, ServerRequest.missionData.isMainMission);
        }
    }

    /// <summary>
    /// Icons past the number of targets are cleared. All selection marks are cleared, and the rage
    /// bar is hidden while targets are offered.
    /// </summary>
    public void SetTargets(Unit[] targets, UnitSelectLogic callback)
    {
        _targetsCallback = callback;
        for (int i = 0; i < targetsIcons.Length; i++)
        {
            targetsIcons[i].SetTarget(i < targets.Length ? targets[i] : null);
        }

        TargetSelected(-1);
        SetRageProgressVisible(false);
    }

    public void TargetSelected(int index)
    {
        for (int i = 0; i < targetsIcons.Length; i++)
        {
            bool selected = (i == index);
            targetsIcons[i].SetSelected(selected);
        }
    }

    public void SelectAllTargets()
    {
        for (int i = 0; i < targetsIcons.Length; i++)
        {
            targetsIcons[i].SetSelected(true);
        }
    }

    public void OnTargetClick(GameObject targetButton)
    {
        TargetSelectionUI targetUI = targetButton.GetComponent<TargetSelectionUI>();
        // Passes the icon's position in targetsIcons, which is -1 if the clicked object is not one
        // of them.
        int index = Array.IndexOf(targetsIcons, targetUI);
        _targetsCallback.UnitSelected(index);
    }

    public void QuestChanged()
    {
        if (_questManager == null)
        {
            return;
        }

        // Cleared first, so in PvP the objective label stays empty.
        mainQuestLabel.text = string.Empty;

        if (IsPvp())
        {
            return;
        }

        string labelText = Utils.CreateObjectivesText(_questManager);
        mainQuestLabel.text = labelText;

        missinObjectives.UpdateObjectives(_questManager, ServerRequest.missionData.isMainMission);
    }

    #endregion

    public void EnableEndTurn()
    {
        UIUtils.SetActive(endTurn, true);
    }

    public void AddGameMessage(GameMessageEvent e)
    {
        _gameMessages.Add(e);
    }

    public void UpdateGameMessages()
    {
        ShowGameMessages();
    }

    /** Показывает следующее сообщение из очереди сообщений
		*   return true, если сообщение есть, false - если сообщений больше нет */
    public bool ShowGameMessages()
    {
        if (gameMessage == null || IsShowsGameMessage())
        {
            return false;
        }

        if (_gameMessages.Count == 0)
        {
            return false;
        }

        var msgEvent = _gameMessages[0];
        _gameMessages.RemoveAt(0);
        gameMessage.SetEnabled(true, _isFirstGameMessage);
        CharacterData character = CharactersDB.Get(msgEvent.characterId);
        if (character != null)
        {
            gameMessage.SetPortrait(character.portrait);
            gameMessage.SetNameAndText(character.name, msgEvent.text);
        }
        _isFirstGameMessage = false;

        SetLockInput(false);
        return true;
    }

    /** Показывается ли сейчас сообщение */
    public bool IsShowsGameMessage()
    {
        return gameMessage != null && gameMessage.IsEnabled();
    }

    /** Есть ли в очереди сообщения, которые нужно показать */
    public bool NeedShowGameMessage()
    {
        return _gameMessages.Count > 0;
    }

    /// <summary>
    /// While the text is still animating, the first click only finishes the animation. The next
    /// click closes the panel and shows the next message. Once the queue is empty, the
    /// first-message flag is set again for the next burst.
    /// </summary>
    public void OnNextGameMessageClick()
    {
        if (gameMessage != null)
        {
            if (!gameMessage.IsAnimate())
            {
                gameMessage.SetEnabled(false, false);
            }
            else
            {
                gameMessage.EndAnimation();
                return;
            }
        }

        if (!ShowGameMessages())
        {
            _isFirstGameMessage = true;
        }
    }

    public SmallCardContainer[] GetCardsUI()
    {
        return _cards;
    }

    public bool IsCardAnimationEnd()
    {
        bool animEnd = true;
        foreach (SmallCardContainer card in _cards)
        {
            if (!card.IsAnimationEnd())
            {
                animEnd = false;
                break;
            }
        }
        return animEnd;
    }

    public void AddUsedCard(CardData card, bool isTriggered, bool enemy = false)
    {
        if (card == null)
        {
            return;
        }

        if (!enemy)
        {
            usedCardsUI.AddUsedCard(card, isTriggered);
        }
        else
        {
            enemyUsedCardsUI.AddUsedCard(card, isTriggered);
        }
    }

    /// <summary>
    /// Starts the coroutine and always returns true, so the caller has to poll
    /// IsUsedCardsAnimationEnd for completion.
    /// </summary>
    public bool StartUsedCardsAnimation(bool isRageAttack = false)
    {
        StartCoroutine(UsedCardsAnimation(isRageAttack));
        return true;
    }

    public bool IsUsedCardsAnimationEnd()
    {
        return usedCardsUI.IsAnimEnd() && enemyUsedCardsUI.IsAnimEnd();
    }

    public void ClearUsedCards()
    {
        usedCardsUI.Clear();
        enemyUsedCardsUI.Clear();
    }

    /// <summary>
    /// Plays the player's used cards first, then the enemy's, each waiting for its appear animation
    /// to finish. Neither panel may destroy its cards until both have appeared.
    /// </summary>
    private IEnumerator UsedCardsAnimation(bool isRageAttack)
    {
        usedCardsUI.SetCanDestroyAfterAnimationFinish(false);
        usedCardsUI.StartAnimation(isRageAttack);
        while (!usedCardsUI.IsAppearAnimationEnd())
        {
            yield return null;
        }

        enemyUsedCardsUI.SetCanDestroyAfterAnimationFinish(false);
        enemyUsedCardsUI.StartAnimation(isRageAttack);

        while (!enemyUsedCardsUI.IsAppearAnimationEnd())
        {
            yield return null;
        }

        usedCardsUI.SetCanDestroyAfterAnimationFinish(true);
        enemyUsedCardsUI.SetCanDestroyAfterAnimationFinish(true);
    }

    /// <summary>
    /// Without the popup, the callback runs at once, so callers waiting on it carry on.
    /// </summary>
    public void ShowPopupRageFx(Action onEndAnimation)
    {
        if (popupRageFx != null)
        {
            popupRageFx.Show(onEndAnimation);
        }
        else
        {
            if (onEndAnimation != null)
            {
                onEndAnimation();
            }
        }
    }
    
    public void ShowPopupOverwatchFx(Action onEndAnimation)
    {
        if (popupOverwatchFx != null)
        {
            popupOverwatchFx.Show(onEndAnimation);
        }
        else
        {
            if (onEndAnimation != null)
            {
                onEndAnimation();
            }
        }
    }

    public void ShowPopupTeamTurnFx(int team)
    {
        if (popupYourTurnFx == null || popupEnemyTurnFx == null)
        {
            return;
        }

        //Fix for multiple fx on battle startups.
        if (team == _lastTeamPopupFx)
        {
            return;
        }

        // IsOurTeam picks the "your turn" or the "enemy turn" effect for the given team.
        PopupFxUI popupFxUi = GameLogic.Instance().IsOurTeam(team) ? popupYourTurnFx : popupEnemyTurnFx;
        popupFxUi.Show(null);
        _lastTeamPopupFx = team;
    }
	
    /// <summary>
    /// The localized text receives the number of card rewards; other reward items are shown but not
    /// counted.
    /// </summary>
    public void ShowRewardPopupMessage(int rewardId)
    {
        RewardItemData[] itemRewards = RewardsDB.GetRewards(rewardId);
        int cardsNum = 0;
        foreach (RewardItemData item in itemRewards)
        {
            if (item.IsCard())
            {
                cardsNum++;
            }
        }

        popupRewardMessage.SetupRewards(itemRewards);
        popupRewardMessage.ShowDialog(false, LocalizationUtils.LocalizeText("popup_receive_reward_cards", cardsNum));
    }

    public void ShowChallengeCompletePopupMessage(int challengeId)
    {
        //Don't show popup on mission end. It'll be shown in popup screen
        if (_gameEnded)
        {
            return;
        }

        //Don't show popup for main challenges, wait for main victory challenge screen
        if (_questManager != null)
        {
            // Only challenges that match a quest event and are not victory quests get a popup
            // here.
            var myEvents = _questManager.GetEvents();
            QuestEvent currentEvent = myEvents.Find((QuestEvent o) => o.challengeId == challengeId);
            if (currentEvent == null || currentEvent.IsVictoryQuest())
            {
                return;
            }

            popupRewardMessage.SetupRewards(currentEvent.GetRewards());
            popupRewardMessage.ShowDialog(true, "popup_challenge_complete");
        }
    }

    /// <summary>
    /// Rage fire is shown only when the unit's rage is full and the card deals damage. The card
    /// must also be usable from the hand, or be an active equipped item whose slot index is in
    /// range and has ammo.
    /// </summary>
    private bool CardNeedRageFire(CardData card, bool equipped = false, int equipSlotIndex = -1)
    {
        if (_unit == null || card == null)
        {
            return false;
        }

        bool ammoLoaded = false;
        if (equipped && equipSlotIndex < _unit.GetEquipment().Length && equipSlotIndex >= 0)
        {
            EquipmentSlot slot = _unit.GetEquipment()[equipSlotIndex];
            ammoLoaded = slot.HasAmmo();
        }

        return _unit.IsRageFull() && (card.IsUse() || equipped && card.IsActiveEquip() && ammoLoaded) && card.HasDamage();
    }

    /// <summary>
    /// True while GameLogic's processor runs or an equip or reload is pending; card and slot clicks
    /// then cancel before acting.
    /// </summary>
    private bool NeedCancelLogic()
    {
        return GameLogic.Instance().LogicProcessorIsWorking() || _isEquipState || _isReloadEquip;
    }

    public void OnEndShowVictoryScreen()
    {
        if (victoryChallengeScreen != null)
        {
            UIUtils.SetActive(victoryDialog, false);
            UIUtils.SetActive(defeatDialog, false);
            victoryChallengeScreen.Init(_questManager, ServerRequest.missionData.isMainMission);
            victoryChallengeScreen.Show();
        }
    }

    public void OnSettingsClick()
    {
        UIUtils.SetActive(settingsMenu, true);
        HardwareButtonController.Instance().Subscribe(settingsMenu);
    }

    /// <summary>
    /// Only stores the flag; StartTimer reads it when the turn timer starts.
    /// </summary>
    public void PrepareTimer(bool isAfk)
    {
        _isAfk = isAfk;
    }

    /// <summary>
    /// Waits if the waiting or countdown dialog is up. Otherwise it uses the stored start time
    /// once, or else the current time. For an AFK turn, the start is moved back by pvpTurnTime -
    /// pvpAfkTurnTime, so only the AFK allowance remains: a turn time of 90 and an AFK time of 30
    /// leave 30 on the clock.
    /// </summary>
    public void StartTimer()
    {
        if (waitingOpponentAndTimerDialog != null && waitingOpponentAndTimerDialog.gameObject.activeSelf)
        {
            _needEnableTimer = true;
            return;
        }

        if (timerStartTime != 0)
        {
            _timerStart = timerStartTime;
            timerStartTime = 0;
        }
        else
        {
            _timerStart = GameUtils.CurrentTime();
            if (_isAfk)
            {
                _timerStart -= (GameParameters.pvpTurnTime - GameParameters.pvpAfkTurnTime);
            }
        }
        _needEnableTimer = false;
        RemoveTimerWarning();
        timerPanel.SetActive(true);
    }

    private void RemoveTimerWarning()
    {
        _isTimerTweenActivated = false;
        UIUtils.ResetTweens(timerLabel.gameObject);
    }

    public void StopTimer()
    {
        timerPanel.SetActive(false);
    }

    /// <summary>
    /// Each action point gained during a non-AFK turn moves the start forward by half a turn, using
    /// integer division. With a turn time of 90, two points add 90, which can lift time left above
    /// the full turn length.
    /// </summary>
    public void UnitRecievedActionPoints(int pointsCount)
    {
        if (timerPanel.activeSelf && !_isAfk)
        {
            _timerStart += (GameParameters.pvpTurnTime / 2 * pointsCount);
            if (_isTimerTweenActivated)
            {
                RemoveTimerWarning();
            }
        }
    }

    /// <summary>
    /// The hint applies only up to the fifth mission of the chain (index 0-4) and while the hand
    /// holds no move card. If the cached last mission is not in the chain, the index is -1, which
    /// also counts as early.
    /// </summary>
    public bool NeedShowMoveHint()
    {
        if (_unit == null || _unit.GetServerUnit() == null || ServerRequest.account == null)
        {
            return false;
        }

        if (_lastMissionId == -1)
        {
            _lastMissionId = Utils.FindLastMission(ServerRequest.account);
        }

        List<int> missions = SelroVan.GameData.MissionsDB.GetMissionsChain();
        int currentMissionIndex = missions.FindIndex((int missionId) => missionId == _lastMissionId);

        if (currentMissionIndex > 3)
        {
            return false;
        }

        bool haveMove = _unit.GetHand().Exists((CardData card) => card != null && card.IsMove());
        if (haveMove)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The caller's visible flag can only suppress the hint; NeedShowMoveHint also has to agree.
    /// </summary>
    private void UpdateMoveHint(bool visible)
    {
        if (smallMoveHint == null)
        {
            return;
        }

        bool moveHintVisible = visible && NeedShowMoveHint();

        UIUtils.SetActive(smallMoveHint, moveHintVisible);
        if (moveHintVisible)
        {
            UIUtils.PlayTweens(smallMoveHint, true, true);
        }
    }

    public void ShowWaitingOpponentDialog()
    {
        if (waitingOpponentAndTimerLabel == null)
        {
            return;
        }

        UIUtils.SetActive(waitingOpponentAndTimerDialog, true);
        waitingOpponentAndTimerLabel.text = LocalizationUtils.LocalizeText("label_pvp_waiting_opponent");
    }

    /// <summary>
    /// Runs only once per GameUI. A later call does nothing, even if the dialog was hidden in
    /// between.
    /// </summary>
    public void ShowPvpStartTimer(float duration)
    {
        if (_pvpStartTimerWasActivated || waitingOpponentAndTimerLabel == null)
        {
            return;
        }

        _pvpStartTimerWasActivated = true;
        UIUtils.SetActive(waitingOpponentAndTimerDialog, true);
        StartCoroutine(UpdatePvpStartTimer(duration));
    }

    /// <summary>
    /// Counts down once per frame, showing whole seconds rounded up, so 2.3 seconds left shows 3.
    /// Because the loop is a do-while, the label is set at least once even for a zero duration. A
    /// timer start that was deferred during the countdown runs when it ends.
    /// </summary>
    private IEnumerator UpdatePvpStartTimer(float duration)
    {
        float timer = duration;
        do
        {
            timer -= Time.deltaTime;
            waitingOpponentAndTimerLabel.text = LocalizationUtils.LocalizeText("label_pvp_start_timer", Mathf.CeilToInt(timer));
            yield return null;
        } while (timer > 0);

        UIUtils.SetActive(waitingOpponentAndTimerDialog, false);

        if (_needEnableTimer)
        {
            StartTimer();
        }
    }

    public bool IsPvpStartTimerWasActivated()
    {
        return _pvpStartTimerWasActivated;
    }

    public void HidePvpStartTimer()
    {
        UIUtils.SetActive(waitingOpponentAndTimerDialog, false);
    }

    private bool IsPvp()
    {
        return ServerRequest.isPvp;
    }
}

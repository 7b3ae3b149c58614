/*
 * Guides the player from the entry button into a deck, then through swapping a card in the deck
 * editor, as a phase machine. The phases run OpenScreen, UnlockMessage, SelectArmorDeck,
 * NewCardMessage, RemoveOldCard, SelectCardContainer, SelectCard, ClickConfirmButton,
 * ClickBackButton and EndTutorial. PrepareCurrentPhase sets the single clickable target in
 * UICamera.fixedInputHandler and shows the message whose index is the phase's enum value. OnClick
 * records a hit on that target. OnProcess advances once the click is recorded and the phase's
 * screen condition holds. NewCardMessage pins the card to add and the card to remove in place, and
 * OnEnd undoes those pins. A phase whose target cannot be found jumps straight to EndTutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeckEditorTutorial : AbstractTutorial
{
    /// <summary>
    /// -1 means no card. Each use of these ids checks for -1 before pinning or restoring anything.
    /// </summary>
    public int cardToAddId = -1;
    public int cardToRemoveId = -1;

    public GameObject enterScreenButton;
    public DecksScreenUI firstScreen;
    public DeckCardsEditorUI screen;
    public GameObject deckButton;


    /// <summary>
    /// Index into the card level containers that SelectCardContainer highlights; an index outside
    /// that list ends the tutorial.
    /// </summary>
    public int cardIndex;


    private TutorialPhase _currentPhase;
    private bool _buttonClicked;


    protected override bool NeedStartTutorial()
    {
        if (!base.NeedStartTutorial())
        {
            return false;
        }

        // There is no shortcut for an already open screen: the tutorial starts only from the
        // visible entry button, always at OpenScreen.
        return enterScreenButton.activeInHierarchy;
    }


    protected override void OnPrepare()
    {
        UICamera.genericEventHandler = gameObject;
        UICamera.fixedInputHandler = gameObject;

        PrepareCurrentPhase();
    }

    protected override void OnProcess()
    {
        switch (_currentPhase)
        {
            case TutorialPhase.OpenScreen:
                // Each step that opens a screen also waits for that screen: firstScreen after the
                // entry button, and the card editor after the deck button.
                UpdateWaitButtonClick(firstScreen.gameObject.activeSelf);
                break;
            case TutorialPhase.UnlockMessage:
                UpdateWaitButtonClick(true);
                break;
            case TutorialPhase.SelectArmorDeck:
                UpdateWaitButtonClick(screen.gameObject.activeSelf);
                break;
            case TutorialPhase.NewCardMessage:
            case TutorialPhase.RemoveOldCard:
                UpdateWaitButtonClick(true);
                break;
            case TutorialPhase.SelectCardContainer:
                // Waits until no tween is playing under selectedCardsRoot, so the selected cards
                // are in their final places before SelectCard reads their positions.
                bool additionalConditionResult = !UIUtils.IsTweensPlay(screen.cardsTable.selectedCardsRoot);
                UpdateWaitButtonClick(additionalConditionResult);
                break;
            case TutorialPhase.SelectCard:
            case TutorialPhase.ClickCloseCard:
            case TutorialPhase.ClickConfirmButton:
            case TutorialPhase.ClickBackButton:
                UpdateWaitButtonClick(true);
                break;
        }
    }

    protected void UpdateWaitButtonClick(bool additionalConditionResult)
    {
        if (_buttonClicked && additionalConditionResult)
        {
            _currentPhase = GetNextPhase();
            PrepareCurrentPhase();
        }
    }

    protected override bool NeedEndTutorial()
    {
        return _currentPhase == TutorialPhase.EndTutorial;
    }

    protected override void OnEnd()
    {
        // Each pin is undone only if its id was set, and the null checks let the tutorial end
        // before the editor was ever shown.
        if (screen != null && screen.deckTable != null && cardToRemoveId != -1)
        {
            screen.deckTable.SetSpecialFirstCardId(-1);
            screen.deckScrollView.enabled = true;
        }
        if (screen != null && screen.cardsTable != null && cardToAddId != -1)
        {
            screen.cardsTable.GetCollection().SetSpecialFirstCardId(-1);
            screen.cardsTable.SetDragDisabled(false);
        }

        UICamera.genericEventHandler = null;
        UICamera.fixedInputHandler = null;
    }


    private void OnClick()
    {
        if (UICamera.lastObjectThatReceivedMessage == UICamera.fixedInputHandler)
        {
            _buttonClicked = true;
            HideCurrentMessage();
        }
    }


    private void PrepareCurrentPhase()
    {
        switch (_currentPhase)
        {
            case TutorialPhase.OpenScreen:
                UICamera.fixedInputHandler = GetButtonGameObject(enterScreenButton);
                ShowMessage((int)_currentPhase);
                break;
            case TutorialPhase.UnlockMessage:
                ShowMessage((int)_currentPhase);
                EnableMessageCollider((int)_currentPhase);
                UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
                break;
            case TutorialPhase.SelectArmorDeck:
                UICamera.fixedInputHandler = GetButtonGameObject(deckButton);
                ShowMessage((int)_currentPhase);
                break;
            case TutorialPhase.NewCardMessage:
                // Pins the card to add at the start of the collection and blocks dragging. It also
                // pins the card to remove in the deck and stops its scrolling, so both stay where
                // the later highlights expect them.
                if (cardToAddId != -1)
                {
                    screen.cardsTable.GetCollection().SetSpecialFirstCardId(cardToAddId);
                    screen.cardsTable.SetDragDisabled(true);
                }
                if (cardToRemoveId != -1)
                {
                    screen.deckTable.SetSpecialFirstCardId(cardToRemoveId);
                    screen.deckScrollView.enabled = false;
                }
                ShowMessage((int)_currentPhase);
                EnableMessageCollider((int)_currentPhase);
                UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
                break;
            case TutorialPhase.RemoveOldCard:
                // Looks up the card to remove in the deck by id. If it is not found there is
                // nothing to point at, so the phase becomes EndTutorial.
                var deckCard = screen.GetDeckCard(cardToRemoveId);
                if (deckCard != null)
                {
                    UICamera.fixedInputHandler = GetButtonGameObject(deckCard.gameObject);
                }
                else
                {
                    UICamera.fixedInputHandler = null;
                    _currentPhase = TutorialPhase.EndTutorial;
                }
                // Uses the literal phase rather than _currentPhase, because the branch above may
                // already have switched the phase to EndTutorial.
                ShowMessage((int)TutorialPhase.RemoveOldCard);
                break;
            case TutorialPhase.SelectCardContainer:
                ShowMessage((int)_currentPhase);
                List<CardLevelsContainer> containers = screen.cardsTable.GetCardLevelContainers();
                // Bounds check on cardIndex: with 4 containers only 0 to 3 are accepted, and
                // anything else ends the tutorial.
                if (containers != null && cardIndex >= 0 && cardIndex < containers.Count)
                {
                    UICamera.fixedInputHandler = containers[cardIndex].gameObject;
                    Transform objTransform = containers[cardIndex].transform;
                    // Containers have no fixed button, so the message and the highlight are placed
                    // at the container's world position.
                    SetMessagePositionWithOffsetFromHighlight(objTransform.position);
                    SetHighlightPosition(objTransform.position);
                }
                else
                {
                    UICamera.fixedInputHandler = null;
                    _currentPhase = TutorialPhase.EndTutorial;
                }
                break;
            case TutorialPhase.SelectCard:
                ShowMessage((int)_currentPhase);

                List<CardContainer> cardContainers = screen.cardsTable.GetSelectedCardContainers();
                if (cardContainers != null && cardContainers.Count > 0)
                {
                    // Finds the container that holds the card to add. FindIndex gives -1 when
                    // nothing matches, and the clamp turns that into 0. For example, with 3
                    // containers and the card in the second, posIndex is 1; with no match, the
                    // first container is used.
                    int posIndex = cardContainers.FindIndex(o => o.GetCard() != null && o.GetCard().id == cardToAddId);
                    posIndex = Mathf.Clamp(posIndex, 0, cardContainers.Count - 1);

                    UICamera.fixedInputHandler = cardContainers[posIndex].gameObject;
                    Transform objTransform = cardContainers[posIndex].transform;
                    SetMessagePositionWithOffsetFromHighlight(objTransform.position);
                    SetHighlightPosition(objTransform.position);
                }
                else
                {
                    UICamera.fixedInputHandler = null;
                    _currentPhase = TutorialPhase.EndTutorial;
                }
                break;
            case TutorialPhase.ClickCloseCard:
                UICamera.fixedInputHandler = GetButtonGameObject(screen.GetFrameInstance().leftButton.gameObject);
                ShowMessage((int)_currentPhase);
                break;
            case TutorialPhase.ClickConfirmButton:
                // Closes the open card view before targeting the editor frame's left button, the
                // same button ClickCloseCard targets.
                screen.cardsTable.CloseSelectedCard();
                UICamera.fixedInputHandler = GetButtonGameObject(screen.GetFrameInstance().leftButton.gameObject);
                ShowMessage((int)_currentPhase);
                break;
            case TutorialPhase.ClickBackButton:
                // The back step targets the decks screen's frame, not the editor's.
                UICamera.fixedInputHandler = GetButtonGameObject(firstScreen.GetFrameInstance().leftButton.gameObject);
                ShowMessage((int) _currentPhase);
                break;
            case TutorialPhase.EndTutorial:
                // Points the fixed handler back at the tutorial object itself, as OnPrepare did,
                // until OnEnd clears it.
                UICamera.fixedInputHandler = gameObject;
                break;
        }

        _buttonClicked = false;
    }

    private TutorialPhase GetNextPhase()
    {
        // EndTutorial has no case and maps to itself.
        TutorialPhase result = _currentPhase;

        switch (_currentPhase)
        {
            case TutorialPhase.OpenScreen:
                result = TutorialPhase.UnlockMessage;
                break;
            case TutorialPhase.UnlockMessage:
                result = TutorialPhase.SelectArmorDeck;
                break;
            case TutorialPhase.SelectArmorDeck:
                result = TutorialPhase.NewCardMessage;
                break;
            case TutorialPhase.NewCardMessage:
                result = TutorialPhase.RemoveOldCard;
                break;
            case TutorialPhase.RemoveOldCard:
                result = TutorialPhase.SelectCardContainer;
                break;
            case TutorialPhase.SelectCardContainer:
                result = TutorialPhase.SelectCard;
                break;
            case TutorialPhase.SelectCard:
                result = TutorialPhase.ClickConfirmButton;
                break;
            case TutorialPhase.ClickCloseCard:
                result = TutorialPhase.ClickConfirmButton;
                break;
            case TutorialPhase.ClickConfirmButton:
                result = TutorialPhase.ClickBackButton;
                break;
            case TutorialPhase.ClickBackButton:
                result = TutorialPhase.EndTutorial;
                break;
        }

        return result;
    }


    private enum TutorialPhase
    {
        OpenScreen,
        UnlockMessage,
        SelectArmorDeck,
        NewCardMessage,
        RemoveOldCard,
        SelectCardContainer,
        SelectCard,
        ClickCloseCard,
        ClickConfirmButton,
        ClickBackButton,
        EndTutorial
    }
}

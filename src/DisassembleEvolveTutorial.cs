/*
 * Runs one of two card-screen lessons, disassembling or evolving, as a phase machine shared by
 * both parts. tutorialPart decides the path in GetNextPhase and the message index each shared
 * phase shows. PrepareCurrentPhase sets the one clickable target in UICamera.fixedInputHandler and
 * shows the message. OnClick records a click on that target. OnProcess advances once the click is
 * recorded and a per-phase condition holds. Leaving OpenScreen pins cardId at the start of the
 * collection, and selecting a container locks dragging; OnEnd undoes both. The disassemble step
 * repeats itself once per copy of the source card before moving on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DisassembleEvolveTutorial : AbstractTutorial
{
    public enum TutorialPart { Disassemble, Evolve }


    /// <summary>
    /// Disassemble runs OpenScreen, SelectDisassembleMode, SelectCardContainer, SelectCard,
    /// ClickDisassemble, ClickConfirmButton and ClickBackButton. Evolve skips the mode step and has
    /// ClickEvolve instead of ClickDisassemble.
    /// </summary>
    public TutorialPart tutorialPart = TutorialPart.Disassemble;

    public GameObject enterScreenButton;
    public CardsScreenUI screen;
    public GameObject evolveButton;

    public int cardIndex;

    private TutorialPhase _currentPhase;
    private bool _buttonClicked;

    /// <summary>
    /// Card pinned to the start of the collection once the screen opens; -1 pins nothing.
    /// </summary>
    public int cardId = -1;


    /// <summary>
    /// Copies left to disassemble; it stays -1 until the ClickDisassemble phase first reads the
    /// source card's count.
    /// </summary>
    private int _cardsNum = -1;


    protected override bool NeedStartTutorial()
    {
        if (!base.NeedStartTutorial())
        {
            return false;
        }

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
                // Advances inline rather than through UpdateWaitButtonClick so the pin can follow
                // the screen opening. The next phase is prepared before the pin is applied.
                if (_buttonClicked && screen.gameObject.activeSelf)
                {
                    _currentPhase = GetNextPhase();
                    PrepareCurrentPhase();

                    if (cardId != -1)
                    {
                        screen.cardsTable.GetCollection().SetSpecialFirstCardId(cardId);
                    }
                }
                break;
            case TutorialPhase.SelectDisassembleMode:
                UpdateWaitButtonClick(true);
                break;
            case TutorialPhase.SelectCardContainer:
                bool additionalConditionResult = !UIUtils.IsTweensPlay(screen.cardsTable.selectedCardsRoot);
                UpdateWaitButtonClick(additionalConditionResult);
                break;
            case TutorialPhase.SelectCard:
                UpdateWaitButtonClick(true);
                break;
            case TutorialPhase.ClickDisassemble:
                // Read once, on the first frame of the phase, and then counted down locally for
                // each click.
                if (_cardsNum == -1) {
                    _cardsNum = screen.sourceCard.cardsNum;
                }

                // Each accepted click uses up one copy. With a count of 3, the first two clicks
                // drop it to 2 and then 1 and re-run PrepareCurrentPhase, which re-shows the
                // message and clears the flag so another click is needed. The third click drops it
                // to 0, and the still-set flag then advances once the undo button's collider is
                // enabled. A starting count of 0 needs a single click.
                bool additionalConditionResult1 = _cardsNum == 0;
                if (_buttonClicked && !additionalConditionResult1)
                {
                    _cardsNum--;
                    _cardsNum = Mathf.Clamp(_cardsNum, 0, Int32.MaxValue);
                    additionalConditionResult1 = _cardsNum == 0;
                    if (!additionalConditionResult1)
                    {
                        PrepareCurrentPhase();
                    }
                }
                if (additionalConditionResult1)
                {
                    UpdateWaitButtonClick(screen.undoButton.colliderToResize.enabled);
                }
                break;
            case TutorialPhase.ClickEvolve:
                // Waits for the upgrade panel's animation to finish; a panel with no animation
                // passes at once.
                UpdateWaitButtonClick(screen.upgradePanel.animation == null || !screen.upgradePanel.animation.isPlaying);
                break;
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
        // Undoes the collection pin and the drag lock, as the tutorial can end on the open screen.
        if (screen != null && screen.cardsTable != null)
        {
            if (cardId != -1)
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
        // Message indices shift by one between parts because Evolve has no mode step. Disassemble
        // shows 0 to 6 in order. Evolve shows 0 to 5 across OpenScreen, SelectCardContainer,
        // SelectCard, ClickEvolve, ClickConfirmButton and ClickBackButton.
        bool isPart1 = tutorialPart == TutorialPart.Disassemble;

        switch (_currentPhase)
        {
            case TutorialPhase.OpenScreen:
                UICamera.fixedInputHandler = GetButtonGameObject(enterScreenButton);
                ShowMessage((int)_currentPhase);
                break;
            case TutorialPhase.SelectDisassembleMode:
                UICamera.fixedInputHandler = GetButtonGameObject(screen.disassembleModeButton.gameObject);
                ShowMessage((int)_currentPhase);
                break;
            case TutorialPhase.SelectCardContainer:
                ShowMessage(isPart1 ? 2 : 1);
                List<CardLevelsContainer> containers = screen.cardsTable.GetCardLevelContainers();
                if (containers != null && cardIndex >= 0 && cardIndex < containers.Count)
                {
                    UICamera.fixedInputHandler = containers[cardIndex].gameObject;
                    Transform objTransform = containers[cardIndex].transform;
                    SetMessagePositionWithOffsetFromHighlight(objTransform.position);
                    SetHighlightPosition(objTransform.position);
                    // Dragging is locked while the highlight sits on the container, so the list
                    // cannot move away from it.
                    screen.cardsTable.SetDragDisabled(true);
                }
                else
                {
                    UICamera.fixedInputHandler = null;
                    _currentPhase = TutorialPhase.EndTutorial;
                }
                break;
            case TutorialPhase.SelectCard:
                ShowMessage(isPart1 ? 3 : 2);
                List<CardContainer> cardContainers = screen.cardsTable.GetSelectedCardContainers();
                if (cardContainers != null && cardContainers.Count > 0)
                {
                    // Always points at the first selected card, rather than searching by id as the
                    // deck editor tutorial does.
                    UICamera.fixedInputHandler = cardContainers[0].gameObject;
                    Transform objTransform = cardContainers[0].transform;
                    SetMessagePositionWithOffsetFromHighlight(objTransform.position);
                    SetHighlightPosition(objTransform.position);
                }
                else
                {
                    UICamera.fixedInputHandler = null;
                    _currentPhase = TutorialPhase.EndTutorial;
                }
                break;
            case TutorialPhase.ClickDisassemble:
                UICamera.fixedInputHandler = GetButtonGameObject(screen.disassembleButton.gameObject);
                ShowMessage(4);
                break;
            case TutorialPhase.ClickEvolve:
                UICamera.fixedInputHandler = GetButtonGameObject(evolveButton);
                ShowMessage(3);
                break;
            case TutorialPhase.ClickConfirmButton:
                UICamera.fixedInputHandler = GetButtonGameObject(screen.GetFrameInstance().leftButton.gameObject);
                ShowMessage(isPart1 ? 5 : 4);
                break;
            case TutorialPhase.ClickBackButton:
                // Closes the open card view before pointing at the frame's left button, which
                // ClickConfirmButton also targets.
                screen.cardsTable.CloseSelectedCard();
                UICamera.fixedInputHandler = GetButtonGameObject(screen.GetFrameInstance().leftButton.gameObject);
                ShowMessage(isPart1 ? 6 : 5);
                break;
            case TutorialPhase.EndTutorial:
                UICamera.fixedInputHandler = gameObject;
                break;
        }

        _buttonClicked = false;
    }

    private TutorialPhase GetNextPhase()
    {
        TutorialPhase result = _currentPhase;
        // EndTutorial has no case and maps to itself.
        bool isPart1 = tutorialPart == TutorialPart.Disassemble;

        switch (_currentPhase)
        {
            case TutorialPhase.OpenScreen:
                result = isPart1 ? TutorialPhase.SelectDisassembleMode : TutorialPhase.SelectCardContainer;
                break;
            case TutorialPhase.SelectDisassembleMode:
                result = TutorialPhase.SelectCardContainer;
                break;
            case TutorialPhase.SelectCardContainer:
                result = TutorialPhase.SelectCard;
                break;
            case TutorialPhase.SelectCard:
                result = isPart1 ? TutorialPhase.ClickDisassemble : TutorialPhase.ClickEvolve;
                break;
            case TutorialPhase.ClickDisassemble:
                result = TutorialPhase.ClickConfirmButton;
                break;
            case TutorialPhase.ClickEvolve:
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
        SelectDisassembleMode,
        SelectCardContainer,
        SelectCard,
        ClickDisassemble,
        ClickEvolve,
        ClickConfirmButton,
        ClickBackButton,
        EndTutorial
    }
}

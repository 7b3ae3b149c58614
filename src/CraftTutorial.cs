/*
 * Walks the player through the craft screen as a phase machine. NeedStartTutorial picks the
 * starting phase, and PrepareCurrentPhase points UICamera.fixedInputHandler at the one object the
 * player must click and shows that phase's message. OnClick records a click on that object.
 * OnProcess then advances through GetNextPhase once the click is recorded and a per-phase screen
 * condition holds. Part1 runs OpenScreen, ClickCraftButton and AfterCraftMessage, while Part2 runs
 * every step from OpenScreen to ClickBackButton. _currentPhase and _buttonClicked are the shared
 * state, and each transition re-runs PrepareCurrentPhase, which clears the click flag.
 */
using UnityEngine;

public class CraftTutorial : AbstractTutorial
{
    public enum TutorialPart { Part1, Part2 }


    /// <summary>
    /// Chooses the phase path in GetNextPhase and also which message index the shared
    /// ClickCraftButton and AfterCraftMessage phases show.
    /// </summary>
    public TutorialPart tutorialPart = TutorialPart.Part1;

    public GameObject enterCraftScreenButton;
    public CraftScreen craftScreen;
    public GameObject extremeCraftLevel;

    /// <summary>
    /// Stays at OpenScreen, the enum's default value, unless NeedStartTutorial finds the craft
    /// screen already open.
    /// </summary>
    private TutorialPhase _currentPhase;
    private bool _buttonClicked;


    protected override bool NeedStartTutorial()
    {
        if (!base.NeedStartTutorial())
        {
            return false;
        }

        // When the craft screen is already open, the OpenScreen step is skipped: Part1 jumps to
        // ClickCraftButton and Part2 to SelectCraftLevel.
        if (craftScreen.gameObject.activeInHierarchy)
        {
            if (tutorialPart == TutorialPart.Part1)
            {
                _currentPhase = TutorialPhase.ClickCraftButton;
            }
            else
            {
                _currentPhase = TutorialPhase.SelectCraftLevel;
            }
        }

        // Starts if either the entry button or the craft screen itself is visible in the
        // hierarchy.
        return enterCraftScreenButton.activeInHierarchy || craftScreen.gameObject.activeInHierarchy;
    }


    protected override void OnPrepare()
    {
        // Both handlers are set before PrepareCurrentPhase, which then replaces fixedInputHandler
        // with the first phase's target.
        UICamera.genericEventHandler = gameObject;
        UICamera.fixedInputHandler = gameObject;

        PrepareCurrentPhase();
    }

    protected override void OnProcess()
    {
        switch (_currentPhase)
        {
            case TutorialPhase.OpenScreen:
                UpdateWaitButtonClick(craftScreen.gameObject.activeSelf);
                break;
            case TutorialPhase.SelectCraftLevel:
            case TutorialPhase.CraftChanceMessage:
            case TutorialPhase.SelectCraftRune:
                UpdateWaitButtonClick(true);
                break;
            case TutorialPhase.ClickCraftButton:
                // Advances only after the controls blocker is inactive again, so the next phase is
                // not prepared while the screen is still blocked.
                UpdateWaitButtonClick(!craftScreen.controlsBlocker.activeSelf);
                break;
            case TutorialPhase.AfterCraftMessage:
            case TutorialPhase.ClickBackButton:
                UpdateWaitButtonClick(true);
                break;
        }
    }

    protected void UpdateWaitButtonClick(bool additionalConditionResult)
    {
        // A click stays recorded until the condition holds, so a click made while the screen is
        // still opening or blocked counts once it settles.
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
        UICamera.genericEventHandler = null;
        UICamera.fixedInputHandler = null;
    }

    private void OnClick()
    {
        // Only a click on the current phase's target counts; clicks anywhere else leave the flag
        // untouched.
        if (UICamera.lastObjectThatReceivedMessage == UICamera.fixedInputHandler)
        {
            _buttonClicked = true;
            HideCurrentMessage();
        }
    }

    private void PrepareCurrentPhase()
    {
        bool isPart1 = tutorialPart == TutorialPart.Part1;

        switch (_currentPhase)
        {
            case TutorialPhase.OpenScreen:
                UICamera.fixedInputHandler = GetButtonGameObject(enterCraftScreenButton);
                ShowMessage((int)_currentPhase);
                break;
            case TutorialPhase.SelectCraftLevel:
                UICamera.fixedInputHandler = GetButtonGameObject(extremeCraftLevel);
                ShowMessage((int)_currentPhase);
                break;
            // Message phases have no button to press: the hint window's close collider is enabled
            // and made the target, so closing the message advances.
            case TutorialPhase.CraftChanceMessage:
                ShowMessage((int)_currentPhase);
                EnableMessageCollider((int)_currentPhase);
                UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
                break;
            case TutorialPhase.SelectCraftRune:
                UICamera.fixedInputHandler = GetButtonGameObject(craftScreen.enhancedCraftButton.gameObject);
                ShowMessage((int)_currentPhase);
                break;
            case TutorialPhase.ClickCraftButton:
                UICamera.fixedInputHandler = GetButtonGameObject(craftScreen.craftButton.gameObject);
                // Message indices follow the order the player sees them. Part1 shows 0, 1 and 2
                // for OpenScreen, ClickCraftButton and AfterCraftMessage. Part2 shows 0 to 6,
                // matching each phase's enum value.
                ShowMessage(isPart1 ? 1 : 4);
                break;
            case TutorialPhase.AfterCraftMessage:
                ShowMessage(isPart1 ? 2 : 5);
                EnableMessageCollider(isPart1 ? 2 : 5);
                UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
                break;
            case TutorialPhase.ClickBackButton:
                UICamera.fixedInputHandler = GetButtonGameObject(craftScreen.GetFrameInstance().leftButton.gameObject);
                ShowMessage((int) _currentPhase);
                break;
            case TutorialPhase.EndTutorial:
                UICamera.fixedInputHandler = gameObject;
                break;
        }

        // Clearing the flag after every preparation means the click that finished the previous
        // phase cannot also finish this one.
        _buttonClicked = false;
    }

    private TutorialPhase GetNextPhase()
    {
        // EndTutorial has no case, so it maps to itself and the tutorial stays ended.
        TutorialPhase result = _currentPhase;
        bool isPart1 = tutorialPart == TutorialPart.Part1;

        switch (_currentPhase)
        {
            case TutorialPhase.OpenScreen:
                result = isPart1 ? TutorialPhase.ClickCraftButton : TutorialPhase.SelectCraftLevel;
                break;
            case TutorialPhase.SelectCraftLevel:
                result = TutorialPhase.CraftChanceMessage;
                break;
            case TutorialPhase.CraftChanceMessage:
                result = TutorialPhase.SelectCraftRune;
                break;
            case TutorialPhase.SelectCraftRune:
                result = TutorialPhase.ClickCraftButton;
                break;
            case TutorialPhase.ClickCraftButton:
                result = TutorialPhase.AfterCraftMessage;
                break;
            case TutorialPhase.AfterCraftMessage:
                result = isPart1 ? TutorialPhase.EndTutorial : TutorialPhase.ClickBackButton;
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
        SelectCraftLevel,
        CraftChanceMessage,
        SelectCraftRune,
        ClickCraftButton,
        AfterCraftMessage,
        ClickBackButton,
        EndTutorial
    }
}

using UnityEngine;

/// <summary>
/// Battle tutorial step: points at the hand card at cardIndex (set by EffortTutorial) until it is
/// clicked.
/// </summary>
public class ChooseCardTutorial : AbstractTutorial
{
	public int cardIndex = -1;

	private bool _clicked;

	protected override bool NeedStartTutorial()
	{
		return base.NeedStartTutorial() && cardIndex >= 0;
	}

	protected override void OnPrepare()
	{
		UICamera.genericEventHandler = gameObject;
		// GameUI makes the hand's card slots at its start, so they are looked up there, not wired in the scene.
		var cards = GameLogic.Instance().gameUi.GetCardsUI();
		UICamera.fixedInputHandler = cardIndex < cards.Length ? GetButtonGameObject(cards[cardIndex].gameObject) : null;
		ShowMessage(0);
	}

	protected override bool NeedEndTutorial()
	{
		return _clicked || UICamera.fixedInputHandler == null;
	}

	protected override void OnEnd()
	{
		UICamera.genericEventHandler = null;
		UICamera.fixedInputHandler = null;
	}

	private void OnClick()
	{
		_clicked = UICamera.lastObjectThatReceivedMessage == UICamera.fixedInputHandler;
	}
}

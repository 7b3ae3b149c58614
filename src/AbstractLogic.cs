/*
 * Holds the shared state and helpers of one card use. Prepare stores the unit, card and hand
 * index, and ends the logic at once if the unit is already dead. Subclasses drive Update, server
 * responses and events until IsEnd is true. ConfirmCardUsed reports the use to the unit, its
 * server unit and the used-cards panel. The camera helpers work in pairs, with a save on the first
 * move and a restore on the revert.
 */
using UnityEngine;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;

/// <summary>
/// Base of the client logics that LogicProcessor runs one at a time: a card's use by a unit,
/// started here (main logic) or replayed from a server event.
/// </summary>
public abstract class AbstractLogic
{
	protected Unit _unit;
	protected CardData _card;
	protected int _cardIndex = -1;
	protected bool _isEnd;
	protected bool _isMainLogic;
	protected bool _prepareFromServerEvent;
	protected bool _receivedGameEndedEvent;
	protected CameraMovement _cameraMovement;

	private bool _cameraMoveStarted;
	private bool _cameraSaved;
	private bool _cardUseConfirmed;

	public virtual void Prepare(Unit unit, CardData card, int cardIndex, bool isMainLogic)
	{
		_unit = unit;
		_card = card;
		_cardIndex = cardIndex;
		_isMainLogic = isMainLogic;
		_cameraMovement = SingletonOneScene<GameLogic>.Instance().GetCameraMovement();
		// A logic prepared for a dead unit starts already ended, so IsEnd is true before any
		// Update runs.
		_isEnd = unit != null && unit.IsDead();
	}

	public virtual void Prepare(CardUsedEvent e, bool isMainLogic)
	{
		_isEnd = true;
	}

	public virtual void Clear()
	{
		_cameraMoveStarted = false;
	}

	public abstract void Update();

	public virtual void OnEvent(GameLogic.Events eventId, object args)
	{
	}

	public virtual bool CanBeCanceled()
	{
		return true;
	}

	public abstract void OnServerResponse(AbstractResponse response);

	public abstract void OnServerEvent(AbstractEvent e);

	public bool IsEnd()
	{
		return _isEnd;
	}

	public bool IsMainLogic()
	{
		return _isMainLogic;
	}

	public void ForceEnd()
	{
		_isEnd = true;
	}

	public void SetGameEnded()
	{
		_receivedGameEndedEvent = true;
	}

	public void ConfirmCardUsed(int action)
	{
		// Each logic confirms at most once, and never when it was prepared from a server event; a
		// missing unit or card, or a negative index (the -1 default), also skips it.
		if (_cardUseConfirmed || _prepareFromServerEvent || _unit == null || _card == null || _cardIndex < 0)
			return;
		_cardUseConfirmed = true;
		_unit.CardUsed(_cardIndex, action);
		_unit.GetServerUnit().SendUnitUseCard(_card.id, action);
		AddUsedCard(_card, false, false, true);
	}

	protected bool IsCameraMoveToPosition()
	{
		// The flag clears itself once the camera stops moving or is gone, so a subclass can poll
		// this each Update to wait for the move to finish.
		if (_cameraMoveStarted && (_cameraMovement == null || !_cameraMovement.IsMove()))
			_cameraMoveStarted = false;
		return _cameraMoveStarted;
	}

	protected void MoveCameraToPosition(Vector3 position)
	{
		if (_cameraMovement == null)
			return;
		// Only the first move saves the transform, so a revert returns to where the camera was
		// before this logic moved it, not to a point between moves.
		if (!_cameraSaved)
		{
			_cameraMovement.SaveTransform();
			_cameraSaved = true;
		}
		_cameraMovement.MoveTo(position, false, true);
		_cameraMoveStarted = true;
	}

	protected void RevertCameraToStartPosition()
	{
		if (_cameraMovement != null && _cameraSaved)
			_cameraMovement.RestoreTransform(true);
		_cameraSaved = false;
	}

	protected void SetUnitsStatsVisible(bool visible, bool onlyOwnUnit)
	{
		if (!onlyOwnUnit)
			SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(visible);
		else if (_unit != null && _unit.GetHUD() != null)
			_unit.GetHUD().SetStatsVisible(visible);
	}

	protected void SetLockInput(bool lockInput)
	{
		SingletonOneScene<GameLogic>.Instance().SetLockUIInput(lockInput);
		if (_cameraMovement != null)
			_cameraMovement.SetLockInput(lockInput);
	}

	protected void AddUsedCard(CardData card, bool isTriggered, bool isEnemy, bool startAnimation)
	{
		GameUI gameUi = SingletonOneScene<GameLogic>.Instance().gameUi;
		if (gameUi == null || gameUi.usedCardsUI == null || gameUi.enemyUsedCardsUI == null)
			return;
		gameUi.AddUsedCard(card, isTriggered, isEnemy);
		if (startAnimation)
			gameUi.StartUsedCardsAnimation();
	}
}

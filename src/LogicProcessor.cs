/*
 * Keeps a queue of logic factories and a list of game actions and steps both from Update. A queued
 * logic is built and prepared only after the one before it has ended. Pending game actions run
 * before the next logic starts, or alongside the current one after PassBackCurrentGameAction.
 * Server responses and events go to the current logic, and the events they trigger are unfolded
 * into queued logics, immediate GameLogic calls or deferred game actions. GameEventsHandler turns
 * the level's game events into quest object switches, messages and popups, muted while loading.
 */
using System;
using System.Collections.Generic;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameEvents;
using SelroVan.GameOperations;
using SelroVan.Operations;

/// <summary>
/// Runs the battle's client logics one at a time and the queued game actions between them, and
/// routes server responses, server events and game events to them.
/// </summary>
public class LogicProcessor
{

	/// <summary>
	/// These server events reach GameLogic only through a CallFuncGameAction, so they play in turn
	/// with the other game actions; unlisted ids that reach the default case are dropped.
	/// </summary>
	private static readonly HashSet<EventId> _gameLogicEvents = new HashSet<EventId> {
		EventId.SpawnedUnit, EventId.RemoveStatus, EventId.CardsDropped, EventId.HeroRevived };

	/// <summary>
	/// Factories, not logics: each is built and prepared only when StartNext takes it, so its
	/// Prepare sees the battle as the earlier logics left it.
	/// </summary>
	private readonly List<Func<AbstractLogic>> _queue = new List<Func<AbstractLogic>>();
	private readonly List<AbstractGameAction> _actions = new List<AbstractGameAction>();
	private readonly GameEventsHandler _eventsHandler;
	private AbstractLogic _logic;
	/// <summary>
	/// While set, game actions keep running even though a logic is current; Update clears it once
	/// the actions are empty or the logic ends.
	/// </summary>
	private bool _passBack;

	public LogicProcessor()
	{
		_eventsHandler = new GameEventsHandler(this);
	}

	public GameEventsHandler GetGameEventsHandler()
	{
		return _eventsHandler;
	}

	public void SetIsLoading(bool isLoading)
	{
		_eventsHandler.isLoading = isLoading;
	}

	public void PrepareAfterLoading()
	{
		_eventsHandler.PrepareAfterLoading();
	}

	/// <summary>
	/// The action code picks equip or reload first, then a move (also for any move or jump card),
	/// else a plain use; it starts at once when no logic is running.
	/// </summary>
	public void Add(Unit unit, CardData card, int cardIndex, int slotIndex, int action)
	{
		if (unit == null || card == null)
			return;
		AbstractLogic logic;
		if (action == UseCardRequest.ACTION_EQUIP || action == UseCardRequest.ACTION_RELOAD)
			logic = new EquipLogic(slotIndex, action == UseCardRequest.ACTION_RELOAD);
		else if (action == UseCardRequest.ACTION_MOVE || card.IsMove() || card.IsJump())
			logic = new MoveLogic(card.IsJump());
		else
			logic = new UseLogic();
		Enqueue(() => { logic.Prepare(unit, card, cardIndex, true); return logic; });
		if (_logic == null)
			StartNext();
	}

	public void Add(UnitTurnEvent e)
	{
		ProcessTriggeredEvents(e.triggeredEvents, null);
	}

	public void Add(CardUsedEvent e)
	{
		// Not started here: Update takes it once the current logic and any waiting game actions
		// are done.
		Enqueue(() => CreateLogic(e));
	}

	private AbstractLogic CreateLogic(CardUsedEvent e)
	{
		CardData card = CardsDB.Get(e.cardId);
		AbstractLogic logic;
		if (e.action == UseCardRequest.ACTION_EQUIP || e.action == UseCardRequest.ACTION_RELOAD)
			logic = new EquipLogic(e.equipSlotIndex, e.action == UseCardRequest.ACTION_RELOAD);
		else if (e.action == UseCardRequest.ACTION_MOVE)
			logic = new MoveLogic(card != null && card.IsJump());
		else
			logic = new UseLogic();
		// The events this card use triggered are unfolded only now, with the new logic as their
		// owner, so the logics they add queue after it.
		logic.Prepare(e, false);
		ProcessTriggeredEvents(e.triggeredEvents, logic);
		return logic;
	}

	private void Enqueue(Func<AbstractLogic> logic)
	{
		_queue.Add(logic);
	}

	private void StartNext()
	{
		while (_logic == null && _queue.Count > 0)
		{
			Func<AbstractLogic> create = _queue[0];
			_queue.RemoveAt(0);
			_logic = create();
		}
	}

	/// <summary>
	/// True only on the frame the last logic ends with nothing left queued; game actions take
	/// priority while no logic runs or while passed back.
	/// </summary>
	public bool Update()
	{
		if (_actions.Count > 0 && (_logic == null || _passBack))
		{
			UpdateGameActions();
			_passBack &= _actions.Count > 0;
			return false;
		}

		StartNext();
		if (_logic == null)
			return false;

		_logic.Update();
		if (!_logic.IsEnd())
			return false;

		_logic.Clear();
		_logic = null;
		_passBack = false;
		StartNext();
		if (_logic != null)
			return false;
		// The logics are played out: the dead leave the battle (GameLogic keeps the fallen hero for the revive).
		GameLogic gameLogic = SingletonOneScene<GameLogic>.Instance();
		foreach (Unit unit in gameLogic.GetUnits().FindAll(u => u.IsDead()))
			gameLogic.RemoveUnit(unit);
		return true;
	}

	private void UpdateGameActions()
	{
		// Runs actions in order and stops after the first non-parallel one: for [P1, P2, S1, S2],
		// P1, P2 and S1 update and S2 waits. An action whose Update returns false is removed, and
		// i-- keeps the next one from being skipped.
		for (int i = 0; i < _actions.Count; i++)
		{
			AbstractGameAction action = _actions[i];
			if (!action.Update())
			{
				_actions.Remove(action);
				i--;
			}
			if (!action.isParallel)
				break;
		}
	}

	public void AddGameAction(AbstractGameAction action, int index = -1)
	{
		if (action == null)
			return;
		if (index < 0)
		{
			// Without an index, a normal action goes before the first alwaysLast one and an
			// alwaysLast one at the end: adding B to [A, L] with L alwaysLast gives [A, B, L]. A
			// given index is clamped to the list's end.
			index = action.alwaysLast ? -1 : _actions.FindIndex(a => a.alwaysLast);
			if (index < 0)
				index = _actions.Count;
		}
		_actions.Insert(Math.Min(index, _actions.Count), action);
	}

	public void PassBackCurrentGameAction()
	{
		_passBack = true;
	}

	public bool HasGameActions()
	{
		return _actions.Count > 0 || HasLogic();
	}

	public bool HasLogic()
	{
		return _logic != null || _queue.Count > 0;
	}

	public AbstractLogic GetLogic()
	{
		return _logic;
	}

	public bool IsWorking()
	{
		return HasGameActions();
	}

	public bool CanBeCanceled()
	{
		return _logic != null && _logic.CanBeCanceled();
	}

	/// <summary>
	/// Drops the running and queued logics but leaves the game actions to play out.
	/// </summary>
	public void Clear()
	{
		if (_logic != null)
			_logic.Clear();
		_logic = null;
		_queue.Clear();
		_passBack = false;
	}

	public bool HasLogicThatWaitingForUnitChangeDirectionEvent()
	{
		MoveLogic move = _logic as MoveLogic;
		return move != null && move.GetCurrentState() == MoveLogic.State.WaitingRotationEvent;
	}

	public void ForceEndLogicThatWaitingForUnitChangeDirectionEvent()
	{
		if (HasLogicThatWaitingForUnitChangeDirectionEvent())
			_logic.ForceEnd();
	}

	public void OnEvent(GameLogic.Events eventId, object args)
	{
		if (_logic != null)
			_logic.OnEvent(eventId, args);
	}

	public void OnServerResponse(AbstractResponse response)
	{
		if (_logic == null)
			return;
		// A UseCard response first confirms the card's actions on the logic, before the logic sees
		// the response and before its triggered events are unfolded.
		if (response.code == OperationCodes.UseCard)
			_logic.ConfirmCardUsed(((UseCardResponse)response).actions);
		_logic.OnServerResponse(response);
		ProcessTriggeredEvents(response.triggeredEvents, _logic);
	}

	public void OnServerEvent(AbstractEvent e)
	{
		if (_logic != null)
			_logic.OnServerEvent(e);
		AbstractGameEvent gameEvent = e as AbstractGameEvent;
		// UnitChangedDirection is only forwarded to the current logic above, not unfolded here.
		if (gameEvent != null && e.id != EventId.UnitChangedDirection)
			ProcessTriggeredEvents(new AbstractGameEvent[] { gameEvent }, _logic);
	}

	public void OnGameEvent(GameEvent e)
	{
		_eventsHandler.OnGameEvent(e);
	}

	/// <summary>
	/// Walks the events and, depth first, each one's triggeredEvents with the same owner; a
	/// CardUsed event's own triggered events are left to CreateLogic. Spawn events found in one
	/// call are handled together after its loop.
	/// </summary>
	private void ProcessTriggeredEvents(AbstractGameEvent[] events, AbstractLogic owner)
	{
		if (events == null)
			return;
		GameLogic gameLogic = SingletonOneScene<GameLogic>.Instance();
		List<SpawnEvent> spawns = new List<SpawnEvent>();
		foreach (AbstractGameEvent e in events)
		{
			switch (e.id)
			{
				case EventId.KillUnits:
					KillUnitsEvent kill = (KillUnitsEvent)e;
					Enqueue(() => { KillUnitsLogic logic = new KillUnitsLogic(); logic.Prepare(kill, owner == null || owner.IsMainLogic()); return logic; });
					break;
				case EventId.CardUsed:
					Add((CardUsedEvent)e);
					break;
				case EventId.UnitDied:
					if (((UnitDiedEvent)e).cardUsedEvent != null)
						Add(((UnitDiedEvent)e).cardUsedEvent);
					break;
				case EventId.OverwatchUsed:
					Add(((OverwatchUsedEvent)e).cardUsedEvent);
					break;
				case EventId.Spawn:
					spawns.Add((SpawnEvent)e);
					break;
				case EventId.UnitChangedDirection:
					if (owner != null)
						owner.OnServerEvent(e);
					else
						gameLogic.OnServerEvent(e, true);
					break;
				case EventId.GameEnded:
					// The game end is flagged on the owner and applied on GameLogic at once, not
					// deferred as a game action.
					if (owner != null)
						owner.SetGameEnded();
					gameLogic.OnServerEvent(e, true);
					break;
				default:
					if (_gameLogicEvents.Contains(e.id))
						AddGameAction(new CallFuncGameAction(() => gameLogic.OnServerEvent(e, true)));
					break;
			}
			if (e.id != EventId.CardUsed)
				ProcessTriggeredEvents(e.triggeredEvents, owner);
		}
		if (spawns.Count > 0)
		{
			// The units are spawned at once (the events that follow name them); the showing runs as a game action.
			SpawnerSpawnUnitsGameAction spawnAction = new SpawnerSpawnUnitsGameAction(spawns);
			// Update runs once right away; only an action that is not yet finished (returns true)
			// is queued.
			if (spawnAction.Update())
				AddGameAction(spawnAction);
		}
	}
}

/// <summary>
/// Reacts to the client level's game events: quest objects switched on and off, story messages.
/// </summary>
public class GameEventsHandler
{
	/// <summary>
	/// While true, messages and popups are skipped and switched quest objects are told they are
	/// loading.
	/// </summary>
	public bool isLoading;

	private readonly LogicProcessor _processor;

	public GameEventsHandler(LogicProcessor processor)
	{
		_processor = processor;
	}

	public List<QuestObjects.QuestObject> GetQuestObjects()
	{
		List<QuestObjects.QuestObject> list = new List<QuestObjects.QuestObject>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(QuestObjects.QuestObject)))
			list.Add((QuestObjects.QuestObject)o);
		return list;
	}

	public void PrepareAfterLoading()
	{
		// Clears only the quest objects' flag; the handler's own isLoading is set through
		// LogicProcessor.SetIsLoading.
		foreach (QuestObjects.QuestObject o in GetQuestObjects())
			o.isLoading = false;
	}

	public void OnGameEvent(GameEvent e)
	{
		switch (e.id)
		{
			case GameEventType.ActivateQuestObject:
			case GameEventType.DeactivateQuestObject:
				int id = ((GameQuestObjectEvent)e).questObjectId;
				foreach (QuestObjects.QuestObject o in GetQuestObjects().FindAll(q => q.questObjectId == id))
				{
					o.isLoading = isLoading;
					o.ActivateQuestObject(e.id == GameEventType.ActivateQuestObject);
				}
				break;
			case GameEventType.GameMessage:
				if (!isLoading)
					_processor.AddGameAction(new GameMessageGameAction((GameMessageEvent)e));
				break;
			case GameEventType.ChallengeComplete:
				if (!isLoading)
					SingletonOneScene<GameLogic>.Instance().gameUi.ShowChallengeCompletePopupMessage(((GameRewardEvent)e).challengeId);
				break;
			case GameEventType.RewardCollected:
				if (!isLoading)
					SingletonOneScene<GameLogic>.Instance().gameUi.ShowRewardPopupMessage(((GameRewardEvent)e).rewardId);
				break;
		}
	}
}

/*
 * Runs a turn-based battle on the server. Users register by team index, the level is built from
 * the first non-AI user's account, units are spawned and ordered, and each turn goes to the
 * movable unit whose effort reaches zero first. Game events reported by the level arrive through
 * OnGameEvent and are mostly queued; ProcessDelayedEvents applies them and returns the pending
 * events, which BroadcastEvent attaches to every outgoing event until ClearDelayedEvents empties
 * the queues. Calls must run in the order RegisterUser for each side, EndRegistration, Init, then
 * Start, and Save writes turn and game-end state after the level's own data.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using SelroVan.GameData;
using SelroVan.Events;
using SelroVan.Statuses;
using SelroVan.Actions;
using SelroVan.QuestEvents;
using SelroVan.GameEvents;
using SelroVan.GameOperations;
using SelroVan.Utils;

namespace SelroVan
{
	public partial class ServerGameLogic : IGameEventsListener
	{
		/// <summary>
		/// Save writes this as the first byte, before the level's data.
		/// </summary>
		public const byte SAVE_VERSION = 4;

		private readonly MissionData _missionData;
		private LevelData _level;

		/// <summary>
		/// Unit whose turn it is; null before Start and while PassTurn is choosing the next unit.
		/// </summary>
		private ServerUnit _currentUnit;
		private bool _isGameEnded = false;
		/// <summary>
		/// Winning team index, or -1 for a loss or draw.
		/// </summary>
		private int _winnerTeam;
		/// <summary>
		/// Set by GameEnded and consumed by ProcessDelayedEvents, so the end-of-game events are
		/// built only once.
		/// </summary>
		private bool _needGenerateGameEndedEvent;

		/// <summary>
		/// Keyed by team index, assigned in registration order from 0.
		/// </summary>
		private readonly Dictionary<int, AbstractUser> _users;
		private AbstractUser _currentUser;

		/// <summary>
		/// ChangeUnitDirecton requires this to be true and then resets it; it is also saved and
		/// restored.
		/// </summary>
		public bool canUnitTurn;

		private Dictionary<int, bool> _teamsHumanity;

		/// <summary>
		/// Death-card processors queued in OnGameEvent and run on the next ProcessDelayedEvents.
		/// </summary>
		private readonly List<UseCardProcessor> _delayedUseCardProcessors;
		/// <summary>
		/// Pending events attached to broadcasts; only ClearDelayedEvents empties this, so every
		/// broadcast before then carries the same events.
		/// </summary>
		private readonly List<AbstractGameEvent> _delayedEvents;
		/// <summary>
		/// Units removed from the level in ProcessDelayedEvents; the list is cleared only in
		/// ClearDelayedEvents.
		/// </summary>
		private List<ServerUnit> _delayedDiedUnits;
		private List<GameQuestObjectEvent> _delayedSpawnEvents;
		private List<GameQuestObjectEvent> _delayedDamageUnitEvents;

		/// <summary>
		/// First human main hero to die, kept in the level so ReviveHero can restore it.
		/// </summary>
		private ServerUnit _diedHero;
		private bool _isHeroRevived;

		/// <summary>
		/// Reward ids from RewardCollected events, expanded into items by GetReward.
		/// </summary>
		private List<int> _collectedRewards;
		private bool _isStarted;

		/// <summary>
		/// Built when the game ends and held until ClearDelayedEvents(true) sends it through the
		/// level.
		/// </summary>
		private GameMissionEndedEvent _missionEndedEvent;

		private bool _isPvpGame = false;

		/// <summary>
		/// Incremented on each granted turn and sent in UnitTurnEvent.
		/// </summary>
		private int _unitTurnIndex = 0;

		public ServerGameLogic(MissionData missionData, bool isPvpGame = false)
		{
			_isPvpGame = isPvpGame;

			_missionData = missionData;
			_users = new Dictionary<int, AbstractUser>();
			_teamsHumanity = new Dictionary<int, bool>();

			_delayedUseCardProcessors = new List<UseCardProcessor>();
			_delayedEvents = new List<AbstractGameEvent>();
			_delayedDiedUnits = new List<ServerUnit>();
			_delayedSpawnEvents = new List<GameQuestObjectEvent>();
			_delayedDamageUnitEvents = new List<GameQuestObjectEvent>();

			_collectedRewards = new List<int>();
		}

		//============================================================================================//

		public int UnitTurnIndex
		{
			get
			{
				return _unitTurnIndex;
			}
		}

		/// <summary>
		/// Re-entrancy guard for ProcessDelayedEvents.
		/// </summary>
		private bool test = false;

		public bool IsPvpGame
		{
			get
			{
				return _isPvpGame;
			}
		}

		/// <summary>
		/// Set when a human main hero dies; ReviveHero does not reset it.
		/// </summary>
		public bool IsHeroDied { get; private set; }

		//============================================================================================//

		public void RegisterUser(AbstractUser user, bool isHuman)
		{
			// The team index is the user count before adding, so the first user gets team 0 and
			// the second team 1; humanity is stored under the same key.
			int numUsers = _users.Count;
			_users[numUsers] = user;
			_teamsHumanity[numUsers] = isHuman;
		}

		public void EndRegistration()
		{
			// The level is built from the first non-AI user's account, so at least one non-AI user
			// is required; otherwise _level stays null and the next line throws.
			foreach (var pair in _users)
			{
				var user = pair.Value;
				if (user.IsAi())
					continue;

				_level = new LevelData(user.GetAccountData(), _missionData, this);
				break;
			}

			_level.SetTeamsHumanity(_teamsHumanity);
		}

		public void Init(Stream levelStream, Stream questEventsStream, Stream savedGameStream = null)
		{
			// Quest events load only for a new game, and only when the stream still has unread
			// data.
			_level.Init(levelStream, savedGameStream != null);
			if (questEventsStream != null && questEventsStream.Position != questEventsStream.Length && savedGameStream == null)
				_level.questEventManager.Load(questEventsStream);

			// A restored game sends no GameReadyEvent here; a new game sends each team its own
			// ready event.
			if (savedGameStream != null)
				LoadSavedGame(new BinaryReader(savedGameStream));
			else
			foreach (var pair in _users)
			{
				SendEvent(pair.Key, CreateGameReadyEvent(pair.Key));
			}
		}

		public GameReadyEvent CreateGameReadyEvent(int team)
		{
			// In PvP the opponent is the first user whose team differs from the requested one; it
			// throws if there is none or if that user has no account.
			GameReadyEvent.OpponentData opponentData = null;

			if (IsPvpGame)
			{
				AccountData opponentAccount = null;

				foreach (var pair in _users)
				{
					if (pair.Key != team)
					{
						opponentAccount = pair.Value.GetAccountData();
						if( opponentAccount == null )
							throw new Exception("CreateGameReadyEvent: Opponent peer has no account!");
						break;
					}
				}

				if (opponentAccount == null)
					throw new Exception("CreateGameReadyEvent: No opponent found!");

				opponentData = new GameReadyEvent.OpponentData
				{
					name = opponentAccount.name,
					pvpRating = opponentAccount.pvpRating,
					selectedArmor = opponentAccount.selectedArmor,
					upgrades = opponentAccount.upgrades.ToArray(),
					deck = opponentAccount.GetActiveDeck().ToCardsIdsList(),
					legendaryPlace = opponentAccount.legendaryLadderPlace
				};
			}

			return new GameReadyEvent
			{
				missionId = _missionData.id,
				team = team,
				teamsHumanity = GetTeamsHumanity(),
				opponentData = opponentData
			};
		}

		public void Start()
		{
			// Repeated calls do nothing.
			if (_isStarted)
				return;

			_isStarted = true;

			// Spawn events wait in the delayed queue and go out with the first broadcast.
			_delayedEvents.AddRange(_level.SpawnUnits(_users, _missionData).ToArray());

			if (_isPvpGame)
			{
				//sorting by teams
				int teamsCount = _users.Count;
				// PvP ordering takes one unit per team in turn until every team runs out; for
				// example, team 0 with A,B,C and team 1 with X,Y gives A,X,B,Y,C. Units whose team
				// is at or above the user count are appended afterwards.
				var iterators = new IEnumerator<ServerUnit>[teamsCount];

				for (int i = 0; i < teamsCount; i++)
				{
					int team = i;
					iterators[i] = _level.units.Where(u => u.team == team).GetEnumerator();
				}

				List<ServerUnit> sortedUnits = new List<ServerUnit>();

				int it = 0;
				var exhausted = new bool[teamsCount];
				int exhaustedCount = 0;
				while (exhaustedCount < teamsCount)
				{
					if (!exhausted[it])
					{
						if (iterators[it].MoveNext())
							sortedUnits.Add(iterators[it].Current);
						else
						{
							exhausted[it] = true;
							exhaustedCount++;
						}
					}
					it = (it + 1)%teamsCount;
				}

				sortedUnits.AddRange(_level.units.Where(u => u.team >= teamsCount));

				_level.units.Clear();
				_level.units.AddRange(sortedUnits);
			}
			else
			{
				// Team difference dominates because it is weighted by 10, and within a team Squad
				// units sort first; for example, a team 0 Squad against a team 0 Hero gives -1,
				// and team 1 against team 0 stays between 9 and 11.
				_level.units.Sort((unit1, unit2) => (unit1.team - unit2.team) * 10 + ((unit1.playerUnitType == AccountData.PlayerUnits.Squad) ? -1 : 0) + ((unit2.playerUnitType == AccountData.PlayerUnits.Squad) ? 1 : 0));
			}

			_level.StartMission();
			// The internal call grants the first turn without notifying a previous unit.
			PassTurn(true);
		}

		public void PassTurn(bool isInternalCall = false)
		{

			// Does nothing when no units remain or the game is already over.
			if (_level.units.Count == 0 || _isGameEnded)
				return;

			if (_currentUnit != null)
			{
				// An internal pass in PvP means a timeout, so the owner of a living unit is told
				// its time has ended.
				if (_isPvpGame && isInternalCall && !_currentUnit.IsDead())
				{
					SendEvent(_currentUnit.team, new TurnTimeEndedEvent());
				}
				bool wasControlledByAi = _currentUnit.IsControllerByAi();
				_currentUnit.EndTurn();
				_currentUnit = null;
				// The sender is skipped only when a human passed the turn by request.
				BroadcastEvent(new UnitPassedTurnEvent(), !isInternalCall && !wasControlledByAi);
				_currentUser = null;
			}

			// Re-checked because ending the previous turn can change the game state.
			if (_isGameEnded)
				return;

			// Throws if any movable unit's team has no registered user.
			List<ServerUnit> movableUnits = new List<ServerUnit>(_level.units.Where(unit => unit.IsMovable()));
			int minEffort = Int32.MaxValue;
			// recalc effort
			foreach (var unit in movableUnits)
			{
				if (!_users.ContainsKey(unit.team))
					throw new Exception("No player for team "+unit.team+", unitId=" + unit.id);

				if (unit.GetEffort() < minEffort)
					minEffort = unit.GetEffort();
			}
			// Every movable unit loses the minimum effort, and the first one in list order that
			// hits zero acts; for example, efforts 5,3,7 become 2,0,4, and the second unit gets
			// the turn.
			foreach (var unit in movableUnits)
			{
				unit.DecreaseEffort(minEffort);
				if (unit.GetEffort() == 0 && _currentUnit == null)
					_currentUnit = unit;
			}
			// in any case something bad happened
			if (_currentUnit == null)
				return;

			// Moving the acting unit to the end makes it lose later ties among zero-effort units.
			_level.units.Remove(_currentUnit);
			_level.units.Add(_currentUnit);

			_level.CheckGrenades(_currentUnit);

			// The hand is filled before the user is looked up, and the drawn card ids are sent in
			// UnitTurnEvent.
			int[] cardsDrawn = _currentUnit.FillHand();
			_currentUser = _users[_currentUnit.team];
			bool isAFK = _currentUser.isAFK;

			_currentUnit.PrepareForTurn();
			CheckAndApplyStatuses(Status.Type.UnitStartTurn, _currentUnit);

			_unitTurnIndex++;

			// Sent to every user, including the current one.
			BroadcastEvent(new UnitTurnEvent
			{
				unitId = _currentUnit.id,
				cardsDrawed = cardsDrawn,
				effortChange = minEffort,
				isAFK = isAFK,
                unitTurnIndex = _unitTurnIndex
                
            }, false);
            // If start-of-turn statuses killed the unit, this clearing passes the turn again.
            ClearDelayedEvents(false);
        }

		public LevelData GetLevel()
		{
			return _level;
		}

		public ServerUnit GetCurrentUnit()
		{
			return _currentUnit;
		}

		public List<ServerUnit> GetDiedUnits()
		{
			// Returns the live list, not a copy.
			return _delayedDiedUnits;
		}

		public void AddTriggeredEvent(AbstractGameEvent e)
		{
			_delayedEvents.Add(e);
		}

		public void BroadcastUserEvent(AbstractGameEvent e)
		{
			// The current user is skipped unless there is no current unit or the unit is
			// AI-controlled.
			BroadcastEvent(e, _currentUnit == null || !_currentUnit.IsControllerByAi());
		}

		private void BroadcastEvent(AbstractGameEvent e, bool isFromCurrentUser)
		{
			// Every broadcast first applies the queued work and attaches the pending events.
			e.triggeredEvents = ProcessDelayedEvents();

			foreach (var pair in _users)
			{
				if (isFromCurrentUser && pair.Value == _currentUser)
					continue;
				SendEvent(pair.Key, e);
			}
		}

		public void SendEvent(int team, AbstractEvent e)
		{
			// Only human teams receive events; an unregistered team throws KeyNotFoundException.
			var user = _users[team];
			if(IsHuman(team))
				user.SendServerEvent(e);
		}

		public void OnGameEvent(GameEvent e)
		{
			switch (e.id)
			{
				case GameEventType.RewardCollected:
					_collectedRewards.Add(( (GameRewardEvent)e ).rewardId);
					break;
				case GameEventType.MissionWon:
					// The event's value is the winning team; MissionLose records -1.
					GameEnded(((GameEventWithValue)e).value);
					break;
				case GameEventType.MissionLose:
					GameEnded(-1);
					break;
				case GameEventType.UnitDied:
					{
						GameUnitDiedEvent msg = (GameUnitDiedEvent)e;
						ServerUnit unit = msg.unit;
						// The death card is used as if played by the dying unit on its own cell,
						// with Param1 optionally replaced; the processor and its event are queued
						// for ProcessDelayedEvents.
						if (unit.deathCard != null)
						{
							CellData cell = unit.GetCell();
							UseCardProcessor statusUseCardProcessor = UseCardRequest.UseCard(unit, unit.deathCard, -1, cell, this);

							if (unit.deathCardModifierVal != 0)
							{
								int[] modificationParameter = ModifyParamAction.CreateParameters(ModifyParamAction.ParamName.Param1, ModifyParamAction.ModifierType.Replace, unit.deathCardModifierVal);
								statusUseCardProcessor.AddCustomModifierParameters(modificationParameter);
							}

							CardUsedEvent birthEvent = new CardUsedEvent(unit.id, unit.deathCard.id, cell.i, cell.j, statusUseCardProcessor, (byte)CardUsedEvent.UseType.StatusApplied, -1, -1);
							UnitDiedEvent statusAppliedEvent = new UnitDiedEvent(birthEvent);

							_delayedUseCardProcessors.Add(statusUseCardProcessor);
							_delayedEvents.Add(statusAppliedEvent);
						}
						// The unit is queued for removal, and then a hero death may end the game.
						_delayedDiedUnits.Add(unit);

						CheckIsHeroDied(unit);
					}
					break;
				case GameEventType.SpawnUnits:
					// Spawns and damage are deferred to ProcessDelayedEvents, while kills apply at
					// once.
					_delayedSpawnEvents.Add(((GameQuestObjectEvent)e));
					break;
				case GameEventType.KillUnitsInTriggerZone:
					OnKillUnitsInTriggerZone((GameQuestObjectEvent)e);
					break;
				case GameEventType.KillUnitsWithQuestObjectId:
				case GameEventType.KillUnitsWithQuestObjectIdNoRevive:
					OnKillUnitsWithQuestObjectId((GameQuestObjectEvent)e);
					break;
				case GameEventType.KillUnitsInTriggerZoneNoRevive:
				case GameEventType.KillUnitsInTriggerZoneInstantly:
					OnKillUnitsInTriggerZone((GameQuestObjectEvent)e);
					break;
				case GameEventType.DamageUnitsWithQuestObjectId:
					_delayedDamageUnitEvents.Add((GameQuestObjectEvent)e);
					break;
			}
		}

		void CheckIsHeroDied(ServerUnit unit)
		{
			// Only a human team's main hero counts.
			if (!unit.IsMainHero() || !IsHuman(unit.team))
				return;

			// Before the single revive is spent, the hero stays in the level for ReviveHero; after
			// that, it is removed like any other unit.
			if (!_isHeroRevived)
			{
				_diedHero = unit;
				//revive main hero immediate if possible
				_delayedDiedUnits.Remove(unit);
			}

			IsHeroDied = true;

			// The first human team whose hero is still alive wins; if there is none, the game ends
			// with -1.
			foreach (var keyPair in GetTeamsHumanity())
			{
				if (keyPair.Value) //if human
				{
					var heroDied = IsTeamHeroDead(keyPair.Key);
					if (!heroDied)
					{
						GameEnded(keyPair.Key);
						return;
					}
				}
			}

			GameEnded(-1);
		}

		public void CheckAndApplyStatuses(Status.Type type, ServerUnit unit)
		{
			// Throws on null and skips dead units.
			if (unit == null)
				throw new ArgumentNullException();

			if (unit.IsDead())
				return;

			unit.CheckAndApplyStatuses(type);
		}

		public void CheckAndApplyOverwatch(ServerUnit unit)
		{
			if (unit == null)
				throw new ArgumentNullException();

			if (unit.IsDead())
				return;

			// Count is re-read on every pass because overwatch can add units; only units of other
			// teams are checked.
			for (int i = 0; i < _level.units.Count; i++)
			{
				//copy to prevent exception when event can create new unit
				ServerUnit target = _level.units[i];
				if( target.team == unit.team )
					continue;

				target.CheckAndApplyOverwatch(unit);
			}
		}

		public AbstractGameEvent[] ProcessDelayedEvents() //also process triggered effects
		{
			// A nested call logs an error and returns null without processing.
			if (test)
			{
				Log.Error("Attempt to recurcively process delayed events");
				return null;
			}

			test = true;

			// Order: death-card processors, dead-unit removal, spawns, quest damage, enraged
			// reordering, then game-end events.
			for (int i = 0; i < _delayedUseCardProcessors.Count; i++)
			{
				_delayedUseCardProcessors[i].Use();
			}
			_delayedUseCardProcessors.Clear();

			if (_delayedDiedUnits.Count > 0)
			{
				foreach (var deadUnit in _delayedDiedUnits)
				{
					_level.RemoveUnit(deadUnit.id);
				}
			}

			//spawn units from spawn point
			foreach (var spawnEvent in _delayedSpawnEvents)
			{
				int questObjectId = spawnEvent.questObjectId;
				_delayedEvents.AddRange(_level.SpawnUnits(questObjectId).ToArray());
			}
			_delayedSpawnEvents.Clear();

			//do damage units with questObjectId
			foreach (var damageEvent in _delayedDamageUnitEvents)
			{
				OnDamageUnitsWithQuestObjectId(damageEvent);
			}
			_delayedDamageUnitEvents.Clear();

			//check units with enraged flag - move them to the beginning of units list
			List<ServerUnit> enragedUnits = new List<ServerUnit>();
			foreach (var unit in _level.units)
			{
				// Enraged units drop to zero effort and move to the front, so PassTurn picks them
				// first.
				if (unit.IsEnraged())
				{
					unit.DecreaseEffort(unit.GetEffort());
					enragedUnits.Add(unit);
				}
			}

			if (enragedUnits.Count > 0)
			{
				_level.units.RemoveAll(enragedUnits.Contains);
				_level.units.InsertRange(0, enragedUnits);
			}

			// Runs after the steps above, so deaths they caused are already counted.
			if (_isGameEnded && _needGenerateGameEndedEvent)
			{
				GameEndedGenerateEvent();
				_needGenerateGameEndedEvent = false;
			}

			AbstractGameEvent[] events = null;
			test = false;

			if (_delayedEvents.Count > 0)
			{
				events = _delayedEvents.ToArray();
			}
			// Returns null when nothing is pending.
			return events; // events are cleared manually when they actually was sent to the user
		}

		public void ClearDelayedEvents(bool canSendGameEnded)
		{
			_delayedEvents.Clear();
			_delayedUseCardProcessors.Clear();
			_delayedDiedUnits.Clear();

			// A current unit that died during the sent events loses its turn.
			if (_currentUnit != null && _currentUnit.IsDead())
				PassTurn(true);

			// PassTurn passes false, so the mission-ended event waits for a caller passing true.
			if (_missionEndedEvent != null && canSendGameEnded)
			{
				_level.SendGameEvent(_missionEndedEvent);
				_missionEndedEvent = null;
			}
		}

		public void AbortGame()
		{
			// After this, methods that use the level throw.
			_level = null;
			_currentUnit = null;

			_users.Clear();
			_currentUser = null;
		}

		#region Hellpers
		// Common

		public Dictionary<int, bool> GetTeamsHumanity()
		{
			return _level.GetTeamsHumanity();
		}

		bool IsHuman(int team)
		{
			return _level.IsHuman(team);
		}

		void GameEndedGenerateEvent()
		{
			// Requires an ended game with generation flagged and no event already built.
			if (!_isGameEnded || _missionEndedEvent != null || !_needGenerateGameEndedEvent)
				throw new Exception("Game not end or already create event");

			MissionCompletedEvent.Reward reward = null;
			// A human winner in single-player gets the reward and MissionCompletedEvent directly.
			if (!IsPvpGame && _winnerTeam != -1 && IsHuman(_winnerTeam))
			{
				reward = GetReward(_winnerTeam);
				SendEvent(_winnerTeam, new MissionCompletedEvent(reward, 0, 0));
			}

			// The held event is built for every PvP end, and otherwise only for a human winner.
			if (IsPvpGame || (_winnerTeam != -1 && IsHuman(_winnerTeam)))
			{
				_missionEndedEvent = new GameMissionEndedEvent
				{
					winnerTeam = _winnerTeam,
					reward = reward
				};
			}

			//PVP game will recive mission ended event after all players flush events
			//that trigger mission ended event (for example, when one player left, mission ended event generate "Draw", but
			//second player can die and then we cannot change winner team
			if(!_isPvpGame)
				AddTriggeredEvent(new GameEndedEvent(_winnerTeam));
		}

		void GameEnded(int winner = -1)
		{
			// Once ended, a repeat call is ignored unless it is PvP with winner -1, which resets
			// the winner to -1 and flags generation again.
			if (_isGameEnded)
			{
				if (!_isPvpGame || (IsPvpGame && winner != -1))
					return;
			}

			_isGameEnded = true;
			_winnerTeam = winner;
			_needGenerateGameEndedEvent = true;
		}

		bool IsTeamHeroDead(int team)
		{
			// Counts as dead when the team has no movable Hero or that Hero is dead.
			var movableUnits = new List<ServerUnit>(_level.units.Where(unit => unit.IsMovable() && (unit.team == team)));
			var unitHero = movableUnits.Find(unit => unit.playerUnitType == AccountData.PlayerUnits.Hero);

			return unitHero == null || unitHero.IsDead();
		}

		/// <summary>
		/// Combines collected rewards with challenge quests completed in this mission but not yet
		/// on the account; a victory quest already completed gives only its Parts rewards.
		/// </summary>
		public MissionCompletedEvent.Reward GetReward(int winnerTeam)
		{
			var account = _users[winnerTeam].GetAccountData();

			List<int> cardIds = new List<int>();

			int[] cash = OperationsCalculator.CreateCashArray();
			bool hasCash = false;
			List<RewardItemData> rewardItemDatas = new List<RewardItemData>();

			foreach (var rewardId in _collectedRewards)
			{
				rewardItemDatas.AddRange(RewardsDB.GetRewards(rewardId));
			}

			List<int> completedChallenges = new List<int>();
			int xp = 0;

			foreach (var clientEvent in _level.questEventManager.GetEvents())
			{
				if (!clientEvent.IsChallenge() || !clientEvent.IsComplete())
					continue;

				if (account.IsChallengeCompleted(clientEvent))
					continue;

				if (clientEvent.IsVictoryQuest() && account.IsChallengeCompleted(clientEvent.challengeId))
				{
					foreach (var effect in clientEvent.GetEffects())
					{
						if (effect.type == QuestEffect.Type.Reward)
						{
							rewardItemDatas.AddRange(RewardsDB.GetRewardsByType(effect.GetRewardId(), RewardType.Parts));
						}
					}
					continue;
				}

				foreach (var effect in clientEvent.GetEffects())
				{
					if (effect.type == QuestEffect.Type.Reward)
					{
						rewardItemDatas.AddRange(RewardsDB.GetRewards(effect.GetRewardId()));
					}
				}

				// Main missions add 1 xp per newly completed challenge.
				if (_missionData.isMainMission)
				{
					if (!clientEvent.IsVictoryQuest() || !account.IsChallengeCompleted(clientEvent.challengeId)) //do not add xp if complete victory quest
					{
						xp++;
						completedChallenges.Add(clientEvent.challengeId);
					}
				}
			}

			// Cash adds up per index; for example, two items at index 0 worth 50 and 25 make
			// cash[0] 75.
			foreach (var item in rewardItemDatas)
			{
				if (item.IsCard())
				{
					cardIds.Add(item.GetCard(account));
				}
				else if (item.IsCash())
				{
					int cashIndex = item.GetCashIndex();
					cash[cashIndex] += item.value;
					hasCash |= item.value != 0;
				}
			}

			// Cash, cards, challenges and xp stay unset when empty.
			var reward = new MissionCompletedEvent.Reward();

			if( hasCash )
				reward.cash = cash;

			if (cardIds.Count > 0)
				reward.cards = cardIds.ToArray();

			if (completedChallenges.Count > 0)
			{
				reward.completedChallenges = completedChallenges.ToArray();
				reward.xp = xp;
			}

			// Both checks receive the reward object after it is filled.
			CheckRequireRandomMissions(account, reward);
			AccountUtils.CheckAccountLevelUp(account, reward);

			return reward;
		}

		///sets game to not ended state, so battle can continue
		///must be called when event CanReviveHero was occured in game ended event.
		///don't call it wihout checking, that you can revive hero
		public void ReviveHero()
		{
			// Throws unless the game ended with a hero held back, and throws again after one
			// revive.
			if (!_isGameEnded || _diedHero == null)
				throw new Exception("No hero has died!");

			if (_isHeroRevived)
				throw new Exception("Can revive hero only once!");

			_isGameEnded = false;
			_winnerTeam = -1;
			_diedHero.Revive();
			_diedHero = null;
			_isHeroRevived = true;
		}

		public void ChangeUnitDirecton(ServerUnit.Direction direction)
		{
			if (!canUnitTurn)
				throw new Exception("Unit can't turn now!");

			// Sets the current unit's direction; throws NullReferenceException if no unit is
			// current.
			GetCurrentUnit().SetDirection(direction);
			canUnitTurn = false;
		}

		void OnKillUnitsInTriggerZone(GameQuestObjectEvent e)
		{
			// The NoRevive and Instantly variants spend the revive, so CheckIsHeroDied will not
			// hold the hero back.
			var isKillInstantly = e.id == GameEventType.KillUnitsInTriggerZoneNoRevive || e.id == GameEventType.KillUnitsInTriggerZoneInstantly;
			var triggerZone = _level.triggerZones.Find(zone => zone.questObjectId == e.questObjectId);
			if (triggerZone != null)
			{
				var unitsInTriggerZone = triggerZone.GetUnitsInZone();
				var killedUnitsId = new List<int>();

				foreach (var unit in unitsInTriggerZone)
				{
					// Already dead units are skipped and left out of the KillUnitsEvent.
					if (unit.IsDead())
						continue;
					
					if (isKillInstantly && unit.IsMainHero())
					{
						_isHeroRevived = true;
					}

					unit.Kill();
					killedUnitsId.Add(unit.id);
				}
				AddTriggeredEvent(new KillUnitsEvent(killedUnitsId.ToArray(), true));

			}
			else
			{
				// A quest object id with no matching zone throws.
				throw new Exception("Can't find trigger zone with id " + e.questObjectId);
			}
		}

		void OnKillUnitsWithQuestObjectId(GameQuestObjectEvent e)
		{
			var killedUnitsId = new List<int>();
			// Only the NoRevive variant spends the revive.
			var isKillInstantly = e.id == GameEventType.KillUnitsWithQuestObjectIdNoRevive;
			foreach (var unit in _level.units.Where(u => u.questObjectId == e.questObjectId && !u.IsDead()))
			{
				if (isKillInstantly && unit.IsMainHero())
				{
					_isHeroRevived = true;
				}
				unit.Kill();
				killedUnitsId.Add(unit.id);
			}
			AddTriggeredEvent(new KillUnitsEvent(killedUnitsId.ToArray(), true));
		}

		void OnDamageUnitsWithQuestObjectId(GameQuestObjectEvent e)
		{
			foreach (var unit in _level.units.Where(u => u.questObjectId == e.questObjectId && !u.IsDead()))
			{
				// Deals the event's value to each living unit tagged with the quest object id.
				unit.Damage(e.value, null, null);
			}
		}

		#endregion

		#region Save/Load

		public void Save(BinaryWriter writer)
		{
			writer.Write(SAVE_VERSION);
			_level.Save(writer);

			// A current unit no longer in the level is dropped, and id 0 is written to mean none.
			if (_currentUnit != null && !_level.units.Contains(_currentUnit))
				_currentUnit = null;

			// Field order must match the read order: GameUtils.LoadSavedGame reads through
			// needGenerateGameEndedEvent, and LoadSavedGame reads the rest.
			writer.Write(_currentUnit != null ? _currentUnit.id : 0);
			writer.Write(canUnitTurn);

			writer.Write(_diedHero != null ? _diedHero.id : 0);
			writer.Write(_isHeroRevived);

			writer.Write(_isGameEnded);
			writer.Write(_winnerTeam);
			writer.Write(_needGenerateGameEndedEvent);
			writer.Write(_isStarted);

			writer.Write(_collectedRewards.Count);
			foreach (var rewardId in _collectedRewards)
			{
				writer.Write(rewardId);
			}
		}

		public void LoadSavedGame(BinaryReader reader)
		{
			// The level reads its own data before the fields below are restored.
			var savedGameData = GameUtils.LoadSavedGame(reader, _level);

			// Id 0 means no current unit; otherwise that unit's team user becomes current.
			if (savedGameData.currentUnitId != 0)
			{
				_currentUnit = _level.FindUnit(savedGameData.currentUnitId);
				_currentUser = _users[_currentUnit.team];
			}
			canUnitTurn = savedGameData.canUnitTurn;

			if (savedGameData.diedHeroId != 0)
			{
				_diedHero = _level.FindUnit(savedGameData.diedHeroId);
			}
			_isHeroRevived = savedGameData.isHeroRevived;

			_isGameEnded = savedGameData.isGameEnded;
			_winnerTeam = savedGameData.winnerTeam;
			_needGenerateGameEndedEvent = savedGameData.needGenerateGameEndedEvent;
			// _isStarted and the rewards are read here in the order Save wrote them.
			_isStarted = reader.ReadBoolean();

			int collectedRewardsCount = reader.ReadInt32();
			for (int i = 0; i < collectedRewardsCount; i++)
			{
				_collectedRewards.Add(reader.ReadInt32());
			}
		}

		#endregion

		#region IPvpInputHandler methods

		public AbstractUser GetCurrentPlayer()
		{
			return _currentUser;
		}

		public bool IsGameEnded()
		{
			return _isGameEnded;
		}

		public bool IsStarted()
		{
			return _isStarted;
		}

		public void PlayerReserverQteTime()
		{
			// Throws unless the current unit can use rage.
			if (!_currentUnit.CanUseRage())
			{
				throw new Exception("Can't use qte rage with buff SpecialType.CantUseRageQte or Rage not full");
			}
			_level.SendGameEvent( new GameEvent(GameEventType.PlayerReserverQteTime) );
		}

		public Dictionary<int, AbstractUser> GetUsers()
		{
			// Returns the live dictionary, not a copy.
			return _users;
		}

		#endregion
	}
}

/*
 * Holds a level's quest events and drives them from incoming game events, saving and loading them
 * in a versioned binary format together with named integer global parameters and the order in
 * which events completed. A parameter-change event adds to one parameter, then feeds a changed
 * notification carrying the new value back through the same dispatch so the quest events see it.
 * Events switched on through SetEventActive get one extra pass with an Empty event after the next
 * dispatch. Loading replays the effects of completed events onto the level in completion order.
 * Reward lookups split a single card list across completed events by their position in the event
 * list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SelroVan.GameEvents;
using SelroVan.Events;
using SelroVan.GameData;


namespace SelroVan.QuestEvents {
	public class QuestEventManager : IGameEventsListener {
		/// <summary>
		/// Always written by Save; Load reads the stored version instead and skips sections that
		/// older streams lack.
		/// </summary>
		public const byte VERSION = 15;

		readonly AccountData _userAccount;
		readonly LevelData _level;
		readonly List<QuestEvent> _events;
		/// <summary>
		/// Events activated since the last dispatch; OnGameEvent checks them once more and then
		/// clears the list.
		/// </summary>
		List<QuestEvent> _eventsToRecheck;
		bool _wonMission;
		bool _loseMission;
		MissionCompletedEvent.Reward _reward;
		/// <summary>
		/// Indices into _events in completion order; OnEventComplete moves an index to the end
		/// instead of adding it twice.
		/// </summary>
		List<int> _completedEvents;
		/// <summary>
		/// Parallel to _globalParameterNames: the same index gives a parameter's name and value,
		/// and Save indexes both lists with one counter.
		/// </summary>
		List<int> _globalParameters = new List<int>();
		List<string> _globalParameterNames = new List<string>();
		/// <summary>
		/// Version of the last loaded stream; stays 0 until Load runs.
		/// </summary>
		byte _version;
		IQuestListener _listener;

		public QuestEventManager(AccountData userAccount = null, LevelData level = null) {
			_userAccount = userAccount;
			_level = level;
			_events = new List<QuestEvent>();
			_eventsToRecheck = new List<QuestEvent>();
			_completedEvents = new List<int>();
		}

		/// <summary>
		/// Taken from the account during Load for victory challenge events; if there are several,
		/// the last one read decides. Stays false without an account.
		/// </summary>
		public bool isVictoryChallengeCompletedOnInit { get; private set; }

		/// <summary>
		/// Appends events and parameters to any already held; only the completion list is cleared,
		/// and only for streams newer than version 14.
		/// </summary>
		public void Load(Stream stream) {
			if(stream == null) throw new ArgumentNullException("stream");
			BinaryReader reader = new BinaryReader(stream);
			byte version = reader.ReadByte();
			_version = version;

			int count = reader.ReadInt32();
			for(int i = 0; i < count; i++) {
				QuestEvent newEvent = new QuestEvent(reader, version, _level);
				// Challenges the account has already completed are loaded inactive, so they do not
				// react to game events.
				if((_userAccount != null) && _userAccount.IsChallengeCompleted(newEvent)) {
					newEvent.isActive = false;
				}
				if(_userAccount != null && newEvent.IsVictoryQuest() && newEvent.IsChallenge()) {
					isVictoryChallengeCompletedOnInit = _userAccount.IsChallengeCompleted(newEvent.challengeId);
				}
				AddEvent(newEvent);
			}

			// Streams below version 9 carry no parameters, and streams below 15 carry no
			// completion list, so no effects are replayed for them.
			if(version > 8) {
				int parameterCount = reader.ReadInt32();
				for(int i = 0; i < parameterCount; i++) {
					_globalParameterNames.Add(reader.ReadString());
					_globalParameters.Add(reader.ReadInt32());
				}
			}
			if(version > 14) {
				int completedCount = reader.ReadInt32();
				_completedEvents.Clear();
				for(int i = 0; i < completedCount; i++) {
					_completedEvents.Add(reader.ReadInt32());
				}

				// Reapplies each completed event's effects in completion order, so the level
				// matches its saved state. Without a level nothing is replayed.
				if(_level != null) {
					List<QuestEvent> completedEvents = GetOrderedCompletedEvents();
					foreach(QuestEvent questEvent in completedEvents) {
						List<QuestEffect> effects = questEvent.GetEffects();
						foreach(QuestEffect effect in effects) {
							effect.ApplyAfterLoading(_level);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the sections in the same order Load reads them, always under VERSION, so every
		/// section is present.
		/// </summary>
		public void Save(Stream stream) {
			if(stream == null) {
				throw new ArgumentNullException();
			}

			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(VERSION);

			writer.Write(_events.Count);
			foreach(QuestEvent _event in _events) {
				_event.Save(writer);
			}

			writer.Write(_globalParameters.Count);
			for(int count = 0; count < _globalParameters.Count; count++) {
				writer.Write(_globalParameterNames[count]);
				writer.Write(_globalParameters[count]);
			}

			writer.Write(_completedEvents.Count);
			for(int count = 0; count < _completedEvents.Count; count++) {
				writer.Write(_completedEvents[count]);
			}
		}

		/// <summary>
		/// Does nothing without a level. Parameter values are changed by delta. Example: parameter
		/// 2 holds 5 and val is -3, so it becomes 2, and the recursive call takes the else branch
		/// and delivers QuestGlobalParamChanged with value 2. Indexes out of range are ignored.
		/// </summary>
		public void OnGameEvent(GameEvent e) {
			if(_level == null) return;
			if(e.id == GameEventType.ChangeQuestGlobalParam) {
				GameQuestGlobalParameterEvent gqgpEvent = (GameQuestGlobalParameterEvent)e;
				if(gqgpEvent.paramIndex >= 0 && gqgpEvent.paramIndex < _globalParameters.Count) {
					_globalParameters[gqgpEvent.paramIndex] += gqgpEvent.val;
					Log.Debug("Param: " + _globalParameterNames[gqgpEvent.paramIndex] + " value " + _globalParameters[gqgpEvent.paramIndex]);
					OnGameEvent(new GameQuestGlobalParameterEvent(GameEventType.QuestGlobalParamChanged, gqgpEvent.paramIndex, _globalParameters[gqgpEvent.paramIndex]));
				}
			} else {
				foreach(QuestEvent _event in _events) {
					// The listener is told once for each event that reports a change, so a single
					// dispatch can notify it several times.
					if(_event.OnGameEvent(e)) {
						if(_listener != null) {
							_listener.QuestChanged();
						}
					}
				}

				// Newly activated events are checked against an Empty event, so conditions they
				// already meet can fire without waiting for a matching event. Count is read again
				// on every pass, so entries added during the loop are checked before the Clear.
				if(_eventsToRecheck.Count > 0) {
					e = new GameEvent(GameEventType.Empty);
					for(int count = 0; count < _eventsToRecheck.Count; count++) {
						if(_eventsToRecheck[count].OnGameEvent(e)) {
							if(_listener != null) {
								_listener.QuestChanged();
							}
						}
					}
					_eventsToRecheck.Clear();
				}
			}
		}

		public void AddEvent(QuestEvent questEvent) {
			if(questEvent == null) {
				return;
			}

			_events.Add(questEvent);
		}

		/// <summary>
		/// eventId is a position in _events. Deactivating does not remove an event already queued
		/// for recheck.
		/// </summary>
		public void SetEventActive(int eventId, bool activate) {
			if(eventId < 0 || eventId >= _events.Count) {
				return;
			}

			_events[eventId].isActive = activate;
			if(activate) {
				_eventsToRecheck.Add(_events[eventId]);
			}
		}

		/// <summary>
		/// Moves the index to the end. Example: [0, 3, 1] after completing event 3 becomes [0, 1,
		/// 3].
		/// </summary>
		public void OnEventComplete(QuestEvent questEvent) {
			if(_events.Contains(questEvent) == false) {
				return;
			}
			int eventId = _events.IndexOf(questEvent);
			_completedEvents.Remove(eventId);
			_completedEvents.Add(eventId);
		}

		public byte GetVersion() {
			return _version;
		}

		public AccountData GetUserAccount() {
			return _userAccount;
		}

		public List<QuestEvent> GetEvents() {
			return _events;
		}

		/// <summary>
		/// Skips indices outside _events, for example ones loaded from a stream with fewer events.
		/// </summary>
		public List<QuestEvent> GetOrderedCompletedEvents() {
			List<QuestEvent> eventsList = new List<QuestEvent>();
			foreach(int eventId in _completedEvents) {
				if(eventId < 0 || eventId >= _events.Count) {
					continue;
				}
				eventsList.Add(_events[eventId]);
			}
			return eventsList;
		}

		public List<string> GetGlobalParameterNames() {
			return _globalParameterNames;
		}

		public int GetGlobalParameterValueByName(string globalParameterName) {
			// Takes the first exact name match. An unknown name returns 0, which cannot be told
			// apart from a parameter whose value is 0.
			int paramIndex = _globalParameterNames.FindIndex(delegate (string name) { return name == globalParameterName; });
			if(paramIndex < 0) {
				return 0;
			}
			return _globalParameters[paramIndex];
		}

		public int GetGlobalParameterValueByIndex(int globalParameterIndex) {
			if(globalParameterIndex < 0 || globalParameterIndex >= _globalParameters.Count) {
				return 0;
			}
			return _globalParameters[globalParameterIndex];
		}

		public List<int> GetGlobalParameters() {
			return _globalParameters;
		}

		public bool IsWonMission() {
			return _wonMission;
		}

		/// <summary>
		/// Handles the win locally before forwarding it, and needs a non-null level.
		/// </summary>
		public void WonMission(int winnerTeam) {
			_wonMission = true;
			GameEventWithValue gevt = new GameEventWithValue(GameEventType.MissionWon, winnerTeam);
			OnGameEvent(gevt);
			_level.SendGameEvent(gevt);
		}

		public bool IsLoseMission() {
			return _loseMission;
		}

		public void LostMission() {
			_loseMission = true;
			_level.SendGameEvent(new GameEvent(GameEventType.MissionLose));
		}

		public void SetListener(IQuestListener listener) {
			_listener = listener;
		}

		public interface IQuestListener {
			void QuestChanged();
		}

		public void SetReward(MissionCompletedEvent.Reward reward) {
			_reward = reward;
		}

		public MissionCompletedEvent.Reward GetReward() {
			return _reward;
		}

		/// <summary>
		/// Every complete event before this one in _events uses up its own card count. Example: A
		/// is complete with 2 cards, B is incomplete, and the target needs 3, so it gets
		/// cards[2..4].
		/// </summary>
		public CardData[] GetCardRewardForQuestEvent(QuestEvent questEvent) {
			if(questEvent.IsComplete() == false || questEvent.IsChallenge() == false || questEvent.GetRewardCardsNum() == 0) {
				return null;
			}

			if(_reward == null || _reward.cards == null || _reward.cards.Length == 0) {
				return null;
			}

			int startCardIndex = 0;
			foreach(QuestEvent questEventTemp in _events) {
				if(questEventTemp == questEvent) {
					break;
				}

				if(questEventTemp.IsComplete() == false) {
					continue;
				}

				startCardIndex += questEventTemp.GetRewardCardsNum();
			}

			int rewardIndex = 0;
			CardData[] cardReward = new CardData[questEvent.GetRewardCardsNum()];
			for(int count = startCardIndex; count < (startCardIndex + cardReward.Length); count++) {
				cardReward[rewardIndex++] = CardsDB.Get(_reward.cards[count]);
			}

			return cardReward;
		}

		/// <summary>
		/// Adds up the cash items of Reward-type effects by cash index. Returns null when every
		/// value is zero, even though _reward is only checked for null.
		/// </summary>
		public int[] GetCashRewardForQuestEvent(QuestEvent questEvent) {
			if(questEvent.IsComplete() == false || questEvent.IsChallenge() == false) {
				return null;
			}

			if(_reward == null) {
				return null;
			}

			bool isFoundCashReward = false;
			int[] cashReward = new int[OperationsCalculator.CASH_SIZE];
			List<QuestEffect> effects = questEvent.GetEffects();
			foreach(QuestEffect effect in effects) {
				if(effect.type != QuestEffect.Type.Reward) {
					continue;
				}

				RewardItemData[] rewards = RewardsDB.GetRewards(effect.GetRewardId());
				foreach(RewardItemData rewardItem in rewards) {
					if(rewardItem.IsCash() == false) {
						continue;
					}

					cashReward[rewardItem.GetCashIndex()] += rewardItem.value;
					isFoundCashReward |= (rewardItem.value != 0);
				}
			}

			return isFoundCashReward ? cashReward : null;
		}

		/// <summary>
		/// Resolves every reward card id in the order it is stored.
		/// </summary>
		public List<CardData> GetRewardCards() {
			if(_reward == null || _reward.cards == null || _reward.cards.Length == 0) {
				return null;
			}

			List<CardData> cards = new List<CardData>();
			foreach(int cardId in _reward.cards) {
				cards.Add(CardsDB.Get(cardId));
			}

			return cards;
		}

		/// <summary>
		/// Runs the checks on every condition and effect of each event.
		/// </summary>
		public void CheckForPossibleErrors() {
			foreach(QuestEvent questEvent in _events) {
				List<QuestCondition> conditions = questEvent.GetConditions();
				foreach(QuestCondition condition in conditions) {
					condition.ChechForPossibleErrors();
				}
				List<QuestEffect> effects = questEvent.GetEffects();
				foreach(QuestEffect effect in effects) {
					effect.ChechForPossibleErrors();
				}
			}
		}
	}
}

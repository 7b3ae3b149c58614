/*
 * Describes one outcome that a quest event performs when it completes. Each effect is stored as a
 * type plus a key-to-value parameter table whose values are ints, except for the text and reward
 * keys, which hold strings. Setting the type refills that table with defaults. The binary
 * constructor and Save use the same type, count, key/value and delay layout. Apply turns the
 * parameters into calls on the level's quest manager, game events sent through the level, or
 * direct edits of trigger-zone cells. SetOwner must run before ChechForPossibleErrors, which reads
 * the owner's level and name.
 */
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.GameEvents;
using System.IO;


//Key-parameters library:
//	0	Quest Event Id
//	1	Character Id
//	2	Quest Object Id
//	4	String Text
//	5	String Reward Id
//	6	Creep Group
//	7	Global Parameter Index
//	8	Value


namespace SelroVan.QuestEvents
{
    public class QuestEffect
    {
		/// <summary>
		/// Save writes these values as a single byte, and the constructor casts them back from that
		/// byte, so reordering or inserting members changes how stored effects are read.
		/// </summary>
		public enum Type
		{
			None,
			WinMission,
			LoseMission,
			ActivateQuestEvent,
			DeactivateQuestEvent,
			GameMessage,
			ActivateQuestObject,
			Reward,
			SpawnUnits,
			AggressiveBehavior,
			AddToGlobalParameter,
            DeactivateQuestObject,
            KillUnitsInTriggerZone,
            KillUnitsWithQuestObjectId,
            MakeTriggerZoneImpassable,
            KillUnitsInTriggerZoneNoRevive,
            MakeTriggerZonePassable,
            KillUnitsInTriggerZoneInstantly,
            KillUnitsWithQuestObjectIdNoRevive,
            DamageUnitsWithQuestObjectId,
            SetUnitStatsWithQuestObjectId,
        }
        /// <summary>
        /// Values for these keys are stored as int, except for KEY_STR_TEXT and KEY_STR_REWARD_ID,
        /// which hold strings. Key 3 is not in this set, so IsValidKey drops it on load.
        /// </summary>
        public const int KEY_EVENT_ID = 0;
        public const int KEY_CHARACTER_ID = 1;
        public const int KEY_QUEST_OBJECT_ID = 2;
        public const int KEY_STR_TEXT = 4;
        public const int KEY_STR_REWARD_ID = 5;
        public const int KEY_CREEP_GROUP = 6;
        public const int KEY_GLOBAL_PARAMETER_INDEX = 7;
        public const int KEY_VALUE = 8;
        public const int KEY_HP = 9;
        public const int KEY_EFFORT = 10;
        public const int KEY_DEFENCE = 11;
        public const int KEY_RAGE = 12;


        /// <summary>
        /// Apply, ChechForPossibleErrors and ProcessSetUnitStats index this table without checking,
        /// so a key the current type did not seed throws KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<int, object> parameters;

        public QuestEffect()
        {
		    parameters = new Dictionary<int, object>();
	    }

	    public QuestEffect(BinaryReader input, int version)
	    {
		    parameters = new Dictionary<int, object>();
		    // Assigning the type runs InitParameters, which seeds that type's defaults, and the
		    // loop below overwrites them with stored values. A stored None leaves the table empty,
		    // because _type already starts as None and nothing is seeded.
		    type = (Type) input.ReadByte();
		    var n = input.ReadInt32();
		    for (var i = 0; i < n; i++)
		    {
			    var key = input.ReadInt32();
                // The key alone decides whether a string or an int follows, which matches how Save
                // writes each value.
                if (IsStringKey(key))
                {
                    parameters[key] = input.ReadString();
                }
                else
                {
					parameters[key] = input.ReadInt32();
				}

                // The value is read before an unknown key is dropped, so the stream stays aligned.
                // For example, key 3 consumes a four-byte int and is then removed.
                if (!IsValidKey(key))
                {
                    parameters.Remove(key);
                }
            }
            // The format version is compared with KEY_EFFORT, which is 10, so the delay float is
            // read only from version 11 onward. Older data leaves delay at 0.
            if (version > QuestEffect.KEY_EFFORT)
            {
                this.delay = input.ReadSingle();
            }            
	    }

	    public Type type
	    {
		    get { return _type; }
		    // InitParameters runs before _type is stored because it compares the new value against
		    // the old _type to decide whether to reset the table.
		    set 
		    { 
			    InitParameters(value);
			    _type = value;
		    }
	    }

        private Type _type;
        private QuestEvent _owner;
        /// <summary>
        /// This value is attached to outgoing game events only for the types listed in
        /// IsSupportDelay. It is set through SetDelay, the binary constructor or TemplateClone.
        /// </summary>
        public float delay { get; private set; }

        public void SetOwner(QuestEvent e)
	    {
		    _owner = e;
	    }

	    public void Save(BinaryWriter output)
	    {
		    // Delay is written unconditionally after the pairs, whatever the type.
		    output.Write((byte) type);
		    output.Write(parameters.Count);

		    foreach (var param in parameters)
		    {
			    output.Write(param.Key);
                if (this.IsStringKey(param.Key))
                {
                    output.Write((string)param.Value);
                }
                else
                {
					output.Write((int)param.Value);
				}
            }
            output.Write(this.delay);
	    }

        public void SetDelay(float delay)
        {
            // A call for a type outside IsSupportDelay is ignored and leaves the previous delay
            // unchanged.
            if(this.IsSupportDelay())
            {
                this.delay = delay;
            }
        }

        public bool IsSupportDelay()
        {
            return this._type == Type.ActivateQuestObject
                || this._type == Type.DeactivateQuestObject
                || this._type == Type.KillUnitsInTriggerZone
                || this._type == Type.KillUnitsWithQuestObjectId
                || this._type == Type.KillUnitsWithQuestObjectIdNoRevive
                || this._type == Type.KillUnitsInTriggerZoneNoRevive
                || this._type == Type.SpawnUnits
                || this._type == Type.KillUnitsInTriggerZoneInstantly
                || this._type == Type.DamageUnitsWithQuestObjectId;
        }

        /// <summary>
        /// Only the two passability types are reapplied here, because they alone change cell state
        /// directly instead of sending a game event.
        /// </summary>
        public void ApplyAfterLoading(LevelData level)
        {
            if (this._type == Type.MakeTriggerZoneImpassable || 
                this._type == Type.MakeTriggerZonePassable)
            {
                Apply(level);
            }
        }
        
        /// <summary>
        /// A null level is logged and nothing runs. Reward and None have no case, so Apply does
        /// nothing for them.
        /// </summary>
        public void Apply(LevelData level)
        {
	        if (level == null)
	        {
		        Log.Error("QuestEffect: Level not provided");
		        return;
	        }

	        switch (type)
	        {
		        case Type.WinMission:
			        // The value defaults to 0 from InitParameters when it is never edited.
			        level.questEventManager.WonMission((int)parameters[KEY_VALUE]);
			        break;
		        case Type.LoseMission:
			        level.questEventManager.LostMission();
			        break;
		        case Type.ActivateQuestEvent:
			        level.questEventManager.SetEventActive((int)parameters[KEY_EVENT_ID], true);
			        break;
		        case Type.DeactivateQuestEvent:
			        level.questEventManager.SetEventActive((int)parameters[KEY_EVENT_ID], false);
			        break;
		        case Type.GameMessage:
                    this.SendGameEvent(level, new GameMessageEvent((int)parameters[KEY_CHARACTER_ID], (string)parameters[KEY_STR_TEXT]));
			        break;
		        case Type.ActivateQuestObject:
                    // The -1 fills the event's second number, because activation carries no value
                    // parameter.
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.ActivateQuestObject, (int)parameters[KEY_QUEST_OBJECT_ID], -1));
			        break;
		        case Type.SpawnUnits:
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.SpawnUnits, (int)parameters[KEY_QUEST_OBJECT_ID], -1));
			        break;
		        case Type.AggressiveBehavior:
			        var spawnerId = (int)parameters[KEY_QUEST_OBJECT_ID];
			        // Spawners are matched by quest object id, but the creep group comes from the
			        // spawner's position in level.spawners. For example, a match at index 2
			        // aggroes GameUtils.GetCreepGroup(2). When nothing matches, nothing happens.
			        var spawnerIndex = level.spawners.FindIndex(spawner => spawner.questObjectId == spawnerId);
			        if (spawnerIndex != -1)
			        {
				        level.AddAggredGroup(GameUtils.GetCreepGroup(spawnerIndex));
			        }
			        break;
	            case Type.AddToGlobalParameter:
                    this.SendGameEvent(level, new GameQuestGlobalParameterEvent(GameEventType.ChangeQuestGlobalParam, (int)parameters[KEY_GLOBAL_PARAMETER_INDEX], (int)parameters[KEY_VALUE]));
		            break;
	            case Type.DeactivateQuestObject:
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.DeactivateQuestObject, (int)parameters[KEY_QUEST_OBJECT_ID], -1));
		            break;
                case Type.KillUnitsInTriggerZone:
                    // KEY_VALUE defaults to -1 for the kill and damage types unless it is edited.
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.KillUnitsInTriggerZone, (int)parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE]));
		            break;
                case Type.KillUnitsWithQuestObjectId:
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.KillUnitsWithQuestObjectId, (int)parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE]));
                    break;
                case Type.MakeTriggerZoneImpassable:
                case Type.MakeTriggerZonePassable:
                    {
                        var triggeZoneId = (int)parameters[KEY_QUEST_OBJECT_ID];
                        // Find returns the first zone with this id, or null. A null result is
                        // logged and leaves every cell unchanged.
                        var zones = level.triggerZones.Find(zone => zone.questObjectId == triggeZoneId);
                        if (zones == null)
                        {
                            Log.Error("QuestEffect: missing triggerZone with id: " + triggeZoneId);
                            break;
                        }
                        foreach (var cell in zones.cells)
                        {
                            if(type == Type.MakeTriggerZoneImpassable)
                            {
                                // Both flags are set, so the cell reads as busy whatever its
                                // occupant.
                                cell.alwaysBusy = true;
                                cell.isBusy = true;
                            }
                            else
                            {
                                cell.alwaysBusy = false;
                                // Clearing the pin restores isBusy from occupancy: a cell with an
                                // occupant stays busy, and an empty one becomes free.
                                cell.isBusy = cell.occupant != null;
                            }

						}
                    }
                    break;
                case Type.KillUnitsInTriggerZoneNoRevive:
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.KillUnitsInTriggerZoneNoRevive, (int)parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE]));
                    break;
                case Type.KillUnitsInTriggerZoneInstantly:
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.KillUnitsInTriggerZoneInstantly, (int)parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE]));
                    break;
                case Type.KillUnitsWithQuestObjectIdNoRevive:
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.KillUnitsWithQuestObjectIdNoRevive, (int)parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE]));
                    break;
                case Type.DamageUnitsWithQuestObjectId:
                    this.SendGameEvent(level, new GameQuestObjectEvent(GameEventType.DamageUnitsWithQuestObjectId, (int)parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE]));
                    break;
                case Type.SetUnitStatsWithQuestObjectId:
                    this.ProcessSetUnitStats(level);
                    break;
            }
        }

        /// <summary>
        /// This throws on the first problem found for the current type instead of collecting them.
        /// Each message starts with the owner's name and the effect type.
        /// </summary>
        public void ChechForPossibleErrors()
        {
            LevelData levelData = _owner.GetLevel();
            if(levelData == null)
            {
                throw new System.Exception("Level data is null");
            }

            string errorBase = "QuestEvent name: " + _owner.name
                + " effect: " + _type + " ";

            // Types without a case here are not checked: GameMessage, WinMission, LoseMission,
            // AggressiveBehavior, and the quest-object-id kill, damage and stat types.
            switch (_type)
            {
                case Type.ActivateQuestEvent:
                case Type.DeactivateQuestEvent:
                    {
                        var questEventId = (int)parameters[KEY_EVENT_ID];
                        // Event ids are checked as indexes into the manager's event list. With 3
                        // events, ids 0 to 2 pass, while -1 (the unset default) and 3 throw.
                        if(questEventId < 0 || questEventId >= levelData.questEventManager.GetEvents().Count)
                        {
                            throw new System.Exception(errorBase + ": missing quest event with id: " + questEventId);
                        }
                    }
                    break;
                case Type.ActivateQuestObject:
                case Type.DeactivateQuestObject:
                    {
                        var questObjectId = (int)parameters[KEY_QUEST_OBJECT_ID];
                        // 0 is the default that InitParameters seeds, so it is treated as unset.
                        if (questObjectId == 0)
                        {
                            throw new System.Exception(errorBase + ": missing questObjectId: " + questObjectId);
                        }

                        // Quest objects are looked up in the running GameLogic scene singleton,
                        // not in levelData.
                        var eventsHandler = SingletonOneScene<GameLogic>.Instance().GetLogicProcessor().GetGameEventsHandler();
                        var questObjects = eventsHandler.GetQuestObjects();

                        var questObject = questObjects.Find(obj => obj.questObjectId == questObjectId);
                        if (questObject == null)
                        {
                            throw new System.Exception(errorBase + ": missing questObject with id: " + questObjectId);                          
                        }
                    }
                    break;
                case Type.Reward:
                    {
                        if(string.IsNullOrEmpty((string)parameters[KEY_STR_REWARD_ID]))
                        {
                            throw new System.Exception(errorBase + ": rewardId is null or empty");
                        }

                        // Any exception from RewardsDB.GetRewards is rethrown with the effect
                        // context and the original message.
                        try
                        {
                            RewardsDB.GetRewards(GetRewardId());
                        }
                        catch (System.Exception e)
                        {
                            throw new System.Exception(errorBase + ": can't find reward with id: "
                                + (string)parameters[KEY_STR_REWARD_ID] + " exception: " + e.Message);
                        }                        
                    }
                    break;
                case Type.SpawnUnits:
                    {
                        var spawnerQuestId = (int)parameters[KEY_QUEST_OBJECT_ID];
                        var spawnerData = levelData.spawners.Find(obj => obj.questObjectId == spawnerQuestId);
                        // An id of 0 throws even if some spawner happens to carry quest object id
                        // 0.
                        if(spawnerData == null || spawnerQuestId == 0)
                        {
                            throw new System.Exception(errorBase + ": missing spawner with id: " + spawnerQuestId);
                        }
                    }
                    break;
                case Type.AddToGlobalParameter:
                    {
                        var globalParameterIndex = (int)parameters[KEY_GLOBAL_PARAMETER_INDEX];
                        var globalParameters = levelData.questEventManager.GetGlobalParameters();
                        // The same index rule as for event ids applies, here over the global
                        // parameter list.
                        if (globalParameterIndex < 0 || globalParameterIndex >= globalParameters.Count)
                        {
                            throw new System.Exception(errorBase + ": missing global parameter id: " + globalParameterIndex);
                        }
                    }
                    break;
                case Type.KillUnitsInTriggerZone:
                case Type.MakeTriggerZoneImpassable:
                case Type.KillUnitsInTriggerZoneNoRevive:
                case Type.MakeTriggerZonePassable:
                case Type.KillUnitsInTriggerZoneInstantly:
                    {
                        var triggerZoneId = (int)parameters[KEY_QUEST_OBJECT_ID];
                        var trigger = levelData.triggerZones.Find(obj => obj.questObjectId == triggerZoneId);
                        if (trigger == null || triggerZoneId == 0)
                        {
                            throw new System.Exception(errorBase + ": missing triggerZone with id: " + triggerZoneId);
                        }
                    }
                    break;
            }
        }

        private void ProcessSetUnitStats(LevelData level)
        {
            if(level == null)
            {
                return;
            }

            int questObjectId = (int)this.parameters[KEY_QUEST_OBJECT_ID];

            // Every non-null unit with a matching quest object id receives the four stored stats,
            // which are -1 unless edited. If no unit matches, nothing changes.
            foreach(var unit in level.units)
            {
                if(unit == null || unit.questObjectId != questObjectId)
                {
                    continue;
                }

                unit.SetStats((int)this.parameters[KEY_HP], (int)this.parameters[KEY_EFFORT],
                    (int)this.parameters[KEY_DEFENCE], (int)this.parameters[KEY_RAGE]);
            }
        }

        private void SendGameEvent(LevelData levelData, GameEvent e)
        {
            // Only types in IsSupportDelay attach the delay. For example, a GameMessage effect
            // sends its event without any stored delay.
            if (this.IsSupportDelay())
            {
                e.SetDelay(this.delay);
            }
            levelData.SendGameEvent(e);
        }

        private bool IsStringKey(int key)
        {
            return key == KEY_STR_TEXT || key == KEY_STR_REWARD_ID;
        }

        /// <summary>
        /// The binary constructor drops any key outside this set.
        /// </summary>
        private bool IsValidKey(int key)
        {
            return key == KEY_CHARACTER_ID || key == KEY_EVENT_ID || key == KEY_QUEST_OBJECT_ID
                || key == KEY_STR_REWARD_ID 
                || key == KEY_STR_TEXT || key == KEY_CREEP_GROUP 
                || key == KEY_GLOBAL_PARAMETER_INDEX || key == KEY_VALUE
                || key == KEY_HP || key == KEY_EFFORT || key == KEY_DEFENCE
                || key == KEY_RAGE;
        }

        private void InitParameters(Type newType)
        {
			// When the type is unchanged this returns early, so reassigning the same type keeps
			// the edited parameters.
			if(parameters == null || _type == newType)
            {
                return;
            }

            // Values for the previous type are discarded. For example, switching from GameMessage
            // to Reward removes the character id and text and leaves only an empty reward id.
            parameters.Clear();
            switch (newType)
            {
                case Type.ActivateQuestEvent:
                case Type.DeactivateQuestEvent:
                    // -1 marks the event id as unset, and ChechForPossibleErrors rejects it.
                    parameters [KEY_EVENT_ID] = -1;
                    break;
                case Type.GameMessage:
                    parameters [KEY_CHARACTER_ID] = 0;
                    // Key 4 is KEY_STR_TEXT.
                    parameters [4] = string.Empty;
                    break;
                case Type.ActivateQuestObject:
                case Type.DeactivateQuestObject:
                    parameters [KEY_QUEST_OBJECT_ID] = 0;
                    break;
                case Type.Reward:
                    parameters [KEY_STR_REWARD_ID] = string.Empty;
                    break;
                case Type.SpawnUnits:
                    parameters [KEY_QUEST_OBJECT_ID] = 0;
                    break;
                case Type.AggressiveBehavior:
                    parameters [KEY_QUEST_OBJECT_ID] = 0;
                    break;
				case Type.AddToGlobalParameter:
                    parameters [KEY_GLOBAL_PARAMETER_INDEX] = 0;
                    parameters [KEY_VALUE] = 0;
                    break;
                case Type.KillUnitsInTriggerZone:
                case Type.KillUnitsWithQuestObjectId:
                case Type.KillUnitsInTriggerZoneNoRevive:
                case Type.KillUnitsInTriggerZoneInstantly:
                case Type.KillUnitsWithQuestObjectIdNoRevive:
                case Type.DamageUnitsWithQuestObjectId:
                    parameters [KEY_QUEST_OBJECT_ID] = 0;
                    // A new kill or damage effect starts with -1 as its value parameter.
                    parameters[KEY_VALUE] = -1;
                    break;
                case Type.MakeTriggerZoneImpassable:
                case Type.MakeTriggerZonePassable:
                    parameters[KEY_QUEST_OBJECT_ID] = 0;
                    break;
                case Type.WinMission:
                    parameters[KEY_VALUE] = 0;
                    break;
                case Type.SetUnitStatsWithQuestObjectId:
                    parameters[KEY_QUEST_OBJECT_ID] = 0;
                    // These -1 values are passed unchanged to SetStats for every stat that is not
                    // edited.
                    parameters[KEY_HP] = -1;
                    parameters[KEY_EFFORT] = -1;
                    parameters[KEY_DEFENCE] = -1;
                    parameters[KEY_RAGE] = -1;
                    break;
            }
        }

        //REWARD API
        public bool IsReward()
        {
            return this.type == Type.Reward;
        }

        public string GetRewardId()
        {
            // This throws KeyNotFoundException when the table lacks the reward key, as it does
            // after any non-Reward type is set through the property.
            return (string)this.parameters[KEY_STR_REWARD_ID];
        }

        public RewardItemData[] GetRewards()
        {
            return RewardsDB.GetRewards(this.GetRewardId());
        }

        //TEMPLATE
		public QuestEffect TemplateClone()
		{ 
			// Setting the type first seeds defaults, which the copy loop then overwrites. Values
			// are boxed ints and strings, so the copied table does not share entries with the
			// source.
			var effect = new QuestEffect();
			effect.type = type;
            effect.delay = this.delay;

            foreach(var entity in this.parameters)
            {
                effect.parameters[entity.Key] = entity.Value;
            }
			
            // The event link is reset to the unset -1, so ChechForPossibleErrors rejects the clone
            // until the link is set again. The clone has no owner until AddEffect attaches it.
            if (effect.parameters.ContainsKey (KEY_EVENT_ID))
            {
                effect.parameters[KEY_EVENT_ID] = - 1;
            }

			return effect;
		}


    }
}

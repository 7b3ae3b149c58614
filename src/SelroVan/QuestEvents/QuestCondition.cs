/*
 * Models one quest condition as a type, an integer parameter map keyed by the KEY_ constants, a
 * raw completion flag and an inverse flag. Assigning type resets the map to that type's defaults.
 * The condition round-trips through a binary stream, can be cloned as a template and can be reset.
 * After SetOwner links it to a QuestEvent, OnActivate checks current level state, OnGameEvent
 * updates the flag from each game event, and IsComplete reports the flag, flipped when inverse is
 * set.
 */
using SelroVan.GameEvents;

namespace SelroVan.QuestEvents
{
    using System.Collections.Generic;
    using System.IO;
    using SelroVan.GameData;

    public class QuestCondition
    {
        /// <summary>
        /// Save writes these keys into stored data, so changing a value would make older streams
        /// load into the wrong parameters.
        /// </summary>
        public const int KEY_UNIT = 0;
        public const int KEY_COUNT = 1;
        public const int KEY_CURRENT_COUNT = 2;
        public const int KEY_QUEST_OBJECT_ID = 3;
        public const int KEY_TURN_DELAY = 4;
        public const int KEY_CHECK_TYPE = 5;
        public const int KEY_GLOBAL_PARAMETER_INDEX = 7;
        public const int KEY_VALUE = 8;
        public const int KEY_TEAM = 9;

        private Type _type = Type.None;
        private string _textId = string.Empty;
        private QuestEvent _owner;
        /// <summary>
        /// Raw completion state, with IsComplete applying inverse on top of it. Only the stream
        /// constructor, Reset and the evaluation methods change it.
        /// </summary>
        private bool _isComplete = false;

        /// <summary>
        /// When set, IsComplete reports the opposite of the raw flag, so the condition holds until
        /// the underlying event happens.
        /// </summary>
        public bool inverse = false;

        /// <summary>
        /// Holds the per-type settings keyed by the KEY_ constants. Being readonly, the map is
        /// never replaced, only cleared and refilled.
        /// </summary>
        public readonly Dictionary<int, int> parameters;

        public enum Type
        {
            None,
            KillUnit,
            MissionStart,
            EnterTriggerZone,
            KillUnitWithQuestObjectId,
            WonMission,
            NewTurn,
            GlobalParameterCheck,
            UnitsInTriggerZone,
            UnitsOnLevelMoreOrEqual,
            UnitsOnLevelLessOrEqual,
            UnitHealthPercentLessOrEqual,
            ChallengeComplete,
            UnitUseCard,
            IsMainPlayerSpawner
        }

        public enum CheckType
        {
            GreaterEqual,
        }

        public QuestCondition()
        {
            parameters = new Dictionary<int, int>();
        }

        /// <summary>
        /// Reading must mirror Save's order. Setting type first fills that type's defaults, and the
        /// stored pairs then overwrite them, so keys missing from older data keep their defaults.
        /// The text id, inverse and completion fields are present only in streams of version above
        /// 3, 6 and 9 respectively.
        /// </summary>
        public QuestCondition(BinaryReader input, int version) : this()
        {
            type = (Type)input.ReadByte();
            var size = input.ReadInt32();
            for (var i = 0; i < size; ++i)
            {
                var key = input.ReadInt32();
                var val = input.ReadInt32();
                parameters[key] = val;
            }

            if (version > 3)
            {
                _textId = input.ReadString();
            }

            if (version > 6)
            {
                inverse = input.ReadBoolean();
            }

            if (version > 9)
            {
                _isComplete = input.ReadBoolean();
            }
        }

        public Type type
        {
            get { return _type; }
            // Assigning a different type wipes parameters and refills them with that type's
            // defaults. Assigning the same type keeps the current values.
            set
            {
                InitParameters(value);
                _type = value;
            }
        }

        /// <summary>
        /// Always writes the text id, inverse and completion fields, so the output is read back
        /// correctly with any version above 9.
        /// </summary>
        public void Save(BinaryWriter output)
        {
            // The type is stored as one byte, so enum values must stay below 256.
            output.Write((byte)type);
            output.Write(parameters.Count);
            foreach(var p in parameters)
            {
                output.Write(p.Key);
                output.Write(p.Value);
            }
            output.Write(_textId);
            output.Write(inverse);
            output.Write(_isComplete);
        }

        /// <summary>
        /// Every parameter except the kill counter is left unchanged, so thresholds and targets
        /// survive a reset.
        /// </summary>
        public void Reset()
        {
            _isComplete = false;

            if (parameters.ContainsKey(KEY_CURRENT_COUNT))
                parameters[KEY_CURRENT_COUNT] = 0;
        }

        public void SetOwner(QuestEvent e)
        {
            _owner = e;
        }

        /// <summary>
        /// Evaluates the types that depend on current level state, so a condition already met at
        /// activation completes without waiting for an event. It requires SetOwner first. For zone
        /// types it also needs a trigger zone with the configured id, which ChechForPossibleErrors
        /// verifies.
        /// </summary>
        public void OnActivate()
        {
            if (_isComplete)
                return;

            if (_type == Type.EnterTriggerZone)
            {
                var level = _owner.GetLevel();
                var zone = level.triggerZones.Find(zone2 => zone2.questObjectId == parameters[KEY_QUEST_OBJECT_ID]);
                foreach (var u in zone.GetUnitsInZone())
                {
                    // Completes if any player-side unit inside the zone can interact with it and
                    // is not AI-controlled.
                    if (level.IsPlayerUnit(u) && u.CanInteractWithTriggerZone() && !u.IsControllerByAi())
                    {
                        _isComplete = true;
                        break;
                    }
                }

            }
            else if (_type == Type.UnitsInTriggerZone)
            {
                var level = _owner.GetLevel();
                var zone = level.triggerZones.Find(zone2 => zone2.questObjectId == parameters[KEY_QUEST_OBJECT_ID]);
                var team = parameters[KEY_TEAM];
                var counter = 0;
                foreach (var u in zone.GetUnitsInZone())
                {
                    if (u.team == team && u.CanInteractWithTriggerZone())
                        ++counter;
                }
                // With the default count of 0, this holds even when the zone has no units.
                _isComplete = counter >= parameters[KEY_COUNT];
            }
            else if (_type == Type.GlobalParameterCheck)
            {
                var level = _owner.GetLevel();
                var eManager = level.questEventManager;
                var paramValue = eManager.GetGlobalParameterValueByIndex(parameters[KEY_GLOBAL_PARAMETER_INDEX]);
                var checkType = (QuestCondition.CheckType)parameters[KEY_CHECK_TYPE];
                switch(checkType)
                {
                    case CheckType.GreaterEqual:
                        _isComplete = paramValue >= parameters[KEY_VALUE];
                        break;
                }
            }
        }

        /// <summary>
        /// Returns whether the condition is complete after the event, except that the kill types
        /// return true for each counted kill. Once complete, only the unit-count types are
        /// evaluated again, so a later non-matching event cannot clear the flag for the others.
        /// </summary>
        public bool OnGameEvent(GameEvent e)
        {
            if (_isComplete && !NeedRecheckOnAnyEvent())
                return false;

            switch (type)
            {
                case Type.KillUnit:
                    return ProcessKillUnit(e);

                case Type.MissionStart:
                    _isComplete = e.id == GameEventType.MissionStart;
                    return _isComplete;

                case Type.EnterTriggerZone:
                    return ProcessEnterTriggerZone(e);

                case Type.KillUnitWithQuestObjectId:
                    return ProcessKillUnit(e);

                case Type.WonMission:
                    _isComplete = e.id == GameEventType.MissionWon;
                    return _isComplete;

                case Type.NewTurn:
                    if (e.id == GameEventType.NewTurn)
                    {
                        var ev = (GameTurnEvent)e;
                        // Example: activated on turn 3 with a delay of 2, the condition completes
                        // once currentTurn reaches 5.
                        _isComplete = ev.currentTurn - (_owner.GetActivationTurn() + parameters[KEY_TURN_DELAY]) >= 0;
                    }
                    return _isComplete;

                case Type.GlobalParameterCheck:
                    if (e.id == GameEventType.QuestGlobalParamChanged)
                    {
                        var ev = (GameQuestGlobalParameterEvent)e;
                        var checkType = (QuestCondition.CheckType)parameters[KEY_CHECK_TYPE];
                        switch (checkType)
                        {
                            case CheckType.GreaterEqual:
                                // A change to a different global parameter clears the flag here.
                                // Because of the early return above, this happens only while the
                                // condition is not yet complete.
                                _isComplete = ev.paramIndex == parameters[KEY_GLOBAL_PARAMETER_INDEX] && ev.val >= parameters[KEY_VALUE];
                                break;
                        }
                    }
                    return _isComplete;

                case Type.UnitsInTriggerZone:
                    return ProcessUnitsInTriggerZone(e);

                case Type.UnitsOnLevelMoreOrEqual:
                case Type.UnitsOnLevelLessOrEqual:
                    return ProcessUnitsOnLevel(e);

                case Type.UnitHealthPercentLessOrEqual:
                    if (e.id == GameEventType.UnitTakeDamage)
                    {
                        var ev = (GameUnitEvent)e;
                        if (ev.unit.questObjectId == parameters[KEY_QUEST_OBJECT_ID])
                        {
                            // Example: with value 30, the condition completes once a hit leaves
                            // the tracked unit at 30 percent health or less.
                            _isComplete = ev.unit.healthPercent <= parameters[KEY_VALUE];
                        }
                    }
                    return _isComplete;

                case Type.ChallengeComplete:
                    // Checked on any event, not a specific one. A missing account leaves the
                    // condition incomplete.
                    var acc = _owner.GetLevel().questEventManager.GetUserAccount();
                    _isComplete = acc != null && acc.IsChallengeCompleted(parameters[KEY_VALUE]);
                    return _isComplete;

                case Type.UnitUseCard:
                    if(e.id == GameEventType.UnitUseCard)
                    {
                        var ev = (GameUnitUseCardEvent)e;
                        _isComplete = ev.unit.questObjectId == parameters[KEY_QUEST_OBJECT_ID] && ev.cardId == parameters[KEY_VALUE];
                    }
                    return _isComplete;
                case Type.IsMainPlayerSpawner:
                    // Compares the level's main player spawner with the configured id on whatever
                    // event arrives.
                    _isComplete = _owner.GetLevel().mainPlayerSpawnerQuestId == parameters[KEY_QUEST_OBJECT_ID];
                    return _isComplete;
                default:
                    return false;
            }
        }

        public bool IsComplete()
        {
            // Example: with inverse set, a fresh WonMission condition reports complete until the
            // MissionWon event arrives.
            return inverse ? !_isComplete : _isComplete;
        }

        public void SetTextId (string textId)
        {
            _textId = textId;
        }

        public string GetTextId()
        {
            return _textId;
        }
        
        
        /// <summary>
        /// Validates the owner's level and, for the zone and spawner types, that the referenced
        /// object exists with a nonzero id; spawners must also be player spawns. Otherwise it
        /// throws with the event name and type. Other types are not checked.
        /// </summary>
        public void ChechForPossibleErrors()
        {
            var level = _owner.GetLevel();
            if (level == null)
                throw new System.Exception("Level data is null");
            
            switch(_type)
            {
                case Type.EnterTriggerZone:
                case Type.UnitsInTriggerZone:
                    var questObjectId = parameters[KEY_QUEST_OBJECT_ID];
                    var zone = level.triggerZones.Find(obj => obj.questObjectId == questObjectId);
                    if (zone == null || questObjectId == 0)
                    {
                        throw new System.Exception("QuestEvent name: " +_owner.name + ": condition: " + _type + " missing triggerZone with questObjectId: " + questObjectId);
                    }
                    break;
                case Type.IsMainPlayerSpawner:
                    var mainPlayerSpawnerQuestObjectId = parameters[KEY_QUEST_OBJECT_ID];
                    var spawner = level.spawners.Find(obj => obj.questObjectId == mainPlayerSpawnerQuestObjectId);
                    if (spawner == null || !spawner.isPlayerSpawn || mainPlayerSpawnerQuestObjectId == 0)
                    {
                        throw new System.Exception("QuestEvent name: " +_owner.name + ": condition: " + _type + " missing playerSpawner with questObjectId: " + mainPlayerSpawnerQuestObjectId);
                    }
                    break;
            }
        }

        /// <summary>
        /// A KEY_TEAM of -1 accepts any killer team, and for KillUnit a KEY_VALUE of -1 accepts any
        /// victim team. Returns true for each counted kill, even before the count is reached.
        /// Example: with a count of 3, the third matching kill sets the flag.
        /// </summary>
        private bool ProcessKillUnit(GameEvent e)
        {
            if (e.id != GameEventType.UnitDied)
                return false;

            var unit = ((GameUnitEvent)e).unit;
            var requiredKillerTeam = parameters[KEY_TEAM];
            if (requiredKillerTeam != -1 && unit.killedByTeam != requiredKillerTeam)
                return false;

            if (type == Type.KillUnit)
            {
                var requiredTeam = parameters[KEY_VALUE];
                if (requiredTeam != -1 && unit.team != requiredTeam)
                    return false;
            }

            // Operator precedence groups this as (KillUnit and a matching unit type) or (a
            // quest-object kill and a matching quest object id).
            if ((type == Type.KillUnit && unit.dataId == parameters[KEY_UNIT]) ||
                type == Type.KillUnitWithQuestObjectId && unit.questObjectId == parameters[KEY_QUEST_OBJECT_ID])
            {
                if (type == Type.KillUnit)
                    Log.Debug("Unit killed: " + UnitsDB.Get(parameters[KEY_UNIT]).name);
                else
                    Log.Debug("Unit killed: Quest Object Id: " + parameters[KEY_QUEST_OBJECT_ID]);
                // The counter keeps rising past the target; Reset sets it back to 0.
                parameters[KEY_CURRENT_COUNT]++;

                if (parameters[KEY_CURRENT_COUNT] >= parameters[KEY_COUNT])
                {
                    _isComplete = true;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only ever sets the flag and never clears it. The level is taken from the entering unit,
        /// not from the owner.
        /// </summary>
        private bool ProcessEnterTriggerZone(GameEvent e)
        {
            if (e.id != GameEventType.EnterTriggerZone)
                return false;

            var eventData = (GameEnterTriggerZoneEvent)e;
            var questObjectId = eventData.questObjectId;
            var level = eventData.unit.GetLevelData();
            if (questObjectId == parameters[KEY_QUEST_OBJECT_ID] &&
                level.IsPlayerUnit(eventData.unit) && eventData.unit.CanInteractWithTriggerZone() && !eventData.unit.IsControllerByAi())
            {
                Log.Debug("Unit Enter TriggerZone: " + questObjectId);
                _isComplete = true;
            }

            return _isComplete;
        }

        /// <summary>
        /// Recounts all matching-team units in the zone each time a unit enters the watched zone.
        /// Units leaving the zone trigger no recount.
        /// </summary>
        private bool ProcessUnitsInTriggerZone(GameEvent e)
        {
            if (e.id != GameEventType.EnterTriggerZone)
                return false;

            var eventData = (GameEnterTriggerZoneEvent)e;
            var questObjectId = eventData.questObjectId;
            var level = eventData.unit.GetLevelData();
            var zone = level.triggerZones.Find(zone2 => zone2.questObjectId == questObjectId);
            if (questObjectId == parameters[KEY_QUEST_OBJECT_ID])
            {
                var team = parameters[KEY_TEAM];
                var counter = 0;
                foreach(var u in zone.GetUnitsInZone())
                {
                    if (u.team == team && u.CanInteractWithTriggerZone())
                        ++counter;
                }
                _isComplete = counter >= parameters[KEY_COUNT];
                Log.Debug("Units in trigger zone " + questObjectId + " : " + counter + " isComplete " + _isComplete);
            }

            return _isComplete;
        }

        /// <summary>
        /// Recounts the living units of KEY_TEAM whenever a unit is created, dies or is prepared
        /// for a turn. Because these types are evaluated again after completion, the flag can turn
        /// false again. Example: LessOrEqual with a count of 0 completes once the team has no
        /// living units left.
        /// </summary>
        private bool ProcessUnitsOnLevel(GameEvent e)
        {
            if (e.id != GameEventType.UnitCreated &&
                e.id != GameEventType.UnitDied &&
                e.id != GameEventType.UnitPreparedForTurn)
            {
                return false;
            }

            var level = _owner.GetLevel();
            var unitsCount = 0;
            level.units.ForEach(unit =>
            {
                if (unit.team == parameters[KEY_TEAM] && !unit.IsDead())
                    ++unitsCount;
            });
            _isComplete = (_type == Type.UnitsOnLevelMoreOrEqual && unitsCount >= parameters[KEY_COUNT]) ||
                          (_type == Type.UnitsOnLevelLessOrEqual && unitsCount <= parameters[KEY_COUNT]);
            Log.Debug("Units on level: " + unitsCount + " need: " + parameters[KEY_COUNT] + " isComplete: " + _isComplete);

            return _isComplete;
        }

        private bool NeedRecheckOnAnyEvent()
        {
            return _type == Type.UnitsOnLevelLessOrEqual || _type == Type.UnitsOnLevelMoreOrEqual;
        }

        /// <summary>
        /// Only the two kill types have a progress text such as "3/5"; KillUnit takes its unit name
        /// from UnitsDB.
        /// </summary>
        public override string ToString()
        {
            switch (type)
            {
                case Type.KillUnit:
                    return UnitsDB.Get(parameters[KEY_UNIT]).name + " killed: " + parameters[KEY_CURRENT_COUNT] + "/" + parameters[KEY_COUNT];
                case Type.KillUnitWithQuestObjectId:
                    return "Chaos Space Marine killed: " + parameters[KEY_CURRENT_COUNT] + "/" + parameters[KEY_COUNT];
                default:
                    return "Unknown condition";
            }
        }
        
        /// <summary>
        /// Copies the type, inverse, text id and all parameters, including the current kill count.
        /// The completion flag and owner are not copied, so the clone starts incomplete and needs
        /// SetOwner before it is evaluated.
        /// </summary>
        public QuestCondition TemplateClone()
        {
            QuestCondition result = new QuestCondition();
            result.type = type;
            result.inverse = inverse;
            result.SetTextId(_textId);
            foreach (var p in parameters)
            {
                result.parameters[p.Key] = p.Value;
            }
            return result;
        }

        /// <summary>
        /// Each type's defaults supply every key its evaluation reads, so indexing those keys later
        /// does not fail. None, MissionStart and WonMission get an empty map.
        /// </summary>
        private void InitParameters(Type newType)
        {
            // Skipping an unchanged type keeps the current values instead of resetting them to
            // defaults.
            if (parameters == null || _type == newType)
                return;

            parameters.Clear();
            switch(newType)
            {
                case Type.KillUnit:
                parameters[KEY_UNIT] = 0;
                parameters[KEY_COUNT] = 1;
                parameters[KEY_CURRENT_COUNT] = 0;
                parameters[KEY_TEAM] = -1;
                parameters[KEY_VALUE] = -1;
                break;

                case Type.EnterTriggerZone:
                parameters[KEY_QUEST_OBJECT_ID] = 0;
                break;

                case Type.KillUnitWithQuestObjectId:
                parameters[KEY_QUEST_OBJECT_ID] = 0;
                parameters[KEY_COUNT] = 1;
                parameters[KEY_CURRENT_COUNT] = 0;
                parameters[KEY_TEAM] = -1;
                break;

                case Type.NewTurn:
                parameters[KEY_TURN_DELAY] = 0;
                break;

                case Type.GlobalParameterCheck:
                parameters[KEY_CHECK_TYPE] = (int)CheckType.GreaterEqual;
                parameters[KEY_GLOBAL_PARAMETER_INDEX] = 0;
                parameters[KEY_VALUE] = 0;
                break;

                case Type.UnitsInTriggerZone:
                parameters[KEY_QUEST_OBJECT_ID] = 0;
                parameters[KEY_TEAM] = -1;
                parameters[KEY_COUNT] = 0;
                break;

                case Type.UnitsOnLevelMoreOrEqual:
                case Type.UnitsOnLevelLessOrEqual:
                parameters[KEY_TEAM] = -1;
                parameters[KEY_COUNT] = 0;
                break;

                case Type.UnitHealthPercentLessOrEqual:
                parameters[KEY_QUEST_OBJECT_ID] = 0;
                parameters[KEY_VALUE] = 0;
                break;

                case Type.ChallengeComplete:
                parameters[KEY_VALUE] = 0;
                break;

                case Type.UnitUseCard:
                parameters[KEY_QUEST_OBJECT_ID] = 0;
                parameters[KEY_VALUE] = -1;
                break;

                case Type.IsMainPlayerSpawner:
                parameters[KEY_QUEST_OBJECT_ID] = 0;
                break;
            }
        }
    }
}

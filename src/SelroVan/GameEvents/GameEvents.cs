/*
 * Event objects that the rules build inside a level and pass on, as TriggerZoneData does through
 * LevelData.SendGameEvent. The base class holds the GameEventType and a delay, which defaults to 0
 * and may be set through SetDelay or directly, since it is public. Subclasses with a fixed type
 * set the id in their constructor. The others take the id from the caller, so one payload shape
 * can serve several event kinds. Most fields are readonly once built. GameMissionEndedEvent is the
 * exception, because its winner and reward are filled in after construction.
 */
using SelroVan.Events;

namespace SelroVan.GameEvents
{
    /// <summary>
    /// Base of the events that the rules raise inside a level, by GameEventType, with the delay
    /// before the client plays them; the classes below add the unit, card, zone, quest object,
    /// value or reward of each kind.
    /// </summary>
    public class GameEvent
    {
        public readonly GameEventType id;
        /// <summary>
        /// This field is public and mutable, unlike id, so the delay can change after the event has
        /// been built.
        /// </summary>
        public float delay;

        public GameEvent(GameEventType id)
        {
            this.id = id;
        }

        public void SetDelay(float delay)
        {
            this.delay = delay;
        }
    }

    public class GameUnitEvent : GameEvent
    {
        public readonly ServerUnit unit;

        /// <summary>
        /// The caller chooses the type, so this class and its subclasses that take an id can carry
        /// any unit-centred kind.
        /// </summary>
        public GameUnitEvent(GameEventType id, ServerUnit unit) : base(id)
        {
            this.unit = unit;
        }
    }

    public class GameUnitDiedEvent : GameUnitEvent
    {
        public readonly ServerUnit killer;

        public GameUnitDiedEvent(GameEventType id, ServerUnit unit, ServerUnit killer) : base(id, unit)
        {
            this.killer = killer;
        }
    }

    public class GameUnitUseCardEvent : GameUnitEvent
    {
        public readonly int cardId;
        public readonly int action;

        public GameUnitUseCardEvent(GameEventType id, ServerUnit unit, int cardId, int action) : base(id, unit)
        {
            this.cardId = cardId;
            this.action = action;
        }
    }

    public class GameEnterTriggerZoneEvent : GameUnitEvent
    {
        public readonly int questObjectId;

        /// <summary>
        /// TriggerZoneData.Visit raises this on a unit's entry; a zone set to be destroyed after
        /// its first visit raises it only once.
        /// </summary>
        public GameEnterTriggerZoneEvent(ServerUnit unit, int questObjectId) : base(GameEventType.EnterTriggerZone, unit)
        {
            this.questObjectId = questObjectId;
        }
    }

    public class PlayActionEffectOnUnitEvent : GameUnitEvent
    {
        public readonly Actions.Action action;

        public PlayActionEffectOnUnitEvent(ServerUnit unit, Actions.Action action) : base(GameEventType.PlayActionEffectOnUnit, unit)
        {
            this.action = action;
        }
    }

    public class GameQuestObjectEvent : GameEvent
    {
        /// <summary>
        /// This matches QuestObjectData.questObjectId, and units spawned by a spawner carry that
        /// spawner's id.
        /// </summary>
        public readonly int questObjectId;
        public readonly int value;

        public GameQuestObjectEvent(GameEventType id, int questObjectId, int value) : base(id)
        {
            this.questObjectId = questObjectId;
            this.value = value;
        }
    }

    public class GameQuestGlobalParameterEvent : GameEvent
    {
        public readonly int paramIndex;
        /// <summary>
        /// This is a value, not a delta or an index; paramIndex picks the global parameter it
        /// refers to.
        /// </summary>
        public readonly int val;

        public GameQuestGlobalParameterEvent(GameEventType id, int paramIndex, int val) : base(id)
        {
            this.paramIndex = paramIndex;
            this.val = val;
        }
    }

    public class GameEventWithValue : GameEvent
    {
        public readonly int value;

        public GameEventWithValue(GameEventType id, int value) : base(id)
        {
            this.value = value;
        }
    }

    public class GameRewardEvent : GameEvent
    {
        public readonly int rewardId;
        public readonly int challengeId;

        public GameRewardEvent(GameEventType id, int rewardId, int challengeId) : base(id)
        {
            this.rewardId = rewardId;
            this.challengeId = challengeId;
        }
    }

    public class GameTurnEvent : GameEvent
    {
        public readonly int currentTurn;

        public GameTurnEvent(GameEventType id, int currentTurn) : base(id)
        {
            this.currentTurn = currentTurn;
        }
    }

    public class GameUnitSpawnEvent : GameEvent
    {
        public readonly int spawnedUnitId;

        public GameUnitSpawnEvent(int spawnedUnitId) : base(GameEventType.SpawnedUnit)
        {
            this.spawnedUnitId = spawnedUnitId;
        }
    }

    public class GameMessageEvent : GameEvent
    {
        public readonly int characterId;
        public readonly string text;

        public GameMessageEvent(int characterId, string text) : base(GameEventType.GameMessage)
        {
            this.characterId = characterId;
            this.text = text;
        }
    }

    public class GameMissionEndedEvent : GameEvent
    {
        /// <summary>
        /// Neither field is readonly, and the constructor sets neither, so both keep their defaults
        /// until the code that raises the event assigns them.
        /// </summary>
        public int winnerTeam;
        public MissionCompletedEvent.Reward reward;

        public GameMissionEndedEvent() : base(GameEventType.MissionEnded)
        {
        }
    }
}

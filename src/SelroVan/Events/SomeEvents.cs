/*
 * Defines the network event payloads exchanged between the game server and clients. Each event
 * class passes a fixed EventId to its base, including from its parameterless constructor. Fields
 * are tagged with Data attributes whose numeric codes are unique within a class, and fields marked
 * isOptional may be absent. The base types use codes 254 and 251, well above the 0–8 range used by
 * the subclasses. AbstractGameEvent adds a triggeredEvents array, so an event can carry follow-up
 * events such as the CardUsedEvent a buff queues. Types deriving straight from AbstractEvent carry
 * no such chain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using SelroVan.GameData;
using SelroVan.Utils;
using UnityEngine;
using ExitGames.Client.Photon;
using Random = System.Random;


namespace SelroVan.Events
{
    /// <summary>
    /// Root of all events; only the event id is stored here.
    /// </summary>
    [SendableClass]
    public class AbstractEvent
    {
        [Data(code = 254)]public EventId id;

        public AbstractEvent(EventId id)
        {
            this.id = id;
        }

        public AbstractEvent()
        {
        }
    }

    public class AbstractGameEvent : AbstractEvent
    {
        /// <summary>
        /// Optional nested events of the same base type, so a whole chain of caused events can
        /// travel inside one message.
        /// </summary>
        [Data(code = 251, isOptional = true)]
        public AbstractGameEvent[] triggeredEvents;

        public AbstractGameEvent()
        {
        }
        
        public AbstractGameEvent(EventId id) : base(id)
        {
        }
    }


    #region SERVER_INIT

    /// <summary>
    /// Derives from AbstractEvent, so it cannot carry triggered events. Its fields are public and
    /// filled after construction.
    /// </summary>
    public class GameReadyEvent : AbstractEvent
    {
        public GameReadyEvent()
            : base(EventId.GameReady)
        {
        }

        [Data(code = 0)]
        public int missionId;

        [Data(code = 1)]
        public int team;

        [Data(code = 2)]
        public Dictionary<int, bool> teamsHumanity;

        /// <summary>
        /// Optional, so it may be absent from the message.
        /// </summary>
        [Data(code = 3, isOptional = true)]
        public OpponentData opponentData;

        [SendableClass]
        public class OpponentData
        {
            [Data(code = 0)]
            public string name;
            [Data(code = 1)]
            public int pvpRating;
            [Data(code = 2)]
            public AccountData.ArmorType selectedArmor;
            [Data(code = 3)]
            public int[] upgrades;
            [Data(code = 4)]
            public int[] deck;
            [Data(code = 5)]
            public int legendaryPlace;
        }
    }

    #endregion SERVER_INIT


    #region GAME_END

    /// <summary>
    /// The parameterless constructor leaves winnerTeamId at 0.
    /// </summary>
    public class GameEndedEvent : AbstractGameEvent
    {
        public GameEndedEvent()
            : base(EventId.GameEnded)
        {
        }

        public GameEndedEvent(int winnerTeamId)
            : base(EventId.GameEnded)
        {
            this.winnerTeamId = winnerTeamId;
        }

        [Data(code = 0)]
        public int winnerTeamId;
    }

    public class AchievementEvent : AbstractEvent
    {
        [Data(code = 0)]
        public List<AchievementState> achievements;

        public AchievementEvent() : base(EventId.AchievementEvent)
        {
        }

        public AchievementEvent(List<AchievementState> achievements) : base(EventId.AchievementEvent)
        {
            this.achievements = achievements;
        }
    }

    public class MissionCompletedEvent : AbstractEvent
    {
        /// <summary>
        /// Ladder places default to 0 when not given.
        /// </summary>
        public MissionCompletedEvent(Reward reward, int legendaryLadderPlace = 0, int originalLadderPlace = 0)
            : base(EventId.MissionCompleted)
        {
            this.reward = reward;
            this.legendaryLadderPlace = legendaryLadderPlace;
            this.originalLadderPlace = originalLadderPlace;
        }

        public MissionCompletedEvent()
            : base(EventId.MissionCompleted)
        {
        }

       /// <summary>
       /// Every field in this event is optional, so a message may carry any subset of them.
       /// </summary>
       [Data(code = 0, isOptional = true)]
        public readonly Reward reward;

        [Data(code = 1, isOptional = true)]
        public readonly int legendaryLadderPlace;

        [Data(code = 2, isOptional = true)]
        public readonly int originalLadderPlace;

        /// <summary>
        /// Only xp is required; every other reward field may be absent and arrive as null or 0.
        /// </summary>
        [SendableClass]
        public class Reward
        {
            [Data(code = 0)]
            public int xp;

            [Data(code = 1, isOptional = true)]
            public int[] cash;

            [Data(code = 2, isOptional = true)]
            public int[] cards;

            [Data(code = 3, isOptional = true)]
            public int[] completedChallenges;

            [Data(code = 4, isOptional = true)]
            public int[] unlockedMissions;

            [Data(code = 5, isOptional = true)]
            public int ratingChange;

            /// <summary>
            /// Produces a single line with each field in declaration order; array formatting is
            /// left to ArrayUtils.ToString.
            /// </summary>
            public override string ToString()
            {
                StringBuilder result = new StringBuilder();
                result.Append("Reward {");
                result.Append("xp: ").Append(xp).Append("; ");
                result.Append("cash").Append(ArrayUtils.ToString(cash)).Append("; ");
                result.Append("cards").Append(ArrayUtils.ToString(cards)).Append("; ");
                result.Append("completedChallenges").Append(ArrayUtils.ToString(completedChallenges)).Append("; ");
                result.Append("unlockedMissions").Append(ArrayUtils.ToString(unlockedMissions)).Append("; ");
                result.Append("ratingChange: ").Append(ratingChange).Append(";");
                result.Append("}");
                return result.ToString();
            }
        }
    }

    public class RemoveStatusEvent : AbstractGameEvent
    {
        public RemoveStatusEvent()
            : base(EventId.RemoveStatus)
        {
        }

        /// <summary>
        /// Identifies the unit and the status to remove by their numeric ids.
        /// </summary>
        public RemoveStatusEvent(int unitId, int statusId)
            : base(EventId.RemoveStatus)
        {
            this.unitId = unitId;
            this.statusId = statusId;
        }
        [Data(code = 0)]public readonly int unitId;
        [Data(code = 1)]public readonly int statusId;
    }

    #endregion GAME_END


    #region GAME_EVENTS

    #region SERVER

    /// <summary>
    /// The constructor takes deckId before unitLevel, but the Data codes put unitLevel at 1 and
    /// deckId at 2. Assignment is by name, so the codes decide the wire order.
    /// </summary>
    public class SpawnEvent : AbstractGameEvent
    {
        public SpawnEvent(int unitId, int deckId, int unitLevel, int spawnerId, int cellIndex, int unitIndex ) 
            : base(EventId.Spawn)
        {
            this.unitId = unitId;
            this.deckId = deckId;
            this.unitLevel = unitLevel;
            this.spawnerId = spawnerId;
            this.cellIndex = cellIndex;
            this.unitIndex = unitIndex;
        }

        public SpawnEvent()
            : base(EventId.Spawn)
        {
        }
        
        [Data(code = 0)] public readonly int unitId;
        [Data(code = 1)] public readonly int unitLevel;
        [Data(code = 2)] public readonly int deckId;
        [Data(code = 3)] public readonly int spawnerId;
        [Data(code = 4)] public readonly int cellIndex;
        [Data(code = 5)] public readonly int unitIndex;
    }

    public class SpawnedUnitEvent : AbstractGameEvent
    {
        /// <summary>
        /// Flattens the cell into its i and j coordinates, so cell must be non-null. As in
        /// SpawnEvent, the codes order unitLevel before deckId regardless of parameter order.
        /// </summary>
        public SpawnedUnitEvent(int unitId, int deckId, int unitLevel, int unitDataId, CellData cell, int team, int direction)
            : base(EventId.SpawnedUnit)
        {
            this.unitId = unitId;
            this.deckId = deckId;
            this.unitLevel = unitLevel;
            this.unitDataId = unitDataId;
            this.cellI = cell.i;
            this.cellJ = cell.j;
            this.team = team;
            this.direction = direction;
        }

        public SpawnedUnitEvent()
            : base(EventId.SpawnedUnit)
        {
        }
        
        [Data(code = 0)] public readonly int unitId;
        [Data(code = 1)] public readonly int unitLevel;
        [Data(code = 2)] public readonly int deckId;
        [Data(code = 3)] public readonly int unitDataId;
        [Data(code = 4)] public readonly int cellI;
        [Data(code = 5)] public readonly int cellJ;
        [Data(code = 6)] public readonly int team;
        [Data(code = 7)] public readonly int direction;
    }

    public class UnitDiedEvent : AbstractGameEvent
    {
        /// <summary>
        /// Wraps a CardUsedEvent in full rather than copying its fields.
        /// </summary>
        public UnitDiedEvent(CardUsedEvent cardUsedEvent)
            : base(EventId.UnitDied)
        {
            this.cardUsedEvent = cardUsedEvent;
        }

        public UnitDiedEvent()
            : base(EventId.UnitDied)
        {
        }
        
        [Data(code = 0)]
        public CardUsedEvent cardUsedEvent;
    }
    
    #endregion

    public class CardUsedEvent : AbstractGameEvent
    {
        /// <summary>
        /// Names only the value 2; other action byte values used by callers have no name here.
        /// </summary>
        public enum UseType : byte { StatusApplied = 2 }

        public CardUsedEvent()
            : base(EventId.CardUsed)
        {
        }

        /// <summary>
        /// No constructor assigns equipSlotIndex, so it stays 0. cardIndex and qtePercent default
        /// to -1 when not given.
        /// </summary>
        public CardUsedEvent(int unitId, int cardId, int targetI, int targetJ,
            UseCardProcessor useCardProcessor, byte action, int cardIndex = -1, int qtePercent = -1)
            : base(EventId.CardUsed)
        {
            this.unitId = unitId;
            this.cardId = cardId;
            this.targetI = targetI;
            this.targetJ = targetJ;
            this.useCardProcessor = useCardProcessor;
            this.action = action;
            this.cardIndex = cardIndex;
            this.qtePercent = qtePercent;
        }
        
        [Data(code = 0)] public readonly int unitId;
        [Data(code = 1)] public readonly int cardId;
        [Data(code = 2)] public readonly int targetI;
        [Data(code = 3)] public readonly int targetJ;
        [Data(code = 4)] public readonly int equipSlotIndex;

        /// <summary>
        /// Optional and mutable, unlike the readonly id and coordinate fields.
        /// </summary>
        [Data(code = 5, isOptional = true)]
        public UseCardProcessor useCardProcessor;

        [Data(code = 6)] public readonly byte action;
        [Data(code = 7)] public readonly int cardIndex;
        [Data(code = 8, isOptional = true)] public readonly int qtePercent;
    }

    public class KillUnitsEvent : AbstractGameEvent
    {
        /// <summary>
        /// A single id is wrapped in a one-element array, so receivers always read unitIds as an
        /// array.
        /// </summary>
        public KillUnitsEvent(int unitId, bool forGameEvent = false)
            : base(EventId.KillUnits)
        {
            this.unitIds = new[]
            {
                unitId
            };
            this.forGameEvent = forGameEvent;
        }

        public KillUnitsEvent(int[] unitIds, bool forGameEvent = false)
            : base(EventId.KillUnits)
        {
            this.unitIds = unitIds;
            this.forGameEvent = forGameEvent;
        }

        public KillUnitsEvent()
            : base(EventId.KillUnits)
        {
        }

        [Data(code = 0)] public readonly int[] unitIds;
        [Data(code = 1)] public readonly bool forGameEvent;
    }

    /// <summary>
    /// Has only a parameterless constructor; every field is public and must be set after
    /// construction.
    /// </summary>
    public class UnitTurnEvent : AbstractGameEvent
    {
        public UnitTurnEvent() : base(EventId.UnitTurn)
        {
        }

        [Data(code = 0)] 
        public int unitId;
        [Data(code = 1)] 
        public int[] cardsDrawed;
        [Data(code = 2)] 
        public int effortChange;
        [Data(code = 3)] 
        public bool isAFK;
        [Data(code = 4)]
        public int unitTurnIndex;
    }

    /// <summary>
    /// Carries no payload besides its id and any triggered events.
    /// </summary>
    public class UnitPassedTurnEvent : AbstractGameEvent
    {
        public UnitPassedTurnEvent() : base(EventId.UnitPassedTurn)
        {
        }
    }

    public class UnitChangedDirectionEvent : AbstractGameEvent
    {
        public UnitChangedDirectionEvent(ServerUnit.Direction direction)
            : base(EventId.UnitChangedDirection)
        {
            this.direction = direction;
        }

        public UnitChangedDirectionEvent()
            : base(EventId.UnitChangedDirection)
        {
        }

        [Data(code = 0)]
        public readonly ServerUnit.Direction direction;
    }

    public class TurnTimeEndedEvent : AbstractGameEvent
    {
        public TurnTimeEndedEvent()
            : base(EventId.TurnTimeEnded)
        {
        }
    }

    public class PlayerReservedQteTimeEvent : AbstractGameEvent
    {
        public PlayerReservedQteTimeEvent()
            : base(EventId.PlayerReservedQteTime)
        {
        }
    }

    public class OverwatchUsedEvent : AbstractGameEvent
    {
        /// <summary>
        /// Bundles the overwatch card use with the equipment slot and its remaining ammo capacity.
        /// </summary>
        public OverwatchUsedEvent(CardUsedEvent cardUsedEvent, int equipSlotIndex, int currentAmmoCapacity)
            : base(EventId.OverwatchUsed)
        {
            this.cardUsedEvent = cardUsedEvent;
            this.equipSlotIndex = equipSlotIndex;
            this.currentAmmoCapacity = currentAmmoCapacity;
        }

        public OverwatchUsedEvent()
            : base(EventId.OverwatchUsed)
        {
        }
        
        [Data(code = 0)] public CardUsedEvent cardUsedEvent;
        [Data(code = 1)] public int equipSlotIndex;
        [Data(code = 2)] public int currentAmmoCapacity;
    }

    public class CardsDroppedEvent : AbstractGameEvent
    {
        /// <summary>
        /// The dropped cards are given as indexes, while the newly drawn cards are listed
        /// separately.
        /// </summary>
        public CardsDroppedEvent(int[] cardsDroppedIndexes, int[] cardsDrawed)
            : base(EventId.CardsDropped)
        {
            this.cardsDroppedIndexes = cardsDroppedIndexes;
            this.cardsDrawed = cardsDrawed;
        }

        public CardsDroppedEvent()
            : base(EventId.CardsDropped)
        {
        }


        [Data(code = 0)]
        public readonly int[] cardsDroppedIndexes;

        [Data(code = 1)] public readonly int[] cardsDrawed;
    }
    #endregion GAME_EVENTS

    /// <summary>
    /// Derives from AbstractEvent, so it carries no triggered events. data is a plain int whose
    /// meaning depends on messageType.
    /// </summary>
    public class MessageFromServerEvent : AbstractEvent
    {
        [Data(code = 0)]
        public MessageFromServerEvent.MessageType messageType;

        [Data(code = 1)]
        public int data;

        [Data(code = 2, isOptional = true)]
        public string systemMessage;
        
        public enum MessageType
        {
            ServerMaintenance,
            SystemMessage
        }
        public MessageFromServerEvent() : base(EventId.MessageFromServer)
        {
            
        }
    }
}

/*
 * Holds a conditional effect on a unit. When a matching game event is reported and its condition
 * holds, the effect makes a stored card be used automatically, either by its owner or by the
 * team's main hero. Callers configure it with Setup, directly or from a BuffData record, and with
 * SetOwner, in either order. They then report events through CheckAndApply, or through the kill,
 * card-used and trigger-count variants, which carry extra context. Each application increments a
 * use counter bounded by the configured use count, runs the card through a UseCardProcessor and
 * queues a CardUsedEvent on the server logic. Save and Load round-trip the configuration and the
 * counter in a fixed binary order.
 */
using System;
using System.IO;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Triggers;
using SelroVan.Utils;

namespace SelroVan.Buffs
{
    public class Buff
    {
        public enum EventType
        {
            None,

            UnitUseCard,
            GainDefence,
            LoseDefence,
            UnitTurn,
            TakeDamage,
            RageChanged,
            HandChanged,
            UnitEndTurn,
            DropCards,
            CardUsed,
            KillUnits,
            TriggersUsed
        }

        public enum ConditionType
        {
            None,

            UnitIsEnraged,
            CheckTrigger,
            RageEmpty,
            HandEmpty,
            NoMoveAndNoDefence,
            IsMoveCard,
            IsReload,
            IsSummonCompanion,
            KillEnemy,
            KillEnemWithRage,
            NoKillEnemyWithRage,
            KillEnemyWithOverwatch,
            KillEnemyWithSniperRifle
        }

        public enum UseType
        {
            None,
            UseCardOnSelf,
            UseCardOnMainHero,
            DecreaseCardEffort,
            FreeCardUse
        }

        public enum SpecialType
        {
            Normal,
            IncreaseOverwatchPercent,
            IncreaseQteDuration,
            CantUseRageQte
        }

        /// <summary>
        /// Unit the buff belongs to; every check dereferences it, so SetOwner must run before any
        /// event is reported or PrepareForTurn is called.
        /// </summary>
        private ServerUnit _owner;
        private ConditionType _conditionType;
        private EventType _eventType;
        private UseType _useType;
        private SpecialType _specialType;
        private CardData _card;
        private int _value;
        private Trigger _trigger;
        /// <summary>
        /// Maximum number of applications; -1 means unlimited, as checked in CanBeUsed.
        /// </summary>
        private int _useCount;
        /// <summary>
        /// Applications so far; reset to 0 by Setup and raised by ApplyBuff.
        /// </summary>
        private int _useCounter;
        /// <summary>
        /// Cell snapshot taken by PrepareForTurn and compared against the current cell for the
        /// NoMoveAndNoDefence condition.
        /// </summary>
        private CellData _lastCell;
        /// <summary>
        /// One-shot actions power set by CheckAndApplyTriggersUsed; UseCard applies it to the next
        /// card use and then resets it to 0.
        /// </summary>
        private int _cardPower;

        /// <summary>
        /// Resets the use counter, so calling it again re-arms the buff. CreateTrigger does nothing
        /// until both an owner and a card are present, and SetOwner calls it again, so either call
        /// order builds the trigger.
        /// </summary>
        public void Setup(ConditionType conditionType, EventType eventType, UseType useType, SpecialType specialType, CardData card, int useCount, int value = 0)
        {
            _conditionType = conditionType;
            _eventType = eventType;
            _useType = useType;
            _specialType = specialType;
            _card = card;
            _useCount = useCount;
            _useCounter = 0;
            _value = value;
            CreateTrigger();
        }

        public void Setup(BuffData data)
        {
            // A null record is rejected before any field is touched.
            if (data == null)
            {
                throw new ArgumentNullException();
            }

            Setup(data.conditionType, data.eventType, data.useType, data.specialType, CardsDB.Get(data.cardId), data.useCount, data.value);
        }

        public void SetOwner(ServerUnit owner)
        {
            _owner = owner;
            CreateTrigger();
        }

        /// <summary>
        /// Returns the card only when the asked event type is the one this buff listens to;
        /// otherwise null.
        /// </summary>
        public CardData GetCard(EventType evenType)
        {
            return evenType == _eventType ? _card : null;
        }

        public CardData GetCard()
        {
            return _card;
        }

        public int GetValue()
        {
            return _value;
        }

        public SpecialType GetSpecialType()
        {
            return _specialType;
        }

        /// <summary>
        /// Must run at the start of the owner's turn for NoMoveAndNoDefence to compare against that
        /// turn's starting cell.
        /// </summary>
        public void PrepareForTurn()
        {
            _lastCell = _owner.GetCell();
        }

        public void CheckAndApply(EventType eventType)
        {
            // Mismatched or exhausted buffs return silently, even for event types that need a
            // dedicated method.
            if (eventType != _eventType || !CanBeUsed())
            {
                return;
            }

            // These event types need extra context, so the generic path refuses them.
            if (eventType == EventType.KillUnits || eventType == EventType.CardUsed || eventType == EventType.TriggersUsed)
            {
                throw new Exception("You should check this buff with special function!");
            }

            // Conditions not handled in the switch, including None, leave apply true, so the buff
            // fires on every matching event.
            bool apply = true;
            switch (_conditionType)
            {
                case ConditionType.UnitIsEnraged:
                    apply = _owner.IsRageFull();
                    break;
                case ConditionType.CheckTrigger:
                    apply = _trigger != null && _trigger.CheckCondition(_owner.GetLevelData(), _owner.GetCell());
                    break;
                case ConditionType.RageEmpty:
                    // The integer cast truncates, so a fractional percentage below 1 also counts
                    // as empty. Only the main hero can satisfy this condition.
                    apply = _owner.IsMainHero() && (int)_owner.GetRagePercent() == 0;
                    break;
                case ConditionType.HandEmpty:
                    apply = _owner.GetHand().Count == 0;
                    break;
                case ConditionType.NoMoveAndNoDefence:
                    // True only if the owner is still on the cell recorded by PrepareForTurn and
                    // has no defence points left.
                    apply = _owner.GetCell() == _lastCell && _owner.defencePoints == 0;
                    break;
            }

            ApplyBuff(apply);
        }

        public void CheckAndApplyKillUnits(CardData card, ServerUnit[] killedUnits, bool killWithRage, bool overwatch)
        {
            if (_eventType != EventType.KillUnits || !CanBeUsed())
            {
                return;
            }

            // A kill counts only for a unit on another team that is movable, so killing an
            // own-team unit or a non-movable unit does not count.
            bool gotKill = Array.Exists(killedUnits, unit => unit.team != _owner.team && unit.IsMovable());

            bool apply = true;
            switch (_conditionType)
            {
                case ConditionType.KillEnemy:
                    apply = gotKill;
                    break;
                case ConditionType.KillEnemWithRage:
                    apply = gotKill && killWithRage;
                    break;
                case ConditionType.NoKillEnemyWithRage:
                    // Fires when a rage attack was used but no qualifying enemy died.
                    apply = !gotKill && killWithRage;
                    break;
                case ConditionType.KillEnemyWithOverwatch:
                    apply = gotKill && overwatch;
                    break;
                case ConditionType.KillEnemyWithSniperRifle:
                    apply = gotKill
                            && card != null
                            && card.weapon != null
                            && card.weapon.HasTag(WeaponData.Tags.SniperRifle);
                    break;
            }

            ApplyBuff(apply);
        }

        public void CheckAndApplyCardUsed(CardData card, int action)
        {
            if (_eventType != EventType.CardUsed || !CanBeUsed())
            {
                return;
            }

            bool apply = true;
            switch (_conditionType)
            {
                case ConditionType.IsMoveCard:
                    apply = card.IsMove();
                    break;
                case ConditionType.IsReload:
                    // Compares the action code supplied by the caller; no card check is made here.
                    apply = action == 4;
                    break;
                case ConditionType.IsSummonCompanion:
                    apply = action == 2 && card.IsSpawnCompanion();
                    break;
            }

            if (apply)
            {
                switch (_useType)
                {
                    case UseType.DecreaseCardEffort:
                        int cardEffort = card.effort;
                        // Refunds the smaller of the card's effort and the configured value. For
                        // example, effort 3 with value 5 refunds 3, and effort 7 with value 5
                        // refunds 5.
                        _owner.DecreaseEffort(cardEffort >= _value ? _value : cardEffort);
                        ApplyBuff(true);
                        break;
                    case UseType.FreeCardUse:
                        // Refunds the card's full effort and gives back one action point.
                        _owner.DecreaseEffort(card.effort);
                        _owner.AddActionPoints(1);
                        ApplyBuff(true);
                        break;
                    default:
                        ApplyBuff(apply);
                        break;
                }
            }
        }

        public void CheckAndApplyTriggersUsed(int triggersNum)
        {
            if (_eventType != EventType.TriggersUsed || !CanBeUsed())
            {
                return;
            }

            if (triggersNum > 0)
            {
                // For example, 3 triggers used make the buff's card run with actions power 3 on
                // this application only.
                _cardPower = triggersNum;
                ApplyBuff(true);
            }
        }

        private void ApplyBuff(bool apply)
        {
            if (!apply)
            {
                return;
            }

            // The counter rises before UseCard runs, so the use is counted even when UseCard finds
            // no server logic, card or main hero and does nothing.
            _useCounter++;

            UseCard(_card);
        }

        private void UseCard(CardData card)
        {
            // The card is only used when a server logic is available.
            ServerGameLogic serverLogic = _owner.GetLevelData().GetServerLogic();
            if (serverLogic != null && _card != null)
            {
                // The acting unit is the team's main hero for UseCardOnMainHero, and the owner for
                // every other use type.
                ServerUnit unitUsingCard = _useType == UseType.UseCardOnMainHero
                    ? GetMainHero()
                    : _owner;
                if (unitUsingCard == null)
                {
                    return;
                }

                UseCardProcessor useCardProcessor = new UseCardProcessor();
                // Targets the acting unit's own cell.
                useCardProcessor.Setup(unitUsingCard, card, -1, unitUsingCard.GetCell(), unitUsingCard.GetLevelData());

                if (_cardPower != 0)
                {
                    useCardProcessor.SetActionsPower(_cardPower);
                    _cardPower = 0;
                }

                useCardProcessor.Use();

                // The action value 2 matches CardUsedEvent.UseType.StatusApplied.
                CardUsedEvent newEvent = new CardUsedEvent(unitUsingCard.id, card.id, unitUsingCard.GetCell().i,
                    unitUsingCard.GetCell().j,
                    useCardProcessor, 2);

                // Queued as a triggered event rather than broadcast directly.
                serverLogic.AddTriggeredEvent(newEvent);
            }
        }

        private ServerUnit GetMainHero()
        {
            var units = _owner.GetLevelData().units;
            // Finds a unit on the owner's team whose player unit type is Hero; returns null if
            // there is none, and UseCard then skips the use.
            return units.Find(unit => unit.team == _owner.team && unit.playerUnitType == AccountData.PlayerUnits.Hero);
        }

        private bool CanBeUsed()
        {
            return _useCount == -1 || _useCounter < _useCount;
        }

        /// <summary>
        /// Builds a trigger with the owner and card in both of its roles. A CheckTrigger buff whose
        /// card is not a trigger card throws as soon as an owner and card are both set.
        /// </summary>
        private void CreateTrigger()
        {
            if (_owner != null && _card != null && _conditionType == ConditionType.CheckTrigger)
            {
                if (!_card.isTrigger)
                {
                    throw new Exception("Card should be trigger when condition is CheckTrigger");
                }

                _trigger = new Trigger();
                _trigger.Setup(_owner, _card, _owner, _card);
            }
        }

        #region Save/Load

        /// <summary>
        /// Requires a card to be set. The write order must stay identical to the read order in
        /// Load.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write((byte)_conditionType);
            writer.Write((byte)_eventType);
            writer.Write((byte)_useType);
            writer.Write((byte)_specialType);
            writer.Write(_card.id);
            writer.Write(_useCount);
            writer.Write(_value);
            writer.Write(_useCounter);
        }

        public void Load(BinaryReader reader, ServerUnit owner)
        {
            _conditionType = (ConditionType)reader.ReadByte();
            _eventType = (EventType)reader.ReadByte();
            _useType = (UseType)reader.ReadByte();
            _specialType = (SpecialType)reader.ReadByte();
            _card = CardsDB.Get(reader.ReadInt32());
            _useCount = reader.ReadInt32();
            _value = reader.ReadInt32();

            // Setup rebuilds the trigger and zeroes the counter, so the saved counter must be read
            // and assigned after it.
            Setup(_conditionType, _eventType, _useType, _specialType, _card, _useCount, _value);

            _useCounter = reader.ReadInt32();
        }

        #endregion
    }
}

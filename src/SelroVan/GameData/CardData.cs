/*
 * Defines a read-only card record that is built either from a ValuesMap of named columns or from a
 * binary stream, and can be written back in that same binary layout. CardsDB creates the instances
 * and stores them by id. CardsDB.Link later fills weapon, the only mutable field. Upgrade chains
 * are followed by looking up neighbouring cards in CardsDB through lesserCardId and greaterCardId,
 * where 0 means there is no neighbour. The query helpers read the type, selection and action
 * fields, and give each action's parameter slots a meaning that depends on its ActionType. Both
 * constructors and WriteData end with the same validation, which throws on a bad card.
 */
namespace SelroVan.GameData
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using SelroVan.Triggers;

    public class CardData
    {
        /// <summary>
        /// Enum values are stored as one byte in the binary layout and as an int column in the map,
        /// so the declaration order fixes the stored numbers.
        /// </summary>
        public enum Type
        {
            // Allow to use card for card based move (might be used at some scene with not allowed movement)
            Move,
            // Enable to use card as basic action (shooting/melee/etc.)
            Use,     
            // Set flag hasEquipment for card user at equip time and drop it if another equip card applied       
            Equip,   
            // Set flag hasEquipment for card user at equip time, and drop it if another equip card applied (like Equip card), but also enable usage of active equip action   
            ActiveEquip,  
            // Not allow to use card for card based move (use it for some scene based action)
            UseNoMove,    
            // Only equippable on weapons; no hasEquipment flag for card user
            EquipOnWeapon,
        }

        public enum SelectionType
        {
            Self,
            Unit,
            Cell,
        }

        public enum TargetType
        {
            Everyone,
            Ally,
            Enemy,
            EmptyCell,
        }

        public enum AreaType
        {
            Round,
			Sector,
			Flamer,
            Line,
            RangedLine,
        }

        public enum HandType
        {
            None,
            OneHanded,
            TwoHanded,
        }

        /// <summary>
        /// None is -1, so ActionType fields are stored as Int32 rather than as a byte. The other
        /// values count up from 0 in declaration order. What each action's parameter slots mean
        /// depends on the value, as the helpers below show.
        /// </summary>
        public enum ActionType
        {
            None = -1,
            Damage,
            Effort,
            Jump,
            Heal,
            ModifyParam,  // (read CardParameters class for further documentation)
            DropCardsFromHand,
            DrawCards,
            DestroyEquipment,
            StatusUnitStartTurn,
            StatusUnitUseCard,
            SpawnUnit,
            ChanceDamage,
            ChangeRage,
            AddActionPoints,
            Defence,
            AddHealthForEffort,
            EffortForDefence,
            DecreaseDefenceReceiveHealth,
            AddDefenceIfLessCards,
            AddDefenceIfMoreCards,
            AddDefenceIfLessHealthPercent,
            AddDefenceIfMoreHealthPercent,
            DrawCardsIfLessHealthPercent,
            DrawCardsIfMoreHealthPercent,
            DrawCardsIfLessEffort,
            DrawCardsIfMoreEffort,
            Reward
        }

        /// <summary>
        /// Compared against parameter slot 2 of a Damage action; IsIgnoreDefence checks that slot
        /// for Ignore.
        /// </summary>
        public enum DefenceInteraction
        {
            Normal,
            Ignore,
            Destroy,
        }

        public enum Rarity
        {
            Common,
            Uncommon,
            Rare,
            Epic,
            Legendary
        }

        public enum AdditionActionTargetType
        {
            Self,
            Targets,
            SelfAndTargets,
        }

        public enum TargetsNum
        {
            One,
            All
        }

        public readonly string name;
        public readonly int secondNameId;
        public readonly int descriptionTemplateId;
        public readonly int backsideTextId;
        public readonly string imageName;
        public readonly int id;
        public readonly int effort;
        public readonly Type type;
        public readonly SelectionType selectionType;
        public readonly TargetType targetType;
        public readonly TargetsNum targetsNum;
        public readonly AreaType areaType;
        public readonly ActionType actionType;
        /// <summary>
        /// Always three entries from either constructor. Their meaning depends on actionType: for
        /// Damage, slot 0 is the damage, slot 1 the overwatch percent and slot 2 a
        /// DefenceInteraction value.
        /// </summary>
        public readonly int[] actionParameters;
        public readonly int actionVisualEffect;
        public readonly ActionType additionalActionType;
        public readonly int[] additionalActionParameters;
        public readonly int additionalActionVisualEffect;
        public readonly AdditionActionTargetType additionalActionTargetType;
        public readonly HandType handType;
        public readonly int accuracy;
        public readonly int range;
        public readonly int radius;
        public readonly int movePoints;
        public readonly int ammoCapacity;
        public readonly int weaponId;
        /// <summary>
        /// Null until CardsDB.Link resolves weaponId; GetAttackRange returns None while it is null.
        /// </summary>
        public WeaponData weapon;
        /// <summary>
        /// 0 means there is no lower card in the upgrade chain, and greaterCardId uses 0 the same
        /// way; CardsDB.Get returns null for 0.
        /// </summary>
        public readonly int lesserCardId;
        public readonly int greaterCardId;
        public readonly Rarity rarity;
        public readonly int craftGroup;
        public readonly int amountRestriction;
        /// <summary>
        /// Indexed by the numeric AccountData.ArmorType value; validation throws if it is empty.
        /// </summary>
        public readonly bool[] armorCompatibility;
        public readonly bool isTrigger;
        /// <summary>
        /// These initial values are what non-trigger cards keep when they are read from a stream,
        /// because the binary constructor reads trigger fields only when isTrigger is set.
        /// </summary>
        public readonly bool isNotDroppableTrigger = false;
        public readonly Trigger.Condition.Type firstTriggerCondition = Trigger.Condition.Type.None;
        public readonly Trigger.Condition.CheckWhenType firstTriggerCheckType;
        public readonly Trigger.Condition.Type secondTriggerCondition = Trigger.Condition.Type.None;
        public readonly Trigger.Condition.CheckWhenType secondTriggerCheckType;
        /// <summary>
        /// Four entries: the two parameters of the first condition, then the two of the second.
        /// Null on non-trigger cards.
        /// </summary>
        public readonly int[] triggerParameters;
        public readonly ActionType triggerAction;
        public readonly int[] triggerActionParameters = null;
        public readonly int triggerActionVisualEffect = 0;
        public readonly AdditionActionTargetType triggerActionTargetType = AdditionActionTargetType.Self;

        /// <summary>
        /// Every value is unboxed with a direct cast, so each column must hold exactly the int,
        /// string or bool type used here. Enum columns are cast from int without a range check.
        /// </summary>
        public CardData(ValuesMap map)
        {
            this.id = (int)map["id"];
            this.name = (string)map["name"];
            this.secondNameId = (int)map["second_name_id"];
            this.descriptionTemplateId = (int)map["description_template_id"];
            this.backsideTextId = (int)map["backside_text_id"];
            this.type = (Type)((int)map["type"]);
            this.selectionType = (SelectionType)((int)map["selection_type"]);
            this.targetType = (TargetType)((int)map["targets_type"]);
            this.handType = (HandType)((int)map["hand_type"]);
            this.effort = (int)map["effort"];
            this.accuracy = (int)map["accuracy"];
            this.areaType = (AreaType)((int)map["area_type"]);
            this.targetsNum = (TargetsNum)((int)map["targets_num"]);
            this.range = (int)map["range"];
            this.radius = (int)map["radius"];
            this.movePoints = (int)map["move_points_bonus"];
            this.ammoCapacity = (int)map["ammo_capacity"];
            this.weaponId = (int)map["weapon"];
            this.craftGroup = (int)map["craft_group"];
            this.actionType = (ActionType)((int)map["action_type"]);
            this.actionParameters = new int[] { (int)map["action_parameter1"], (int)map["action_parameter2"], (int)map["action_parameter3"] };
            this.actionVisualEffect = (int)map["action_visual_effect"];
            this.additionalActionType = (ActionType)((int)map["additional_action_type"]);
            this.additionalActionParameters = new int[] { (int)map["additional_action_parameter1"], (int)map["additional_action_parameter2"], (int)map["additional_action_parameter3"] };
            this.additionalActionVisualEffect = (int)map["additional_action_visual_effect"];
            this.additionalActionTargetType = (AdditionActionTargetType)((int)map["additional_action_target"]);
            this.imageName = (string)map["image_name"];
            this.lesserCardId = (int)map["lesser_card_id"];
            this.greaterCardId = (int)map["greater_card_id"];
            this.rarity = (Rarity)((int)map["rarity"]);
            this.amountRestriction = (int)map["amount_restriction"];
            List<bool> armorCompatibilityList = new List<bool>();
            // Probes armor_type0_compatible, armor_type1_compatible and so on, stopping at the
            // first missing index. With keys 0 to 2 present the array has 3 entries; a gap at
            // index 1 stops it at 1 entry.
            for (int i = 0; map.ContainsKey("armor_type" + i + "_compatible"); ++i)
            {
                armorCompatibilityList.Add((bool)map["armor_type" + i + "_compatible"]);
            }
            this.armorCompatibility = armorCompatibilityList.ToArray();
            this.firstTriggerCondition = (Trigger.Condition.Type)((int)map["trigger_condition1_type"]);
            this.firstTriggerCheckType = (Trigger.Condition.CheckWhenType)((int)map["trigger_condition1_check_when"]);
            this.secondTriggerCondition = (Trigger.Condition.Type)((int)map["trigger_condition2_type"]);
            this.secondTriggerCheckType = (Trigger.Condition.CheckWhenType)((int)map["trigger_condition2_check_when"]);
            // A card counts as a trigger when either condition is set. The trigger action columns
            // are read only in that case, so non-trigger cards keep null parameter arrays.
            this.isTrigger = this.firstTriggerCondition != Trigger.Condition.Type.None || this.secondTriggerCondition != Trigger.Condition.Type.None;
            if (this.isTrigger)
            {
                this.triggerParameters = new int[4] { (int)map["trigger_condition1_param1"], (int)map["trigger_condition1_param2"], (int)map["trigger_condition2_param1"], (int)map["trigger_condition2_param2"] };
                this.triggerAction = (ActionType)((int)map["trigger_action_type"]);
                this.triggerActionParameters = new int[]
                {
                    (int)map["trigger_action_parameter1"],
                    (int)map["trigger_action_parameter2"],
                    (int)map["trigger_action_parameter3"],
                };
                this.triggerActionVisualEffect = (int)map["trigger_action_visual_effect"];
                this.triggerActionTargetType = (AdditionActionTargetType)((int)map["trigger_action_target"]);
            }
            // Read for every card here, but the binary layout carries this flag only inside the
            // trigger block, so a non-trigger card reloaded from a stream has it false.
            this.isNotDroppableTrigger = (bool)map["trigger_card_remains"];

            CheckCardAndThrowExceptions();
        }

        /// <summary>
        /// Reads the fields in exactly the order WriteData writes them. A change on one side has to
        /// be made on the other as well, and Load can detect a layout change only through the
        /// CardsDB.VERSION byte.
        /// </summary>
        public CardData(BinaryReader reader)
        {
            this.id = reader.ReadInt32();
            this.name = reader.ReadString();
            this.secondNameId = reader.ReadInt32();
            this.descriptionTemplateId = reader.ReadInt32();
            this.backsideTextId = reader.ReadInt32();
            // Small enums are read as single bytes.
            this.type = (Type)reader.ReadByte();
            this.selectionType = (SelectionType)reader.ReadByte();
            this.targetType = (TargetType)reader.ReadByte();
            this.handType = (HandType)reader.ReadByte();
            this.effort = reader.ReadInt32();
            this.accuracy = reader.ReadInt32();
            this.areaType = (AreaType)reader.ReadByte();
            this.targetsNum = (TargetsNum)reader.ReadByte();
            this.range = reader.ReadInt32();
            this.radius = reader.ReadInt32();
            this.movePoints = reader.ReadInt32();
            this.ammoCapacity = reader.ReadInt32();
            this.weaponId = reader.ReadInt32();
            this.craftGroup = reader.ReadInt32();
            // ActionType values are read as Int32, so None (-1) round-trips; a byte would turn it
            // into 255.
            this.actionType = (ActionType)reader.ReadInt32();
            this.actionParameters = new int[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() };
            this.actionVisualEffect = reader.ReadInt32();
            this.additionalActionType = (ActionType)reader.ReadInt32();
            this.additionalActionParameters = new int[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() };
            this.additionalActionVisualEffect = reader.ReadInt32();
            this.additionalActionTargetType = (AdditionActionTargetType)reader.ReadByte();
            this.imageName = reader.ReadString();
            this.lesserCardId = reader.ReadInt32();
            this.greaterCardId = reader.ReadInt32();
            this.rarity = (Rarity)reader.ReadByte();
            this.amountRestriction = reader.ReadInt32();
            // Length-prefixed here, whereas the map constructor probes keys until one is missing.
            int armorCompatibilityListCount = reader.ReadInt32();
            this.armorCompatibility = new bool[armorCompatibilityListCount];
            for (int i = 0; i < this.armorCompatibility.Length; ++i)
            {
                this.armorCompatibility[i] = reader.ReadBoolean();
            }
            // isTrigger is stored rather than recomputed from the conditions; when it is false, no
            // trigger bytes follow.
            this.isTrigger = reader.ReadBoolean();
            if (this.isTrigger)
            {
                this.firstTriggerCondition = (Trigger.Condition.Type)reader.ReadByte();
                this.firstTriggerCheckType = (Trigger.Condition.CheckWhenType)reader.ReadByte();
                this.secondTriggerCondition = (Trigger.Condition.Type)reader.ReadByte();
                this.secondTriggerCheckType = (Trigger.Condition.CheckWhenType)reader.ReadByte();
                this.triggerParameters = new int[4] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() };
                this.triggerAction = (ActionType)reader.ReadInt32();
                this.triggerActionParameters = new int[3] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() };
                this.triggerActionVisualEffect = reader.ReadInt32();
                this.triggerActionTargetType = (AdditionActionTargetType)reader.ReadByte();
                this.isNotDroppableTrigger = reader.ReadBoolean();
            }

            CheckCardAndThrowExceptions();
        }

        /// <summary>
        /// Counts the steps down the upgrade chain by recursing through CardsDB. A card with no
        /// lesser card is level 0, its upgrade is level 1, the next one level 2.
        /// </summary>
        public int level
        {
            get
            {
                return this.lesserCardId != 0 ? CardsDB.Get(this.lesserCardId).level + 1 : 0;
            }
        }

        /// <summary>
        /// Walks greaterCardId links up to the top card and returns that card's level, so any
        /// member of a three-card chain gives 2.
        /// </summary>
        public int maxLevel
        {
            get
            {
                var current = this;
                while (current.greaterCardId != 0)
                {
                    current = CardsDB.Get(current.greaterCardId);
                }
                return current.level;
            }
        }

        /// <summary>
        /// Writes the layout the binary constructor reads. The parameter loops index slots 0 to 2,
        /// so each array must have at least three entries. Validation runs after the bytes are
        /// written, so a failing card throws with its data already in the stream.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            writer.Write(this.id);
            writer.Write(this.name);
            writer.Write(this.secondNameId);
            writer.Write(this.descriptionTemplateId);
            writer.Write(this.backsideTextId);
            writer.Write((byte)this.type);
            writer.Write((byte)this.selectionType);
            writer.Write((byte)this.targetType);
            writer.Write((byte)this.handType);
            writer.Write(this.effort);
            writer.Write(this.accuracy);
            writer.Write((byte)this.areaType);
            writer.Write((byte)this.targetsNum);
            writer.Write(this.range);
            writer.Write(this.radius);
            writer.Write(this.movePoints);
            writer.Write(this.ammoCapacity);
            writer.Write(this.weaponId);
            writer.Write(this.craftGroup);
            writer.Write((int)this.actionType);
            for (int i = 0; i < 3; ++i)
            {
                writer.Write(this.actionParameters[i]);
            }
            writer.Write(this.actionVisualEffect);
            writer.Write((int)this.additionalActionType);
            for (int i = 0; i < 3; ++i)
            {
                writer.Write(this.additionalActionParameters[i]);
            }
            writer.Write(this.additionalActionVisualEffect);
            writer.Write((byte)this.additionalActionTargetType);
            writer.Write(this.imageName);
            writer.Write(this.lesserCardId);
            writer.Write(this.greaterCardId);
            writer.Write((byte)this.rarity);
            writer.Write(this.amountRestriction);
            // The count comes first so that the reader can size the array before reading the
            // flags.
            writer.Write(this.armorCompatibility.Length);
            foreach (var ac in this.armorCompatibility)
            {
                writer.Write(ac);
            }
            writer.Write(this.isTrigger);
            if (this.isTrigger)
            {
                writer.Write((byte)this.firstTriggerCondition);
                writer.Write((byte)this.firstTriggerCheckType);
                writer.Write((byte)this.secondTriggerCondition);
                writer.Write((byte)this.secondTriggerCheckType);
                foreach (int triggerParameter in this.triggerParameters)
                {
                    writer.Write(triggerParameter);
                }
                writer.Write((int)this.triggerAction);
                for (int i = 0; i < 3; ++i)
                {
                    writer.Write(this.triggerActionParameters[i]);
                }
                writer.Write(this.triggerActionVisualEffect);
                writer.Write((byte)this.triggerActionTargetType);
                writer.Write(this.isNotDroppableTrigger);
            }

            CheckCardAndThrowExceptions();
        }

        public bool AffectAllTargets()
        {
            return this.targetsNum == TargetsNum.All;
        }

        public bool IsValidTarget(ServerUnit cardUser, ServerUnit target)
        {
            // A null unit becomes a null cell, which the cell overload rejects.
            return this.IsValidTarget(cardUser, target != null ? target.GetCell() : null);
        }

        /// <summary>
        /// Unit and Self selections need a targetable occupant whose team fits targetType;
        /// EmptyCell has no case in that switch, so it stays false. For Cell selections, EmptyCell
        /// accepts only a free, unoccupied cell. Otherwise any occupied cell qualifies, as does a
        /// free, shootable, empty one.
        /// </summary>
        public bool IsValidTarget(ServerUnit cardUser, CellData target)
        {
            if (cardUser == null || target == null) return false;
            bool result = false;
            if (IsUnitTargeted())
            {
                if (target.occupant != null && target.occupant.IsTargetable())
                {
                    switch (this.targetType)
                    {
                        case TargetType.Everyone:
                            result = true;
                            break;
                        case TargetType.Ally:
                            result = (cardUser.team == target.occupant.team);
                            break;
                        case TargetType.Enemy:
                            result = (cardUser.team != target.occupant.team);
                            break;
                    }
                }
            }
            else
            {
                if (this.targetType == TargetType.EmptyCell)
                {
                    // if target unit dies or teleports from the place, then ability should not be targeted anymore
                    result = !target.isBusy && target.occupant == null;
                }
                else
                {
                    result = ((target.occupant == null && !target.isBusy && target.isShootable) 
                        || target.occupant != null);
                }
			}
			return result;
        }

        /// <summary>
        /// With no radius, every cell passes. Otherwise a valid direct target passes. Failing that,
        /// only damage cards accept the cell, and then any cell holding a targetable unit qualifies
        /// whatever its team, for example an ally inside the area of an Enemy-targeted damage card.
        /// </summary>
        public bool IsValidRadiusTarget(ServerUnit cardUser, CellData target)
        {
            if(radius <= 0) return true;

            if (IsValidTarget(cardUser, target)) return true;
            // if card has no  damage action, then it don't need to have target in the radius
            if (!HasDamage()) return false;
            return target != null && target.occupant != null && target.occupant.IsTargetable();
        }

        public bool NeedCheckShootable()
        {
            // Only damage cards aimed at a unit need the shootable check.
            return this.actionType == ActionType.Damage && this.selectionType == SelectionType.Unit;
        }

        public bool CanBeUsedAsMove()
        {
            return this.type != Type.UseNoMove;
        }

        public bool IsEquip()
        {
            return this.type == Type.Equip || this.type == Type.ActiveEquip || this.type == Type.EquipOnWeapon;
        }

        public bool IsActiveEquip()
        {
            return this.type == Type.ActiveEquip;
        }

        public bool IsEquipOnWeapon()
        {
            return this.type == Type.EquipOnWeapon;
        }

        public bool IsUse()
        {
            return this.type == Type.Use || this.type == Type.UseNoMove;
        }

        public bool IsMove()
        {
            return this.type == Type.Move;
        }

        public bool IsJump()
        {
            return this.actionType == ActionType.Jump;
        }

        public bool HasDamage()
        {
            return this.actionType == ActionType.Damage;
        }

        /// <summary>
        /// A jump returns the card's range even on a UseNoMove card. Other cards that can be used
        /// as a move add their bonus to the unit's move points, for example 3 + 2 = 5. A UseNoMove
        /// card that is not a jump gives 0. Only the non-jump path reads unit.
        /// </summary>
        public int GetMovePointsOrJumpRange(ServerUnit unit)
        {
            if (!CanBeUsedAsMove() && !IsJump()) return 0;
            return IsJump() ? this.range : (unit.movePoints + this.movePoints);
        }

        public int GetDamage()
        {
            // Slot 0 of a Damage action; 0 for every other action type.
            return this.actionType == ActionType.Damage ? this.actionParameters[0] : 0;
        }

        public bool IsWeapon()
        {
            return HasDamage();
        }

        public int GetOverwatchPercent()
        {
            // Slot 1 of a Damage action; 0 for every other action type.
            return this.actionType == ActionType.Damage ? this.actionParameters[1] : 0;
        }

        public bool HasAction()
        {
            return this.actionType != ActionType.None;
        }

        public bool HasAdditionalAction()
        {
            return this.additionalActionType != ActionType.None;
        }

        public bool TriggerCanBeUsedFromHand()
        {
            // Trigger cards of any equip type are excluded, so only non-equip trigger cards
            // qualify.
            return this.isTrigger && this.type != Type.EquipOnWeapon && this.type != Type.Equip && this.type != Type.ActiveEquip;
        }

        public bool IsUseOnSelf()
        {
            return this.selectionType == SelectionType.Self;
        }

        public bool IsUnitTargeted()
        {
            // Self selection also counts as unit targeting, so IsValidTarget checks the occupant
            // of the chosen cell for Self cards too.
            return this.selectionType == SelectionType.Unit || this.selectionType == SelectionType.Self;
        }

        public bool IsSpawnUnit()
        {
            return this.actionType == ActionType.SpawnUnit;
        }

        public bool IsIgnoreDefence()
        {
            // Compares slot 2 of a Damage action with DefenceInteraction.Ignore.
            return this.actionType == ActionType.Damage && this.actionParameters[2] == (int)DefenceInteraction.Ignore;
        }

        public int GetSpawnUnitDataId()
        {
            // Slot 0 of a SpawnUnit action is a unit data id. The result 0 means no spawn, and the
            // two checks below return false on it before calling UnitsDB.
            return this.IsSpawnUnit() ? this.actionParameters[0] : 0;
        }

        public bool IsSpawnCompanion()
        {
            var unitId = GetSpawnUnitDataId();
            if (unitId == 0) return false;
            var unitData = UnitsDB.Get(unitId);
            return unitData.type == ServerUnit.UnitType.Pet;
        }

        public bool IsThrowGrenade()
        {
            var unitId = GetSpawnUnitDataId();
            if (unitId == 0) return false;
            var unitData = UnitsDB.Get(unitId);
            return unitData.type == ServerUnit.UnitType.Grenade;
        }

        // For scripts
        public bool IsDecreaseEffort()
        {
            // True only when slot 0 of an Effort action is negative; GetEffortPoints then returns
            // that negative value.
            return this.actionType == ActionType.Effort && this.actionParameters[0] < 0;
        }

        public int GetEffortPoints()
        {
            return this.IsDecreaseEffort() ? this.actionParameters[0] : 0;
        }

        public bool IsGiveDefence()
        {
            // A Defence action with 0 in slot 0 gives the points stored in slot 1.
            return this.actionType == ActionType.Defence && this.actionParameters[0] == 0;
        }

        public int GetDefencePoints()
        {
            return this.IsGiveDefence() ? this.actionParameters[1] : 0;
        }

        public bool IsApplyStatus()
        {
            return this.actionType == ActionType.StatusUnitUseCard ||
                this.actionType == ActionType.StatusUnitStartTurn ||
                this.additionalActionType == ActionType.StatusUnitUseCard ||
                this.additionalActionType == ActionType.StatusUnitStartTurn ||
                this.triggerAction == ActionType.StatusUnitUseCard ||
                this.triggerAction == ActionType.StatusUnitStartTurn;
        }

        /// <summary>
        /// Returns slot 2 of the first status action found, checking the main, additional and
        /// trigger actions in that order, or -1 when the card applies no status. For example, a
        /// Damage main action with an additional StatusUnitStartTurn whose slot 2 is 3 gives 3.
        /// </summary>
        public int GetStatusDuration()
        {
            if (!this.IsApplyStatus())
            {
                return -1;
            }
            var duration = -1;
            if (this.actionType == ActionType.StatusUnitStartTurn || this.actionType == ActionType.StatusUnitUseCard)
            {
                duration = this.actionParameters[2];
            }
            else if(this.additionalActionType == ActionType.StatusUnitStartTurn || this.additionalActionType == ActionType.StatusUnitUseCard)
            {
                duration = this.additionalActionParameters[2];
            }
            else if (this.isTrigger && this.triggerActionParameters != null)
            {
                if (this.triggerAction == ActionType.StatusUnitStartTurn || this.triggerAction == ActionType.StatusUnitUseCard)
                {
                    duration = this.triggerActionParameters[2];
                }
            }
            return duration;
        }

        public bool IsUpgradable()
        {
            return this.greaterCardId != 0;
        }

        public bool IsOneOfLevelUpgrade(CardData card)
        {
            return this.IsOneOfLevelUpgrade(card.id);
        }

        public bool IsOneOfLevelUpgrade(int cardId)
        {
            // Descends to the bottom of the chain, then climbs until it meets cardId or reaches
            // the top. The final comparison also covers the top card, so any member of this card's
            // chain matches. Each step's CardsDB.Get throws if a link names a missing id.
            var firstCard = this;
            while (firstCard.lesserCardId != 0)
            {
                firstCard = CardsDB.Get(firstCard.lesserCardId);
            }
            while (firstCard.greaterCardId != 0)
            {
                if (firstCard.id == cardId) break;
                firstCard = CardsDB.Get(firstCard.greaterCardId);
            }
            return (firstCard.id == cardId);
        }

        public bool IsCompatibleArmorType(AccountData.ArmorType armorType)
        {
            var armorTypeIndex = (int)armorType;
            // Out-of-range armor values, including negative ones, count as incompatible instead of
            // throwing.
            return armorTypeIndex >= 0 && armorTypeIndex < this.armorCompatibility.Length && this.armorCompatibility[armorTypeIndex];
        }

        public override string ToString()
        {
            return string.Format("CardData(card_id: {0}; name: '{1}'; rarity: {2};)", this.id, this.name, this.rarity);
        }

        /// <summary>
        /// Shared by both constructors and WriteData: amountRestriction must be positive and the
        /// armor compatibility array non-empty, otherwise it throws with the card's ToString in the
        /// message.
        /// </summary>
        private void CheckCardAndThrowExceptions()
        {
            string cardDataTopLabel = "Card " + this.ToString() + " ";
            if (this.amountRestriction <= 0)
            {
                throw new System.Exception(cardDataTopLabel + "amountRestriction wrong params: " + this.amountRestriction);
            }
            if (this.armorCompatibility == null || this.armorCompatibility.Length == 0)
            {
                throw new System.Exception(cardDataTopLabel + "armorCompatibility wrong data");
            }
        }

        /// <summary>
        /// Availability is decided by the base card of the chain, reached by recursion. A
        /// craftGroup of -1 on that base card hides every upgrade built on it.
        /// </summary>
        public bool IsAvailableToPlayer()
        {
            // if we have lesser card (we`re greater) then calculate lesser card first!
            if (this.lesserCardId != 0)
            {
                return CardsDB.Get(this.lesserCardId).IsAvailableToPlayer();
            }
            return (this.craftGroup != -1);
        }

        /// <summary>
        /// Gives None until CardsDB.Link has set weapon.
        /// </summary>
        public WeaponData.AttackRange GetAttackRange()
        {
            return this.weapon != null ? this.weapon.attackRange : WeaponData.AttackRange.None;
        }
    }
}

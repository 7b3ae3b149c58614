/*
 * Chooses one game operation per call for the AI-controlled unit the behavior is bound to, by
 * scoring candidate card uses, moves, discards, equips and reloads and keeping the
 * highest-weighted candidate. SetUnit must run first, because it stores the unit and caches its
 * level, and nearly every helper reads both. Think asks the subclass's CalculateDecisions for a
 * list of weighted decisions, and subclasses build that list from the protected helpers here,
 * scaling each with their own coefficients. The helpers share one piece of state besides the unit
 * and level: the list of dangerous areas. BuildDangerousAreas rebuilds that list and
 * CalculateCellSafety reads it, so safety scores reflect only the last build.
 */
namespace SelroVan.AI.New
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Areas;
    using GameOperations;
    using PathFind;
    using GameData;

    public abstract class AbstractBehavior
    {
        /// <summary>
        /// Multiplies expected damage against a defended target in GetFatalWoundPercent, unless the
        /// card ignores defence.
        /// </summary>
        public const float DEFENCE_DECREASE_COEFF = 0.7f;
        /// <summary>
        /// Grid distance beyond which enemies are left out of the effort comparison in both skip
        /// checks, for units whose team IsHuman reports true.
        /// </summary>
        public const int EFFORT_SKIP_DISTANCE = 7;
        /// <summary>
        /// Scales a melee weapon's damage in EquipSomething's score, so a ranged weapon with equal
        /// stats ranks higher.
        /// </summary>
        public const float EQUIP_MELEE_WEAPON_WEIGHT_DECREASE_COEFF = 0.75f;
        /// <summary>
        /// Raises the wound score against an enemy main hero in PvP levels, in both the attack
        /// scoring and the run-to-enemy scoring.
        /// </summary>
        public const float MAIN_HERO_PVP_WEIGHT_INCREASE_COEFF = 1.5f;

        /// <summary>
        /// A candidate operation paired with its score; Think keeps the one with the highest
        /// weight.
        /// </summary>
        protected class Decision
        {
            public readonly AbstractGameOperation operation;
            public readonly float weight;

            public Decision(float weight, AbstractGameOperation operation)
            {
                this.operation = operation;
                this.weight = weight;
            }
        }

        /// <summary>
        /// A group of hand cards that can move the unit, sharing one move-point or jump-range value
        /// and one jump flag. SplitMoveCardsByCat adds the unit's own move points to movePoints for
        /// walking groups once grouping is done.
        /// </summary>
        protected class CardsToMove
        {
            public int movePoints;
            public bool isJump;
            public List<CardData> cards = new List<CardData>();
        }

        protected ServerUnit _unit;
        protected LevelData _level;
        /// <summary>
        /// Filled by BuildDangerousAreas and read by CalculateCellSafety; it is cleared and rebuilt
        /// on each build and not refreshed anywhere else.
        /// </summary>
        protected List<Area> _dangerousAreas = new List<Area>();

        /// <summary>
        /// Passing null leaves _level at whatever it held before, because the level is only
        /// replaced when a unit is given.
        /// </summary>
        public void SetUnit(ServerUnit unit)
        {
            _unit = unit;
            if (_unit != null) _level = _unit.GetLevelData();
        }

        public virtual Brain.BehaviorType GetAggredBehaviorType()
        {
            return Brain.BehaviorType.Agressive;
        }

        /// <summary>
        /// Returns null when the unit has no actions left, or when the subclass offers no
        /// decisions. The first decision is taken whatever its weight, even a negative one, and
        /// later decisions replace it only when strictly heavier, so ties keep the earlier one.
        /// Example: weights -3, 5, 5 select the second decision.
        /// </summary>
        public AbstractGameOperation Think()
        {
            UnitAndLevelNullCheck();
            if (_unit.GetActionsCount() == 0) return null;
            DateTime begin = DateTime.Now;

            List<Decision> decisions = CalculateDecisions();
            float maxWeight = 0;
            AbstractGameOperation operation = null;

            Log.Debug("AI Decisions calculation time: " + (DateTime.Now - begin) + " ms");

            foreach (Decision decision in decisions)
            {
                if (operation == null || decision.weight > maxWeight)
                {
                    maxWeight = decision.weight;
                    operation = decision.operation;
                }
            }
            return operation;
        }

        protected abstract List<Decision> CalculateDecisions();

        /// <summary>
        /// Scores every attack card from the hand and the equipment at the unit's current cell and
        /// facing. Cards that would hit nobody are dropped. The dictionary key becomes the card
        /// index, so equipped weapons keep their index offset by 6, and the target cell is the cell
        /// of the enemy that scoring picked.
        /// </summary>
        protected List<Decision> AttackSomeone(float woundWeightCoeff = 1f, float cellSafetyWeightCoeff = 1f,
            float keepDistanceToEnemyWeightCoeff = 1f, float enemiesInUseAreaWeightCoeff = 1f)
        {
            var decisions = new List<Decision>();
            Dictionary<int, CardData> cards = GetCardsForImmediateAttack(_unit);
            foreach (var kvp in cards)
            {
                CardData card = kvp.Value;
                ServerUnit bestEnemy;
                float weight = CalculateCellWeightForAttack(card,
                    out bestEnemy, woundWeightCoeff, cellSafetyWeightCoeff, keepDistanceToEnemyWeightCoeff, enemiesInUseAreaWeightCoeff);
                if (bestEnemy == null) continue;
                decisions.Add(CreateUseDecision(weight, kvp.Key, bestEnemy.GetCell()));
            }
            return decisions;
        }

        /// <summary>
        /// For each group of move cards, evaluates every cell reachable with the group's first
        /// card, including the unit's own cell. Each cell is scored across all attack cards and all
        /// four facings. A cell is kept only if its score beats 0, and a move is proposed only when
        /// it changes the unit's cell or facing. The proposal uses the group's preferred card and
        /// carries the attack score as its weight.
        /// </summary>
        protected List<Decision> RunSomewhereToAttack(float woundWeightCoeff = 1f, float cellSafetyWeightCoeff = 1f,
            float keepDistanceToEnemyWeightCoeff = 1f, float enemiesInUseAreaWeightCoeff = 1f)
        {
            var decisions = new List<Decision>();
            List<CardsToMove> cardsToMove = SplitMoveCardsByCat();
            if (cardsToMove.Count == 0) return decisions;
            Dictionary<int, CardData> cards = GetCardsForImmediateAttack(_unit);
            if (cards.Count == 0) return decisions;
            foreach (var cardsIter in cardsToMove)
            {
                // Reach comes from the first card's own move value via GetReachableCells. The
                // group's movePoints, which includes the unit's bonus for walking groups, is not
                // read here.
                var reachableCells = GetReachableCells(cardsIter.cards[0]);
                float bestCellWeight = 0;
                float bestCellWeightTemp = 0;
                CellData bestCell = null;
                ServerUnit.Direction direction;
                ServerUnit.Direction bestDirection = _unit.direction;
                foreach (var cell in reachableCells)
                {
                    CalculateCellWeightForAttack(cell, cards, out bestCellWeightTemp, out direction,
                        woundWeightCoeff, cellSafetyWeightCoeff, keepDistanceToEnemyWeightCoeff, enemiesInUseAreaWeightCoeff);
                    if (bestCellWeightTemp > bestCellWeight)
                    {
                        bestCellWeight = bestCellWeightTemp;
                        bestDirection = direction;
                        bestCell = cell;
                    }
                }
                if (bestCell != null)
                {
                    // Staying on the same cell with the same facing would be a move that changes
                    // nothing, so no decision is added for it.
                    if (bestCell != _unit.GetCell() || bestDirection != _unit.direction)
                    {
                        CardData moveCard = ChooseBestCardForMove(cardsIter.cards);
                        decisions.Add(CreateMoveToDecision(bestCellWeight, _unit.GetHand().IndexOf(moveCard), bestCell,
                            bestDirection));
                    }
                }
            }
            return decisions;
        }

        /// <summary>
        /// With a positive estimateAttackDistance, the method first looks for any enemy within a
        /// straight ranged line of that length from the current cell. When the enemy is ahead in
        /// the current facing it returns nothing, and when the enemy is in another direction it
        /// proposes turning in place. Otherwise it proposes a path move toward each enemy, weighted
        /// by CalculateWeightForRunToEnemy.
        /// </summary>
        protected List<Decision> RunToEnemy(int estimateAttackDistance = 0)
        {
            var decisions = new List<Decision>();
            CardData moveCard = ChooseBestCardForMove(_unit.GetHand());
            if (moveCard == null) return decisions;

            if (estimateAttackDistance > 0)
            {
                var enemies = new List<ServerUnit>();
                // Loops over every Direction value from Up through Right; GetUnitsInUseArea clears
                // the enemies list on each call, so the count reflects one direction only.
                for (ServerUnit.Direction direction = ServerUnit.Direction.Up; direction <= ServerUnit.Direction.Right; ++direction)
                {
                    GetUnitsInUseArea(CardData.AreaType.RangedLine, estimateAttackDistance, _unit.GetCell(), direction, enemies, null);
                    if (enemies.Count > 0)
                    {
                        if (direction == _unit.direction)
                        {
                            return decisions;
                        }

                        // The turn-in-place move targets the unit's own cell, and its weight is
                        // just that cell's safety score.
                        decisions.Add(CreateMoveToDecision(
                            CalculateCellSafety(_unit.GetCell()), 
                            _unit.GetHand().IndexOf(moveCard), _unit.GetCell(), direction));
                        return decisions;
                    }
                }
            }

            foreach (ServerUnit enemy in GetEnemies())
            {
                float bestCellWeight = 0f;
                ServerUnit.Direction bestDirection = ServerUnit.Direction.Down;
                bool reachAttackDistance;
                CellData bestCell = CalculateWeightForRunToEnemy(enemy, moveCard, estimateAttackDistance, out bestCellWeight, out bestDirection, out reachAttackDistance);
                // CalculateWeightForRunToEnemy returns null whenever it sets reachAttackDistance.
                // So an enemy whose path is already shorter than the estimate clears every earlier
                // proposal, adds nothing and ends the loop, and the method returns an empty list.
                if (reachAttackDistance)
                {
                    decisions.Clear();
                }
                if (bestCell != null)
                {
                    decisions.Add(CreateMoveToDecision(bestCellWeight, _unit.GetHand().IndexOf(moveCard), bestCell, bestDirection));
                }
                if (reachAttackDistance)
                {
                    break;
                }
            }
            return decisions;
        }

        /// <summary>
        /// Treats each power-up unit as a destination and reuses the enemy path scoring with no
        /// attack estimate, then multiplies the score by weightCoeff. The facing from that scoring
        /// is replaced by the direction from the chosen cell toward the nearest enemy. Because the
        /// comparison uses &lt;=, a tie goes to the enemy enumerated later.
        /// </summary>
        protected List<Decision> RunToPowerUp(float weightCoeff)
        {
            UnitAndLevelNullCheck();
            var decisions = new List<Decision>();
            CardData moveCard = ChooseBestCardForMove(_unit.GetHand());
            if (moveCard == null) return decisions;

            List<ServerUnit> units = _level.units.FindAll(unit => unit.IsPowerUp());
            foreach (ServerUnit unit in units)
            {
                float bestCellWeight = 0f;
                ServerUnit.Direction bestDirection = ServerUnit.Direction.Down;
                bool reachAttackDistance;
                CellData bestCell = CalculateWeightForRunToEnemy(unit, moveCard, 0, out bestCellWeight, out bestDirection,
                    out reachAttackDistance);
                bestCellWeight *= weightCoeff;
                if (bestCell != null)
                {
                    int distance = int.MaxValue;
                    ServerUnit nearestEnemyUnit = null;
                    foreach (ServerUnit enemy in GetEnemies())
                    {
                        int distanceToEnemy = AIUtils.Distance(bestCell, enemy.GetCell());
                        if (distanceToEnemy <= distance)
                        {
                            distance = distanceToEnemy;
                            nearestEnemyUnit = enemy;
                        }
                    }
                    if (nearestEnemyUnit != null)
                    {
                        bestDirection = GameUtils.GetDirection(bestCell, nearestEnemyUnit.GetCell());
                    }
                    decisions.Add(CreateMoveToDecision(bestCellWeight, _unit.GetHand().IndexOf(moveCard),
                        bestCell, bestDirection));
                }
            }
            return decisions;
        }

        /// <summary>
        /// Proposes dropping exactly two cards: the two with the highest positive discard weights.
        /// Each chosen weight is zeroed so the second pass cannot pick it again. A weight of 0 is
        /// never chosen, so with fewer than two positive weights the method returns null. Example:
        /// weights 100, 80, 35 drop indices 0 and 1, and the decision weighs 100 × weightCoeff.
        /// </summary>
        protected Decision DiscardSomeCards(float weightCoeff)
        {
            UnitAndLevelNullCheck();
            if (!_unit.CanDropCards()) return null;
            if (_unit.GetHand().Count < 2) return null;

            List<float> weights = CalculateCardsDiscardWeight(_unit.GetHand());
            var indices = new List<int>();
            for (int i = 0; i < 2; ++i)
            {
                float bestWeight = 0f;
                int bestIndex = -1;
                for (int j = 0; j < weights.Count; ++j)
                {
                    if (weights[j] > bestWeight)
                    {
                        bestWeight = weights[j];
                        bestIndex = j;
                    }
                }
                if (bestIndex != -1)
                {
                    indices.Add(bestIndex);
                    weights[bestIndex] = 0f;
                }
            }
            if (indices.Count != 2) return null;

            return new Decision(100f * weightCoeff, new DropCardsRequest
            {
                cardsToDrop = indices.ToArray(),
            });
        }

        /// <summary>
        /// Skipping is allowed only after the unit has used a card this turn, and only when every
        /// enemy considered has strictly more effort than the unit. With no enemies considered the
        /// result is true. For human-team units, enemies farther than EFFORT_SKIP_DISTANCE are
        /// ignored.
        /// </summary>
        protected bool CanSkipTurn()
        {
            if (!_unit.HasUsedCards()) return false;
            bool canSkip = true;
            int skipDistance = EFFORT_SKIP_DISTANCE;
            bool isHuman = IsHuman();
            foreach (ServerUnit enemy in GetEnemies())
            {
                if (isHuman && AIUtils.Distance(_unit.GetCell(), enemy.GetCell()) > skipDistance) continue;
                if (enemy.GetEffort() <= _unit.GetEffort())
                {
                    canSkip = false;
                    break;
                }
            }
            return canSkip;
        }

        /// <summary>
        /// Looks for a usable, effort-decreasing card that costs 0 effort and would keep the unit's
        /// effort strictly below the lowest effort of the enemies considered. The first such card
        /// in hand order is chosen and used on the unit's own cell. When no enemy is considered the
        /// minimum stays at float.MaxValue, so the first candidate qualifies.
        /// </summary>
        protected Decision CanSkipTurnByUseEffortCard(float weightCoeff)
        {
            if (!_unit.HasUsedCards()) return null;
            var effortCards = new List<CardData>(
                from card in _unit.GetHand()
                where card.IsUse() && card.IsDecreaseEffort() && card.effort == 0
                select card);
            if (effortCards.Count == 0) return null;

            float enemyMinEffort = float.MaxValue;
            int skipDistance = EFFORT_SKIP_DISTANCE;
            bool isHuman = IsHuman();
            foreach (ServerUnit enemy in GetEnemies())
            {
                if (isHuman && AIUtils.Distance(_unit.GetCell(), enemy.GetCell()) > skipDistance) continue;
                if (enemy.GetEffort() <= enemyMinEffort)
                {
                    enemyMinEffort = enemy.GetEffort();
                }
            }

            int minEffort = _unit.GetEffort();
            CardData bestCard = null;
            foreach (CardData card in effortCards)
            {
                if (minEffort + card.GetEffortPoints() < enemyMinEffort)
                {
                    bestCard = card;
                    break;
                }
            }

            if (bestCard == null) return null;

            return CreateUseDecision(100f * weightCoeff, _unit.GetHand().IndexOf(bestCard), _unit.GetCell());
        }

        /// <summary>
        /// Only acts when the unit has no defence points. The first usable defence card is taken,
        /// and a later card replaces it only when it costs less effort and also gives more defence.
        /// Example: with A (effort 2, defence 3) then B (effort 1, defence 2), A stays chosen
        /// because B gives less defence.
        /// </summary>
        protected Decision UseDefence(float weightCoeff)
        {
            if (_unit.defencePoints != 0) return null;

            CardData bestCard = null;
            foreach (CardData card in
                from card in _unit.GetHand()
                where card.IsUse() && card.IsGiveDefence()
                select card)
            {
                if (bestCard == null || (card.effort < bestCard.effort && card.GetDefencePoints() > bestCard.GetDefencePoints()))
                {
                    bestCard = card;
                }
            }

            if (bestCard == null) return null;

            float weight = 100f * weightCoeff;
            return CreateUseDecision(weight, _unit.GetHand().IndexOf(bestCard), _unit.GetCell());
        }

        /// <summary>
        /// weightPerTarget is truncated to an int for the guard, so any value between -1 and 1
        /// turns the whole method off.
        /// </summary>
        protected List<Decision> UseAoeBuffsDebuffs(float weightPerTarget)
        {
            var decisions = new List<Decision>();

            if ((int)weightPerTarget == 0) return decisions;
            if (!IsHuman()) return decisions;

            // Candidates are non-damaging cards that hit every target in their area, are used on
            // the unit itself and have an action.
            var cards = new List<CardData>(
                from card in _unit.GetHand()
                where card.IsUse() && !card.HasDamage() && card.AffectAllTargets() && card.IsUseOnSelf() && card.HasAction()
                select card);

            var enemies = new List<ServerUnit>();
            var allies = new List<ServerUnit>();
            foreach (CardData card in cards)
            {
                // The area sits at the current cell and facing. These cards have no damage, so
                // HasDamage is false and the line-of-sight check is skipped when units are
                // collected.
                GetUnitsInCardUseArea(card, enemies, allies);
                int count = enemies.Count(unit => card.IsValidTarget(_unit, unit));
                count += allies.Count(unit => card.IsValidTarget(_unit, unit));
                if (count == 0) continue;
                // The weight grows with the number of valid targets among both sides. Example: 3
                // valid targets at 10 per target weigh 30.
                decisions.Add(CreateUseDecision(count * weightPerTarget, _unit.GetHand().IndexOf(card), _unit.GetCell()));
            }

            return decisions;
        }

        /// <summary>
        /// Proposes equipping the best weapon from the hand, but only when no slot holds a card
        /// that still has ammo. A weapon's score is its damage (× 0.75 for melee) plus overwatch
        /// percent, range and ammo capacity. Example: a melee card with damage 8, overwatch 10,
        /// range 1 and ammo 2 scores 6 + 10 + 1 + 2 = 19.
        /// </summary>
        protected Decision EquipSomething(float weightCoeff)
        {
            if (!IsHuman()) return null;

            bool haveNormalEquippedCard = false;
            foreach (ServerUnit.EquipmentSlot slot in _unit.GetEquipment())
            {
                haveNormalEquippedCard = slot.HasCard() && slot.HasAmmo();
                if (haveNormalEquippedCard) break;
            }

            if (haveNormalEquippedCard) return null;

            var weaponCards = new List<CardData>(
                from card in _unit.GetHand()
                where card.IsActiveEquip() && card.IsWeapon()
                select card);
            CardData bestWeapon = null;
            float bestWeaponWeight = float.MinValue;
            foreach (CardData card in weaponCards)
            {
                if (card.weapon == null) continue;
                float weaponWeight = card.GetDamage();
                if (card.weapon.attackRange == WeaponData.AttackRange.Melee)
                {
                    weaponWeight *= EQUIP_MELEE_WEAPON_WEIGHT_DECREASE_COEFF;
                }
                weaponWeight += card.GetOverwatchPercent();
                weaponWeight += card.range;
                weaponWeight += card.ammoCapacity;
                if (weaponWeight > bestWeaponWeight)
                {
                    bestWeapon = card;
                    bestWeaponWeight = weaponWeight;
                }
            }

            if (bestWeapon == null) return null;

            float weight = 100f * weightCoeff;
            // The weapon goes into the first slot without a card; when every slot is filled, the
            // method returns null even though a weapon was picked.
            ServerUnit.EquipmentSlot[] slots = _unit.GetEquipment();
            int canditateEquipSlot = 0;
            for (; canditateEquipSlot < slots.Length; canditateEquipSlot++)
            {
                if (!slots[canditateEquipSlot].HasCard()) break;
            }

            if (canditateEquipSlot >= slots.Length) return null;

            var decision = new Decision(weight, new UseCardRequest
            {
                action = 3,
                cardIndex = _unit.GetHand().IndexOf(bestWeapon),
                equipSlot = canditateEquipSlot
            });

            return decision;
        }

        /// <summary>
        /// Looks at slots in order and stops at the first empty-ammo weapon slot that has a hand
        /// card sharing its ammo type. The candidate's score is equippedDamage/cardDamage, plus 1
        /// for active-equip cards, plus equippedEffort/cardEffort, so cheaper and weaker candidates
        /// rank higher. Example: equipped damage 6 and effort 2 against an active-equip candidate
        /// with damage 3 and effort 1 scores 2 + 1 + 2 = 5.
        /// </summary>
        protected Decision ReloadSomething(float weightCoeff)
        {
            if (!IsHuman()) return null;
            ServerUnit.EquipmentSlot[] slots = _unit.GetEquipment();
            Decision res = null;
            for (int i = 0; i < slots.Length; i++)
            {
                if (!slots[i].HasCard() || slots[i].HasAmmo() || slots[i].card.weapon == null) continue;
                CardData equippedCard = slots[i].card;

                var bestWeaponCards = new List<CardData>(
                    from card in _unit.GetHand()
                    where card.weapon != null && card.weapon.ammoType == equippedCard.weapon.ammoType
                    select card);
                CardData bestWeapon = null;
                float bestWeaponWeight = 0f;
                foreach (CardData card in bestWeaponCards)
                {
                    float cardWeight = ((float)equippedCard.GetDamage() / (float)card.GetDamage());
                    cardWeight += card.IsActiveEquip() ? 1f : 0f;
                    cardWeight += ((float)equippedCard.effort / (float)card.effort);
                    if (cardWeight > bestWeaponWeight)
                    {
                        bestWeapon = card;
                        bestWeaponWeight = cardWeight;
                    }
                }
                // When no hand card matches this slot's ammo type, the search moves on to the next
                // slot instead of giving up.
                if (bestWeapon == null) continue;
                float reloadWeaponWeight = 100f * weightCoeff;
                res = new Decision(reloadWeaponWeight, new UseCardRequest
                {
                    action = 4,
                    cardIndex = _unit.GetHand().IndexOf(bestWeapon),
                    equipSlot = i
                });
                break;
            }

            return res;
        }

        /// <summary>
        /// Collects units inside a card's area from the unit's current cell and facing.
        /// </summary>
        protected void GetUnitsInCardUseArea(CardData card,
            List<ServerUnit> enemies, List<ServerUnit> allies)
        {
            GetUnitsInCardUseArea(card, _unit.GetCell(), _unit.direction, enemies, allies);
        }

        /// <summary>
        /// Uses the card's own area type and range. Line of sight is checked only for damaging
        /// cards.
        /// </summary>
        protected void GetUnitsInCardUseArea(CardData card, CellData cell, ServerUnit.Direction direction,
            List<ServerUnit> enemies, List<ServerUnit> allies)
        {
            GetUnitsInUseArea(card.areaType, card.range, cell, direction, enemies, allies, card.HasDamage());
        }

        /// <summary>
        /// Variant that places the area at the unit's current cell and facing.
        /// </summary>
        protected void GetUnitsInUseArea(CardData.AreaType areaType, int range,
                                         List<ServerUnit> enemies, List<ServerUnit> allies,
                                         bool checkShootable = true)
        {
            GetUnitsInUseArea(areaType, range, _unit.GetCell(), _unit.direction,
                              enemies, allies, checkShootable);
        }

        /// <summary>
        /// Fills the given lists, either of which may be null to skip that side, with units inside
        /// an area of the given type and range. The area is started from each cell GetFrontCells
        /// returns for the given cell, and both lists are cleared first. Units that are absent, the
        /// unit itself, untargetable, dead or unable to interact with the AI are skipped. With
        /// checkShootable set, a unit also needs a clear bullet trace from the given cell.
        /// </summary>
        protected void GetUnitsInUseArea(CardData.AreaType areaType, int range, CellData cell, 
                                         ServerUnit.Direction direction,
                                         List<ServerUnit> enemies, List<ServerUnit> allies,
                                         bool checkShootable = true)
        {
            UnitAndLevelNullCheck();
            CellMapData map = _level.map;
            if (enemies != null) enemies.Clear();
            if (allies != null) allies.Clear();
            // One area object is reused, with Init called again for each start cell.
            Area area = AreaFactory.Create(areaType);
            foreach (CellData areaStartPointCell in _unit.GetFrontCells(cell))
            {
                area.Init(areaStartPointCell.i, areaStartPointCell.j, direction, range);
                area.PrepareForIterate();
                int i, j;
                while (area.GetNextCell(out i, out j))
                {
                    var cellData = map.GetCellData(i, j);
                    if (cellData == null) continue;
                    ServerUnit unit = cellData.occupant;
                    if (unit == null || unit == _unit || !unit.IsTargetable() || unit.IsDead() || !unit.CanInteractWithAI())
                    {
                        continue;
                    }
                    // The trace starts at the given cell, not at the area's start cell.
                    if (checkShootable && !BulletTracer.Trace(cell.i, cell.j, cellData.i, cellData.j, map.IsShootable)) continue;
                    // Contains guards against duplicates, because areas started from different
                    // front cells can cover the same unit.
                    if (enemies != null && unit.team != _unit.team && !enemies.Contains(unit))
                    {
                        enemies.Add(unit);
                    }
                    if (allies != null && unit.team == _unit.team && !allies.Contains(unit))
                    {
                        allies.Add(unit);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the expected damage as a percent of the target's current health. Damage is scaled
        /// by accuracy, then by DEFENCE_DECREASE_COEFF when the target has defence the card does
        /// not ignore. Example: damage 10, accuracy 80 and a defended target with 20 health give 10
        /// × 0.8 × 0.7 / 20 × 100 = 28. Results above 100 mean more damage than the target's
        /// health.
        /// </summary>
        protected float GetFatalWoundPercent(CardData card, ServerUnit target)
        {
            UnitAndLevelNullCheck();
            if (!card.HasDamage() || !card.IsValidTarget(_unit, target)) return 0f;
            if (target.IsDead()) return 0f;

            int damage = card.GetDamage();
            int targetHealth = target.health;
            float weight = damage * (card.accuracy / 100f);
            if (target.HasDefence() && !card.IsIgnoreDefence())
            {
                weight *= DEFENCE_DECREASE_COEFF;
            }
            weight /= targetHealth;
            return weight * 100f;
        }

        /// <summary>
        /// Returns a deferred LINQ query, so each enumeration re-reads _level.units.
        /// </summary>
        protected IEnumerable<ServerUnit> GetEnemies()
        {
            UnitAndLevelNullCheck();
            return from u in _level.units
                   where u.CanInteractWithAI() && u.team != _unit.team
                   select u;
        }

        /// <summary>
        /// Builds the danger map from three sources. The first is each enemy's widest attack area,
        /// placed at the enemy's cell and facing. The second is the death-card area of each enemy
        /// grenade, and the third is the death-card area of each mine on the unit's own team.
        /// </summary>
        protected void BuildDangerousAreas()
        {
            UnitAndLevelNullCheck();
            _dangerousAreas.Clear();
            foreach (ServerUnit enemy in GetEnemies())
            {
                CardData card = GetCardWithLargestAttackArea(enemy);
                if (card == null) continue;
                Area area = AreaFactory.Create(card.areaType);
                area.Init(enemy.GetCell().i, enemy.GetCell().j, enemy.direction, card.range);
                _dangerousAreas.Add(area);
            }

            foreach (ServerUnit enemyGrenade in
                    from obj in _level.units where obj.IsGrenade() && obj.team != _unit.team select obj)
            {
                if (enemyGrenade.deathCard == null || !enemyGrenade.deathCard.IsWeapon()) continue;
                Area area = AreaFactory.Create(enemyGrenade.deathCard.areaType);
                area.Init(enemyGrenade.GetCell().i, enemyGrenade.GetCell().j, enemyGrenade.direction,
                    enemyGrenade.deathCard.range);
                _dangerousAreas.Add(area);
            }

            foreach (ServerUnit friendMine in
                    from obj in _level.units where obj.IsMine() && obj.team == _unit.team select obj)
            {
                if (friendMine.deathCard == null || !friendMine.deathCard.IsWeapon()) continue;
                Area area = AreaFactory.Create(friendMine.deathCard.areaType);
                area.Init(friendMine.GetCell().i, friendMine.GetCell().j, friendMine.direction,
                    friendMine.deathCard.range);
                _dangerousAreas.Add(area);
            }
        }

        /// <summary>
        /// Picks the card treated as a unit's widest threat among its usable weapon cards. Equipped
        /// weapons from GetCardsForImmediateAttack pass only if their card also reports IsUse.
        /// </summary>
        protected CardData GetCardWithLargestAttackArea(ServerUnit unit)
        {
            var cards = GetCardsForImmediateAttack(unit);
            CardData card = null;

            foreach (var kvp in cards)
            {
                CardData currentCard = kvp.Value;
                if (!currentCard.IsUse() || !currentCard.IsWeapon()) continue;

                // A card replaces the current pick when it has longer range and either matches the
                // pick's area type or is a ranged line. A ranged line also always replaces a
                // flamer. Example: flamer range 3, then ranged line range 2, gives the ranged
                // line. Ranged line range 4, then flamer range 6, keeps the ranged line.
                bool found = card == null;
                if (card != null)
                {
                    found |= currentCard.range > card.range;
                    found &= currentCard.areaType == card.areaType ||
                             currentCard.areaType == CardData.AreaType.RangedLine;
                    found |= card.areaType == CardData.AreaType.Flamer &&
                             currentCard.areaType == CardData.AreaType.RangedLine;
                }
                if (found)
                {
                    card = currentCard;
                }
            }
            return card;
        }

        /// <summary>
        /// Keys are hand indices for usable weapon cards and 6 plus the slot index for equipped
        /// weapons with ammo. The same keys serve as card indices in CreateUseDecision and match
        /// the offset UseSpecialCard applies.
        /// </summary>
        protected Dictionary<int, CardData> GetCardsForImmediateAttack(ServerUnit unit)
        {
            Dictionary<int, CardData> cards = new Dictionary<int, CardData>();
            int index = 0;
            unit.GetHand().ForEach(card =>
            {
                if (card.IsUse() && card.IsWeapon())
                {
                    cards[index] = card;
                }
                ++index;
            });
            index = 6;
            Array.ForEach(unit.GetEquipment(), slot =>
            {
                if (slot.HasCard() && slot.HasAmmo() && slot.card.IsActiveEquip() && slot.card.IsWeapon())
                {
                    cards[index] = slot.card;
                }
                ++index;
            });
            return cards;
        }

        /// <summary>
        /// Starts at 100 and subtracts an equal share for each dangerous area that contains the
        /// cell, then clamps the result to 0..100. Example: with 4 areas and the cell inside one,
        /// safety is 75. With no areas the loop never subtracts, so every cell scores 100.
        /// </summary>
        protected float CalculateCellSafety(CellData cell)
        {
            float safety = 100f;
            float safetySubgradeCoeff = 100f / _dangerousAreas.Count;

            foreach (Area area in _dangerousAreas)
            {
                if (area.IsInside(cell.i, cell.j))
                {
                    safety -= safetySubgradeCoeff;
                }
            }
            safety = GameUtils.Clamp(safety, 0f, 100f);
            return safety;
        }

        /// <summary>
        /// Takes the best score over every card and every facing for one cell. The comparison is
        /// strict against a start of 0, so a cell where nothing scores above 0 reports weight 0 and
        /// direction Down.
        /// </summary>
        protected void CalculateCellWeightForAttack(CellData cell, Dictionary<int, CardData> cards, out float weight,
            out ServerUnit.Direction direction,
            float woundWeightCoeff = 1f,
            float cellSafetyWeightCoeff = 1f,
            float keepDistanceToEnemyWeightCoeff = 1f,
            float enemiesInUseAreaWeightCoeff = 1f)
        {
            weight = 0f;
            direction = ServerUnit.Direction.Down;
            foreach (var kvp in cards)
            {
                CardData card = kvp.Value;
                for (var dir = ServerUnit.Direction.Up; dir <= ServerUnit.Direction.Right; ++dir)
                {
                    ServerUnit bestEnemy;
                    float currentWeight = CalculateCellWeightForAttack(card, cell, dir, out bestEnemy,
                        woundWeightCoeff, cellSafetyWeightCoeff, keepDistanceToEnemyWeightCoeff, enemiesInUseAreaWeightCoeff);
                    if (currentWeight > weight)
                    {
                        weight = currentWeight;
                        direction = dir;
                    }
                }
            }
        }

        /// <summary>
        /// Scores a card at the unit's current cell and facing.
        /// </summary>
        protected float CalculateCellWeightForAttack(CardData card, out ServerUnit bestEnemy,
            float woundWeightCoeff = 1f,
            float cellSafetyWeightCoeff = 1f,
            float keepDistanceToEnemyWeightCoeff = 1f,
            float enemiesInUseAreaWeightCoeff = 1f)
        {
            UnitAndLevelNullCheck();
            return CalculateCellWeightForAttack(card, _unit.GetCell(), _unit.direction, out bestEnemy,
                woundWeightCoeff, cellSafetyWeightCoeff, keepDistanceToEnemyWeightCoeff, enemiesInUseAreaWeightCoeff);
        }

        /// <summary>
        /// Throws for non-weapon cards. Returns 0 with no enemy when allies in the area outnumber
        /// enemies, or when no wound score is positive. Otherwise the weight is the wound score,
        /// plus safety, a distance term, the enemy count and a bonus of 1 for active-equip cards,
        /// each term times its coefficient.
        /// </summary>
        protected float CalculateCellWeightForAttack(CardData card, CellData cell, ServerUnit.Direction direction,
            out ServerUnit bestEnemy,
            float woundWeightCoeff = 1f,
            float cellSafetyWeightCoeff = 1f,
            float keepDistanceToEnemyWeightCoeff = 1f,
            float enemiesInUseAreaWeightCoeff = 1f)
        {
            bestEnemy = null;
            if (!card.IsWeapon()) throw new Exception("Card " + card.ToString() + " not for attack!");

            float weight = 0f;
            var enemies = new List<ServerUnit>();
            var allies = new List<ServerUnit>();
            GetUnitsInCardUseArea(card, cell, direction, enemies, allies);

            if (allies.Count > enemies.Count) return 0f;

            float bestWeight = 0f;
            foreach (ServerUnit enemy in enemies)
            {
                float fatalWoundPercent = GetFatalWoundPercent(card, enemy);
                if (_level.IsPvp() && enemy.IsMainHero())
                {
                    fatalWoundPercent *= MAIN_HERO_PVP_WEIGHT_INCREASE_COEFF;
                }
                // Cards that hit every target add up the wound scores of all enemies in the area
                // and report the last enemy. Single-target cards keep only the highest score.
                if (card.AffectAllTargets())
                {
                    bestWeight += fatalWoundPercent;
                    bestEnemy = enemy;
                }
                else if (fatalWoundPercent > bestWeight)
                {
                    bestWeight = fatalWoundPercent;
                    bestEnemy = enemy;
                }
            }

            weight += bestWeight * woundWeightCoeff;

            // An attack that wounds nobody gets no bonus from safety or distance, so an empty cell
            // cannot win on those terms alone.
            if (weight == 0f)
            {
                bestEnemy = null;
                return weight;
            }

            weight += CalculateCellSafety(cell) * cellSafetyWeightCoeff;

            float nearestEnemyDistance = float.MaxValue;
            foreach (ServerUnit enemy in enemies)
            {
                int distance = AIUtils.Distance(cell, enemy.GetCell());
                if (distance < nearestEnemyDistance)
                {
                    nearestEnemyDistance = distance;
                }
            }

            // Rewards keeping the nearest enemy near the card's maximum range. Example: range 5
            // with the nearest enemy 2 cells away gives 40, and anything at or past range gives
            // 100.
            float enemyDistanceWeight = (nearestEnemyDistance / card.range) * 100f;
            enemyDistanceWeight = GameUtils.Clamp(enemyDistanceWeight, 0f, 100f);
            weight += enemyDistanceWeight * keepDistanceToEnemyWeightCoeff;

            weight += enemies.Count * enemiesInUseAreaWeightCoeff;

            weight += card.IsActiveEquip() ? 1f : 0f;
            return weight;
        }

        /// <summary>
        /// Aims at the free cell nearest the enemy, or at the enemy's own cell, and walks the path
        /// there as far as one move allows. Among path cells it keeps the safest reachable cell,
        /// preferring later cells on ties, and stops at the first cell where move points run out or
        /// an enemy lies in an attack line. It returns that cell, with a weight of safety plus the
        /// best hand-card wound score minus a penalty for the path's length in turns.
        /// </summary>
        protected CellData CalculateWeightForRunToEnemy(ServerUnit enemy, CardData moveCard, int estimateAttackDistance, out float weight,
            out ServerUnit.Direction direction, out bool reachAttackDistance)
        {
            weight = 0f;
            direction = ServerUnit.Direction.Down;
            reachAttackDistance = false;
            int movePoints = moveCard.GetMovePointsOrJumpRange(_unit);

            CellData cell = AIUtils.GetNearestFreeCell(_unit, enemy) ?? enemy.GetCell();
            // When the first search finds no path, it is retried with the last argument set to
            // true; no path at all returns null.
            CellPath path = PathFinder.FindPath(_level, _unit, _unit.GetCell(), cell, false, -1, false);
            if (path == null)
            {
                path = PathFinder.FindPath(_level, _unit, _unit.GetCell(), cell, false, -1, true);
            }
            if (path == null)
            {
                return null;
            }
            // validPath drops the path's first entry and is then trimmed, while execludeUnitPath
            // keeps the full path for the facing lookups below.
            var validPath = new List<CellData>();
            var execludeUnitPath = new List<CellData>();
            foreach (CellData pathCell in path)
            {
                validPath.Add(pathCell);
                execludeUnitPath.Add(pathCell);
            }
            validPath.RemoveAt(0);
            // A path shorter than the attack estimate means the unit is already close enough,
            // which is reported through reachAttackDistance with a null cell.
            if (validPath.Count < estimateAttackDistance)
            {
                reachAttackDistance = true;
                return null;
            }

            // Walking stops at the first cell the unit cannot occupy; jumps instead test each cell
            // on its own in the loop below.
            if (!moveCard.IsJump())
            {
                int id = 0;
                foreach (CellData pathCell in validPath)
                {
                    if (!GameUtils.CanUnitOccupyCell(pathCell, _unit))
                    {
                        validPath.RemoveRange(id, (validPath.Count - id));
                        break;
                    }
                    ++id;
                }
            }

            if (validPath.Count > movePoints)
            {
                validPath.RemoveRange(movePoints, (validPath.Count - movePoints));
            }

            CellData bestCell = null;
            var units = new List<ServerUnit>();
            // movePoints is decremented once per cell, so it reaches 0 exactly on the last cell a
            // full move can reach.
            foreach (CellData pathCell in validPath)
            {
                movePoints--;
                if (moveCard.IsJump())
                {
                    if (!GameUtils.CanUnitOccupyCell(pathCell, _unit)
                        || !BulletTracer.TraceNullAndJumpOver(_unit.GetCell().i, _unit.GetCell().j, 
                                                              pathCell.i, pathCell.j, _level.map.IsExistAndCanJumpOver)) 
                    {
                        continue;
                    }
                }
                float currentCellWeight = CalculateCellSafety(pathCell);
                if (movePoints >= 0 && currentCellWeight >= weight)
                {
                    bestCell = pathCell;
                    weight = currentCellWeight;
                }

                var estimateAttackDirection = ServerUnit.Direction.Up;
                int estimateAttackUnitsCount = 0;
                // With estimateAttackDistance 0 this loop does not run, so the stop condition
                // depends only on running out of move points.
                for (ServerUnit.Direction dir = ServerUnit.Direction.Up; dir <= ServerUnit.Direction.Right && estimateAttackDistance != 0; ++dir)
                {
                    GetUnitsInUseArea(CardData.AreaType.RangedLine, estimateAttackDistance, pathCell, dir, units, null);
                    if (units.Count > estimateAttackUnitsCount)
                    {
                        estimateAttackUnitsCount = units.Count;
                        estimateAttackDirection = dir;
                    }
                }

                // On the stopping cell, the unit faces the enemy line if one was found. Otherwise,
                // with more than one action left, it keeps the heading it travelled along,
                // measured from the previous path cell or from its current cell. On its last
                // action it faces the destination when either unit could cover the remaining path,
                // and otherwise faces the cell the unit's move points would reach next.
                if (movePoints == 0 || estimateAttackUnitsCount > 0)
                {
                    if (bestCell != null)
                    {
                        direction = estimateAttackDirection;
                        if (estimateAttackUnitsCount == 0)
                        {
                            if (_unit.GetActionsCount() > 1)
                            {
                                CellData stepBackCell = _unit.GetCell();
                                if (validPath.Count > 1)
                                {
                                    int bestCellIndex = validPath.IndexOf(bestCell);
                                    if (bestCellIndex > 0)
                                    {
                                        stepBackCell = validPath[bestCellIndex - 1];
                                    }
                                }
                                if (stepBackCell != null)
                                {
                                    direction = GameUtils.GetDirection(stepBackCell, bestCell);
                                }
                            }
                            else
                            {
                                int bestCellIndex = execludeUnitPath.FindIndex(obj => obj == bestCell);
                                // Example: a full path of 10 cells with bestCell at index 4 leaves
                                // 6 cells. With enemy and unit move points both 3, neither test
                                // passes, so the unit faces execludeUnitPath[7].
                                if (execludeUnitPath.Count - bestCellIndex <= enemy.movePoints
                                     || execludeUnitPath.Count - bestCellIndex <= _unit.movePoints)
                                {
                                    direction = GameUtils.GetDirection(bestCell, cell);
                                }
                                else
                                {
                                    direction = GameUtils.GetDirection(bestCell, execludeUnitPath[bestCellIndex + _unit.movePoints]);
                                }
                            }
                        }
                    }
                    break;
                }
            }
            if (bestCell == null) return null;

            float bestAttackWeight = 0f;
            // Only hand cards count here; equipped weapons do not add to this attack estimate.
            foreach (CardData card in _unit.GetHand())
            {
                float attackWeight = GetFatalWoundPercent(card, enemy);
                if (attackWeight > bestAttackWeight)
                {
                    bestAttackWeight = attackWeight;
                }
            }
            if (_level.IsPvp() && enemy.IsMainHero())
            {
                bestAttackWeight *= MAIN_HERO_PVP_WEIGHT_INCREASE_COEFF;
            }
            weight += bestAttackWeight;
            // Subtracts 2 for each whole turn the path costs. Example: total cost 9 with 4 move
            // points gives floor(2.25) = 2, so 4 is subtracted.
            float decreaseCoeff = (float)Math.Floor((float)path.TotalCost / _unit.movePoints);
            weight -= (decreaseCoeff * 2f);
            return bestCell;
        }

        /// <summary>
        /// Ranks pure move and jump cards highest (100), then cards that cannot serve as a move
        /// (80). Dual-use cards get a random value from GameUtils.Random(70f), so they are
        /// discarded last. Only the first six cards get weights, so DiscardSomeCards never drops a
        /// card past index 5.
        /// </summary>
        protected virtual List<float> CalculateCardsDiscardWeight(List<CardData> cards)
        {
            var weights = new List<float>();
            foreach (CardData card in cards)
            {
                float weight = 0f;

                if (card.IsMove() || card.IsJump())
                {
                    weight = 100f;
                }
                else if (!card.CanBeUsedAsMove() && !card.IsJump())
                {
                    weight = 80f;
                }
                else
                {
                    weight = GameUtils.Random(70f);
                }

                weights.Add(weight);
                if (weights.Count >= 6) break;
            }
            return weights;
        }

        /// <summary>
        /// Groups move-capable cards by their raw move-or-jump value and jump flag. The unit's own
        /// move points are added to walking groups only after grouping, because Find compares
        /// against the raw card value. Example: two walk cards of 2, one jump of 3 and a unit with
        /// 1 move point give a walking group of 3 holding both cards and a jump group of 3.
        /// </summary>
        protected List<CardsToMove> SplitMoveCardsByCat()
        {
            UnitAndLevelNullCheck();
            var cardsToMoveByCat = new List<CardsToMove>();
            foreach (CardData card in _unit.GetHand())
            {
                if (!card.CanBeUsedAsMove() && !card.IsJump()) continue;
                CardsToMove cardsToMove = cardsToMoveByCat.Find(
                    o => o.movePoints == card.GetMovePointsOrJumpRange(_unit) && o.isJump == card.IsJump());
                if (cardsToMove != null)
                {
                    cardsToMove.cards.Add(card);
                }
                else
                {
                    cardsToMove = new CardsToMove();
                    cardsToMove.movePoints = card.GetMovePointsOrJumpRange(_unit);
                    cardsToMove.isJump = card.IsJump();
                    cardsToMove.cards.Add(card);
                    cardsToMoveByCat.Add(cardsToMove);
                }
            }
            cardsToMoveByCat.ForEach(cardsToMove =>
            {
                if (!cardsToMove.isJump)
                {
                    cardsToMove.movePoints += _unit.movePoints;
                }
            });
            return cardsToMoveByCat;
        }

        /// <summary>
        /// Prefers dedicated move or jump cards. Any jump card replaces the current pick, so the
        /// last jump card in the list wins; among walk cards the lowest effort wins, and the first
        /// one wins ties. If there are none, it falls back to the lowest-effort card usable as a
        /// move, and returns null when nothing qualifies.
        /// </summary>
        protected virtual CardData ChooseBestCardForMove(List<CardData> cards)
        {
            CardData bestCard = null;
            foreach (CardData card in cards)
            {
                if (card.IsMove() || card.IsJump())
                {
                    if (bestCard == null || card.effort < bestCard.effort || card.IsJump())
                    {
                        bestCard = card;
                    }
                }
            }

            if (bestCard == null)
            {
                foreach (CardData card in cards)
                {
                    if (card.CanBeUsedAsMove())
                    {
                        if (bestCard == null || card.effort < bestCard.effort)
                        {
                            bestCard = card;
                        }
                    }
                }
            }

            return bestCard;
        }

        /// <summary>
        /// Returns the unit's own cell first, followed by every cell one use of the card can reach.
        /// </summary>
        protected List<CellData> GetReachableCells(CardData card)
        {
            UnitAndLevelNullCheck();
            var reachableCells = new List<CellData>();
            int movePoints = card.GetMovePointsOrJumpRange(_unit);
            CellMapData map = _level.map;
            CellData unitCell = _unit.GetCell();
            reachableCells.Add(unitCell);

            // Jump reach is the card's area, placed at the unit's cell and facing with the jump
            // range as its size. It is filtered to cells the unit can occupy and that have a clear
            // jump trace.
            if (card.IsJump())
            {
                Area area = AreaFactory.Create(card.areaType);
                area.Init(unitCell.i, unitCell.j, _unit.direction, movePoints); 
                area.PrepareForIterate();
                int i, j;
                while (area.GetNextCell(out i, out j))
                {
                    CellData cell = map.GetCellData(i, j);
                    if (cell == null || !GameUtils.CanUnitOccupyCell(cell, _unit)
                        || !BulletTracer.TraceNullAndJumpOver(unitCell.i, unitCell.j, cell.i, cell.j, map.IsExistAndCanJumpOver) ) 
                    {
                        continue;
                    }
                    reachableCells.Add(cell);
                }
            }
            else
            {
                // Walking reach is a breadth-first flood over the four neighbours. nextStepOffset
                // counts the cells left in the current ring, and on popping the first cell of a
                // new ring one move point is spent. Example: with 2 points, ring 1 is processed at
                // 1 point and expanded, ring 2 at 0 points is added but not expanded, and 0 points
                // return only the unit's cell.
                var checkedCells = new List<CellData>();
                var queueCells = new List<CellData>();
                var firstCell = true;
                int nextStepOffset = 1;
                queueCells.Add(unitCell);
                checkedCells.Add(unitCell);
                while (queueCells.Count > 0)
                {
                    CellData cell = queueCells[0];
                    queueCells.RemoveAt(0);
                    if (nextStepOffset-- == 0)
                    {
                        movePoints--;
                        nextStepOffset = queueCells.Count;
                    }
                    // Cells the unit cannot occupy are neither added nor expanded, so they block
                    // the flood. They stay in checkedCells and are never queued again.
                    if (firstCell || GameUtils.CanUnitOccupyCell(cell, _unit))
                    {
                        if (!firstCell)
                        {
                            reachableCells.Add(cell);
                        }
                        if (movePoints == 0)
                        {
                            continue;
                        }
                        firstCell = false;
                        CellData neighbourCell = map.GetCellData(cell.i + 1, cell.j);
                        if (neighbourCell != null && !checkedCells.Contains(neighbourCell))
                        {
                            queueCells.Add(neighbourCell);
                            checkedCells.Add(neighbourCell);
                        }
                        neighbourCell = map.GetCellData(cell.i - 1, cell.j);
                        if (neighbourCell != null && !checkedCells.Contains(neighbourCell))
                        {
                            queueCells.Add(neighbourCell);
                            checkedCells.Add(neighbourCell);
                        }
                        neighbourCell = map.GetCellData(cell.i, cell.j + 1);
                        if (neighbourCell != null && !checkedCells.Contains(neighbourCell))
                        {
                            queueCells.Add(neighbourCell);
                            checkedCells.Add(neighbourCell);
                        }
                        neighbourCell = map.GetCellData(cell.i, cell.j - 1);
                        if (neighbourCell != null && !checkedCells.Contains(neighbourCell))
                        {
                            queueCells.Add(neighbourCell);
                            checkedCells.Add(neighbourCell);
                        }
                    }
                }
            }
            return reachableCells;
        }

        /// <summary>
        /// Returns the largest range among the unit's immediate attack cards, or 3 when it has
        /// none.
        /// </summary>
        protected int GetMeanAttackDistance(ServerUnit unit)
        {
            int distance = 3;
            var cards = GetCardsForImmediateAttack(unit);
            int minRange = int.MaxValue;
            int maxRange = int.MinValue;
            foreach (var kvp in cards)
            {
                CardData card = kvp.Value;
                if (card.range < minRange)
                {
                    minRange = card.range;
                }
                if (card.range > maxRange)
                {
                    maxRange = card.range;
                }
            }
            if (minRange != int.MaxValue && maxRange != int.MinValue && cards.Count > 0)
            {
                distance = maxRange;
            }
            return distance;
        }

        /// <summary>
        /// Builds a move request to the target cell with the facing passed as its int value.
        /// </summary>
        protected Decision CreateMoveToDecision(float weight, int cardIndex, CellData targetCell, 
                                                ServerUnit.Direction direction)
        {
            var decision = new Decision(weight, new UseCardRequest
            {
                action = 1,
                cardIndex = cardIndex,
                targetCellI = targetCell.i,
                targetCellJ = targetCell.j,
                moveDirection = (int)direction,
            });
            return decision;
        }

        /// <summary>
        /// For weapon cards used by a unit that can use rage, qtePercent is set to a random zone
        /// index times 25. Otherwise it stays -1.
        /// </summary>
        protected Decision CreateUseDecision(float weight, int cardIndex, CellData targetCell)
        {
            int qtePercent = -1;

            CardData card = _unit.GetCard(cardIndex);
            if (card != null && card.IsWeapon() && _unit.CanUseRage())
            {
                int qteZoneIndex = GameUtils.RandomRange(1, 4);
                qtePercent = qteZoneIndex * 25;
                Log.Debug("AI Qte Percent: " + qtePercent);
            }

            var decision = new Decision(weight, new UseCardRequest
            {
                action = 2,
                cardIndex = cardIndex,
                targetCellI = targetCell.i,
                targetCellJ = targetCell.j,
                qtePercent = qtePercent,
            });
            return decision;
        }

        /// <summary>
        /// Finds the card by id among usable hand cards first, then among active equipped cards,
        /// adding 6 to a slot index to match the equipment index offset. It proposes using the card
        /// on the unit's own cell at weight 100, or returns null when the card is not found.
        /// </summary>
        protected Decision UseSpecialCard(int cardId)
        {
            UnitAndLevelNullCheck();
            int index = _unit.GetHand().FindIndex(card => card.id == cardId && card.IsUse());
            if (index == -1)
            {
                index = Array.FindIndex(_unit.GetEquipment(), slot => slot.HasCard() && slot.card.id == cardId && slot.card.IsActiveEquip());
                if (index != -1)
                {
                    index += 6;
                }
            }
            Decision decision = null;
            if (index != -1)
            {
                decision = CreateUseDecision(100f, index, _unit.GetCell());
            }
            return decision;
        }

        /// <summary>
        /// Returns false instead of throwing when the unit or the level is not set.
        /// </summary>
        protected bool IsHuman()
        {
            return _level != null && _unit != null && _level.IsHuman(_unit.team);
        }

        /// <summary>
        /// Guard called at the start of most helpers; it throws when SetUnit has not supplied a
        /// unit and its level.
        /// </summary>
        private void UnitAndLevelNullCheck()
        {
            if (_unit == null)
            {
                throw new Exception("AbstractBehavior : Unit is null");
            }
            if (_level == null)
            {
                throw new Exception("AbstractBehavior : Level is null");
            }
        }
    }
}

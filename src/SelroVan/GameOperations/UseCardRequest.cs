/*
 * Plays one card for the current unit. The action byte picks move, use, equip or reload, and the
 * optional fields carry the slot, target cell, qte percent and facing. ExecuteImpl validates the
 * unit, marks the card used and dispatches to the matching helper. It then applies UnitUseCard
 * statuses, builds the response and broadcasts a CardUsedEvent. Move walks a found path, fires
 * triggers up to where the unit stopped and then checks overwatch. The static UseCard runs a
 * UseCardProcessor and can credit kill buffs, with use and kill checks switchable by callers.
 */
using System;
using SelroVan.GameData;
using SelroVan.PathFind;
using SelroVan.Utils;
using SelroVan.Events;
using SelroVan.Operations;
using SelroVan.Statuses;
using OperationType = SelroVan.Operations.OperationCodes;

namespace SelroVan.GameOperations
{
    public class UseCardRequest : AbstractGameOperation
    {
        [Data(code = 0)] public byte action;
        [Data(code = 1)] public int cardIndex;
        [Data(code = 2, isOptional = true)] public int equipSlot;
        [Data(code = 3, isOptional = true)] public int targetCellI;
        [Data(code = 4, isOptional = true)] public int targetCellJ;
        [Data(code = 5, isOptional = true)] public int qtePercent = -1; /** -1 means no qte <br/> 0..100 <= hit check */
        /// <summary>
        /// -1 leaves facing unchanged; any other value is cast to ServerUnit.Direction and applied
        /// only in Move, and only when turning is allowed.
        /// </summary>
        [Data(code = 6, isOptional = true)] public int moveDirection = -1;

        /// <summary>
        /// Action codes matched by ExecuteImpl's switch; any other value runs no helper but still
        /// marks the card used, applies statuses and broadcasts.
        /// </summary>
        public const byte ACTION_MOVE = 1;
        public const byte ACTION_USE = 2;
        public const byte ACTION_EQUIP = 3;
        public const byte ACTION_RELOAD = 4;

        public UseCardRequest()
            : base(OperationType.UseCard)
        {
        }

        protected override void ExecuteImpl()
        {
            ServerUnit unit = serverLogic.GetCurrentUnit();
            if (unit == null) throw new Exception("Current unit is null. GameStarted=" + serverLogic.IsStarted() + ", GameEnded=" + serverLogic.IsGameEnded());
            if (!unit.CanUseCards()) throw new Exception("Unit has no actions left!");

            CardData card = unit.GetCard(cardIndex);
            // Looked up for every action, including equip and reload; a null result is replaced
            // with the unit's own cell only for the broadcast.
            CellData target = serverLogic.GetLevel().map.GetCellData(targetCellI, targetCellJ);
            // The CardData is read before CardUsed is called, and its id is reused for the send
            // and the broadcast.
            unit.CardUsed(cardIndex, action);

            UseCardProcessor useCardProcessor = null;
            switch (action)
            {
                case ACTION_MOVE: Move(unit, card, target); break;
                case ACTION_USE: useCardProcessor = UseItem(unit, card, cardIndex, target); break;
                case ACTION_EQUIP: EquipItem(unit, card, equipSlot, false); break;
                case ACTION_RELOAD: EquipItem(unit, card, equipSlot, true); break;
            }
            // Card-use statuses are applied after the action resolves and before the response is
            // built.
            serverLogic.CheckAndApplyStatuses(Status.Type.UnitUseCard, unit);

            unit.SendUnitUseCard(card.id, action);
            // useCardProcessor stays null for every action except ACTION_USE.
            response = new UseCardResponse(useCardProcessor, (int)action);

            // The broadcast needs coordinates, so a missing target is reported as the unit's
            // current cell.
            if (target == null)
            {
                target = unit.GetCell();
            }
            serverLogic.BroadcastUserEvent(new CardUsedEvent(unit.id, card.id, target.i, target.j, useCardProcessor, action, cardIndex, qtePercent));
        }

        private void Move(ServerUnit unit, CardData card, CellData target)
        {
            // Occupancy by the moving unit itself is allowed, which covers a target that is the
            // unit's own cell.
            if (target.isBusy && target.occupant != unit) throw new Exception("target cell is busy! occupant=" + target.occupant);
            bool isMoved = false;

            // A target equal to the current cell skips pathing and only enables turning.
            if (unit.GetCell() != target)
            {
                bool isJump = card.IsJump();
                // The same limit serves as move points for a walk and as range for a jump.
                int moveLimit = card.GetMovePointsOrJumpRange(unit);
                // A jump also needs BulletTracer to trace from start to target using the map's
                // IsExistAndCanJumpOver check; if the trace fails, the request fails.
                if (isJump && !BulletTracer.TraceNullAndJumpOver(unit.GetCell().i, unit.GetCell().j, target.i, target.j, serverLogic.GetLevel().map.IsExistAndCanJumpOver))
                {
                    throw new Exception("Target cell is unreachable for jump! " + target);
                }

                CellPath path = PathFinder.FindPath(serverLogic.GetLevel(), unit, unit.GetCell(), target, isJump, moveLimit);

                // Example: with moveLimit 4, a path of total cost 5 is rejected; a null path (no
                // route) is rejected as well.
                if (path == null || path.TotalCost > moveLimit)
                {
                    throw new Exception("target cell is too far! path=" + (path != null ? path.TotalCost.ToString() : "null"));
                }

                LevelData level = unit.GetLevelData();
                // prevCell ends as the cell where movement stopped and bounds the trigger loop
                // below; for a jump it stays the target.
                CellData prevCell = target;
                if (isJump)
                {
                    // A jump visits only the target, and the unit's facing is set from its start
                    // cell toward the target.
                    isMoved = level.VisitCell(unit, target, true);
                    if (isMoved)
                    {
                        CellData prevCell1 = unit.GetCell();
                        unit.SetCell(target);
                        unit.SetDirection(GameUtils.GetDirection(prevCell1, target));
                    }
                }
                else
                {
                    prevCell = unit.GetCell();
                    foreach (var curCell in path)
                    {
                        // The first path cell whose visit returns true becomes the unit's cell and
                        // ends the walk. Facing is updated only if that cell differs from the
                        // previous one.
                        if (level.VisitCell(unit, curCell, curCell.Equals(target)))
                        {
                            unit.SetCell(curCell);
                            if (curCell != prevCell)
                                unit.SetDirection(GameUtils.GetDirection(prevCell, curCell));
                            isMoved = true;
                            prevCell = curCell;
                            break;
                        }
                        else prevCell = curCell;
                    }
                }

                // If no visit returned true, the unit still ends on the target and turning is
                // allowed.
                if (!isMoved)
                {
                    unit.SetCell(target);
                    serverLogic.canUnitTurn = true;
                }

                // Triggers fire for each path cell up to and including prevCell; the third
                // argument is true only for that last cell.
                foreach (var curCell in path)
                {
                    level.VisitTriggers(unit, curCell, curCell == prevCell);
                    if (curCell == prevCell)
                    {
                        break;
                    }
                }
                // Overwatch is checked only after the unit actually changed cells.
                serverLogic.CheckAndApplyOverwatch(unit);
            }
            else
            {
                serverLogic.canUnitTurn = true;
            }
            // The requested facing needs serverLogic.canUnitTurn, which this method sets when the
            // unit reaches the target without a stopping visit or does not move. It is queued as a
            // triggered event, not broadcast.
            if (serverLogic.canUnitTurn && moveDirection != -1)
            {
                serverLogic.ChangeUnitDirecton((ServerUnit.Direction) moveDirection);
                serverLogic.AddTriggeredEvent(new UnitChangedDirectionEvent((ServerUnit.Direction) moveDirection));
            }
        }

        private UseCardProcessor UseItem(ServerUnit unit, CardData card, int cardIndex, CellData target)
        {
            // A qte percent other than -1 spends rage: the unit must be able to use rage, and its
            // rage is reset before the card resolves.
            if (qtePercent != -1)
            {
                if (!unit.CanUseRage())
                {
                    throw new Exception("Can't use qte rage with buff SpecialType.CantUseRageQte or Rage not full");
                }
                unit.ResetRage();
            }
            UseCardProcessor useCardProcessor = UseCard(unit, card, cardIndex, target, serverLogic, qtePercent);
            return useCardProcessor;
        }

        /// <summary>
        /// Prepares a processor for the card and target. With use false it only sets it up; with
        /// checkKilledUnits false it skips delayed events and kill buffs. isOverwatch is passed
        /// only to the kill-buff check.
        /// </summary>
        public static UseCardProcessor UseCard(ServerUnit unit, CardData card, int cardIndex, CellData target, ServerGameLogic serverLogic,
            int qtePercent = -1, bool use = true, bool checkKilledUnits = true, bool isOverwatch = false)
        {
            UseCardProcessor useCardProcessor = new UseCardProcessor();
            useCardProcessor.Setup(unit, card, cardIndex, target, serverLogic.GetLevel(), qtePercent, shouldCheckTriggerCards: true);
            if (use)
            {
                useCardProcessor.Use();

                if (checkKilledUnits)
                {
                    // Delayed events run first, so units killed by this card are already in
                    // GetDiedUnits when buffs are checked.
                    serverLogic.ProcessDelayedEvents();
                    ServerUnit gainingUnit = unit;
                    // Kill buffs go to the unit's owner when it has a living owner, otherwise to
                    // the unit itself.
                    if (unit.owner != null && !unit.owner.IsDead()) gainingUnit = unit.owner;
                    gainingUnit.CheckAndApplyKillUnitsBuffs(card, serverLogic.GetDiedUnits().ToArray(), qtePercent != -1, isOverwatch);
                }
            }
            return useCardProcessor;
        }

        private void EquipItem(ServerUnit unit, CardData card, int equipSlot, bool reload)
        {
            // Equip and reload take the same card and slot; the flag only selects which unit
            // method runs.
            if (reload)
            {
                unit.Reload(card, equipSlot);
            }
            else
            {
                unit.Equip(card, equipSlot);
            }
        }
    }
}

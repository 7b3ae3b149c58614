/*
 * Drives a unit to a fixed map cell, turns it to a set direction, then plays one special card
 * there. Each turn, a move toward the cell is returned alone if one exists. At the cell, the
 * special card is tried only while the unit has used no cards. Failing both, a discard is offered.
 */
using System;
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.PathFind;

namespace SelroVan.AI.New
{
	public class RunePriestObeliskBehavior : AbstractBehavior
	{
		#region AI_SETTINGS
		/// <summary>
		/// Target coordinates that IsInTargetCell compares against the unit cell's i and j.
		/// </summary>
		private int _targetCellI = 30;
		private int _targetCellJ = 08;
		private ServerUnit.Direction _targetDirection = ServerUnit.Direction.Right;
		private int _specialCardId = 356806;
		#endregion AI_SETTINGS
		
		#region ABSTRACT_BEHAVIOR
		
		protected override List<Decision> CalculateDecisions ()
		{
			BuildDangerousAreas();
			var ret = new List<Decision>();
			
			ret.AddRange(RunToTargetCell());
			
			if (ret.Count > 0)
			{
				return ret;
			}
			
			if (IsInTargetCell() && !_unit.HasUsedCards())
			{
				var useSpecialCardDecision = UseSpecialCard(_specialCardId);
				if (useSpecialCardDecision != null)
				{
					ret.Add(useSpecialCardDecision);
					return ret;
				}
			}
			
			var discardDecision = DiscardSomeCards(1f);
			
			if (discardDecision != null)
			{
				ret.Add(discardDecision);
			}
		
			return ret;
		}
		
		#endregion ABSTRACT_BEHAVIOR
		
		/// <summary>
		/// Returns at most one move decision, at weight 100, using the hand's best move card. It
		/// returns nothing when the unit is already at the target, has no move card or has no path.
		/// </summary>
		private List<Decision> RunToTargetCell()
		{
			var ret = new List<Decision>();
			
			if (IsInTargetCell())
			{
				return ret;
			}

			var targetCell = _level.map.GetCellData(_targetCellI, _targetCellJ);
			if (targetCell == null)
			{
				// A target cell that is absent from the map throws instead of leaving the unit
				// idle.
				throw new Exception("Target cell " + _targetCellI + " " + _targetCellJ + " is null!");
			}
			
			var bestMoveCard = ChooseBestCardForMove(_unit.GetHand());
			if (bestMoveCard == null)
			{
				return ret;
			}
			
			var movePoints = bestMoveCard.GetMovePointsOrJumpRange(_unit);

			
			var path = PathFinder.FindPath(_level, _unit, _unit.GetCell(), targetCell, false);
			if (path == null)
			{
				// Retries path finding with two extra arguments when the first search finds
				// nothing.
				path = PathFinder.FindPath(_level, _unit, _unit.GetCell(), targetCell, false, -1, true);
			}
			if (path == null)
			{
				return ret;
			}
			
			var waypoints = new List<CellData>();
			var pathWithoutJump = new List<CellData>();
			foreach (var cellData in path)
			{
				waypoints.Add(cellData);
				pathWithoutJump.Add(cellData);
			}
			
			// The first path entry is removed so only the cells after it are move candidates.
			waypoints.RemoveAt(0);
			
			// Walking cards stop at the first cell the unit cannot occupy. Jump cards keep every
			// cell and filter each one in the loop below.
			if (!bestMoveCard.IsJump())
			{
				var i = 0;
				foreach (var cellData in waypoints)
				{
					if (!GameUtils.CanUnitOccupyCell(cellData, _unit))
					{
						waypoints.RemoveRange(i, waypoints.Count - i);
						break;
					}
					++i;
				}
			}
			
			// Example: 4 move points and 6 waypoints leave the first 4.
			if (waypoints.Count > movePoints)
			{
				waypoints.RemoveRange(movePoints, waypoints.Count - movePoints);
			}



			CellData moveTo = null;
			var direction = _targetDirection;
			foreach (var cellData in waypoints)
			{
				// Move points drop for every cell, skipped ones included, so a skipped jump cell
				// still uses up range.
				movePoints--;
				if (bestMoveCard.IsJump() && (!GameUtils.CanUnitOccupyCell(cellData, _unit) ||
											  !BulletTracer.TraceNullAndJumpOver(_unit.GetCell().i, _unit.GetCell().j,
																				 cellData.i, cellData.j, _level.map.IsExistAndCanJumpOver)))
				{
					continue;
				}
				if (movePoints >= 0)
				{
					moveTo = cellData;
				}
				
				// Reached only when the waypoints use up all move points. With 4 points and 2
				// waypoints the loop ends early, and the direction stays _targetDirection.
				if (movePoints == 0)
				{
					if (moveTo != null)
					{
						direction = GameUtils.GetDirection(moveTo, targetCell);
						// With actions to spare and the target not yet reached, the unit faces
						// along its last step instead of toward the target.
						if (_unit.GetActionsCount() > 1 && moveTo != targetCell)
						{
							var previousCell = _unit.GetCell();
							if (waypoints.Count > 1)
							{
								var index = waypoints.IndexOf(moveTo);
								if (index > 0)
								{
									previousCell = waypoints[index - 1];
								}
							}
							if (previousCell != null)
							{
								direction = GameUtils.GetDirection(previousCell, moveTo);
							}
						}
						if (moveTo.Equals(targetCell))
						{
							direction = _targetDirection;
						}
					}
					break;
				}
				
			}
			
			if (moveTo != null)
			{
				ret.Add(CreateMoveToDecision(100, _unit.GetHand().IndexOf(bestMoveCard), moveTo, direction));
			}
			
			return ret;
		}
		
		private bool IsInTargetCell()
		{
			var unitCell = _unit.GetCell();
			return unitCell.i == _targetCellI && unitCell.j == _targetCellJ;
		}
	}
}

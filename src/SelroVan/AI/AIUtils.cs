/*
 * Grid helpers for AI decisions, measuring Manhattan distance (|di| + |dj|) between cell
 * coordinates. Null units or cells give 0 damage, false for range or a null cell instead of
 * throwing; Distance alone expects both cells to be present.
 */
using System;
using SelroVan.GameData;

namespace SelroVan.AI
{
	public static class AIUtils
	{
		public static int GetCardDamage(CardData card)
		{
			return card != null ? card.GetDamage() : 0;
		}

		public static bool IsEnemyInRange(ServerUnit unit, ServerUnit enemy, int range)
		{
			if (unit == null || unit.GetCell() == null || enemy == null || enemy.GetCell() == null)
			{
				return false;
			}
			CellData unitCell = unit.GetCell();
			CellData enemyCell = enemy.GetCell();

			// From (0,0) to (2,3) d is 5: in range for 5, out of range for 4.
			int d = Math.Abs(enemyCell.i - unitCell.i) + Math.Abs(enemyCell.j - unitCell.j);

			return d <= range;
		}

		public static int Distance(CellData arg1, CellData arg2)
		{
			return Math.Abs(arg2.i - arg1.i) + Math.Abs(arg2.j - arg1.j);
		}

		public static CellData GetNearestFreeCell(ServerUnit unit, ServerUnit enemy)
		{
			if(unit == null || enemy == null || unit.GetCell() == null || enemy.GetCell() == null)
			{
				return null;
			}
			// An enemy that does not block its cell can be moved onto directly.
			if (!enemy.IsBlockingCell())
			{
				return enemy.GetCell();
			}
			var unitCell = unit.GetCell();
			var enemyCell = enemy.GetCell();

			var freeCells = new System.Collections.Generic.List<CellData>();

			foreach (var cell in enemyCell.neighbours)
			{
				if(!cell.isBusy)
					freeCells.Add(cell);
			}

			// Ties keep the first free neighbour found, since only a strictly smaller distance
			// replaces it; with no free neighbour the result is null.
			int distance = int.MaxValue;
			CellData result = null;
			foreach (var cell in freeCells)
			{
				var d = Distance(unitCell, cell);
				if (d < distance)
				{
					distance = d;
					result = cell;
				}
			}
			return result;
		}
	}
}

/*
 * Finds a route between two cells of a level for a unit, best-first, over a priority queue of
 * shared-prefix CellPath objects. Priority is the path cost plus the Manhattan distance to the
 * goal, plus small penalties for turns and for crossing occupied cells, and a large one for
 * stepping on a reacting mine of the unit's own team. The first dequeued path that ends at the
 * destination is returned; null means no path exists within the limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroVan.GameData;

namespace SelroVan.PathFind
{
    /// <summary>
    /// Orders entries by ascending float priority and, within an equal priority, in insertion
    /// order.
    /// </summary>
    public class PriorityQueue
    {
        private readonly SortedDictionary<float, Queue<CellPath>> list = new SortedDictionary<float, Queue<CellPath>>();

        public void Enqueue(float priority, CellPath value)
        {
            Queue<CellPath> queue;
            if (!list.TryGetValue(priority, out queue))
            {
                queue = new Queue<CellPath>();
                list.Add(priority, queue);
            }

            queue.Enqueue(value);
        }

        /// <summary>
        /// Takes from the lowest-priority bucket and drops the bucket once it is empty. On an empty
        /// queue First() throws, so callers check IsEmpty first.
        /// </summary>
        public CellPath Dequeue()
        {
            var pair = list.First();
            var value = pair.Value.Dequeue();
            if (pair.Value.Count == 0)
            {
                list.Remove(pair.Key);
            }

            return value;
        }

        public bool IsEmpty
        {
            get { return !list.Any(); }
        }
    }

    public static class PathFinder
    {
        /// <summary>
        /// isJump skips all occupancy checks, and a maxLength of -1 means no limit on TotalCost.
        /// ignoreOccupied lets cells blocked only by units be crossed at a small penalty.
        /// </summary>
        public static CellPath FindPath(LevelData level, ServerUnit unit, CellData start, CellData destination, bool isJump, int maxLength = -1, bool ignoreOccupied = false)
        {
            if (start == null || destination == null)
            {
                return null;
            }

            var distances = new Dictionary<CellData, int>();
            var queue = new PriorityQueue();

            queue.Enqueue(0, new CellPath(start));
            while (!queue.IsEmpty)
            {
                var path = queue.Dequeue();

                // A cell is expanded again only at a lower cost: a path that reaches it at a cost
                // equal to or above the recorded one is dropped.
                if (distances.ContainsKey(path.LastStep) && path.TotalCost >= distances[path.LastStep])
                {
                    continue;
                }

                if (path.LastStep.Equals(destination))
                {
                    return path;
                }

                distances[path.LastStep] = path.TotalCost;
                foreach (var neighbour in path.LastStep.neighbours)
                {
                    // Skipping cells already on this path prevents loops.
                    if (path.Contains(neighbour))
                    {
                        continue;
                    }

                    float costModifier = 0;
                    if (!isJump)
                    {
                        // The destination is exempt from the occupancy test, so a path can end on
                        // an occupied target.
                        if (!GameUtils.CanUnitOccupyCell(neighbour, unit) && neighbour != destination)
                        {
                            if (ignoreOccupied && GameUtils.CanUnitOccupyCellIgnoreUnits(neighbour, unit))
                            {
                                // The penalty shrinks as the path grows. At TotalCost 3 it is 0.5
                                // / 4 = 0.125.
                                costModifier += 0.5f /(path.TotalCost + 1);
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }

                    var additionalCost = Distance(path.LastStep, neighbour);
                    var newPath = path.AddStep(neighbour, additionalCost);
                    // The limit applies to accumulated cost, not to the number of cells.
                    if (maxLength != -1 && newPath.TotalCost > maxLength)
                    {
                        continue;
                    }

                    costModifier += newPath.TotalCost + Estimate(neighbour, destination) + GetTurnsCount(newPath);
                    foreach (var mine in level.landMines)
                    {
                        if (mine.GetCell() == neighbour && mine.IsReactsOnStep() && mine.team == unit.team)
                        {
                            // The large penalty steers the search away from the unit's own
                            // reacting mines without forbidding them. Such a path is still
                            // returned if no other one reaches the goal.
                            costModifier += 10000;
                            break;
                        }
                    }

                    queue.Enqueue(costModifier, newPath);
                }
            }

            return null;
        }

        private static int Distance(CellData cell1, CellData cell2)
        {
            return Math.Abs(cell1.i - cell2.i) + Math.Abs(cell1.j - cell2.j);
        }

        private static int Estimate(CellData cell1, CellData cell2)
        {
            return Distance(cell1, cell2);
        }

        /// <summary>
        /// Compares each cell with the one two positions earlier and adds 0.01 when both i and j
        /// differ. Example: for (0,0),(1,0),(1,1), the third cell differs from the first in both,
        /// giving 0.01; a straight run adds nothing.
        /// </summary>
        public static float GetTurnsCount(CellPath path)
        {
            float result = 0;
            CellData prevCell = null, preprevCell = null;
            foreach (var cell in path)
            {
                if (prevCell == null)
                {
                    prevCell = cell;
                }
                else if (preprevCell == null)
                {
                    preprevCell = cell;
                }
                else
                {
                    if (cell.i != prevCell.i && cell.j != prevCell.j)
                        result += 0.01f;
                    prevCell = preprevCell;
                    preprevCell = cell;
                }
            }
            return result;
        }
    }
}

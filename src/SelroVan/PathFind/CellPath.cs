/*
 * Stores a path as a backward chain: each node keeps its last cell, the shorter path it extends
 * and the summed step cost. AddStep returns a new node that shares the whole prefix, so the many
 * branches a search explores reuse storage. Enumeration rebuilds start-to-end order by walking
 * into the prefix first.
 */
using System;
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.PathFind
{
    public class CellPath : IEnumerable<CellData>
    {
        private CellPath(CellData lastStep, CellPath previousSteps, int totalCost)
        {
            LastStep = lastStep;
            PreviousSteps = previousSteps;
            TotalCost = totalCost;
        }

        public CellPath(CellData start) : this(start, null, 0)
        {
        }

        public CellData LastStep
        {
            get;
            private set;
        }

        public CellPath PreviousSteps
        {
            get;
            private set;
        }

        public int TotalCost
        {
            get;
            private set;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Overwrites this node in place. Any longer path already built on it through AddStep
        /// shares this node and sees the change.
        /// </summary>
        public void Setup(CellData lastStep, CellPath previousSteps, int totalCost)
        {
            LastStep = lastStep;
            PreviousSteps = previousSteps;
            TotalCost = totalCost;
        }

        /// <summary>
        /// Cost accumulates along the chain. For example, a start (0) extended by steps costing 1
        /// and then 2 has TotalCost 3.
        /// </summary>
        public CellPath AddStep(CellData step, int stepCost)
        {
            return new CellPath(step, this, TotalCost + stepCost);
        }

        public IEnumerator<CellData> GetEnumerator()
        {
            if (PreviousSteps != null)
            {
                foreach (var previousStep in PreviousSteps)
                {
                    yield return previousStep;
                }
            }

            yield return LastStep;
        }

        /// <summary>
        /// Checks the last cell with == and then recurses into the prefix, so it costs time linear
        /// in the path length.
        /// </summary>
        internal bool Contains(CellData n)
        {
            return LastStep == n || PreviousSteps != null && PreviousSteps.Contains(n);
        }
    }
}

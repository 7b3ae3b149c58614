/*
 * A diamond of cells within Manhattan distance _range of the origin. IsInside checks the distance
 * directly, so Build has nothing to precompute. GetNextCell produces cells one per call, column by
 * column of j, from j = origin + range down to origin - range.
 */
using System;

namespace SelroVan.Areas
{
    public class AreaRound : Area
    {
        private int _iterateI;
        private int _iterateJ;
        private int _iterateRange;
        private int _iterator;



        public override bool IsInside(int i, int j)
        {
            var dist = Math.Abs(i - _startI) + Math.Abs(j - _startJ);
            return dist <= _range;
        }



        public override void PrepareForIterate()
        {
            _preparedForIterate = true;
            _iterateRange = -_range;
            // Starts at the far +j tip, which holds a single cell; the first GetNextCell call
            // returns it unchanged.
            _iterateJ = _startJ - _iterateRange;
            _iterateI = _startI;
            _iterator = 0;
        }



        public override bool GetNextCell(out int i, out int j)
        {
            if (!_preparedForIterate)
            {
                Log.Error("AreaRound: Call GetNextCell without prepare.");
                i = -1;
                j = -1;
                return false;
            }
            var done = false;
            // Each later call steps i across the current j column, widening to range minus the
            // distance in j, then moves to the next lower j.
            if (_iterator != 0)
            {
                _iterateI++;
                if (_iterateI > _startI + (_range - Math.Abs(_iterateRange)))
                {
                    if (_iterateRange != _range)
                    {
                        _iterateRange++;
                        _iterateJ = _startJ - _iterateRange;
                        _iterateI = _startI - (_range - Math.Abs(_iterateRange));
                    }
                    else
                    {
                        // After the last cell, false is returned with the last cell repeated in
                        // the outputs. For range 1 from (0,0), the cells are (0,1), (-1,0), (0,0),
                        // (1,0) and (0,-1).
                        _iterateI--;
                        done = true;
                    }
                }
            }
            i = _iterateI;
            j = _iterateJ;
            _iterator++;
            return !done;
        }



        protected override void Build()
        {
            //no need in build
        }
    }
}

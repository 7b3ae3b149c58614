/*
 * A triangular sector widening from the origin toward the direction. It is built once into a list
 * of i,j pairs that IsInside scans and GetNextCell walks after PrepareForIterate. Build sets a box
 * covering the origin and _range cells ahead. In each row or column it keeps only the cells within
 * an offset of the origin's axis. The offset grows by 1 per step when the scan starts at the
 * origin and shrinks when it starts at the far side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroVan.Areas
{
    public class AreaSector : Area
    {
        private List<int> _cells;
        private int _iterator;



        public override bool IsInside(int i, int j)
        {
            if (_cells == null)
            {
                return false;
            }
            var res = false;
            for (var k = 0; k < _cells.Count; k += 2)
            {
                if (_cells[k] == i && _cells[k+1] == j)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }



        public override void PrepareForIterate()
        {
            _preparedForIterate = true;
            _iterator = 0;
        }



        public override bool GetNextCell(out int i, out int j)
        {
            if (!_preparedForIterate)
            {
                Log.Error("AreaSector: Call GetNextCell without prepare.");
                i = -1;
                j = -1;
                return false;
            }
            if (_iterator >= _cells.Count)
            {
                i = j = -1;
                return false;
            }
            i = _cells[_iterator];
            j = _cells[_iterator + 1];
            _iterator += 2;
            return true;
        }



        protected override void Build()
        {
            // A new list on every Build, so each Init replaces the earlier cells.
            _cells = new List<int>();

            int startI, startJ, endI, endJ, offset, offsetChange;
            // Up and Down bound j from the origin to _range ahead, and Right and Left bound i the
            // same way. Up and Right scan outward from offset 0, while Down and Left scan inward
            // from offset _range.
            if (_direction == ServerUnit.Direction.Up)
            {
                startI = _startI - _range;
                endI = _startI + _range;
                startJ = _startJ;
                endJ = _startJ + _range;
                offset = 0;
                offsetChange = 1;
            }
            else if (_direction == ServerUnit.Direction.Right)
            {
                startI = _startI;
                endI = _startI + _range;
                startJ = _startJ - _range;
                endJ = _startJ + _range;
                offset = 0;
                offsetChange = 1;
            }
            else if (_direction == ServerUnit.Direction.Down)
            {
                startI = _startI - _range;
                endI = _startI + _range;
                startJ = _startJ - _range;
                endJ = _startJ;
                offset = _range;
                offsetChange = -1;
            }
            else
            {
                // Any direction other than Up, Right or Down is treated as Left.
                startI = _startI - _range;
                endI = _startI;
                startJ = _startJ - _range;
                endJ = _startJ + _range;
                offset = _range;
                offsetChange = -1;
            }

            // Left and Right scan rows of i, keeping each j that lies within offset of the
            // origin's j.
            if (_direction == ServerUnit.Direction.Left || _direction == ServerUnit.Direction.Right)
            {
                for (var i = startI; i <= endI; i++)
                {
                    for (var j = startJ; j <= endJ; j++)
                    {
                        if (j >= _startJ - offset && j <= _startJ + offset)
                        {
                            _cells.Add(i);
                            _cells.Add(j);
                        }
                    }
                    offset += offsetChange;
                }
            }
            else
            {
                // Example: Up from (0,0) with range 2 keeps (0,0), then (-1,1), (0,1) and (1,1),
                // then five cells at j=2 from i=-2 to 2, nine cells in all, origin included.
                for (var j = startJ; j <= endJ; j++)
                {
                    for (var i = startI; i <= endI; i++)
                    {
                        if (i >= _startI - offset && i <= _startI + offset)
                        {
                            _cells.Add(i);
                            _cells.Add(j);
                        }
                    }
                    offset += offsetChange;
                }
            }

        }
    }
}

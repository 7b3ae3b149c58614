/*
 * A straight line of range cells starting next to the origin, stored as i,j pairs. Build picks a
 * unit step from the direction, with Up as +j and Right as +i, and fills the array; IsInside scans
 * it, and GetNextCell walks it after PrepareForIterate.
 */
namespace SelroVan.Areas
{
    public class AreaLine : Area
    {
        private int[] _cells;
        private int _iterator;

        public override bool IsInside(int i, int j)
        {
            if (_cells == null)
            {
                return false;
            }

            var res = false;
            for (var k = 0; k < _cells.Length; k += 2)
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
                Log.Error("AreaLine: Call GetNextCell without prepare.");
                i = -1;
                j = -1;
                return false;
            }
            // A range of 0 gives an empty array, so the first call already returns false.
            if (_iterator >= _cells.Length)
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
            // Two ints per cell; the array is reallocated only when the range changes.
            var cellsNum = _range*2;
            if (_cells == null || _cells.Length != cellsNum)
            {
                _cells = new int[cellsNum];
            }

            var xComponent = 0;
            var yComponent = 0;
            if (_direction == ServerUnit.Direction.Up)
            {
                // Down and Up change only j, while Left and Right change only i.
                yComponent = 1;
            }
            else if (_direction == ServerUnit.Direction.Right)
            {
                xComponent = 1;
            }
            else if (_direction == ServerUnit.Direction.Down)
            {
                yComponent = -1;
            }
            else
            {
                xComponent = -1;
            }
            var cellIndex = 0;
            // Starts at 1, so the origin itself is excluded: Right from (2,5) with range 3 gives
            // (3,5), (4,5) and (5,5).
            for (var i = 1; i <= _range; i++)
            {
                _cells[cellIndex++] = _startI + i*xComponent;
                _cells[cellIndex++] = _startJ + i*yComponent;
            }
        }
    }
}

/*
 * Three parallel lines of range cells each, side by side across the direction. Build shifts the
 * start one cell back along the cross axis, fills each line the way a single line is filled, and
 * moves the start one cell across between lines. The pairs are stored flat for IsInside and
 * GetNextCell.
 */
namespace SelroVan.Areas
{
    public class AreaRangedLine : Area
    {
        private int[] _cells;
        private int _iterator;
        private const int LINES_NUMBER = 3;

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
                Log.Error("AreaRangedLine: Call GetNextCell without prepare.");
                i = -1;
                j = -1;
                return false;
            }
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
            // Three lines of _range cells at two ints each: range 2 needs 12 ints.
            var cellsNum = LINES_NUMBER * _range*2;
            if (_cells == null || _cells.Length != cellsNum)
            {
                _cells = new int[cellsNum];
            }

            var xComponent = 0;
            var yComponent = 0;
            var startI = _startI;
            var startJ = _startJ;
            var stepI = 0;
            var stepJ = 0;

            // Shifting back by 1 and then stepping by 1 between lines places the lines one before,
            // on and one after the origin's row or column.
            const int offset = 1;
            if (_direction == ServerUnit.Direction.Up)
            {
                yComponent = 1;
                startI -= offset;
                stepI = 1;
            }
            else if (_direction == ServerUnit.Direction.Right)
            {
                xComponent = 1;
                startJ -= offset;
                stepJ = 1;
            }
            else if (_direction == ServerUnit.Direction.Down)
            {
                yComponent = -1;
                startI -= offset;
                stepI = 1;
            }
            else
            {
                xComponent = -1;
                startJ -= offset;
                stepJ = 1;
            }

            // Example: Up from (5,5) with range 2 gives (4,6) and (4,7), then (5,6) and (5,7),
            // then (6,6) and (6,7).
            var cellIndex = 0;
            for (var line = 0; line < LINES_NUMBER; line++)
            {
                for (var i = 1; i <= _range; i++)
                {
                    _cells[cellIndex++] = startI + i * xComponent;
                    _cells[cellIndex++] = startJ + i * yComponent;
                }

                startI += stepI;
                startJ += stepJ;
            }
        }
    }
}

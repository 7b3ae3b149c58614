/*
 * Covers a fixed cone of eight cells in front of the origin. Build shifts one of four offset
 * tables by the origin into a flat array of i,j pairs, and IsInside and GetNextCell scan that
 * array. Range is not used, so the shape has the same size at any range.
 */
namespace SelroVan.Areas
{
    public class AreaFlamer : Area
    {
        private int[] _cells;
        private int _iterator;

        /// <summary>
        /// Pairs of i,j offsets, with Up growing along positive j and Right along positive i. Up
        /// covers one cell at distances 1 and 2, then three cells across at distances 3 and 4.
        /// </summary>
        private static int[] _upOffsets = {0,1,0,2,-1,3,0,3,1,3,-1,4,0,4,1,4};
        private static int[] _rightOffsets = {1,0,2,0,3,1,3,0,3,-1,4,1,4,0,4,-1};
        private static int[] _downOffsets = {0,-1,0,-2,-1,-3,0,-3,1,-3,-1,-4,0,-4,1,-4};
        private static int[] _leftOffsets = {-1,0,-2,0,-3,1,-3,0,-3,-1,-4,1,-4,0,-4,-1};

        public override bool IsInside(int i, int j)
        {
            if (_cells == null)
            {
                return false;
            }

            var res = false;
            // Steps by 2 because the entries are i,j pairs.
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
                Log.Error("AreaFlamer: Call GetNextCell without prepare.");
                i = -1;
                j = -1;
                return false;
            }
            // Once every pair has been returned, further calls give -1,-1 and false.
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
            int[] offsets = null;
            // Any direction other than Up, Right or Down uses the Left table.
            if (_direction == ServerUnit.Direction.Up)
            {
                offsets = _upOffsets;             }
            else if (_direction == ServerUnit.Direction.Right)
            {
                offsets = _rightOffsets;
            }
            else if (_direction == ServerUnit.Direction.Down)
            {
                offsets = _downOffsets;
            }
            else
            {
                offsets = _leftOffsets;
            }
            // The array is reused, and all four tables have the same length, so it is allocated
            // only once.
            if (_cells == null || _cells.Length < offsets.Length)
            {
                _cells = new int[offsets.Length];
            }

            var cellIndex = 0;
            for (var i = 0; i < offsets.Length; i += 2)
            {
                _cells[cellIndex++] = _startI + offsets[i];
                _cells[cellIndex++] = _startJ + offsets[i + 1];
            }
        }
    }
}

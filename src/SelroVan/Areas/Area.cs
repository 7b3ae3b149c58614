/*
 * Base for cell shapes on the grid. Init stores the origin, direction and range and then calls
 * Build; after that, IsInside tests cells, and PrepareForIterate must precede any GetNextCell
 * calls.
 */
namespace SelroVan.Areas
{
    public abstract class Area
    {
        protected int _startI;
        protected int _startJ;
        protected ServerUnit.Direction _direction;
        protected int _range;
        protected bool _preparedForIterate;

        public abstract bool IsInside(int i, int j);



        public abstract void PrepareForIterate();


        public abstract bool GetNextCell(out int i, out int j);


        protected abstract void Build();



        public void Init(int i, int j, ServerUnit.Direction direction, int range)
        {
            _startI = i;
            _startJ = j;
            _direction = direction;
            _range = range;
            Build();
        }
    }
}

/*
 * Stores a fixed grid of CellData indexed by (i, j) once Build has sized it, and answers questions
 * about bounds, shooting and jumping for grid coordinates. Cells are placed at their own i and j.
 * Before Build, or for positions never filled, GetCellData returns null.
 */
namespace SelroVan.GameData
{
    public class CellMapData
    {
        public int cellNumI;
        public int cellNumJ;

        private CellData[,] _map;

        public void Build(int cellNumI, int cellNumJ)
        {
            // Non-positive sizes leave any earlier grid and its sizes untouched.
            if (cellNumI <= 0 || cellNumJ <= 0) return;
            this.cellNumI = cellNumI;
            this.cellNumJ = cellNumJ;
            this._map = new CellData[cellNumI, cellNumJ];
        }

        public void AddCellData(CellData cell)
        {
            // Null cells and cells outside the grid are dropped silently; a second cell at the
            // same position replaces the first.
            if (this.OutOfMap(cell)) return;
            this._map[cell.i, cell.j] = cell;
        }

        public CellData GetCellData(int i, int j)
        {
            return this.OutOfMap(i, j) ? null : this._map[i, j];
        }

        private bool OutOfMap(CellData cell)
        {
            return cell == null || this.OutOfMap(cell.i, cell.j);
        }

        public bool OutOfMap(int i, int j)
        {
            return this._map == null || i < 0 || i >= this.cellNumI || j < 0 || j >= this.cellNumJ;
        }

        public bool IsShootable(int i, int j)
        {
            // Positions outside the grid and unfilled positions count as shootable.
            if (this._map == null || this.OutOfMap(i, j)) return true;
            CellData cell = this._map[i, j];
            return cell == null || cell.isShootable;
        }

        public bool IsExistAndCanJumpOver(int i, int j)
        {
            // Reports true outside the grid, but false for an unfilled position inside it.
            if (this._map == null || this.OutOfMap(i, j)) return true;
            return this._map[i, j] != null && this._map[i, j].canJumpOver;
        }
    }
}

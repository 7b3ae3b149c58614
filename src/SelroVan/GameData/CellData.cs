namespace SelroVan.GameData
{
    /// <summary>
    /// One grid cell. Setting the occupant keeps isBusy in step with it.
    /// </summary>
    public class CellData
    {
        public interface IListener
        {
            void SetBusy(bool busy);
        }

        public int i;
        public int j;
        public bool alwaysBusy; // Cell is always busy, so it cannot be set "not busy"
        /// <summary>
        /// If the cell is not shootable, then we want to have a shadow. Defines also if the cell will be shot through.
        /// </summary>
        public bool isShootable;
        public bool canJumpOver;
        public CellData[] neighbours;

        private bool _isBusy;

        public bool isBusy
        {
            get
            {
                return this._isBusy;
            }
            // Clearing is ignored on alwaysBusy cells. The listener hears every accepted
            // assignment, even when the value does not change.
            set
            {
                if (this.alwaysBusy && !value)
                {
                    return;
                }
                this._isBusy = value;
                if (this.listener != null) this.listener.SetBusy(this._isBusy);
            }
        }

        private ServerUnit _occupant;
        
        public IListener listener;

        public ServerUnit occupant
        {
            get
            {
                return this._occupant;
            }
            // Removing the occupant of an alwaysBusy cell leaves the cell busy.
            set
            {
                this._occupant = value;
                this.isBusy = (this._occupant != null);
            }
        }

        public override string ToString()
        {
            return "(" + this.i + " , " + this.j + ")";
        }

        /// <summary>
        /// Compares coordinates only. It does not override object.Equals, so dictionaries and
        /// Contains still compare by reference.
        /// </summary>
        public bool Equals(CellData obj)
        {
            return (obj != null && obj.i == this.i && obj.j == this.j);
        }
    }
}

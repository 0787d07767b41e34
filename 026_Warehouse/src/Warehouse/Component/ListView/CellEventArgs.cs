using System;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// Names a cell of a ListView, for example the cell to start editing.
    /// </summary>
    public class CellEventArgs : EventArgs
    {
        public CellPosition Cell { get; }

        public CellEventArgs (int column, int row)
        {
            Cell = new CellPosition (column, row);
        }

        public CellEventArgs (CellPosition cell)
        {
            Cell = cell;
        }
    }
}

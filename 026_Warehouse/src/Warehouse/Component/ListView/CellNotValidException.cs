using System;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A cell can't show the row it was asked to bind (the model has no such row); the row is drawn
    /// without it.
    /// </summary>
    public class CellNotValidException : Exception
    {
        public int Row { get; }

        public CellNotValidException (int row)
            : base ($"The cell can't show row {row}.")
        {
            Row = row;
        }
    }
}

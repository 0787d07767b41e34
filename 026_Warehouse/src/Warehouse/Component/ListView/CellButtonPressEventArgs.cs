namespace Warehouse.Component.ListView
{
    public delegate void CellButtonPressEventHandler (object sender, CellButtonPressEventArgs args);

    /// <summary>
    /// A mouse button pressed on a cell. Setting RetVal marks the press as handled.
    /// </summary>
    public class CellButtonEventArgs : CellEventArgs
    {
        public Gdk.EventButton EventButton { get; }
        public object RetVal { get; set; }

        public CellButtonEventArgs (CellPosition cell, Gdk.EventButton eventButton)
            : base (cell)
        {
            EventButton = eventButton;
        }
    }

    /// <summary>
    /// The press that a ListView hands to the cell and the column under the pointer.
    /// </summary>
    public class CellButtonPressEventArgs : CellButtonEventArgs
    {
        public CellButtonPressEventArgs (CellPosition cell, Gdk.EventButton eventButton)
            : base (cell, eventButton)
        {
        }

        public CellButtonPressEventArgs (int column, int row, Gdk.EventButton eventButton)
            : base (new CellPosition (column, row), eventButton)
        {
        }
    }
}

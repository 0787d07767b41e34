namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A mouse button pressed on a cell.
    /// </summary>
    public class CellButtonPressEventArgs : CellEventArgs
    {
        public Gdk.EventButton EventButton { get; }
        public object RetVal { get; set; }

        public CellButtonPressEventArgs (CellPosition cell, Gdk.EventButton eventButton)
            : base (cell)
        {
            EventButton = eventButton;
        }
    }
}

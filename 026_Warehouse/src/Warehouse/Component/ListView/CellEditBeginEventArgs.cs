namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A cell about to be edited. A handler that sets Cancel keeps the cell from being edited.
    /// </summary>
    public class CellEditBeginEventArgs : CellEventArgs
    {
        public bool Cancel { get; set; }

        public CellEditBeginEventArgs (CellPosition cell)
            : base (cell)
        {
        }
    }
}

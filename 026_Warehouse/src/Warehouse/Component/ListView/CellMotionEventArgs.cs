namespace Warehouse.Component.ListView
{
    /// <summary>
    /// The pointer moving over a cell of a ListView.
    /// </summary>
    public class CellMotionEventArgs : CellEventArgs
    {
        public Gdk.EventMotion EventMotion { get; }

        public CellMotionEventArgs (CellPosition cell, Gdk.EventMotion eventMotion)
            : base (cell)
        {
            EventMotion = eventMotion;
        }
    }
}

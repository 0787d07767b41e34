namespace Warehouse.Component.ListView
{
    /// <summary>
    /// The value that ends an edit. Handlers store it and set Result; a false Result keeps the
    /// cell in edit mode.
    /// </summary>
    public class CellEditEndEventArgs : CellEventArgs
    {
        public object NewValue { get; }
        public bool Result { get; set; } = true;

        public CellEditEndEventArgs (CellPosition cell, object newValue)
            : base (cell)
        {
            NewValue = newValue;
        }
    }
}

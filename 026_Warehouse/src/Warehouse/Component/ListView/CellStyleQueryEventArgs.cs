using System;
using Gtk;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// Asks for the style of the text of a cell; a handler sets Style.
    /// </summary>
    public delegate void CellStyleProvider (object sender, CellStyleQueryEventArgs args);

    public class CellStyleQueryEventArgs : EventArgs
    {
        public StateType State { get; }
        public CellPosition Cell { get; }
        public object RowObject { get; set; }
        public PangoStyle Style { get; set; }

        public CellStyleQueryEventArgs (StateType state, CellPosition cell)
        {
            State = state;
            Cell = cell;
        }
    }
}

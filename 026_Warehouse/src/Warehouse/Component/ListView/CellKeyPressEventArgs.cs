using Gtk;

namespace Warehouse.Component.ListView
{
    public delegate void CellKeyPressEventHandler (object sender, CellKeyPressEventArgs args);

    /// <summary>
    /// A key pressed on a cell, while it is edited (Entry is then its editor) or while it has the
    /// focus. Setting RetVal marks the key as handled.
    /// </summary>
    public class CellKeyPressEventArgs : CellEventArgs
    {
        public Gdk.EventKey EventKey { get; }
        public Entry Entry { get; set; }
        public object RetVal { get; set; }
        /// <summary>
        /// The arguments of the Gtk key press that this one was made from, if any.
        /// </summary>
        public KeyPressEventArgs SignalArgs { get; set; }

        public CellKeyPressEventArgs (int column, int row, Entry entry, Gdk.EventKey eventKey)
            : this (new CellPosition (column, row), eventKey, entry)
        {
        }

        public CellKeyPressEventArgs (CellPosition cell, Gdk.EventKey eventKey, Entry entry)
            : base (cell)
        {
            EventKey = eventKey;
            Entry = entry;
        }

        public Gdk.Key GdkKey => EventKey.Key;

        public bool Editing => Entry != null;

        public void MarkAsHandled ()
        {
            RetVal = true;
        }
    }
}

using Gtk;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A key pressed on a cell, while it is edited (Entry is then its editor) or while it has the
    /// focus. Setting RetVal marks the key as handled.
    /// </summary>
    public class CellKeyPressEventArgs : CellEventArgs
    {
        public Gdk.EventKey EventKey { get; }
        public Entry Entry { get; }
        public object RetVal { get; set; }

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

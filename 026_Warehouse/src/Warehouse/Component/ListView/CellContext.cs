namespace Warehouse.Component.ListView
{
    /// <summary>
    /// What a cell draws with: the Cairo context, a Pango layout and the cell's area.
    /// </summary>
    public class CellContext
    {
        public Cairo.Context Context { get; set; }
        public Pango.Layout Layout { get; set; }
        public Gdk.Rectangle Area { get; set; }
        public bool Sensitive { get; set; } = true;
        public Gtk.Widget Widget { get; set; }
        public Theme Theme { get; set; }
        /// <summary>Text is drawn in the style's foreground colour rather than its text colour.</summary>
        public bool TextAsForeground { get; set; }
        /// <summary>The x and width of each of the list's columns, as drawn.</summary>
        public ListView.CachedColumn [] ColumnCache { get; set; }
    }
}

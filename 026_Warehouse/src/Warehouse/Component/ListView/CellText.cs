using Gtk;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A cell that shows its value as text and edits it in an entry laid over the cell.
    /// </summary>
    public class CellText : Cell
    {
        public int HPadding { get; set; } = 4;

        public Pango.EllipsizeMode EllipsizeMode { get; set; } = Pango.EllipsizeMode.End;

        public Pango.Alignment Alignment { get; set; } = Pango.Alignment.Left;

        public Entry Entry { get; private set; }

        public CellText (string propertyName)
            : base (propertyName)
        {
        }

        public override object EditValue
        {
            get { return Entry == null ? null : ParseObject (Entry.Text); }
            set
            {
                if (Entry != null)
                    Entry.Text = ObjectToEditString (ParentColumn?.ParentListView?.EditedCell ?? CellPosition.Empty, value);
            }
        }

        public override bool BeginCellEdit (CellEventArgs args)
        {
            if (!base.BeginCellEdit (args))
                return false;
            ListView listView = ParentColumn.ParentListView;
            if (Entry == null) {
                Entry = new Entry { HasFrame = false };
                Entry.KeyPressEvent += OnEntryKeyPress;
                listView.AttachEditor (Entry);
            }
            Entry.Text = ObjectToEditString (args.Cell, GetValue (args.Cell.Row));
            Entry.Show ();
            Entry.GrabFocus ();
            Entry.SelectRegion (0, -1);
            return true;
        }

        [GLib.ConnectBefore]
        private void OnEntryKeyPress (object o, KeyPressEventArgs args)
        {
            ListView listView = ParentColumn?.ParentListView;
            if (listView != null && listView.OnEditorKeyPress (args.Event, Entry))
                args.RetVal = true;
        }

        public override void ReleaseEditor ()
        {
            if (Entry == null)
                return;
            Entry.Hide ();
            ParentColumn?.ParentListView?.DetachEditor (Entry);
            Entry.Destroy ();
            Entry = null;
        }

        public override void Render (CellContext context, StateType state, double cellWidth, double cellHeight, CellPosition position)
        {
            if (Entry != null && ParentColumn.ParentListView.EditedCell == position) {
                ParentColumn.ParentListView.PlaceEditor (Entry, context.Area);
                return;
            }

            string text = ObjectToString (position, GetValue (position.Row));
            if (string.IsNullOrEmpty (text))
                return;

            Pango.Layout layout = context.Layout;
            layout.Width = (int) ((cellWidth - HPadding * 2) * Pango.Scale.PangoScale);
            layout.Ellipsize = EllipsizeMode;
            layout.Alignment = Alignment;
            layout.SetText (text);
            layout.GetPixelSize (out int _, out int height);

            Gdk.Color color = context.Widget.Style.Text (state);
            context.Context.SetSourceRGBA (color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0, context.Sensitive ? 1 : 0.3);
            context.Context.MoveTo (context.Area.X + HPadding, context.Area.Y + ((int) cellHeight - height) / 2);
            Pango.CairoHelper.ShowLayout (context.Context, layout);
        }
    }
}

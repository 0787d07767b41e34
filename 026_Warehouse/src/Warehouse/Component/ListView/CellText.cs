using System;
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

        public Entry Entry { get; private set; }

        /// <summary>Suggestions shown under the entry the cell is edited in.</summary>
        public EntryAutoComplete AutoComplete { get; set; }

        /// <summary>What the cell shows while its value gives no text.</summary>
        public string PlaceholderText { get; set; }

        public CellText (string propertyName)
            : base (propertyName)
        {
        }

        public event EventHandler<TextRequestEventArgs> ObjectToStringRequest;
        public event EventHandler<TextRequestEventArgs> ObjectToEditStringRequest;
        public event EventHandler<TextRequestEventArgs> ParseTextRequest;

        public override string ObjectToString (CellPosition position, object value)
        {
            return TryObjectToStringRequest (position, value) ?? base.ObjectToString (position, value);
        }

        /// <summary>The text the ObjectToStringRequest handlers give the value; null without handlers.</summary>
        protected string TryObjectToStringRequest (CellPosition position, object value)
        {
            if (ObjectToStringRequest == null)
                return null;
            var args = new TextRequestEventArgs (position, value, base.ObjectToString (position, value));
            ObjectToStringRequest (this, args);
            return args.Text;
        }

        public override string ObjectToEditString (CellPosition position, object value)
        {
            if (ObjectToEditStringRequest == null)
                return ObjectToString (position, value);
            var args = new TextRequestEventArgs (position, value, base.ObjectToString (position, value));
            ObjectToEditStringRequest (this, args);
            return args.Text;
        }

        public override object ParseObject (string text)
        {
            if (ParseTextRequest == null)
                return base.ParseObject (text);
            var args = new TextRequestEventArgs (ParentColumn?.ParentListView?.EditedCell ?? CellPosition.Empty, text, text);
            ParseTextRequest (this, args);
            return args.Obj;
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
                if (AutoComplete != null)
                    AutoComplete.Entry = Entry;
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
            if (AutoComplete != null)
                AutoComplete.Entry = null;
            Entry.Destroy ();
            Entry = null;
        }

        public override void Render (CellContext context, StateType state, CellPosition position)
        {
            if (Entry != null && ParentColumn.ParentListView.EditedCell == position) {
                ParentColumn.ParentListView.PlaceEditor (Entry, context.Area);
                return;
            }

            try {
                BindListItem (position.Row);
            } catch (CellNotValidException) {
                return;
            }
            string text = ObjectToString (position, boundObject);
            if (string.IsNullOrEmpty (text))
                text = PlaceholderText;
            if (string.IsNullOrEmpty (text))
                return;

            Pango.Layout layout = context.Layout;
            layout.Width = (int) ((context.Area.Width - HPadding * 2) * Pango.Scale.PangoScale);
            layout.Ellipsize = EllipsizeMode;
            layout.Alignment = Alignment;
            PangoStyle style = ParentColumn.ParentListView.QueryCellStyle (state, position);
            if (IsLinkButton)
                style.Underline = true;
            layout.SetMarkup (style.GetMarkup (text));
            layout.GetPixelSize (out int _, out int height);

            Gdk.Color color = context.Widget.Style.Text (state);
            context.Context.SetSourceRGBA (color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0, context.Sensitive ? 1 : 0.3);
            context.Context.MoveTo (context.Area.X + HPadding, context.Area.Y + (context.Area.Height - height) / 2);
            Pango.CairoHelper.ShowLayout (context.Context, layout);
        }
    }
}

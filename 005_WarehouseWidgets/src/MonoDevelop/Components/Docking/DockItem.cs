using System;
using Gtk;

namespace MonoDevelop.Components.Docking
{
    /// <summary>
    /// A panel of a DockFrame: its content with a title bar. DefaultLocation places it next to
    /// another item, as "&lt;item id&gt;/Left", "/Right", "/Top", "/Bottom" or "/Center" (a tab
    /// beside that item).
    /// </summary>
    public class DockItem
    {
        private readonly DockFrame frame;
        private Widget content;
        private string label;
        private bool visible = true;
        private DockItemStatus status = DockItemStatus.Dockable;
        private Window floatWindow;
        private Label titleLabel;
        private VBox widget;

        internal DockItem (DockFrame frame, string id)
        {
            this.frame = frame;
            Id = id;
        }

        public string Id { get; }
        public string DefaultLocation { get; set; }
        public int DefaultWidth { get; set; } = -1;
        public int DefaultHeight { get; set; } = -1;
        public bool Expand { get; set; }
        public DockItemBehavior Behavior { get; set; }

        public event EventHandler VisibleChanged;

        public string Label
        {
            get { return label ?? Id; }
            set
            {
                label = value;
                if (titleLabel != null)
                    titleLabel.Text = Label;
                if (floatWindow != null)
                    floatWindow.Title = Label;
            }
        }

        public Widget Content
        {
            get { return content; }
            set
            {
                if (content != null && widget != null)
                    widget.Remove (content);
                content = value;
                if (content != null && widget != null) {
                    widget.PackStart (content, true, true, 0);
                    content.Show ();
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                frame.Relayout ();
                VisibleChanged?.Invoke (this, EventArgs.Empty);
            }
        }

        public DockItemStatus Status
        {
            get { return status; }
            set
            {
                if (status == value)
                    return;
                status = value;
                frame.Relayout ();
            }
        }

        /// <summary>
        /// Shows the item in a window of its own at <paramref name="rectangle"/>; a negative width
        /// or height keeps the window's size.
        /// </summary>
        public void SetFloatMode (Gdk.Rectangle rectangle)
        {
            Status = DockItemStatus.Floating;
            if (floatWindow == null)
                return;
            floatWindow.Move (rectangle.X, rectangle.Y);
            if (rectangle.Width > 0 && rectangle.Height > 0)
                floatWindow.Resize (rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// The window the item floats in; null while it is docked or hidden.
        /// </summary>
        public Window FloatingWindow => floatWindow;

        /// <summary>
        /// The title bar and content, built once.
        /// </summary>
        internal Widget Widget
        {
            get
            {
                if (widget != null)
                    return widget;
                widget = new VBox (false, 0);
                if ((Behavior & DockItemBehavior.NoGrip) == 0) {
                    var title = new HBox (false, 2);
                    titleLabel = new Label (Label) { Xalign = 0 };
                    title.PackStart (titleLabel, true, true, 2);
                    if ((Behavior & DockItemBehavior.CantClose) == 0) {
                        var close = new Button ("×") { Relief = ReliefStyle.None, FocusOnClick = false };
                        close.Clicked += (s, e) => Visible = false;
                        title.PackEnd (close, false, false, 0);
                    }
                    widget.PackStart (title, false, false, 0);
                }
                if (content != null)
                    widget.PackStart (content, true, true, 0);
                widget.ShowAll ();
                return widget;
            }
        }

        internal bool IsDocked => visible && status == DockItemStatus.Dockable;

        /// <summary>
        /// Puts the item into its float window when it floats and is visible, and takes it out
        /// otherwise.
        /// </summary>
        internal void UpdateFloating ()
        {
            bool floating = visible && status == DockItemStatus.Floating;
            if (floating && floatWindow == null) {
                floatWindow = new Window (Label) { TransientFor = frame.Toplevel as Window };
                if (DefaultWidth > 0 || DefaultHeight > 0)
                    floatWindow.SetDefaultSize (DefaultWidth, DefaultHeight);
                floatWindow.DeleteEvent += (o, args) => {
                    args.RetVal = true;
                    Visible = false;
                };
                DockFrame.Detach (Widget);
                floatWindow.Add (Widget);
                floatWindow.ShowAll ();
            } else if (!floating && floatWindow != null) {
                floatWindow.Remove (Widget);
                floatWindow.Destroy ();
                floatWindow = null;
            }
        }
    }
}

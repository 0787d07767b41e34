using System;
using Gtk;

namespace Warehouse.Component
{
    /// <summary>
    /// A label that wraps its text to the width it is given, so it grows in height instead of
    /// asking for the width of its longest line.
    /// </summary>
    public class WrapLabel : Label
    {
        private int width = -1;

        public WrapLabel ()
        {
            Wrap = true;
            Xalign = 0;
            LineWrapMode = Pango.WrapMode.WordChar;
        }

        /// <summary>
        /// When set, the label asks only for the height of one line, so a long text does not make
        /// its container taller; more lines show where the container gives room.
        /// </summary>
        public bool LimitHeight { get; set; }

        public new string Markup
        {
            get { return LabelProp; }
            set
            {
                UseMarkup = true;
                base.Markup = value ?? string.Empty;
            }
        }

        protected override void OnSizeRequested (ref Requisition requisition)
        {
            base.OnSizeRequested (ref requisition);
            if (width > 0) {
                Layout.Width = (int) (width * Pango.Scale.PangoScale);
                Layout.GetPixelSize (out int _, out int height);
                requisition.Width = 1;
                requisition.Height = height + Ypad * 2;
            }
            if (LimitHeight) {
                Layout.GetPixelSize (out int _, out int height);
                int lines = Math.Max (1, Layout.LineCount);
                requisition.Height = height / lines + Ypad * 2;
            }
        }

        protected override void OnSizeAllocated (Gdk.Rectangle allocation)
        {
            base.OnSizeAllocated (allocation);
            int newWidth = allocation.Width - Xpad * 2;
            Layout.Width = (int) (newWidth * Pango.Scale.PangoScale);
            if (newWidth != width) {
                width = newWidth;
                QueueResize ();
            }
        }
    }
}

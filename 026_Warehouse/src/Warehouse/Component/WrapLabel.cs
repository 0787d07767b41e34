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

        /// <summary>
        /// Where the lines stand across the label: the alignment and justification of the text.
        /// </summary>
        public Documenting.HorizontalAlignment HorizontalAlignment
        {
            get { return Justify == Justification.Fill ? Documenting.HorizontalAlignment.Justified : Xalign >= 1 ? Documenting.HorizontalAlignment.Right : Xalign > 0 ? Documenting.HorizontalAlignment.Center : Documenting.HorizontalAlignment.Left; }
            set
            {
                switch (value) {
                case Documenting.HorizontalAlignment.Center:
                    Xalign = 0.5f;
                    Justify = Justification.Center;
                    break;
                case Documenting.HorizontalAlignment.Right:
                    Xalign = 1;
                    Justify = Justification.Right;
                    break;
                case Documenting.HorizontalAlignment.Justified:
                    Xalign = 0;
                    Justify = Justification.Fill;
                    break;
                default:
                    Xalign = 0;
                    Justify = Justification.Left;
                    break;
                }
            }
        }

        /// <summary>
        /// Where the text stands in the height the label is given.
        /// </summary>
        public Documenting.VerticalAlignment VerticalAlignment
        {
            get { return Yalign >= 1 ? Documenting.VerticalAlignment.Bottom : Yalign > 0 ? Documenting.VerticalAlignment.Center : Documenting.VerticalAlignment.Top; }
            set { Yalign = value == Documenting.VerticalAlignment.Bottom ? 1 : value == Documenting.VerticalAlignment.Center ? 0.5f : 0; }
        }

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

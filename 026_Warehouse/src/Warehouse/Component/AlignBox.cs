/*
 * Places a child the way an alignment container does by turning four float settings into the box's
 * own Halign and Valign. Set and every alignment or scale setter store the value and call Apply,
 * which maps each axis through ToAlign. The padding properties read and write the box's own
 * margins. The Child setter clears all children before adding one, and Add packs each widget to
 * expand and fill.
 */
using System;
using Gtk;
namespace Warehouse.Component {
    /// <summary>Replacement for GtkAlignment on GTK4's fixed halign/valign
    /// enum: xalign/yalign map 0/0.5/1 to start/center/end, and an
    /// xscale/yscale below 1 keeps the child at its natural size, otherwise
    /// it fills.</summary>
    public class AlignBox : Gtk.Box {
        private float xalign;
        private float yalign;
        private float xscale;
        private float yscale;

        /// <summary>
        /// Centred at full scale, so by ToAlign the box fills in both directions.
        /// </summary>
        public AlignBox () : this (0.5f, 0.5f, 1.0f, 1.0f) { }
        public AlignBox (float xalign, float yalign, float xscale, float yscale) : base (Gtk.Orientation.Horizontal, 0) {
            Set (xalign, yalign, xscale, yscale);
        }

        public AlignBox (IntPtr raw) : base (raw) { }

        public void Set (float xalign, float yalign, float xscale, float yscale) {
            this.xalign = xalign;
            this.yalign = yalign;
            this.xscale = xscale;
            this.yscale = yscale;
            Apply ();
        }

        public float Xalign {
            get { return xalign; }
            set { xalign = value; Apply (); }
        }

        public float Yalign {
            get { return yalign; }
            set { yalign = value; Apply (); }
        }

        public float Xscale {
            get { return xscale; }
            set { xscale = value; Apply (); }
        }

        public float Yscale {
            get { return yscale; }
            set { yscale = value; Apply (); }
        }

        /// <summary>
        /// The padding properties are the box's own margins, so the space lies outside the box
        /// around its child.
        /// </summary>
        public uint LeftPadding {
            get { return (uint)MarginStart; }
            set { MarginStart = (int)value; }
        }

        public uint RightPadding {
            get { return (uint)MarginEnd; }
            set { MarginEnd = (int)value; }
        }

        public uint TopPadding {
            get { return (uint)MarginTop; }
            set { MarginTop = (int)value; }
        }

        public uint BottomPadding {
            get { return (uint)MarginBottom; }
            set { MarginBottom = (int)value; }
        }

        /// <summary>
        /// Takes its arguments as top, bottom, left, right, and maps left and right to the start
        /// and end margins.
        /// </summary>
        public void SetPadding (uint top, uint bottom, uint left, uint right) {
            MarginTop = (int)top;
            MarginBottom = (int)bottom;
            MarginStart = (int)left;
            MarginEnd = (int)right;
        }

        /// <summary>
        /// Hides Box.Child. It reads the first child, or null when the box is empty.
        /// </summary>
        public new Widget Child {
            get {
                var c = Children;
                return c.Length > 0 ? c [0] : null;
            }
            set {
                // Like GtkAlignment's single child: setting a new or null
                // child drops the existing one(s) first.
                foreach (var existing in Children)
                    Remove (existing);
                if (value != null)
                    Add (value);
            }
        }

        public void Add (Widget widget) {
            base.Add (widget);
            // Every added child expands and fills, so placement is decided only by the box's own
            // Halign and Valign.
            base.SetChildPacking (widget, true, true, 0, 0);
        }

        /// <summary>
        /// Runs after every change so Halign and Valign always follow the four stored values.
        /// </summary>
        private void Apply () {
            Halign = ToAlign (xalign, xscale);
            Valign = ToAlign (yalign, yscale);
        }

        /// <summary>Maps an alignment and scale to a Gtk.Align: a full scale
        /// fills, otherwise the alignment picks start, end or center.</summary>
        public static Gtk.Align ToAlign (float align, float scale) {
            // A scale within 0.001 of 1 counts as full. Examples: (0.5, 1.0) gives Fill, (0.0,
            // 0.5) gives Start, (1.0, 0.0) gives End, and (0.3, 0.5) gives Center, since any value
            // between the ends becomes Center.
            if (scale >= 0.999f)
                return Gtk.Align.Fill;
            if (align <= 0.001f)
                return Gtk.Align.Start;
            if (align >= 0.999f)
                return Gtk.Align.End;
            return Gtk.Align.Center;
        }
    }
}

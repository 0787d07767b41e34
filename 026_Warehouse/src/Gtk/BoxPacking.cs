using Gtk;

namespace Gtk {
    /// <summary>Extension methods that replace the GTK2 Box.PackStart/PackEnd
    /// (expand, fill, padding) overloads. The child is packed without
    /// padding; an expanding child that does not fill is centred, and the
    /// padding is applied as margins on both sides.</summary>
    public static class BoxPacking {
        public static void PackStartClassic (this Box box, global::Gtk.Widget child, bool expand, bool fill, uint padding)
        {
            // Packed without padding so the padding can be set as margins on the child afterwards.
            box.PackStart (child, expand, fill, 0);
            ApplyPacking (box, child, expand, fill, padding);
        }

        public static void PackEndClassic (this Box box, global::Gtk.Widget child, bool expand, bool fill, uint padding)
        {
            box.PackEnd (child, expand, fill, 0);
            ApplyPacking (box, child, expand, fill, padding);
        }

        private static void ApplyPacking (Box box, global::Gtk.Widget child, bool expand, bool fill, uint padding)
        {
            // Does nothing if the pack did not end up with the child in this box.
            if (child.Parent != box)
                return;
            bool horizontal = box.Orientation == Orientation.Horizontal;
            if (expand && !fill) {
                if (horizontal)
                    child.Halign = Align.Center;
                else
                    child.Valign = Align.Center;
            }
            if (padding == 0)
                return;
            if (horizontal) {
                // The full padding goes on each side, just as GTK 2 padded both sides of the
                // child, e.g. padding 4 gives 4 at start and 4 at end.
                int halfway = (int)padding;
                child.MarginStart = child.MarginEnd = halfway;
            } else {
                int halfway = (int)padding;
                child.MarginTop = child.MarginBottom = halfway;
            }
        }
    }
}

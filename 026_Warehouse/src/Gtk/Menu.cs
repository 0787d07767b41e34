/*
 * Serves as a menu built from a popover around a vertical box. Append and Add both append to the
 * box. Remove ignores widgets that are not its children. Children lists the box's children in
 * order.
 */
using System;
using Gtk;

namespace Gtk {
public class Menu : Popover {
    private readonly Box box = new Box (global::Gtk.Orientation.Vertical, 0);

    public Menu ()
    {
        HasArrow = false;
        AddCssClass ("menu");
        Child = box;
    }

    public Menu (IntPtr raw) : base (raw) { }

    public void Append (Widget item)
    {
        box.Append (item);
    }

    public void Add (Widget item)
    {
        box.Append (item);
    }

    public void Remove (Widget item)
    {
        if (item?.Parent == box)
            box.Remove (item);
    }

    public Widget[] Children {
        get {
            var items = new System.Collections.Generic.List<Widget> ();
            for (Widget child = box.FirstChild; child != null; child = child.NextSibling)
                items.Add (child);
            return items.ToArray ();
        }
    }

    /// <summary>
    /// Moves the popover onto the given widget if it is attached elsewhere, so it pops up from that
    /// widget; a null widget keeps the current parent.
    /// </summary>
    public void PopupAtWidget (Widget widget)
    {
        if (widget != null && Parent != widget) {
            if (Parent != null)
                Unparent ();
            Parent = widget;
        }
        Popup ();
    }
}
}

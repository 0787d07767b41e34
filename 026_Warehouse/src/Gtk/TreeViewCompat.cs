/*
 * Provides two TreeView helpers. PlaceCellEditable moves an editing widget down by the header
 * height using a CSS transform. ToggleOnTouch adds a capture-phase click gesture that turns a
 * single touch tap on one toggle column into a toggle activation, run later from an idle callback.
 * Both helpers swallow exceptions during the tap handling.
 */
using System;
using Gdk;
using GLib;
using Warehouse.Component;

namespace Gtk {
    /// <summary>Adapters for tree view editing and toggling that GTK 4 no
    /// longer provides in the old shape.</summary>
    public static class TreeViewCompat {
        public static void PlaceCellEditable (this TreeView treeView, ICellEditable editable)
        {
            Widget w = editable as Widget;
            if (w == null)
                return;
            int wx, by;
            // The widget-space y of bin-window origin 0,0 is the header height. For example, by =
            // 24 gives translateY(24px), and by <= 0 passes null instead.
            treeView.ConvertBinWindowToWidgetCoords (0, 0, out wx, out by);
            CssHelper.SetCss (w, default, "transform", by > 0 ? $"translateY({by}px)" : null);
        }

        // A touch tap on an activatable toggle cell activates the toggle from
        // an idle callback, unless the value already changed in the meantime.
        public static void ToggleOnTouch (this TreeView treeView, TreeViewColumn column, CellRendererToggle toggle)
        {
            // Button 0 accepts any button; the touch-begin check below limits it to touch.
            GestureClick tap = new GestureClick { Button = 0, PropagationPhase = PropagationPhase.Capture };
            tap.Pressed += (o, args) => {
                try {
                    // Only single taps are handled, and only while the renderer is activatable and
                    // the column is visible.
                    if (args.NPress != 1 || !toggle.Activatable || !column.Visible)
                        return;
                    Event current = tap.CurrentEvent;
                    if (current == null || current.EventType != EventType.TouchBegin)
                        return;
                    int bx, byy;
                    treeView.ConvertWidgetToBinWindowCoords ((int)args.X, (int)args.Y, out bx, out byy);
                    TreePath path;
                    TreeViewColumn atColumn;
                    if (!treeView.GetPathAtPos (bx, byy, out path, out atColumn) || atColumn == null || atColumn.Handle != column.Handle)
                        return;
                    ITreeModel model = treeView.Model;
                    TreeIter iter;
                    if (model == null || !model.GetIter (out iter, path))
                        return;
                    // Loads this row's value into the renderer so Active reflects the tapped row
                    // before it is recorded.
                    column.CellSetCellData (model, iter, false, false);
                    bool before = toggle.Active;
                    // The path is kept as a string and resolved again in the idle callback,
                    // because the model may change before it runs.
                    string pathString = path.ToString ();
                    GLib.Idle.Add (delegate {
                        try {
                            ITreeModel m2 = treeView.Model;
                            TreePath p2 = new TreePath (pathString);
                            TreeIter i2;
                            if (m2 == null || !m2.GetIter (out i2, p2))
                                return false;
                            column.CellSetCellData (m2, i2, false, false);
                            // If Active already differs, something else toggled this row
                            // meanwhile, so it is not toggled a second time.
                            if (toggle.Active != before)
                                return false;
                            toggle.Activate (null, treeView, pathString, treeView.GetBackgroundArea (p2, column), treeView.GetCellArea (p2, column), default);
                        } catch (Exception) { }
                        // Returning false makes the idle callback run once.
                        return false;
                    });
                } catch (Exception) { }
            };
            treeView.AddController (tap);
        }
    }
}

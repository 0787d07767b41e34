/*
 * Gives GTK widgets older call shapes. The helpers bind a widget to an accel path through
 * AccelGroup, run a dialog modally until it answers, emit clicked or toggled directly, put an
 * image beside a button's label and size a window.
 */
namespace Gtk {
    /// <summary>GtkWidget.SetAccelPath(accel_path, accel_group) was removed in
    /// GTK 4; this adapter registers the widget with the given AccelGroup
    /// instead.</summary>
    public static class WidgetCompat {
        public static void SetAccelPath (this Widget widget, string accelPath, AccelGroup accelGroup)
        {
            // A null group makes this a no-op.
            accelGroup?.Register (accelPath, widget);
        }

        /// <summary>
        /// Presents the dialog modally and waits in a nested main loop until it
        /// responds or is closed; closing counts as a delete-event response.
        /// </summary>
        public static int Run (this Dialog dialog)
        {
            ResponseType response = (ResponseType)(-1);
            GLib.MainLoop loop = new GLib.MainLoop ();
            // Modal is restored in the finally block, so the dialog keeps its earlier setting
            // whether Run returns or throws.
            bool oldModal = dialog.Modal;
            dialog.Modal = true;
            ResponseHandler responseHandler = (o, args) => {
                response = args.ResponseId;
                if (loop.IsRunning)
                    loop.Quit ();
            };
            CloseRequestHandler closeHandler = (o, args) => {
                // RetVal true stops the default close handling, so the window stays open for the
                // caller, and Run reports DeleteEvent.
                args.RetVal = true;
                response = ResponseType.DeleteEvent;
                if (loop.IsRunning)
                    loop.Quit ();
            };
            dialog.Response += responseHandler;
            dialog.CloseRequest += closeHandler;
            try {
                dialog.Present ();
                loop.Run ();
            } finally {
                dialog.Response -= responseHandler;
                dialog.CloseRequest -= closeHandler;
                dialog.Modal = oldModal;
            }
            return (int)response;
        }

        public static void Click (this Button button)
        {
            GLib.Signal.Emit (button, "clicked");
        }

        public static void Toggle (this ToggleButton button)
        {
            GLib.Signal.Emit (button, "toggled");
        }

        public static void Toggle (this CheckButton button)
        {
            GLib.Signal.Emit (button, "toggled");
        }

        public static void SetImage (this Button button, Image image)
        {
            // Without a label the image replaces the child. With a label, the image and a new
            // Label sit side by side and replace the button's old content.
            string label = button.Label;
            if (string.IsNullOrEmpty (label)) {
                button.Child = image;
                return;
            }
            Box content = new Box (Orientation.Horizontal, 4);
            content.Append (image);
            content.Append (new Label (label));
            button.Child = content;
        }

        public static void Resize (this Window window, int width, int height)
        {
            // Sets only the default size.
            window.SetDefaultSize (width, height);
        }
    }
}

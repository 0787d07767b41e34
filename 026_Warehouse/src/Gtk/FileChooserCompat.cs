using System;

namespace Gtk {
    /// <summary>String-based file chooser helpers for the path methods that
    /// GTK 4 replaced with GLib.File values.</summary>
    public static class FileChooserCompat {
        public static bool SetCurrentFolder (this IFileChooser chooser, string path)
        {
            // Returns false without a call when the path is null or empty.
            return !string.IsNullOrEmpty (path) && chooser.SetCurrentFolder (GLib.FileFactory.NewForPath (path));
        }

        public static string GetFilename (this IFileChooser chooser)
        {
            return chooser.File?.PeekPath ();
        }

        public static string GetCurrentFolderPath (this IFileChooser chooser)
        {
            return chooser.CurrentFolder?.PeekPath ();
        }

        /// <summary>
        /// Shows a native dialog and waits in a nested main loop until it
        /// responds, returning the response as an int.
        /// </summary>
        public static int Run (this NativeDialog dialog)
        {
            // Returned if the loop ends without a response ever being received.
            ResponseType response = (ResponseType)(-1);
            GLib.MainLoop loop = new GLib.MainLoop ();
            // The handler may fire after the loop has stopped, so it quits only while the loop is
            // still running.
            ResponseHandler handler = (o, args) => {
                response = args.ResponseId;
                if (loop.IsRunning)
                    loop.Quit ();
            };
            dialog.Response += handler;
            try {
                dialog.Show ();
                loop.Run ();
            } finally {
                // Detached even if showing fails, so a later Run does not fire an earlier handler.
                dialog.Response -= handler;
            }
            return (int)response;
        }
    }
}

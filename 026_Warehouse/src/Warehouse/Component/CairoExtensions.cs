using System;
using System.IO;
using System.Runtime.InteropServices;
using Cairo;

namespace Warehouse.Component
{
    /// <summary>
    /// Cairo and image helpers: colours, images loaded from files or bytes, and releasing the
    /// native references of contexts and surfaces.
    /// </summary>
    public static class CairoExtensions
    {
        [DllImport ("libcairo-2.dll")]
        private static extern void cairo_destroy (IntPtr context);

        [DllImport ("libcairo-2.dll")]
        private static extern void cairo_surface_destroy (IntPtr surface);

        public static void SetColor (Context context, ColorD color)
        {
            context.SetSourceRGBA (color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// An image of the picture in <paramref name="data"/>; no data, or data that is no
        /// picture, gives an empty image.
        /// </summary>
        public static Gtk.Image LoadGtkImage (this byte [] data)
        {
            if (data == null || data.Length == 0)
                return new Gtk.Image ();
            try {
                return new Gtk.Image (new Gdk.Pixbuf (data));
            } catch (GLib.GException) {
                return new Gtk.Image ();
            }
        }

        public static Gtk.Image LoadGtkImage (string fileName)
        {
            return File.Exists (fileName) ? LoadGtkImage (File.ReadAllBytes (fileName)) : new Gtk.Image ();
        }

        /// <summary>
        /// Releases native references of <paramref name="context"/> until
        /// <paramref name="referenceCount"/> remain.
        /// </summary>
        public static void HardDispose (Context context, uint referenceCount)
        {
            for (uint count = context.ReferenceCount; count > referenceCount && count > 0; count--)
                cairo_destroy (context.Handle);
        }

        public static void HardDispose (Surface surface, uint referenceCount)
        {
            for (uint count = surface.ReferenceCount; count > referenceCount && count > 0; count--)
                cairo_surface_destroy (surface.Handle);
        }
    }
}

using System;
using System.IO;
using System.Runtime.InteropServices;
using Cairo;
using Warehouse.Business.Geometry;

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

        /// <summary>
        /// Adds a rectangle to the path whose <paramref name="corners"/> are rounded with radius
        /// <paramref name="r"/>. With <paramref name="topBottomFallsThrough"/>, a top or bottom
        /// edge that has no rounded corner is left open and its sides run on by the radius, so
        /// rows drawn one below another join into one shape.
        /// </summary>
        public static void RoundedRectangle (this Context cr, double x, double y, double w, double h, double r, CairoCorners corners = CairoCorners.All, bool topBottomFallsThrough = false)
        {
            if (topBottomFallsThrough && corners == CairoCorners.None) {
                cr.MoveTo (x, y - r);
                cr.LineTo (x, y + h + r);
                cr.MoveTo (x + w, y - r);
                cr.LineTo (x + w, y + h + r);
                return;
            }
            if (r < 0.0001 || corners == CairoCorners.None) {
                cr.Rectangle (x, y, w, h);
                return;
            }

            bool top = (corners & CairoCorners.Top) != 0, bottom = (corners & CairoCorners.Bottom) != 0;
            if (topBottomFallsThrough && !top) {
                y -= r;
                h += r;
            }
            if (topBottomFallsThrough && !bottom)
                h += r;

            cr.NewSubPath ();
            if ((corners & CairoCorners.TopLeft) != 0)
                cr.Arc (x + r, y + r, r, Math.PI, Math.PI * 1.5);
            else
                cr.MoveTo (x, y);
            if ((corners & CairoCorners.TopRight) != 0)
                cr.Arc (x + w - r, y + r, r, Math.PI * 1.5, Math.PI * 2);
            else
                cr.LineTo (x + w, y);
            if ((corners & CairoCorners.BottomRight) != 0)
                cr.Arc (x + w - r, y + h - r, r, 0, Math.PI * 0.5);
            else
                cr.LineTo (x + w, y + h);
            if ((corners & CairoCorners.BottomLeft) != 0)
                cr.Arc (x + r, y + h - r, r, Math.PI * 0.5, Math.PI);
            else
                cr.LineTo (x, y + h);
            cr.ClosePath ();
        }

        public static void RoundedRectangle (this Context cr, RectangleD rectangle, double r, CairoCorners corners = CairoCorners.All, bool topBottomFallsThrough = false)
        {
            cr.RoundedRectangle (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, r, corners, topBottomFallsThrough);
        }

        /// <summary>
        /// Releases a context made for one drawing together with the surface it draws on.
        /// </summary>
        public static void DisposeAll (this Context context)
        {
            using (Surface target = context.GetTarget ())
                ((IDisposable) context).Dispose ();
        }

        /// <summary>
        /// The colour of a pixel of an ARGB32 or RGB24 surface; where nothing is drawn (no
        /// alpha) it is the white of the paper.
        /// </summary>
        public static ColorD GetPixel (this ImageSurface surface, int x, int y)
        {
            byte [] data = surface.Data;
            int at = y * surface.Stride + x * 4;
            byte alpha = surface.Format == Format.RGB24 ? (byte) 255 : data [at + 3];
            if (alpha == 0)
                return new ColorD (1.0, 1.0, 1.0, 0);
            return new ColorD ((byte) (data [at + 2] * 255 / alpha), (byte) (data [at + 1] * 255 / alpha), (byte) (data [at] * 255 / alpha), alpha);
        }

        public static ColorD ColorShade (this Color color, double ratio)
        {
            return ((ColorD) color).ColorShade (ratio);
        }

        /// <summary>
        /// The blue of a link drawn beside text of <paramref name="textColor"/>: a light blue
        /// beside light text (on a dark background), a dark one beside dark text;
        /// <paramref name="darker"/> takes it a shade deeper.
        /// </summary>
        public static ColorD GetBlueLinkColor (Color textColor, bool darker)
        {
            ColorD blue = ((ColorD) textColor).IsDark () ? Colors.DarkBlue : new ColorD (0.55, 0.75, 1.0);
            return darker ? blue.ColorShade (0.8) : blue;
        }

        /// <summary>
        /// Stores the picture of <paramref name="img"/> in the entity image, in the format of the
        /// file it came from (PNG for any format Gdk does not write); a thumbnail is first scaled
        /// to fit 100 by 100 pixels.
        /// </summary>
        public static void LoadFromImage (this Warehouse.Business.Entities.IEntityImage image, Gtk.Image img, bool thumbnail, string fileName)
        {
            image.LoadFromImageLimitSize (img, fileName, thumbnail ? 100 : int.MaxValue, thumbnail ? 100 : int.MaxValue);
        }

        /// <summary>Stores the picture as <see cref="LoadFromImage"/> does, first scaled to fit <paramref name="maxWidth"/> by <paramref name="maxHeight"/> pixels.</summary>
        public static void LoadFromImageLimitSize (this Warehouse.Business.Entities.IEntityImage image, Gtk.Image img, string fileName, int maxWidth, int maxHeight)
        {
            Gdk.Pixbuf pixbuf = img.Pixbuf;
            if (pixbuf.Width > maxWidth || pixbuf.Height > maxHeight) {
                double scale = Math.Min ((double) maxWidth / pixbuf.Width, (double) maxHeight / pixbuf.Height);
                pixbuf = pixbuf.ScaleSimple (Math.Max (1, (int) (pixbuf.Width * scale)), Math.Max (1, (int) (pixbuf.Height * scale)), Gdk.InterpType.Bilinear);
            }
            string extension = System.IO.Path.GetExtension (fileName ?? string.Empty).TrimStart ('.').ToLowerInvariant ();
            image.Format = extension == "jpg" || extension == "jpeg" ? "jpeg" : extension == "bmp" || extension == "tiff" ? extension : "png";
            image.Data = pixbuf.SaveToBuffer (image.Format);
        }

        /// <summary>
        /// Stores the picture as the item's image at the position, its full image and its
        /// thumbnail, in the format of the file <paramref name="data"/> it came from.
        /// </summary>
        public static void SaveForItem (this Gtk.Image image, long itemId, int position = 0, string data = null)
        {
            foreach (bool thumbnail in new [] { false, true }) {
                var itemImage = new Warehouse.Business.Entities.ItemImage { ItemId = itemId, Position = position, IsThumbnail = thumbnail };
                itemImage.LoadFromImage (image, thumbnail, data);
                itemImage.CommitChanges ();
            }
        }

        /// <summary>The picture as a Cairo image surface, to paint with SetSourceSurface.</summary>
        public static ImageSurface ToSurface (this Gdk.Pixbuf pixbuf)
        {
            var surface = new ImageSurface (Format.Argb32, pixbuf.Width, pixbuf.Height);
            using (var context = new Context (surface)) {
                Gdk.CairoHelper.SetSourcePixbuf (context, pixbuf, 0, 0);
                context.Paint ();
            }
            return surface;
        }

        public static void SetColor (this Context context, ColorD color)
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

        public static Gtk.Image LoadGtkImage (this string fileName)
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

        public static void HardDispose (this Surface surface, uint referenceCount = 0)
        {
            // the last reference goes with Dispose, or the finalizer would release it once more
            for (uint count = surface.ReferenceCount; count > Math.Max (referenceCount, 1); count--)
                cairo_surface_destroy (surface.Handle);
            if (referenceCount == 0)
                surface.Dispose ();
        }
    }
}

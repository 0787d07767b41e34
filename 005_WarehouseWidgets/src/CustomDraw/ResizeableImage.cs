/*
 * Draws a Pixbuf scaled to fit its allocation with its aspect ratio kept, never enlarged past the
 * source size, and centered in the allocation. RecalculateWindowSizes computes and caches the
 * scaled copy in pixbuf, and OnDraw runs it when a recalculation is pending before painting.
 */
using Cairo;
using Gdk;
using Gtk;
using Warehouse.Business.Geometry;

namespace Warehouse.Widgets.CustomDraw
{
    public class ResizeableImage : CustomDrawable
    {
        /// <summary>
        /// source is the unscaled image and pixbuf its scaled copy; subclasses set pixbuf to null
        /// to force a rescale.
        /// </summary>
        protected Pixbuf source;

        protected Pixbuf pixbuf;
        protected Cairo.Point pixbufPosition;

        public ResizeableImage(Widget parent, Pixbuf source) : base(parent, true)
        {
            this.source = source;

            pixbuf = source;
        }

        protected override void RecalculateWindowSizes(CustomDrawContext context)
        {
            recalculateWindowSizesRequested = false;

            // Without an allocation the source size is the target, so the image keeps its own
            // size.
            var size = Allocation == RectangleD.Empty
                ? new SizeI(source.Width, source.Height)
                : new SizeI((int) Allocation.Width, (int) Allocation.Height);

            var newSize = size;

            // Example: a 400x200 source in a 300x300 allocation gives newWidth 600, which is too
            // wide, so the height becomes 300*200/400 = 150 and the fit is 300x150. Integer
            // division truncates.
            var newWidth = newSize.Height * source.Width / source.Height;

            if (newWidth > newSize.Width)
            {
                newSize.Height = newSize.Width * source.Height / source.Width;
            }
            else
            {
                newSize.Width = newWidth;
            }

            // Rescales only when the fitted size differs from the cached copy.
            if (pixbuf == null || newSize.Width != pixbuf.Width || newSize.Height != pixbuf.Height)
            {
                // A fit wider than the source falls back to the source size, so images are never
                // upscaled.
                if (newSize.Width > source.Width)
                {
                    newSize.Width = source.Width;
                    newSize.Height = source.Height;
                }

                // The ratio is taken from the widths only; since the aspect is kept, it applies to
                // both axes.
                var ratio = (double) newSize.Width / source.Width;

                var destPixBuf = new Pixbuf(Colorspace.Rgb, true, 8, newSize.Width, newSize.Height);
                source.Scale(destPixBuf, 0, 0, destPixBuf.Width, destPixBuf.Height, 0, 0, ratio, ratio,
                    InterpType.Hyper);

                pixbuf = destPixBuf;
            }

            if (pixbuf != null && Allocation != RectangleD.Empty)
            {
                // Centers the image, e.g. a 150-pixel-tall image in a 300-pixel allocation gets a
                // 75-pixel top offset.
                pixbufPosition = new Cairo.Point(
                    (int) (Allocation.X + (Allocation.Width - pixbuf.Width) / 2),
                    (int) (Allocation.Y + (Allocation.Height - pixbuf.Height) / 2)
                );
            }
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible)
            {
                return;
            }

            if (recalculateWindowSizesRequested)
            {
                RecalculateWindowSizes(context);
            }

            context.SetSourcePixbuf(pixbuf, pixbufPosition.X, pixbufPosition.Y);

            context.Paint();
        }
    }
}

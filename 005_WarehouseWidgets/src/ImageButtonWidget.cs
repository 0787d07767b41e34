/*
 * Paints a thumbnail decoded from raw image bytes, scaled to fit and centred inside a rounded or
 * square frame. Clicking raises ImageSelected with a null path and the slot index; dropping a
 * supported image file raises ImageAdded with its path and the same index. The frame is green and
 * 3 pixels wide for the primary image, dim gray and 1 pixel otherwise.
 */
using System;
using System.Linq;
using System.Text;
using Cairo;
using Gtk;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Component;
using Warehouse.Presentation;
using Drawing2D = Warehouse.Business.Geometry;

namespace Warehouse.Widgets
{
    public class ImageButtonWidget : Button
    {
        private readonly int imageIndex;
        private readonly Image image;
        private readonly bool isPrimary;
        private bool roundBorder = true;
        private EventHandler<ImageSelectedArgs> imageSelected;
        private EventHandler<ImageSelectedArgs> imageAdded;

        public ImageButtonWidget(byte[] imageData, int imageIndex, bool isPrimary)
        {
            this.imageIndex = imageIndex;
            this.isPrimary = isPrimary;

            Relief = ReliefStyle.None;
            CanFocus = false;

            Show();

            // Decoded once here; every expose rescales this stored pixbuf rather than the raw
            // bytes.
            image = CairoExtensions.LoadGtkImage(imageData);

            Drag.DestSet(this, 0, null, 0);
            DragDrop += this.OnDragDrop;
            DragDataReceived += this.ImageDropped;

            Clicked += this.ImageClicked;
        }

        public event EventHandler<ImageSelectedArgs> ImageSelected
        {
            add { imageSelected += value; }
            remove { imageSelected -= value; }
        }

        public event EventHandler<ImageSelectedArgs> ImageAdded
        {
            add { imageAdded += value; }
            remove { imageAdded -= value; }
        }

        /// <summary>
        /// Chooses between a radius-10 rounded rectangle and a plain one for both the clip and the
        /// outline; it is read on each expose.
        /// </summary>
        public bool RoundBorder
        {
            get { return roundBorder; }
            set { roundBorder = value; }
        }

        private void OnDragDrop(object o, DragDropArgs args)
        {
            // Requests the first offered target; the data comes back through ImageDropped.
            Drag.GetData((Widget)o, args.Context, args.Context.Targets[0], args.Time);
        }

        private void ImageDropped(object o, DragDataReceivedArgs args)
        {
            if (args.SelectionData.Length <= 0 || args.SelectionData.Format != 8)
                return;

            byte[] data = args.SelectionData.Data;

            var filenames =
                Encoding.UTF8.GetString(data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // The final line is discarded before searching for a file with a supported extension.
            filenames.RemoveAt(filenames.Count - 1);
            var imageExtensions = FormHelper.GetAllSupportedPictureExtensions().Select(ext => string.Format(".{0}", ext)).ToArray();
            string filename = filenames.FirstOrDefault(f => imageExtensions.Any(f.EndsWith));

            if (filename == null) return;

            if (filename.StartsWith("file:///"))
            {
                filename = filename.Substring(8);
            }
            filename = Uri.UnescapeDataString(filename);

            OnImageAdded(filename);
        }

        private void OnImageAdded(string fileName)
        {
            // Local copy so the null check and the call use the same handler list.
            EventHandler<ImageSelectedArgs> invoker = imageAdded;
            if (invoker == null)
                return;

            var args = new ImageSelectedArgs(fileName, imageIndex);
            invoker(this, args);
        }

        protected override bool OnExposeEvent(Gdk.EventExpose evnt)
        {
            base.OnExposeEvent(evnt);

            var allocation = Allocation;

            // Leaves a 5-pixel margin on each side for the frame.
            allocation.Inflate(-5, -5);

            Context context = null;

            var pixbufSource = image.Pixbuf;
            var destRectan = allocation.GetRectangleD();

            var destSize = destRectan.Size;

            // Fits the image into the box keeping its aspect ratio: e.g. a 300x100 image in a
            // 90x60 box gives a fit-to-height width of 180, which exceeds 90, so width stays 90
            // and height becomes 90*100/300 = 30.
            var scaleTemp = (double)destSize.Height * pixbufSource.Width / pixbufSource.Height;
            if (scaleTemp > destSize.Width)
            {
                destSize.Height = (double)destSize.Width * pixbufSource.Height / pixbufSource.Width;
            }
            else
            {
                destSize.Width = scaleTemp;
            }

            var destPoint = (Drawing2D::PointD)destRectan.Location;

            // Centres the fitted size; in the example Y moves down by (60-30)/2 = 15 while X is
            // unchanged.
            if (destRectan.Width > destSize.Width)
            {
                destPoint.X += (destRectan.Width - destSize.Width) / 2;
            }
            if (destRectan.Height > destSize.Height)
            {
                destPoint.Y += (destRectan.Height - destSize.Height) / 2;
            }

            try
            {
                using (context = Gdk.CairoHelper.Create(evnt.Window))
                {
                    if (RoundBorder)
                    {
                        context.RoundedRectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height, 10,
                                                 CairoCorners.All, false);
                    }
                    else
                    {
                        context.Rectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height);
                    }

                    // Clipping to the frame keeps the image corners from showing outside the
                    // rounded border.
                    context.Clip();

                    var scale = (double)destSize.Width / pixbufSource.Width;
                    var scaleY = (double)destSize.Height / pixbufSource.Height;
                    // Scaled copy with alpha at the fitted size, truncated to whole pixels; in the
                    // example both scale factors are 0.3.
                    using (var pb = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, (int)destSize.Width, (int)destSize.Height))
                    {
                        pixbufSource.Scale(pb, 0, 0, pb.Width, pb.Height, 0, 0, scale, scaleY,Gdk.InterpType.Hyper);
                        Gdk.CairoHelper.SetSourcePixbuf(context, pb, destPoint.X, destPoint.Y);
                        // Paint fills the clip region from the source, which is the scaled copy
                        // placed at the centred point.
                        context.Paint();
                    }
               
                    // The outline is stroked after the image so it sits on top.
                    context.SetColor(isPrimary ? Colors.Green : Colors.DimGray);
                    context.LineWidth = isPrimary ? 3 : 1;

                    if (RoundBorder)
                    {
                        context.RoundedRectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height, 10,
                                                 CairoCorners.All, false);
                    }
                    else
                    {
                        context.Rectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height);
                    }

                    context.Stroke();
                }
            }
            finally
            {
                if (context != null)
                    context.Dispose();
            }

            return true;
        }

        private void ImageClicked(object sender, EventArgs args)
        {
            var invoker = imageSelected;
            if (invoker == null)
                return;

            // No path is involved in a selection, so only the index is meaningful to handlers.
            var selectedArgs = new ImageSelectedArgs(null,imageIndex);
            invoker(this, selectedArgs);
        }
    }
}

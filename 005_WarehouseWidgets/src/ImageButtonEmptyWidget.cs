/*
 * Draws a dashed rounded frame with a plus sign and turns a click or a dropped file into an image
 * path for a numbered slot. Both routes end in OnImageAdded, which raises ImageAdded with the path
 * and the slot index given at construction. The chooser's last folder is read and written only
 * through the two delegates, so the caller owns that state.
 */
using System;
using System.Linq;
using System.Text;
using Cairo;
using Gtk;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;
using Drawing2D = Warehouse.Business.Geometry;

namespace Warehouse.Widgets
{
    public class ImageButtonEmptyWidget : Button
    {
        /// <summary>
        /// Slot number copied into every ImageAdded argument, so subscribers know which position
        /// the new image fills.
        /// </summary>
        private readonly int index;
        private readonly Func<string> getLastChooseItemImageFolder;
        private readonly Action<string> setLastChooseItemImageFolder;
        private EventHandler<ImageSelectedArgs> imageAdded;

        public ImageButtonEmptyWidget(
            int imageIndex,
            Func<string> getLastChooseItemImageFolder,
            Action<string> setLastChooseItemImageFolder)
        {
            index = imageIndex;
            this.getLastChooseItemImageFolder = getLastChooseItemImageFolder;
            this.setLastChooseItemImageFolder = setLastChooseItemImageFolder;

            Relief = ReliefStyle.None;
            CanFocus = false;

            Show();

            // No default drag behaviour or target list is set; the DragDrop and DragDataReceived
            // handlers below do the work.
            Drag.DestSet(this, 0, null, 0);
            DragDrop += this.OnDragDrop;
            DragDataReceived += ImageDropped;

            Clicked += BrowseForImage;
        }

        public event EventHandler<ImageSelectedArgs> ImageAdded
        {
            add { imageAdded += value; }
            remove { imageAdded -= value; }
        }

        private void OnDragDrop(object o, DragDropArgs args)
        {
            // Asks the drag source for data in its first offered target; the reply arrives in
            // ImageDropped.
            Drag.GetData((Widget) o, args.Context, args.Context.Targets[0], args.Time);
        }

        private void ImageDropped(object o, DragDataReceivedArgs args)
        {
            if (args.SelectionData.Length <= 0 || args.SelectionData.Format != 8)
                return;

            var data = args.SelectionData.Data;

            var filenames = Encoding.UTF8.GetString(data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Drops the final entry before matching, so only the earlier lines are searched for a
            // supported image.
            filenames.RemoveAt(filenames.Count - 1);
            var imageExtensions = FormHelper.GetAllSupportedPictureExtensions().Select(ext => "." + ext).ToArray();
            // The first line ending in a supported extension wins; the suffix test is
            // case-sensitive.
            var filename = filenames.FirstOrDefault(f => imageExtensions.Any(f.EndsWith));

            if (filename == null) return;

            if (filename.StartsWith("file:///"))
            {
                filename = filename.Substring(8);
            }
            filename = Uri.UnescapeDataString(filename);

            this.OnImageAdded(filename);
        }

        protected override bool OnExposeEvent(global::Gdk.EventExpose evnt)
        {
            base.OnExposeEvent(evnt);

            var allocation = Allocation;

            // Shrinks the drawing box by 10 pixels on every side; e.g. a 100x100 allocation at
            // (0,0) becomes 80x80 at (10,10).
            allocation.Inflate(-10, -10);

            using (var cr = global::Gdk.CairoHelper.Create(evnt.Window))
            {
                cr.SetColor(Sensitive ? Colors.DimGray : Colors.LightGray);
                // Dashes of 3 on and 3 off with offset 1; the empty array below restores solid
                // lines for the plus sign.
                cr.SetDash(new double[] { 3 }, 1.0);

                cr.RoundedRectangle(allocation.X, allocation.Y, allocation.Width, allocation.Height, 10, CairoCorners.All, false);

                cr.Stroke();

                cr.SetDash(new double[] { }, 0.0);

                {
                    // The plus sign spans the middle half of the box: with the 80x80 example the
                    // vertical stroke runs at x=50 from y=30 to y=70.
                    cr.MoveTo(allocation.Width * 2 / 4.0 + allocation.X, allocation.Height / 4.0 + allocation.Y);
                    cr.LineTo(allocation.Width * 2 / 4.0 + allocation.X, allocation.Height * 3 / 4.0 + allocation.Y);

                    cr.MoveTo(allocation.Width / 4.0 + allocation.X, allocation.Height * 2 / 4.0 + allocation.Y);
                    cr.LineTo(allocation.Width * 3 / 4.0 + allocation.X, allocation.Height * 2 / 4.0 + allocation.Y);

                    cr.Stroke();
                }
            }

            return true;
        }

        private void BrowseForImage(object sender, EventArgs args)
        {
            var filter = new FileChooserFilter
            {
                Name = Translator.GetString("All supported pictures"),
                FileMasks = FormHelper.GetAllSupportedPictureExtensions().Select(g => "*." + g).ToArray()
            };

            string fileName;
            // Returns early if the chooser is cancelled, leaving the stored folder unchanged.
            if (!PresentationDomain.OSIntegration.ChooseFileForOpen(Translator.GetString("Choose image..."), getLastChooseItemImageFolder(), out fileName, filter))
                return;

            setLastChooseItemImageFolder(System.IO.Path.GetDirectoryName(fileName));

            OnImageAdded(fileName);
        }

        private void OnImageAdded(string fileName)
        {
            imageAdded?.Invoke(this, new ImageSelectedArgs(fileName, index));
        }
    }
}

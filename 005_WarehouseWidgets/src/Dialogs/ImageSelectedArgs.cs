using System;

namespace Warehouse.AdvancedOperations.Editors
{
    /// <summary>
    /// Raised by the image buttons: the picked or dropped file (null for a click on a shown
    /// image) and the index of the button's image.
    /// </summary>
    public class ImageSelectedArgs : EventArgs
    {
        public ImageSelectedArgs(string filePath, int imageIndex)
        {
            FilePath = filePath;
            ImageIndex = imageIndex;
        }

        public string FilePath { get; }

        public int ImageIndex { get; }

        /// <summary>The thumbnail and the full image of a picture put in the first place, for the editors' main widgets.</summary>
        public Warehouse.Business.Entities.IEntityImage Thumbnail { get; set; }

        public Warehouse.Business.Entities.IEntityImage FullImage { get; set; }
    }
}

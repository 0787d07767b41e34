using Cairo;

namespace Warehouse.Hardware
{
    /// <summary>
    /// A printer that is a file: each page printed is written over the file FilePrn as a PNG
    /// picture PrnLineWidth dots wide.
    /// </summary>
    public class FileImageConnector : ImageConnector
    {
        public string FilePrn { get; set; }

        public int PrnLineWidth
        {
            get => DotsPerLine;
            set => DotsPerLine = value;
        }

        public override void Print (ImageSurface page)
        {
            page.WriteToPng (FilePrn);
        }
    }
}

using Cairo;
using Warehouse.Business.Devices;

namespace Warehouse.Hardware
{
    /// <summary>
    /// Where an image printer (ImagePrinter) sends the pages it draws: the printer's own port
    /// (EscPosImageConnector), a network port of its own (GenericDevicePort) or a file
    /// (FileImageConnector).
    /// </summary>
    public abstract class ImageConnector
    {
        /// <summary>The dots of a printed line, the width of the pages drawn.</summary>
        public int DotsPerLine { get; set; } = 384;

        /// <summary>The connector of the driver's port, handed in by the driver.</summary>
        public DeviceConnector Device { get; set; }

        public abstract void Print (ImageSurface page);
    }
}

using System.Collections.Generic;
using Cairo;
using Warehouse.Business.Devices;

namespace Warehouse.Hardware
{
    /// <summary>
    /// Prints a page on an ESC/POS printer over the driver's connector of type T: the page goes
    /// as raster strips (GS v 0, one dot a bit, the leftmost dot in the highest bit, dark pixels
    /// printed), then the paper is fed and cut.
    /// </summary>
    public class EscPosImageConnector<T> : ImageConnector where T : DeviceConnector
    {
        private const int STRIP_ROWS = 255;
        private const string ERR_NO_RESPONSE = "The printer does not respond.";

        public override void Print (ImageSurface page)
        {
            page.Flush ();
            byte [] pixels = page.Data;
            int rowBytes = (page.Width + 7) / 8;
            for (int top = 0; top < page.Height; top += STRIP_ROWS) {
                int rows = System.Math.Min (STRIP_ROWS, page.Height - top);
                var message = new List<byte> { 0x1D, 0x76, 0x30, 0, (byte) rowBytes, (byte) (rowBytes >> 8), (byte) rows, (byte) (rows >> 8) };
                for (int y = top; y < top + rows; y++)
                    for (int x = 0; x < rowBytes * 8; x += 8) {
                        byte dots = 0;
                        for (int bit = 0; bit < 8 && x + bit < page.Width; bit++) {
                            int at = y * page.Stride + (x + bit) * 4;
                            if (pixels [at] + pixels [at + 1] + pixels [at + 2] < 3 * 128)
                                dots |= (byte) (0x80 >> bit);
                        }
                        message.Add (dots);
                    }
                Send (message.ToArray ());
            }
            // ESC d 3 feeds three lines, GS V 1 cuts
            Send (new byte [] { 0x1B, 0x64, 3, 0x1D, 0x56, 0x01 });
        }

        protected void Send (byte [] message)
        {
            if (!Device.IsConnected)
                Device.Connect ();
            if (!Device.SendMessage (message))
                throw new HardwareErrorException (new ErrorState (ERR_NO_RESPONSE, HardwareErrorSeverity.Error));
        }
    }
}

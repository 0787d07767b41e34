using System.Collections.Generic;
using System.Globalization;
using Warehouse.Business.Devices;
using Warehouse.Data;

/// <summary>
/// Loads a picture as the printer's logo: scaled to the logo's size, one bit a dot (dark dots set),
/// sent a row at a time as the row's number and its bytes in hexadecimal.
/// </summary>
internal static class LogoRenderer
{
	public static void AssignPictureToPrinter<T> (FiscalPrinterDriver6<T> printer, int width, int height, string pictureLocation) where T : DeviceConnector, new ()
	{
		using (var picture = new Gdk.Pixbuf (pictureLocation, width, height, false)) {
			for (int y = 0; y < picture.Height; y++) {
				var row = new List<byte> ();
				for (int x = 0; x < width; x += 8) {
					byte dots = 0;
					for (int bit = 0; bit < 8 && x + bit < picture.Width; bit++)
						if (IsDark (picture, x + bit, y))
							dots |= (byte) (0x80 >> bit);
					row.Add (dots);
				}
				string data = y.ToString (CultureInfo.InvariantCulture) + "," + Str.ToString (row.ToArray (), "X", false);
				printer.SendCommand (FiscalPrinterDriver6<T>.CommandCode.SetGraphicalLogoBitmap, DeviceCommands.SetGraphicalLogoBitmap, System.Text.Encoding.ASCII.GetBytes (data));
			}
		}
	}

	internal static unsafe bool IsDark (Gdk.Pixbuf picture, int x, int y)
	{
		byte* pixel = (byte*) picture.Pixels + y * picture.Rowstride + x * picture.NChannels;
		return pixel [0] + pixel [1] + pixel [2] < 384;
	}
}

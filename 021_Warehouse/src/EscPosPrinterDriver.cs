/*
 * Sends ESC/POS byte sequences to set text size and to print a QR code through the inherited
 * SendMessage. The QR routine resets the printer, restores the current alignment, sends setup
 * bytes, the code's length and its text, prints it and then feeds paper.
 */
using Warehouse.Business.Devices;

class EscPosPrinterDriver<T> : LicensedDriverBase<T> where T : DeviceConnector, new()
{
	protected override void SendTextModeCommand(int width, int height)
	{
		// Both sizes are clamped to 1–8 and then stored zero-based in one byte, width in the high
		// nibble and height in the low nibble. For example, width 2 and height 3 give (1<<4)|2 =
		// 0x12.
		if (width > 8)
			width = 8;
		else if (width < 1)
			width = 1;

		if (height > 8)
			height = 8;
		else if (height < 1)
			height = 1;

		var magnification = (byte) ((((width - 1) & 0xF) << 4));
		magnification |= (byte) ((height - 1) & 0xF);
		SendMessage(new byte[] { 29, 33, magnification });
	}

	public override void PrintQRCode(string code)
	{
		// The reset at the start clears printer state, so the alignment must be sent again
		// afterwards.
		SendMessage(new byte[] { 27, 64, 10 });
		SetAlignment(currentAlignment);
		SendMessage(new byte[] { 29, 40, 107, 48, 103, 7 });
		SendMessage(new byte[] { 29, 40, 107, 48, 105, 73 });
		// The length counts one extra byte for the zero sent after the text. A 20-character code
		// gives len 21, which is low byte 21 and high byte 0. code must not be null.
		var len = code.Length + 1;
		byte lowLen = (byte) len;
		byte highLen = (byte) (len >> 8);
		SendMessage(new byte[] { 29, 40, 107, 48, 128, lowLen, highLen });
		SendMessage(System.Text.Encoding.ASCII.GetBytes(code));
		SendMessage(new byte[1]);
		SendMessage(new byte[] { 29, 40, 107, 48, 129 });
		SendMessage(new byte[] { 27, 74, 200 });
	}
}

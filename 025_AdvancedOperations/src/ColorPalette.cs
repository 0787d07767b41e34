using Warehouse.Component;

/// <summary>
/// The colours the booking sheet's cells draw with: free places green, occupied ones red, the
/// weekends grey, the current time dark red.
/// </summary>
internal static class ColorPalette
{
	public static ColorD SoftGreenTone () => new ColorD ((byte) 0x8F, (byte) 0xD1, (byte) 0x8F);

	public static ColorD SoftRedTone () => new ColorD ((byte) 0xE8, (byte) 0x8A, (byte) 0x8A);

	public static ColorD NeutralGray () => new ColorD ((byte) 0x80, (byte) 0x80, (byte) 0x80, (byte) 0x30);

	public static ColorD DarkRedTone () => Colors.DarkRed;

	public static ColorD LightGreenShade () => Colors.LightGreen;
}

using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;

/// <summary>
/// The colours the booking sheet's cells draw with: free places green, occupied ones red, the
/// weekends grey, the current time dark red; the booking plan's rooms by their stay's status.
/// </summary>
internal static class ColorPalette
{
	public static ColorD SoftGreenTone () => new ColorD ((byte) 0x8F, (byte) 0xD1, (byte) 0x8F);

	public static ColorD SoftRedTone () => new ColorD ((byte) 0xE8, (byte) 0x8A, (byte) 0x8A);

	public static ColorD NeutralGray () => new ColorD ((byte) 0x80, (byte) 0x80, (byte) 0x80, (byte) 0x30);

	public static ColorD DarkRedTone () => Colors.DarkRed;

	public static ColorD LightGreenShade () => Colors.LightGreen;

	/// <summary>
	/// The colour of the booking's stay on the location; a booking with no stay there
	/// (<paramref name="noLocation"/>) is painted in the colour of a stay it does not place.
	/// </summary>
	public static ColorD GetBookingStatusColor (Booking booking, long locationId, bool noLocation)
	{
		BookingDetail detail = noLocation ? null : booking.AdditionalDetails.FirstOrDefault (d => d.LocationId == locationId);
		if (detail == null)
			return Colors.Silver;

		switch (detail.BookingStatus) {
			case BookingStatus.CheckedIn:
				return Colors.LightGreen;
			case BookingStatus.PaidInAdvance:
				return Colors.Honeydew;
			case BookingStatus.CheckedOut:
				return Colors.LightGray;
			case BookingStatus.NoShow:
			case BookingStatus.Cancelled:
				return Colors.LightPink;
			default:
				return Colors.Orange;
		}
	}

	public static ColorD LightGrayShade () => Colors.LightGray;

	public static ColorD DimGrayShade () => Colors.DimGray;

	public static ColorD HoneydewShade () => Colors.Honeydew;

	public static ColorD DarkRedShade () => Colors.DarkRed;

	public static ColorD GainsboroShade () => new ColorD ((byte) 0xDC, (byte) 0xDC, (byte) 0xDC);

	public static ColorD GainsboroTone () => GainsboroShade ().ColorShade (0.9);

	public static ColorD StrongRed () => Colors.Red;
}

namespace Warehouse.AdvancedOperations.Business.Bookings
{
	/// <summary>What the booking sheet shows in its rows.</summary>
	public enum BookingSheetViewType
	{
		LocationAndLocationType,
		Locations,
		LocationTypes
	}
}

namespace Warehouse.AdvancedOperations.Business.Bookings
{
	/// <summary>Which count the booking sheet shows for a location type.</summary>
	public enum BookingSheetLocationTypeViewType
	{
		Free,
		Total,
		Occupied,
		Occupancy
	}
}

namespace Warehouse.Data
{
	/// <summary>The state of a stay of a booking, kept as a number beside it.</summary>
	public enum BookingStatus
	{
		Booked,
		Reservation,
		PaidInAdvance,
		CheckedIn,
		CheckedOut,
		NoShow,
		Cancelled,
		Blocking,
		/// <summary>A stay booked and not yet checked in, as the booking page names it.</summary>
		Active = Booked,
		Available = Booked
	}
}

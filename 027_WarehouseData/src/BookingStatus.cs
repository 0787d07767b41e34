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
		/// <summary>The names the booking sheet gives a booked stay and a cancelled one.</summary>
		Confirmed = Booked,
		Deleted = Cancelled,
		/// <summary>The states the booking sheet counts or previews besides (a stay waiting, merged, pending or approved, or moved to another booking).</summary>
		Waiting,
		MergedUnit,
		Pending,
		WaitForApprove,
		Approved,
		Transfered,
		/// <summary>The states the booking sheet's rooms view draws besides (a stay given its room, refunded, overbooked or tentative).</summary>
		Allocated,
		Refunded,
		Overbooked,
		Tentative,
		/// <summary>A stay booked and not yet checked in, as the booking page names it.</summary>
		Active = Booked,
		Created = Booked,
		Available = Booked,
		/// <summary>A stay checked in, as the booking page's accept button names it.</summary>
		InCheckIn = CheckedIn
	}
}

using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;

/// <summary>
/// The booking sheet's change stamps of the bookings, their stays and their confirmations, and
/// the end of a drag on its grid.
/// </summary>
internal sealed partial class BookingSheetPage
{
	/// <summary>When a booking was last saved, and how many there are.</summary>
	private static ObjectsContainer<System.DateTime, long> GetLastBooking (long [] ids)
	{
		return Operation.GetLastUpdate (new [] { OperationType.Booking }, ids, null);
	}

	/// <summary>When guests last arrived or left (the stays' statuses change).</summary>
	private static ObjectsContainer<System.DateTime, long> GetLastBookingDetail (long [] ids)
	{
		return Operation.GetLastUpdate (new [] { OperationType.BookingGuestsArrival, OperationType.BookingGuestsDeparture }, ids, null);
	}

	/// <summary>When a booking was last confirmed.</summary>
	private static ObjectsContainer<System.DateTime, long> GetLastBookingPlan (long [] ids)
	{
		return Operation.GetLastUpdate (new [] { OperationType.BookingConfirmation }, ids, null);
	}

	/// <summary>Ends the drag of a stay where the button is released.</summary>
	private void HandleBookingListButtonRelease (object o, CellButtonEventArgs args)
	{
		if (BookingListButtonReleaseCore (args))
			args.RetVal = true;
	}
}

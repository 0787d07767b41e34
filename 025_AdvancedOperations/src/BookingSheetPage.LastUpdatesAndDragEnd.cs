using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;

/// <summary>
/// The booking sheet's change stamps of the bookings, their stays and their confirmations, and
/// the end of a drag or of the days marked on its grid.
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

	/// <summary>
	/// Ends the drag of a stay where the button is released; the days marked on a row from a free
	/// day (its layout) start a booking of the row's room, or room type, for them.
	/// </summary>
	private void HandleBookingListButtonRelease (object o, CellButtonEventArgs args)
	{
		bool dragging = bookingListModel != null && bookingListModel.OfType<LocationRow> ().Any (row => row.HasFilterPair ());
		if (BookingListButtonReleaseCore (args))
			args.RetVal = true;

		LocationRow marked = bookingListModel?.OfType<LocationRow> ().FirstOrDefault (row => row.GetLayout () != null);
		if (marked == null)
			return;
		ObjectsContainer<int, int> days = marked.GetLayout ();
		marked.SetLayout (null);
		bookingList.QueueDraw ();
		if (dragging || !(bookingList.ColumnController [days.Value1].ListCell is TimeSlotCell first) || !(bookingList.ColumnController [days.Value2].ListCell is TimeSlotCell last))
			return;

		var booking = new Booking ();
		BookingDetail stay = booking.AddNewAdditionalDetail ();
		if (marked.GetLocation () != null)
			stay.LocationEvaluate (marked.GetLocation (), profile);
		else
			stay.LocationTypeEvaluate (marked.GetLocationType ());
		booking.AdjustBookingDetails (profile, first.GetStartTime (), null, last.GetEndTime (), null, null, 1);
		var page = new BookingOperationPage ();
		page.OperationSaved += HandleChangePart1Save;
		PresentationDomain.MainForm.AddNewPage (page, false);
		page.LoadOperation (booking);
	}
}

/*
 * Shows a popup listing bookings as buttons, with each button's label built from the booking
 * number, partner name and formatted arrival and departure dates. Clicking a button hides the
 * popup and opens one of two booking pages in the main form, chosen by the booking status stored
 * on that button. When that page saves, the save is forwarded to the handlers registered through
 * AddOperationSavedHandler. The handler list is updated without locks by a compare-exchange retry
 * loop.
 */
using System;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Presentation;

internal sealed class BookingListPreviewTooltip: CustomToolTip
{
	private readonly Warehouse.AdvancedOperations.Business.Bookings.BookingProfile _bookingProfile;
	[Widget]
	private Viewport vwpBookingListPreviewTooltipRoot;
	[Widget]
	private ScrolledWindow scwMain;
	[Widget]
	private Table tblMain;
	[Widget]
	private Button btnClose;

	private EventHandler<OperationSavedEventArgs> _operationSaved;

	public BookingListPreviewTooltip(Container parent): base(parent)
	{
		// The [Widget] fields are filled by this load, so it has to run before btnClose or tblMain
		// is used.
		ComponentHelper.LoadLocalGlade(this,"Warehouse.AdvancedOperations.Bookings.BookingListPreview.glade", "vwpBookingListPreviewTooltipRoot");
		_bookingProfile = Warehouse.AdvancedOperations.Business.Bookings.BookingProfile.GetCurrent();
		btnClose.Label = Translator.GetString("Close");
		btnClose.Clicked += (sender, e) =>
		{
			Hide();
		};
		BorderWidth = 0;
		Add(vwpBookingListPreviewTooltipRoot);
	}

	public void AddOperationSavedHandler(EventHandler<OperationSavedEventArgs> handler)
	{
		// The loop reads the current delegate, builds the combined one, and stores it only if the
		// field still holds what was read. If another thread changed the field in between, it
		// retries.
		EventHandler<OperationSavedEventArgs> currentValue, newValue, oldValue;
		do
		{
			oldValue = _operationSaved;
			newValue = (EventHandler<OperationSavedEventArgs>)Delegate.Combine(oldValue, handler);
			currentValue = System.Threading.Interlocked.CompareExchange(ref _operationSaved, newValue, oldValue);
		}
		while  (currentValue != oldValue);
	}

	/// <summary>
	/// This is the same compare-exchange retry as in AddOperationSavedHandler, but with
	/// Delegate.Remove. Removing a handler that was never added leaves the list as it was.
	/// </summary>
	public void RemoveOperationSavedHandler(EventHandler<OperationSavedEventArgs> handler)
	{
		EventHandler<OperationSavedEventArgs> currentValue, newValue, oldValue;
		do
		{
			oldValue = _operationSaved;
			newValue = (EventHandler<OperationSavedEventArgs>)Delegate.Remove(oldValue, handler);
			currentValue = System.Threading.Interlocked.CompareExchange(ref _operationSaved, newValue, oldValue);
		}
		while  (currentValue != oldValue);
	}

	/// <summary>
	/// A missing date shows as "-". The time is included only when the profile enables arrival and
	/// departure times.
	/// </summary>
	private static string _formatDate(DateTime? value, Warehouse.AdvancedOperations.Business.Bookings.BookingProfile profile)
	{
		if (value == null)
		{
			return "-";
		}
		if (profile.EnableArrivalAndDepartureTimes)
		{
			return BusinessDomain.GetFormattedDateTime(value.Value);
		}
		return BusinessDomain.GetFormattedDate(value.Value);
	}

	/// <summary>
	/// Lists the bookings under the pointer (written here: the booking sheet calls it, no file holds
	/// it), a button for each with its number, guest and dates; a stay checked in or out is pending
	/// (it opens on the booking page, as the single booking's card opens it).
	/// </summary>
	public void ShowBookings(System.Collections.Generic.List<Warehouse.Data.ObjectsContainer<Warehouse.AdvancedOperations.Business.Operations.Booking, Warehouse.AdvancedOperations.Business.Operations.BookingDetail>> bookings)
	{
		// Buttons from the previous call are removed, so each call shows only the list it was
		// given.
		foreach (Widget child in tblMain.Children)
			tblMain.Remove(child);
		// The table keeps at least one row, so an empty list leaves one empty row rather than a
		// table with zero rows.
		tblMain.Resize((uint)Math.Max(1, bookings.Count), 1);
		for (int i = 0; i < bookings.Count; i++)
		{
			var booking = bookings[i].Value1;
			var detail = bookings[i].Value2;
			var button = new Button(string.Format("{0} {1}  {2} - {3}", booking.FormattedOperationNumber, booking.PartnerName,
				_formatDate(detail.Arrival, _bookingProfile), _formatDate(detail.Departure, _bookingProfile)));
			// The id and the pending flag are stored on the button, because _detailSelected
			// receives only the button and reads them back from it.
			button.Data["Id"] = booking.Id;
			button.Data["IsPending"] = detail.BookingStatus == Warehouse.Data.BookingStatus.CheckedIn || detail.BookingStatus == Warehouse.Data.BookingStatus.CheckedOut;
			button.Clicked += _detailSelected;
			tblMain.Attach(button, 0, 1, (uint)i, (uint)i + 1, AttachOptions.Fill | AttachOptions.Expand, AttachOptions.Fill, 0, 0);
			button.Show();
		}
	}

	private void _detailSelected(object sender, EventArgs e)
	{
		Hide();
		var button = (Button)sender;
		// If the operation no longer exists, OperationNotFoundException is caught and nothing
		// opens. The popup is already hidden by then.
		long operationId = Convert.ToInt64(button.Data["Id"]);
		bool isPending = Convert.ToBoolean(button.Data["IsPending"]);
		try
		{
			WbpOperationBase operationPage;
			if (isPending)
			{
				operationPage = new BookingPage(operationId);
			}
			else
			{
				operationPage = new BookingOperationPage(operationId);
			}
			// The page reports its save through _bookingSaved, which passes it on to this popup's
			// own handlers.
			operationPage.OperationSaved += _bookingSaved;
			PresentationDomain.MainForm.AddNewPage(operationPage, false);
		}
		catch (OperationNotFoundException)
		{}
	}

	private void _bookingSaved(object sender, OperationSavedEventArgs e)
	{
		((WbpOperationBase)sender).OperationSaved -= _bookingSaved;
		_operationSaved?.Invoke(sender, e);
	}
}

/*
 * Shows a booking read-only in the shared preview grid. The constructor calls LoadDocument(null)
 * so the view is built empty, and LoadOperation later fills it with a real booking. When any
 * additional detail is checked in or checked out, the partner is hidden and a separate set of
 * booking columns is bound to AdditionalDetails. Otherwise the standard partner, location, user,
 * total and grid setup runs.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

[Extension(Path = "/Warehouse/Presentation/PreviewOperation")]
internal sealed class BookingPreviewOperation : PreviewOperation<Booking, BookingSaleDetail, BookingDetail>, IAdditionalPreviewOperation
{

	public BookingPreviewOperation()
	{
		InitializeGlade();
	}

	private void InitializeGlade()
	{
		LoadDocument(null);
	}

	public override void LoadOperation(object o)
	{
		LoadDocument((Booking)o);
	}

	private void LoadDocument(Booking o)
	{
		operation = o;

		// Details have to be loaded before AdditionalDetails is read below. The null-conditional
		// covers the empty load made by the constructor.
		operation?.LoadDetails(false);

		if (o != null)
		{
			// A single detail in CheckedIn or CheckedOut is enough to pick this branch. The early
			// return skips SetPartner, SetLocation and InitializeGrid.
			if (o.AdditionalDetails.Any(x => x.BookingStatus.IsIn(BookingStatus.CheckedIn, BookingStatus.CheckedOut)))
			{
				PartnerVisible = false;
				SetUser();
				SetOperationTotalAndEditMode();
				CreateColumns();
				BindGrid(grid, operation.AdditionalDetails);
				return;
			}
		}

		SetPartner();
		SetLocation();
		SetUser();
		SetOperationTotalAndEditMode();
		InitializeGrid();
		BindGrid();
	}

	/// <summary>
	/// The empty override keeps the purchase price column out of this preview.
	/// </summary>
	protected override void InitializePurchasePriceColumn(ColumnController columnController) { }

	private void CreateColumns()
	{
		var columnController = new ColumnController();
		var cell = new CellTextDate("Arrival") { IsEditable = true };
		columnController.Add(new Column(Translator.GetString("Check in"), cell, 0.10) { MinWidth = 70 });
		cell = new CellTextDate("Departure") { IsEditable = true };
		columnController.Add(new Column(Translator.GetString("Check out"), cell, 0.10) { MinWidth = 70 });
		var textCell = new CellText("Name") { IsEditable = true };
		// The header text comes from the current booking profile. Its width weight of 1, against
		// 0.10 for the other columns, gives it most of the row.
		columnController.Add(new Column(BookingProfile.GetCurrent().LocationSingleName.ToFirstUpper(), textCell, 1));
		// The translated statuses arrive with untyped keys, so each key is cast to BookingStatus
		// to build the lookup pairs.
		var lookupCell = new CellTextLookup<BookingStatus>("Status")
			.Load(Translator.GetAllBookingStatuses(true).Select(x => new KeyValuePair<BookingStatus, string>((BookingStatus)x.Key, x.Value)));
		columnController.Add(new Column(Translator.GetString("Status"), lookupCell, 0.10) { MinWidth = 70 });

		grid.ColumnController = columnController;
	}

	public OperationType OperationType => OperationType.Booking;

}

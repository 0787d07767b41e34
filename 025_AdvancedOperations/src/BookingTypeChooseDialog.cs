/*
 * Dialog for picking a booking type from a supplied list model, titled with the location name of
 * the given booking profile. The constructor assigns both fields before calling Initialize, so
 * they are available to the overridden setup methods that read them. InitializeForm loads the
 * icons and then calls InitializeFormStrings for the title and InitializeGrid, which binds the
 * model to a grid with a single Name column.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;

sealed class BookingTypeChooseDialog : Choose<BookingTypeAvailability>
{
	readonly IManageableListModel<BookingTypeAvailability> _entities;
	readonly BookingProfile _bookingProfile;

	public BookingTypeChooseDialog(IManageableListModel<BookingTypeAvailability> entities, BookingProfile bookingProfile)
		: base(DocumentChoiceType.ShowFilter)
	{
		_entities = entities;
		_bookingProfile = bookingProfile;
		Initialize();
	}

	protected override void InitializeForm()
	{
		base.InitializeForm();

		var iconList = FormHelper.LoadImage("WarehouseBookingNewDialog.png");
		// The first loaded image serves twice: as the first window icon and as the widget shown in
		// the dialog's icon area.
		dlgChoose.IconList = new[] { iconList.Pixbuf, FormHelper.LoadImage("WarehouseBookingCopyDialog.png").Pixbuf, FormHelper.LoadImage("WarehouseBookingEditDialog.png").Pixbuf };
		algDialogIcon.Add(iconList);
		iconList.Show();

		lblGridWidth.WidthRequest = 300;

		InitializeFormStrings();
		InitializeGrid();
	}

	/// <summary>
	/// Returning null means this chooser offers no date range filter.
	/// </summary>
	protected override ReportFilterDateRange GetDateRangeFilter() => null;

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChoose.Title = string.Format(Translator.GetString("Select {0} type"), _bookingProfile.LocationSingleName.ToFirstUpper());
	}

	protected override void InitializeGrid()
	{
		base.InitializeGrid();
		// Base grid setup runs first. The supplied model then replaces the inherited entities
		// field, so the grid and the base class work on the same list.
		entities = _entities;

		grid.ColumnController = new ColumnController {
			new Warehouse.Component.ListView.Column(Translator.GetString("Name"), "Name", 0.3, "Name") {
				MinWidth = 70,
			}
		};

		grid.Model = _entities;
	}
}

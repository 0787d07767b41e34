/*
 * Lets the user pick one or more booking locations from a booking's additional details and returns
 * the matching details. ChooseBookingDetails filters the details, wraps their cached locations in
 * BookingLocation3 rows, and opens this dialog only when there is a real choice to make. The
 * dialog feeds the prepared list model straight into its grid as the entity source, showing a name
 * column and, on request, a price column. Selection mode and the window title come from the
 * constructor arguments and the booking profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class BookingLocationChooser : Choose<BookingLocation3>
{
    private readonly Warehouse.Data.Model.IManageableListModel<BookingLocation3> availableLocationes;
    private readonly Warehouse.AdvancedOperations.Business.Bookings.BookingProfile bookingProfile;
    private readonly bool allowMultipleSelect;
    private readonly bool additionalDatailShowPrice;


    public BookingLocationChooser(
        Warehouse.Data.Model.IManageableListModel<BookingLocation3> availableLocationes,
        Warehouse.AdvancedOperations.Business.Bookings.BookingProfile bookingProfile,
        bool allowMultipleSelect,
        bool additionalDatailShowPrice)
        : base(DocumentChoiceType.None)
    {
        // Assigned before Initialize() so they are already set if it reaches the overrides below,
        // which read these fields.
        this.availableLocationes = availableLocationes;
        this.bookingProfile = bookingProfile;
        this.allowMultipleSelect = allowMultipleSelect;
        this.additionalDatailShowPrice = additionalDatailShowPrice;

        Initialize();
    }

    protected override void InitializeForm()
    {
        base.InitializeForm();

        var icoBegind = FormHelper.LoadImage("WarehouseSigleIcon");

        // The first icon is also the one shown in the dialog body, so one Image instance serves
        // both the window icon list and algDialogIcon.
        dlgChoose.IconList = new[] { icoBegind.Pixbuf, FormHelper.LoadImage("WarehouseGlobeIcon").Pixbuf, FormHelper.LoadImage("WarehouseSmallIcon").Pixbuf };
        algDialogIcon.Add(icoBegind);
        icoBegind.Show();
        lblGridWidth.WidthRequest = 300;

        InitializeFormStrings();
        InitializeGrid();
    }

    protected override Warehouse.Presentation.Reporting.ReportFilterDateRange GetDateRangeFilter()
    {
        // Returns null instead of a date range, so this chooser offers no date filter.
        return null;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        // The translated label gets the profile's singular location name with its first letter
        // upper-cased as its argument.
        dlgChoose.Title = string.Format(Warehouse.Business.Translator.GetString("label_choose_entity", "$entity_name"), Warehouse.Data.Str.ToFirstUpper(bookingProfile.LocationSingleName));
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();

        // Must run before grid.Model is set below, because it is what fills entities from the
        // supplied list.
        GetEntities();

        grid.ColumnController = new ColumnController
        {
            new Column(Warehouse.Business.Translator.GetString("name", null), "name", 0.3, "name") { MinWidth = 70 }
        };

        // The price column uses the own price type and is added only when the caller asked for
        // price detail.
        if (additionalDatailShowPrice)
        {
            grid.ColumnController.Add(new Column(Warehouse.Business.Translator.GetString("price", null), new CellTextCurrency("price", Warehouse.Business.Entities.PriceType.Own), 0.3, "price") { MinWidth = 70 });
        }

        grid.Model = entities;
        grid.AllowMultipleSelect = allowMultipleSelect;
    }

    protected override void GetEntities()
    {
        // No lookup happens here: the caller's prepared model becomes the entity list as it is.
        entities = availableLocationes;
        base.GetEntities();
    }

    public static BookingDetail[] ChooseBookingDetails(Booking booking, Func<BookingDetail, bool> Condition, BookingProfile bookingProfile, bool allowMultipleSelect, bool additionalDatailShowPrice)
    {
        // Keeps only details bound to a location (LocationId > 0); a null Condition lets every
        // such detail through.
        var selectedLoc = booking.AdditionalDetails.Where(e => e.LocationId > 0 && (Condition?.Invoke(e) ?? true)).ToArray();

        // With exactly one candidate no dialog is shown and that detail is returned directly.
        if (selectedLoc.Length == 1)
        {
            return selectedLoc;
        }
        
        // Details whose location is missing from the cache are dropped here, so the dialog can
        // list fewer rows than selectedLoc holds.
        var blockedLocation =
            new Warehouse.Data.Model.BindingListModel<BookingLocation3>(
                selectedLoc
                    .Select(e => Warehouse.Business.Entities.Location.Cache.GetById(e.LocationId))
                    .Where(e => e != null)
                    .Select(e => new BookingLocation3(booking, e, additionalDatailShowPrice)),
                true);

        // Also covers an empty selectedLoc: an empty array comes back without opening the dialog.
        if (blockedLocation.Count == 0)
        {
            return new BookingDetail[] { };
        }

        IList<BookingLocation3> selectedItems = null;

        // A null profile falls back to the current booking profile.
        using (var dialog = new BookingLocationChooser(blockedLocation, bookingProfile ?? Warehouse.AdvancedOperations.Business.Bookings.BookingProfile.GetCurrent(), allowMultipleSelect, additionalDatailShowPrice))
        {
            if (dialog.Run() == ResponseType.Ok)
            {
                selectedItems = dialog.SelectedItems;
            }
        }

        // Stays null when the dialog ends with any response other than Ok, which yields an empty
        // result.
        if (selectedItems == null)
        {
            return new BookingDetail[] { };
        }
        else
        {
            // Maps the chosen rows back by location id; every detail sharing a chosen location is
            // returned, e.g. two details on location 7 both come back when row 7 is picked.
            return selectedLoc.Where(e => selectedItems.Any(a => e.LocationId == a.Id)).ToArray();
        }
    }
}

/*
 * Shows a booking stay in a popup card over a parent container and lets the user check in, check
 * out, mark a no-show, open the booking for editing or close the card. The constructor loads the
 * layout, labels the widgets and wires every button. ShowBooking must then be called to store the
 * booking and stay that all button handlers act on. Each handler hides the card first, runs the
 * matching BookingOperationPage step, commits on success and asks a BookingSheetPage parent to
 * refresh. Saves from an opened edit page are forwarded once to handlers registered through
 * AddOperationSaved.
 */
using System;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Glade;
using Gtk;

internal sealed class BookingPreviewTooltip : CustomToolTip
{
    /// <summary>
    /// Profile fetched at construction; it is passed to every check-in, check-out and no-show step
    /// and also picks the date format.
    /// </summary>
    private readonly BookingProfile _bookingProfile;
    /// <summary>
    /// Set by ShowBooking and null until then; every button handler reads these two fields.
    /// </summary>
    private Booking _booking;
    private BookingDetail _bookingDetail;
    /// <summary>
    /// Created in code rather than loaded from the layout, then placed inside algNotes.
    /// </summary>
    private WrapLabel _notesLabel;

    [Widget] private Viewport vwpBookingPreviewTooltipRoot = null;
    [Widget] private Label lblArrival = null;
    [Widget] private Label lblArrivalValue = null;
    [Widget] private Label lblDeparture = null;
    [Widget] private Label lblDepartureValue = null;
    [Widget] private Button btnCheckIn = null;
    [Widget] private Button btnCheckOut = null;
    [Widget] private Button btnNoShow = null;
    [Widget] private Label lblBookingStatus = null;
    [Widget] private Label lblBookingStatusValue = null;
    [Widget] private Label lblAdults = null;
    [Widget] private Label lblAdultsValue = null;
    [Widget] private Label lblChildren = null;
    [Widget] private Label lblChildrenValue = null;
    [Widget] private Label lblGuests = null;
    [Widget] private VBox vboGuests = null;
    [Widget] private Label lblNotes = null;
    [Widget] private Alignment algNotes = null;
    [Widget] private Button btnEdit = null;
    [Widget] private Button btnClose = null;

    /// <summary>
    /// Handlers registered through AddOperationSaved, raised from OnBookingSaved.
    /// </summary>
    private EventHandler<OperationSavedEventArgs> _operationSaved;

    public BookingPreviewTooltip(Container parent)
        : base(parent)
    {
        // Binds the [Widget] fields by name from the embedded layout, so it must run before any of
        // those fields is used below.
        ComponentHelper.LoadLocalGlade(this, "WarehouseAdvancedOperations.Advance Operations.Bookings.Controls.BookingPreviewTooltip.glade", "vwpBookingPreviewTooltipRoot");

        _bookingProfile = BookingProfile.GetCurrent();

        GtkExtensions.SetText(lblArrival, Translator.GetString("Arrival date", "Depart date"));
        GtkExtensions.SetText(lblDeparture, Translator.GetString("Depart date", "Depart date"));

        GtkExtensions.SetText(lblBookingStatus, Translator.GetString("Status"));
        GtkExtensions.SetText(lblAdults, Translator.GetString("Adults"));
        GtkExtensions.SetText(lblChildren, Translator.GetString("Children"));

        btnCheckIn.Label = Translator.GetString("Check-in");
        btnCheckIn.Clicked += CheckIn;
        btnCheckOut.Label = Translator.GetString("Check-out");
        btnCheckOut.Clicked += delegate
        {
            Hide();

            // Stops without committing when validation or the check-out step reports false.
            if (!BookingOperationPage.ValidateCheckOut(_booking, _bookingDetail, _bookingProfile)) return;
            if (!BookingOperationPage.CheckOutDetail(_bookingDetail, _bookingProfile)) return;

            // Check-in and check-out commit the stay's properties against the booking, while
            // no-show commits the whole booking.
            _bookingDetail.CommitProperties(_booking);

            RefreshParentTab();
        };
        btnNoShow.Label = Translator.GetString("No-show");
        btnNoShow.Clicked += delegate
        {
            Hide();

            if (!BookingOperationPage.MarkNoShow(_booking, _bookingDetail, _bookingProfile)) return;

            _booking.Commit();

            RefreshParentTab();
        };

        lblGuests.SetText(Translator.GetString("Guests"));

        GtkExtensions.SetText(lblNotes, Translator.GetString("Notes"));
        _notesLabel = new WrapLabel();
        _notesLabel.Show();
        algNotes.Add(_notesLabel);

        btnEdit.Label = Translator.GetString("Edit");
        btnEdit.Clicked += EditBookingClicked;
        btnClose.Label = Translator.GetString("Close");
        btnClose.Clicked += CloseTooltip;

        BorderWidth = 0;
        Add(vwpBookingPreviewTooltipRoot);
    }

    /// <summary>
    /// Fills the card with the booking's stay (written here: the booking sheet calls it, no file
    /// holds it): its dates, state, adults, children, guests and the booking's notes. Check-in is
    /// offered for a stay not yet checked in, check-out for one checked in, no-show for a booked one.
    /// </summary>
    public void ShowBooking(Booking booking, BookingDetail bookingDetail)
    {
        _booking = booking;
        _bookingDetail = bookingDetail;

        lblArrivalValue.SetText(ToFormattedArrivalAndDepartureTimes(bookingDetail.Arrival, _bookingProfile));
        lblDepartureValue.SetText(ToFormattedArrivalAndDepartureTimes(bookingDetail.Departure, _bookingProfile));
        // Array.Find returns the status pair whose key equals the stay's status as an int; when
        // none matches it yields the default pair, whose Value is null.
        lblBookingStatusValue.SetText(Array.Find(Translator.GetAllBookingStatuses(false), Find).Value);
        // A missing adult or child count shows as 0.
        lblAdultsValue.SetText((bookingDetail.Adults ?? 0).ToString());
        lblChildrenValue.SetText((bookingDetail.Children ?? 0).ToString());

        // Old guest rows are removed first, so calling ShowBooking again for another stay does not
        // stack rows.
        foreach (Widget child in vboGuests.Children)
            vboGuests.Remove(child);
        foreach (long guestId in bookingDetail.GuestsIds)
        {
            // A guest id missing from the partner cache gives a label built with a null name;
            // Xalign 0 left-aligns each row.
            var guest = new Label(Partner.Cache.GetById(guestId)?.Name) { Xalign = 0 };
            vboGuests.PackStart(guest, false, false, 0);
            guest.Show();
        }

        _notesLabel.Text = booking.Note ?? string.Empty;

        // Example: for Booked, check-in and no-show are enabled and check-out is disabled; for
        // CheckedIn only check-out is enabled; for CheckedOut all three are disabled.
        btnCheckIn.Sensitive = bookingDetail.BookingStatus != BookingStatus.CheckedIn && bookingDetail.BookingStatus != BookingStatus.CheckedOut;
        btnCheckOut.Sensitive = bookingDetail.BookingStatus == BookingStatus.CheckedIn;
        btnNoShow.Sensitive = bookingDetail.BookingStatus == BookingStatus.Booked;
    }

    public void AddOperationSaved(EventHandler<OperationSavedEventArgs> handler)
    {
        _operationSaved += handler;
    }

    public void RemoveOperationSaved(EventHandler<OperationSavedEventArgs> handler)
    {
        _operationSaved -= handler;
    }

    private void OnBookingSaved(object sender, OperationSavedEventArgs e)
    {
        ((WbpOperationBase)sender).OperationSaved -= OnBookingSaved;

        _operationSaved?.Invoke(sender, e);
    }

    private static string ToFormattedArrivalAndDepartureTimes(DateTime? dateTime, BookingProfile profile)
    {
        // A missing date shows "-"; with arrival and departure times enabled in the profile the
        // time is included, otherwise only the date.
        if (!dateTime.HasValue) return "-";
        if (profile.EnableArrivalAndDepartureTimes) return BusinessDomain.GetFormattedDateTime(dateTime.Value);

        return BusinessDomain.GetFormattedDate(dateTime.Value);
    }

    private void CheckIn(object sender, EventArgs e)
    {
        Hide();

        if (!BookingOperationPage.CheckInDetail(_booking, _bookingDetail, _bookingProfile)) return;

        _bookingDetail.CommitProperties(_booking);

        RefreshParentTab();
    }

    private void RefreshParentTab()
    {
        // A parent of any other type gets no refresh.
        if (parent is BookingSheetPage page) page.ScheduleRefresh();
    }

    private void EditBookingClicked(object sender, EventArgs e)
    {
        Hide();

        // When the booking cannot be found, OperationNotFoundException is swallowed and no page
        // opens.
        try
        {
            // Stays already checked in or out open in BookingPage, and any other stay, or no stay
            // at all, opens in BookingOperationPage; both are opened by booking id.
            WbpOperationBase page = _bookingDetail != null && _bookingDetail.BookingStatus.IsIn(
                                        BookingStatus.CheckedIn, BookingStatus.CheckedOut)
                                        ? (WbpOperationBase)new BookingPage(_booking.Id)
                                        : new BookingOperationPage(_booking.Id);
            page.OperationSaved += OnBookingSaved;

            PresentationDomain.MainForm.AddNewPage(page);
        }
        catch (OperationNotFoundException)
        {
        }
    }

    private void CloseTooltip(object sender, EventArgs e)
    {
        Hide();
    }

    private bool Find(System.Collections.Generic.KeyValuePair<int, string> pair)
    {
        // Predicate for Array.Find in ShowBooking; it compares each pair's key with the current
        // stay's status.
        return pair.Key == (int)_bookingDetail.BookingStatus;
    }
}

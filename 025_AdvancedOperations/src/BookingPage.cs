/*
 * Runs the booking document page. The header fields for arrival, departure, stay length and number
 * of locations feed operation.AdjustBookingDetails. The grid shows one row per booked location,
 * taken from AdditionalDetails, and its columns edit each row's dates, times, location type,
 * location and status. Every change to the booking goes through RunInTransaction, which snapshots
 * the operation and turns a ReadOnlyOperationException into a message and a false result.
 * UpdateDateControls applies a header change and then rewrites the header from the operation; the
 * datesUpdating flag keeps the Changed events it raises from running it again. Saving validates
 * the booking, checks the license and commits, then either closes the page in edit mode or starts
 * a new booking.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gdk;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Key = Gdk.Key;

/// <summary>
/// The grid is bound to operation.AdditionalDetails, the booked locations, rather than to Details.
/// Details carries the sale fields (SaleId, SaleDate, sale users), which LoadOperationDetails
/// copies.
/// </summary>
internal sealed class BookingPage : WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail> {
    /// <summary>
    /// Filled from the glade panel loaded in InitializeForm through the Widget attribute; they stay
    /// null until LoadLocalGlade has run.
    /// </summary>
    [Widget] private Alignment algPanel;
    [Widget] private Label lblStayDuration;
    [Widget] private Label lblArrival;
    [Widget] private Entry txtArrivalDate;
    [Widget] private Button btnArrivalDate;
    [Widget] private Entry txtArrivalTime;
    [Widget] private Label lblDeparture;
    [Widget] private Entry txtDepartureDate;
    [Widget] private Button btnDepartureDate;
    [Widget] private Entry txtDepartureTime;
    [Widget] private Label lblStay;
    [Widget] private ComboBoxEntry cbeStay;
    [Widget] private Label lblStayMeasUnit;
    [Widget] private Label lblLocations;
    [Widget] private ComboBoxEntry cbeLocations;

    /// <summary>
    /// Created in code and packed into vbxAdditionalButtons. UpdateButtonsSensitivity sets whether
    /// each can be clicked, from the rows' booking statuses.
    /// </summary>
    private PictureButton btnAccept;
    private PictureButton btnCancel;
    /// <summary>
    /// Read by almost every step (billing interval, time support, location names and types), so
    /// both constructors load it before InitializeForm.
    /// </summary>
    private BookingProfile bookingProfile;
    /// <summary>
    /// Re-entrancy guard for UpdateDateControls. While it is true, the Changed handlers that fire
    /// as the header texts are rewritten return at once.
    /// </summary>
    private bool datesUpdating;

    /// <summary>
    /// clmArrivalTime and clmDepartureTime stay null when the profile has arrival and departure
    /// times turned off.
    /// </summary>
    private Column clmArrival;
    private Column clmArrivalTime;
    private Column clmDeparture;
    private Column clmDepartureTime;
    private Column clmLocationType;
    /// <summary>
    /// Cached list of location types, valid only for the arrival and departure stored next to it.
    /// SetLocation resets it to null.
    /// </summary>
    private IManageableListModel<BookingTypeAvailability> locationTypesModel;
    private DateTime? locationTypesModelArrival;
    private DateTime? locationTypesModelDeparture;
    private Column clmLocation;
    /// <summary>
    /// Cached list of locations, keyed the same way. SetLocationType and SetLocation reset it to
    /// null.
    /// </summary>
    private IManageableListModel<BookingLocation3> locationsModel;
    private DateTime? locationsModelArrival;
    private DateTime? locationsModelDeparture;
    private Column clmStatus;

    /// <summary>
    /// New booking for the partner with id 1. The cursor starts on the arrival time column when
    /// that column exists, and on the arrival date column otherwise. This relies on InitializeGrid
    /// having already run through ReInitializeForm.
    /// </summary>
    public BookingPage() : this(null) {
        SetPartner(Partner.Cache.GetById(1L));
        cursorAtColumn = (clmArrivalTime ?? clmArrival).Index;
    }

    public BookingPage(long? operationId) {
        // Must come before InitializeForm, which reads the profile's billing interval, time
        // settings and location names.
        bookingProfile = BookingProfile.GetCurrent();
        InitializeForm(operationId);
    }

    public override string PageDescription
        => "Fills in the document with the details of the bookings.";

    public override string HelpFile => "aew";

    public override string PageTitle {
        // The title is worked out once and cached in pageTitle: "Cancellation" for a correction,
        // "Modifying Booking <number>" in edit mode, otherwise the arrivals title.
        get {
            if (pageTitle == null)
                if (operation?.State == OperationState.Correction)
                    pageTitle = Translator.GetString("Cancellation");
                else if (editMode && operation != null)
                    pageTitle = string.Format("Modifying {0} {1}",
                        Translator.GetString("Booking"), operation.FormattedOperationNumber);
                else
                    pageTitle = Translator.GetString("Bookings arrival");

            return pageTitle;
        }
    }

    /// <summary>
    /// Order matters here. The glade panel must be loaded before its widgets are labelled. Handlers
    /// are attached before ReInitializeForm sets the header texts, so those assignments already run
    /// the Changed handlers and adjust the booking.
    /// </summary>
    private void InitializeForm(long? operationId) {
        var image = FormHelper.LoadLocalImage("AdvancedOperations.Data.booking today.png");
        evbIcon.Add(image);
        image.Show();

        ComponentHelper.LoadLocalGlade(this, "aew", "algPanel");
        algTopAddonPanel.Add(algPanel);
        algTopAddonPanel.Show();

        lblStayDuration.SetText(Translator.GetString("Booking duration:"));
        lblArrival.SetText(Translator.GetString("Arrival:"));
        lblDeparture.SetText(Translator.GetString("Departure:"));
        lblStay.SetText(Translator.GetString("Stay:"));
        // The stay unit follows the billing interval: days for daily billing, hours for anything
        // else.
        lblStayMeasUnit.SetText(bookingProfile.BillingInterval == BillingInterval.Daily
            ? Translator.GetString("days")
            : Translator.GetString("hours"));
        lblLocations.SetText(string.Format(Translator.GetString("{0} number:", "Locations count entry title"),
            bookingProfile.LocationPluralName.ToFirstUpper()));

        // The button opens a date chooser; ArrivalDateSelected then moves focus on to the
        // departure date.
        ChooseFieldHelper.AttachHandlers(txtArrivalDate, btnArrivalDate, DataField.Date, ArrivalDateSelected,
            null);
        txtArrivalDate.KeyPressEvent += txtArrivalDate_KeyPressEvent;
        txtArrivalDate.Focused += txtArrivalDate_Focused;
        txtArrivalDate.ButtonPressEvent += txtArrivalDate_ButtonPressEvent;
        txtArrivalDate.Changed += txtArrivalDate_Changed;

        // The time entries are shown only when the profile enables times. While hidden,
        // getArrivalTime and getDepartureTime return null, so no time reaches
        // AdjustBookingDetails.
        if (bookingProfile.EnableArrivalAndDepartureTimes) {
            txtArrivalTime.Visible = true;
            // Arrival time edits go through UpdateDateControls with ApplyArrivalTime, like every
            // other header field.
            txtArrivalTime.Changed += (sender, args) => UpdateDateControls(sender, ApplyArrivalTime);
        } else {
            txtArrivalTime.Visible = false;
        }

        ChooseFieldHelper.AttachHandlers(txtDepartureDate, btnDepartureDate, DataField.Date,
            DepartureDateSelected, null);
        txtDepartureDate.KeyPressEvent += txtDepartureDate_KeyPressEvent;
        txtDepartureDate.Focused += txtDepartureDate_Focused;
        txtDepartureDate.ButtonPressEvent += txtDepartureDate_ButtonPressEvent;
        txtDepartureDate.Changed += txtDepartureDate_Changed;

        if (bookingProfile.EnableArrivalAndDepartureTimes) {
            txtDepartureTime.Visible = true;
            txtDepartureTime.Changed += txtDepartureTime_Changed;
        } else {
            txtDepartureTime.Visible = false;
        }

        // Preset stay lengths 1 to 10. The entry still takes free text, which ApplyStayDuration
        // parses and rejects unless it is a positive integer.
        var stayDurationSource = new List<KeyValuePair<int, string>>();
        for (var i = 1; i <= 10; i++)
            stayDurationSource.Add(new KeyValuePair<int, string>(i, i.ToString(CultureInfo.InvariantCulture)));

        cbeStay.Load(stayDurationSource, "Key", "Value", true);
        cbeStay.Entry.Changed += cbeStay_Changed;

        // Preset location counts 1 to 5. The entry also takes any typed integer.
        var bookedLocationCountSource = new List<KeyValuePair<int, string>>();
        for (var i = 1; i <= 5; i++)
            bookedLocationCountSource.Add(new KeyValuePair<int, string>(i, i.ToString(CultureInfo.InvariantCulture)));

        cbeLocations.Load(bookedLocationCountSource, "Key", "Value", true);
        cbeLocations.Entry.Changed += cbeLocations_Changed;

        UserVisible = true;

        // The tax check box and tax value are taken out of the totals table; SetOperationTotal
        // also hides the amount and total labels.
        tblTotal.Remove(chkTax);
        tblTotal.Remove(lblTaxValue);

        btnAccept = new PictureButton(Translator.GetString("Accept"));
        btnAccept.Clicked += btnAccept_Clicked;
        vbxAdditionalButtons.PackStart(btnAccept, false, true, 0);

        btnCancel = new PictureButton(Translator.GetString("Cancel booking"));
        btnCancel.Clicked += btnCancel_Clicked;
        vbxAdditionalButtons.PackStart(btnCancel, false, true, 0);

        algAdditionalButtons.ShowAll();

        // Runs after every handler is attached. When it sets cbeLocations to "1" or to the row
        // count, cbeLocations_Changed fires and AdjustBookingDetails runs with that count.
        ReInitializeForm(operationId);

        CheckTrialLicense();
    }

    /// <summary>
    /// Returns null while the time entry is hidden. Typed text is used if it gives a positive time
    /// or the entry is empty. Otherwise the profile default is used, under the same test, and null
    /// results if the default fails too. Example: text that yields zero minutes, with a default of
    /// 14:00, gives 14:00.
    /// </summary>
    private TimeSpan? getArrivalTime() {
        if (!txtArrivalTime.Visible) return null;

        var arrivalTime = BusinessDomain.GetTimeValue(txtArrivalTime.Text);
        if (arrivalTime.TotalMinutes > 0 || txtArrivalTime.Text == string.Empty) return arrivalTime;

        arrivalTime = BusinessDomain.GetTimeValue(bookingProfile.DefaultArrivalTime);
        return arrivalTime.TotalMinutes > 0 || bookingProfile.DefaultArrivalTime == string.Empty
            ? arrivalTime
            : (TimeSpan?)null;
    }

    /// <summary>
    /// Same rules as getArrivalTime, using the departure entry and the profile's default departure
    /// time.
    /// </summary>
    private TimeSpan? getDepartureTime() {
        if (!txtDepartureTime.Visible) return null;

        var departureTime = BusinessDomain.GetTimeValue(txtDepartureTime.Text);
        if (departureTime.TotalMinutes > 0 || txtDepartureTime.Text == string.Empty) return departureTime;

        departureTime = BusinessDomain.GetTimeValue(bookingProfile.DefaultDepartureTime);
        return departureTime.TotalMinutes > 0 || bookingProfile.DefaultDepartureTime == string.Empty
            ? departureTime
            : (TimeSpan?)null;
    }

    /// <summary>
    /// Loads the booking by id, or creates a new one for the logged-in user; an unknown id throws
    /// OperationNotFoundException. The grid is built and bound only after operation is set, because
    /// both read operation.AdditionalDetails.
    /// </summary>
    protected override void ReInitializeForm(long? operationId) {
        base.ReInitializeForm(operationId);

        if (operationId != null) {
            operation = Booking.GetById((long)operationId);
            if (operation == null) throw new OperationNotFoundException();

            SetUserName(operation.UserId);
            SetNote(null);

            // With no sender and no action, this only copies the booking's dates and stay length
            // into the header.
            UpdateDateControls(null, null);

            // Setting the count fires cbeLocations_Changed, which calls AdjustBookingDetails with
            // the count the booking already has.
            cbeLocations.Entry.Text = operation.AdditionalDetails.Count.ToString();
            SetOperationTotalAndEditMode();
        } else {
            operation = new Booking {
                LoggedInUserId = BusinessDomain.LoggedInUser.Id
            };

            SetUser(BusinessDomain.LoggedInUser);
            SetNote(null);

            UpdateDateControls(null, null);

            // Fires cbeLocations_Changed, so AdjustBookingDetails sizes the new booking to one
            // location.
            cbeLocations.Entry.Text = "1";
            SetOperationTotalAndNewMode();
        }

        InitializeGrid();
        BindGrid();
        LoadGridsAndPanelsState();
    }

    /// <summary>
    /// Fills the current booking from another operation: locations, the partner with id 1, the
    /// source user, the Arrival and Departure properties, details and secondary details. It then
    /// recomputes totals and refreshes the header, the location count and the statistics.
    /// </summary>
    public override void LoadOperation(Operation sourceOperation) {
        operation.LocationId = sourceOperation.LocationId;
        operation.Location = sourceOperation.Location;
        operation.Location2 = sourceOperation.Location2;
        operation.ChildLocationId = sourceOperation.ChildLocationId;
        operation.ChildLocation = sourceOperation.ChildLocation;
        operation.ChildLocation2 = sourceOperation.ChildLocation2;

        SetPartner(Partner.Cache.GetById(1L));
        SetUser(User.Cache.GetById(sourceOperation.UserId));
        SetNote(null);

        operation.Arrival = sourceOperation.GetDateTimePropertyValue("Arrival");
        operation.Departure = sourceOperation.GetDateTimePropertyValue("Departure");

        LoadOperationDetails(sourceOperation);
        LoadSecondaryOperationDetails(sourceOperation);

        SetOperationTotalAndNewMode();
        UpdateOperationTotal();

        // Refreshes the header only after Arrival, Departure and the details are in place, so the
        // fields show the copied values.
        UpdateDateControls(null, null);

        cbeLocations.Entry.Text = operation.AdditionalDetails.Count.ToString();

        InitializeStatistics();
        UpdateStatistics();
    }

    /// <summary>
    /// Hands the booking's guests over to the new partner before base.SetPartner replaces partner,
    /// while partner still holds the old one. Only rows with no guests, or with the old partner as
    /// sole guest, change. Example: guests [5] with old partner 5 and new partner 7 become [7];
    /// guests [5, 9] stay as they are. A null partner, or one whose id is not positive, changes no
    /// row.
    /// </summary>
    public override void SetPartner(Partner newPartner) {
        if (newPartner?.Id > 0)
            foreach (var item in operation.AdditionalDetails) {
                var guestIds = item.GuestsIds;
                if (guestIds.Length == 0 || guestIds.Length == 1 && guestIds[0] == partner?.Id)
                    item.GuestsIds = new[] { newPartner.Id };
            }

        base.SetPartner(newPartner);
    }

    /// <summary>
    /// Relies on the base call having filled operation.Details in the same order and count as the
    /// source, since rows are paired by index.
    /// </summary>
    protected override void LoadOperationDetails(Operation sourceOperation) {
        base.LoadOperationDetails(sourceOperation);

        var bookingOperation = (Booking)sourceOperation;
        for (var detailIndex = 0; detailIndex < bookingOperation.Details.Count; detailIndex++) {
            var document = bookingOperation.Details[detailIndex];
            var warehouseDocument = operation.Details[detailIndex];

            warehouseDocument.Properties = document.Properties;
            warehouseDocument.SaleId = document.SaleId;
            warehouseDocument.SaleDate = document.SaleDate;
            warehouseDocument.LocationId = document.LocationId;
            warehouseDocument.LocationName = document.LocationName;
            warehouseDocument.SaleUserId = document.SaleUserId;
            warehouseDocument.SaleLoggedInUserId = document.SaleLoggedInUserId;
        }
    }

    /// <summary>
    /// Copies each location row's properties and location, and marks it blocking. It then rebuilds
    /// the links between rows in the copy: each source link to an object becomes an index, and that
    /// index picks the matching object in the copy. Example: if source detail 2 links to
    /// source.AdditionalDetails[1], copy detail 2 links to operation.AdditionalDetails[1].
    /// </summary>
    protected override void LoadSecondaryOperationDetails(Operation sourceOperation) {
        base.LoadSecondaryOperationDetails(sourceOperation);

        var bookingOperation = (Booking)sourceOperation;
        var sourceAdditionalIndexes = new int?[bookingOperation.Details.Count];
        var sourceDetailIndexes = new int?[bookingOperation.Details.Count];

        for (var sourceDetailIndex = 0;
             sourceDetailIndex < bookingOperation.AdditionalDetails.Count;
             sourceDetailIndex++) {
            var document = bookingOperation.AdditionalDetails[sourceDetailIndex];
            var warehouseDocument = operation.AdditionalDetails[sourceDetailIndex];

            warehouseDocument.Properties = document.Properties;
            warehouseDocument.LocationId = document.LocationId;
            warehouseDocument.LocationName = document.LocationName;
            warehouseDocument.MakeBlocking();
        }

        // First pass records, for each sale detail, the index of its linked location row and of
        // its linked sale detail in the source.
        for (var detailIndex = 0; detailIndex < bookingOperation.Details.Count; detailIndex++) {
            var document = bookingOperation.Details[detailIndex];
            if (document.SourceDetail != null)
                sourceAdditionalIndexes[detailIndex] = bookingOperation.AdditionalDetails.IndexOf(document.SourceDetail);
            if (document.SourceSaleDetail != null)
                sourceDetailIndexes[detailIndex] = bookingOperation.Details.IndexOf(document.SourceSaleDetail);
        }

        for (var detailIndex = 0; detailIndex < bookingOperation.Details.Count; detailIndex++) {
            var warehouseDocument = operation.Details[detailIndex];

            // When the source held no object link, the copy falls back to finding the location row
            // whose DetailId equals the stored SourceDetailId.
            if (sourceAdditionalIndexes[detailIndex] != null)
                warehouseDocument.SourceDetail =
                    operation.AdditionalDetails[(int)sourceAdditionalIndexes[detailIndex]];
            else if (warehouseDocument.SourceDetailId != null)
                warehouseDocument.SourceDetail = operation.AdditionalDetails
                    .FirstOrDefault(additional => additional.DetailId == warehouseDocument.SourceDetailId);

            if (sourceDetailIndexes[detailIndex] != null)
                warehouseDocument.SourceSaleDetail =
                    operation.Details[(int)sourceDetailIndexes[detailIndex]];
        }
    }

    protected override void SetOperationTotalAndEditMode() {
        // The Accept and Cancel booking buttons depend on the loaded rows, so they are refreshed
        // after each mode change.
        base.SetOperationTotalAndEditMode();
        UpdateButtonsSensitivity();
    }

    protected override void SetOperationTotalAndNewMode() {
        base.SetOperationTotalAndNewMode();
        UpdateButtonsSensitivity();
    }

    protected override void InitializeFormStrings() {
        base.InitializeFormStrings();

        // The totals labels are renamed to the advance payment and the amount still to collect.
        lblAmount.SetText(Translator.GetString("Paying off in advance:"));
        lblTotal.SetText(Translator.GetString("To be collected:"));
        SecondGridDescription = Translator.GetString("Managing of other operational units");
    }

    protected override void InitializeStatistics() {
        // Statistics appear only when the app configuration asks for them, in a footer on the
        // arrival column.
        if (!BusinessDomain.AppConfiguration.ShowOperationStatistics) return;

        grid.FooterVisible = true;
        clmArrival.FooterCell = new CellTextFooter();
    }

    protected override void UpdateStatistics() {
        if (!BusinessDomain.AppConfiguration.ShowOperationStatistics) return;

        // Counts rows that have an item. Example: three rows, one of them with ItemId 0, show "2".
        clmArrival.FooterText =
            operation.AdditionalDetails.Count(detail => detail.ItemId > 0)
                .ToString(CultureInfo.InvariantCulture);

        grid.QueueDraw();
    }

    /// <summary>
    /// The stays' columns, in place of the item columns: arrival and departure (with their times
    /// where the profile keeps them), the location type, the location and the state. Each
    /// evaluates what is typed and, on a double click, lets the user choose.
    /// </summary>
    protected override void InitializeGrid() {
        // Builds one editable column with width factor 0.1 and a minimum width of 70, and wires
        // its handlers. The key and edit-end handlers are optional; the status column passes null
        // for both.
        Column Add(ColumnController columns, string title, Cell cell, CellButtonPressEventHandler pressed, CellKeyPressEventHandler keyPressed, EventHandler<CellEditEndEventArgs> editEnd) {
            var column = new Column(title, cell, 0.1) { MinWidth = 70 };
            column.ButtonPressEvent += pressed;
            if (keyPressed != null) column.KeyPressEvent += keyPressed;
            if (editEnd != null) column.CellEditEnd += editEnd;
            columns.Add(column);
            return column;
        }

        var controller = new ColumnController();
        clmArrival = Add(controller, Translator.GetString("Arrival"), new CellTextDate("ArrivalDate") { IsEditable = true }, OnArrivalCellButtonPressed, OnArrivalCellKeyPressed, OnArrivalCellEditEnd);
        if (bookingProfile.EnableArrivalAndDepartureTimes)
            clmArrivalTime = Add(controller, Translator.GetString("Arrival time"), new CellTextDateTime("ArrivalTime") { IsEditable = true }, OnArrivalTimeCellButtonPressed, OnArrivalTimeCellKeyPressed, OnArrivalTimeCellEditEnd);
        clmDeparture = Add(controller, Translator.GetString("Departure"), new CellTextDate("DepartureDate") { IsEditable = true }, OnDepartureCellButtonPressed, OnDepartureCellKeyPressed, OnDepartureCellEditEnd);
        if (bookingProfile.EnableArrivalAndDepartureTimes)
            clmDepartureTime = Add(controller, Translator.GetString("Departure time"), new CellTextDateTime("DepartureTime") { IsEditable = true }, OnDepartureTimeCellButtonPressed, OnDepartureTimeCellKeyPressed, OnDepartureTimeCellEditEnd);
        clmLocationType = Add(controller, bookingProfile.LocationTypeSingleName, new CellText("LocationTypeName") { IsEditable = true }, OnLocationTypeCellButtonPressed, OnLocationTypeCellKeyPressed, OnLocationTypeCellEditEnd);
        clmLocation = Add(controller, bookingProfile.LocationSingleName.ToFirstUpper(), new CellText("LocationName") { IsEditable = true }, OnLocationCellButtonPressed, OnLocationCellKeyPressed, OnLocationCellEditEnd);
        // The lookup maps the translated status list, keyed by int, onto BookingStatus values.
        clmStatus = Add(controller, Translator.GetString("Status"), new CellTextLookup<BookingStatus>("BookingStatus")
            .Load(Translator.GetAllBookingStatuses(false).Select(s => new KeyValuePair<BookingStatus, string>((BookingStatus)s.Key, s.Value))), OnStatusCellButtonPressed, null, null);
        grid.ColumnController = controller;
    }

    protected override void BindGrid() {
        // Binds the grid to the location rows. Moving past the last row calls AddGridRow, which
        // raises the location count instead of adding a blank row.
        base.BindGrid(grid, operation.AdditionalDetails);
        GridNavigator.RowCreator = AddGridRow;

        InitializeStatistics();
        UpdateStatistics();

        FocusFirstEntry();
    }

    /// <summary>
    /// Removes the edited location row through RemoveLocationDetail inside a transaction. It then
    /// lowers the location count text, which fires cbeLocations_Changed with the new count.
    /// Example: with three rows, deleting row 2 (the last) moves focus to row 1 and sets the count
    /// from "3" to "2".
    /// </summary>
    protected override void DeleteGridRow(bool editField, bool considerActiveDocuments = true) {
        if (!grid.EditedCell.IsValid) return;

        var selectedRow = grid.EditedCell.Row;
        var selectedDetail = operation.AdditionalDetails[selectedRow];

        if (considerActiveDocuments && !CheckCorrectionsPossible(new OperationDetail[] { selectedDetail })) return;

        // The only remaining row is never deleted; the editor just moves left.
        if (operation.AdditionalDetails.Count <= 1) {
            GridNavigator.EditPrev(0, 0, Key.Left);
            return;
        }

        var focusedRow = selectedRow == operation.AdditionalDetails.Count - 1 ? selectedRow - 1 : selectedRow;
        if (!RunInTransaction(() => operation.RemoveLocationDetail(bookingProfile, selectedRow))) return;

        if (int.TryParse(cbeLocations.Entry.Text, out var locationCount))
            cbeLocations.Entry.Text = (locationCount - 1).ToString();

        if (editField)
            EditGridField(focusedRow, grid.EditedCell.Column);
        else
            GridNavigator.EditPrev(0, focusedRow, Key.Left);
    }

    public override void OnPageAdding() {
        // The page opens only if the user has access to the resolved restriction key; otherwise
        // WorkPageAddException stops it.
        if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291004389)))
            throw new WorkPageAddException(Translator.GetString("You are not authorized to book a stay."));

        OnPageAddingFinish();
    }

    protected override void DateFocusNext() {
        FocusArrivalDate(true);
    }

    /// <summary>
    /// A date entry that cannot be edited is skipped in the direction of travel, so focus never
    /// stops on it.
    /// </summary>
    private void FocusArrivalDate(bool forward) {
        if (!txtArrivalDate.Sensitive) {
            if (forward)
                ArrivalDateFocusNext();
            else
                ArrivalDateFocusPrev();
        } else {
            EditFormField(FormFields.Date);
            txtArrivalDate.GrabFocus();
        }
    }

    /// <summary>
    /// ConnectBefore makes this run before GTK's own focus handling, so the form records the
    /// arrival date as the field being edited.
    /// </summary>
    [GLib.ConnectBefore]
    private void txtArrivalDate_Focused(object sender, FocusedArgs args) {
        EditFormField(FormFields.Date);
    }

    [GLib.ConnectBefore]
    private void txtArrivalDate_ButtonPressEvent(object sender, ButtonPressEventArgs args) {
        // Only a single press counts; double and triple clicks arrive with other event types.
        if (args.Event.Type == EventType.ButtonPress) txtArrivalDate_Focused(null, null);
    }

    /// <summary>
    /// Shift-Tab and Up move back. Tab and Enter move on if the entry has text, and open the date
    /// chooser through the button if it is empty. RetVal = true stops GTK from moving focus on its
    /// own.
    /// </summary>
    [GLib.ConnectBefore]
    private void txtArrivalDate_KeyPressEvent(object sender, KeyPressEventArgs args) {
        var key = args.Event.Key;
        switch (key) {
            case Key.ISO_Left_Tab:
            case Key.Up:
            case Key.KP_Up:
                args.RetVal = true;
                ArrivalDateFocusPrev();
                break;
            case Key.Tab:
            case Key.Return:
            case Key.KP_Enter:
                args.RetVal = true;
                if (txtArrivalDate.Text.Length > 0)
                    ArrivalDateFocusNext();
                else
                    btnArrivalDate.Click();
                break;
        }
    }

    private void ArrivalDateFocusPrev() {
        // Going back from arrival hands control to the base page's date navigation.
        DateFocus(false);
    }

    private void ArrivalDateFocusNext() {
        FocusDepartureDate(true);
    }

    /// <summary>
    /// Mirrors FocusArrivalDate, marking DateEnd as the field being edited.
    /// </summary>
    private void FocusDepartureDate(bool forward) {
        if (!txtDepartureDate.Sensitive) {
            if (forward)
                DepartureDateFocusNext();
            else
                DepartureDateFocusPrev();
        } else {
            EditFormField(FormFields.DateEnd);
            txtDepartureDate.GrabFocus();
        }
    }

    [GLib.ConnectBefore]
    private void txtDepartureDate_Focused(object sender, FocusedArgs args) {
        EditFormField(FormFields.DateEnd);
    }

    [GLib.ConnectBefore]
    private void txtDepartureDate_ButtonPressEvent(object sender, ButtonPressEventArgs args) {
        if (args.Event.Type == EventType.ButtonPress) txtDepartureDate_Focused(null, null);
    }

    [GLib.ConnectBefore]
    private void txtDepartureDate_KeyPressEvent(object sender, KeyPressEventArgs args) {
        var key = args.Event.Key;
        switch (key) {
            case Key.ISO_Left_Tab:
            case Key.Up:
            case Key.KP_Up:
                args.RetVal = true;
                DepartureDateFocusPrev();
                break;
            case Key.Tab:
            case Key.Return:
            case Key.KP_Enter:
                args.RetVal = true;
                if (txtDepartureDate.Text.Length > 0)
                    DepartureDateFocusNext();
                else
                    btnDepartureDate.Click();
                break;
        }
    }

    private void DepartureDateFocusPrev() {
        FocusArrivalDate(false);
    }

    private void DepartureDateFocusNext() {
        // Moving on from the departure date enters the grid at the first row's arrival date.
        EditGridField(0, clmArrival.Index);
    }

    /// <summary>
    /// Runs the given apply action and then rewrites the header from the booking. The field that
    /// raised the change keeps its text unless the action returned false; then it is reset to the
    /// booking's value. With no sender every field is rewritten. If the action throws, the finally
    /// block still clears datesUpdating.
    /// </summary>
    private void UpdateDateControls(object sender, Func<bool> updatedAction) {
        if (datesUpdating) return;

        try {
            // The text assignments below fire the entries' Changed handlers. Those calls return at
            // once because this flag is set.
            datesUpdating = true;

            // Null when no action is given, so only the field-versus-sender test decides which
            // texts are rewritten.
            var formSaveRequired = updatedAction?.Invoke();

            txtArrivalDate.Sensitive = true;
            txtArrivalTime.Sensitive = true;
            if (operation.Arrival != null) {
                if (txtArrivalDate != sender || formSaveRequired == false)
                    txtArrivalDate.Text = BusinessDomain.GetFormattedDate((DateTime)operation.Arrival);

                if (txtArrivalTime != sender || formSaveRequired == false)
                    txtArrivalTime.Text = BusinessDomain.GetFormattedTime((DateTime)operation.Arrival);

            } else if (txtArrivalDate != sender && txtArrivalTime != sender || formSaveRequired == false) {

                // The booking has no arrival of its own, so the earliest row arrival is shown.
                // Because the entry then holds text while operation.Arrival is null, it becomes
                // insensitive; it stays editable only when no row has an arrival.
                var bookedLocationsArrival = operation.AdditionalDetails.Count(d => d.Arrival.HasValue) > 0
                    ? operation.AdditionalDetails.Where(d => d.Arrival.HasValue).Min(d => (DateTime)d.Arrival)
                    : default(DateTime?);

                var date = bookedLocationsArrival;
                txtArrivalDate.Text = date != null ? BusinessDomain.GetFormattedDate((DateTime)date) : string.Empty;
                txtArrivalDate.Sensitive = operation.Arrival != null || string.IsNullOrWhiteSpace(txtArrivalDate.Text);

                txtArrivalTime.Text = date != null ? BusinessDomain.GetFormattedTime((DateTime)date) : string.Empty;
                txtArrivalTime.Sensitive = operation.Arrival != null || string.IsNullOrWhiteSpace(txtArrivalTime.Text);
            }

            txtDepartureDate.Sensitive = true;
            txtDepartureTime.Sensitive = true;
            if (operation.Departure != null) {
                if (txtDepartureDate != sender || formSaveRequired == false)
                    txtDepartureDate.Text = BusinessDomain.GetFormattedDate((DateTime)operation.Departure);

                if (txtDepartureTime != sender || formSaveRequired == false)
                    txtDepartureTime.Text = BusinessDomain.GetFormattedTime((DateTime)operation.Departure);

            } else if (txtDepartureDate != sender && txtDepartureTime != sender || formSaveRequired == false) {

                // Same as for arrival, but shows the latest row departure.
                var bookedLocationsDeparture = operation.AdditionalDetails.Count(d => d.Departure.HasValue) > 0
                    ? operation.AdditionalDetails.Where(d => d.Departure.HasValue).Max(d => (DateTime)d.Departure)
                    : default(DateTime?);

                var date = bookedLocationsDeparture;
                txtDepartureDate.Text = date != null ? BusinessDomain.GetFormattedDate((DateTime)date) : string.Empty;
                txtDepartureDate.Sensitive =
                    operation.Departure != null || string.IsNullOrWhiteSpace(txtDepartureDate.Text);

                txtDepartureTime.Text = date != null ? BusinessDomain.GetFormattedTime((DateTime)date) : string.Empty;
                txtDepartureTime.Sensitive =
                    operation.Departure != null || string.IsNullOrWhiteSpace(txtDepartureTime.Text);
            }

            // Stay length. Daily billing counts calendar days and ignores the time of day; hourly
            // billing truncates the total hours. Example: from 14:00 on one day to 10:00 two days
            // later gives 2 days, or 44 hours hourly. If either date is missing it shows 1. Any
            // other interval throws.
            int? duration;
            if (operation.Departure != null && operation.Arrival != null) {
                switch (bookingProfile.BillingInterval) {
                    case BillingInterval.Daily:
                        duration = ((DateTime)operation.Departure).Date.Subtract(((DateTime)operation.Arrival).Date)
                            .Days;
                        break;
                    case BillingInterval.Hourly:
                        duration = (int)((DateTime)operation.Departure).Subtract((DateTime)operation.Arrival)
                            .TotalHours;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("BillingInterval");
                }
            } else
                duration = 1;

            // The stay box is rewritten unless it raised the change and its action succeeded. The
            // Changed event this fires is absorbed by datesUpdating.
            if (duration != null && (cbeStay.Entry != sender || formSaveRequired == false))
                cbeStay.Entry.Text = ((int)duration).ToString(CultureInfo.InvariantCulture);
        } finally {
            datesUpdating = false;
        }
    }

    /// <summary>
    /// DateTime.MinValue stands for text that did not parse as a date; it is rejected before
    /// anything changes.
    /// </summary>
    private bool ArrivalDateEvaluate(CellPosition cell, string value) {
        var arrivalDate = BusinessDomain.GetDateValue(value);
        if (arrivalDate == DateTime.MinValue) return false;

        SetArrivalDate(cell, arrivalDate);
        return true;
    }

    /// <summary>
    /// Sets one row's arrival inside a transaction. It then lets UpdateDateControls run
    /// AdjustBookingProperties and refresh the header, and adjusts the row's sale details. For new
    /// bookings it reapplies price rules when the date really changed, passing the old date
    /// (MinValue if there was none). If the transaction fails, the header is re-read from the
    /// booking.
    /// </summary>
    private void SetArrivalDate(CellPosition cell, DateTime arrivalDate) {
        if (!RunInTransaction(() => {
                var additionalDetail = operation.AdditionalDetails[cell.Row];

                var arrivalDateChanged = additionalDetail.ArrivalDate == null ||
                                         additionalDetail.ArrivalDate != arrivalDate;

                var currentDetailArrivalDate = additionalDetail.ArrivalDate ?? DateTime.MinValue;

                additionalDetail.ArrivalDate = arrivalDate;

                // AdjustBookingProperties runs only through this callback, so it is skipped if a
                // header update is already in progress.
                UpdateDateControls(null, () => {
                    operation.AdjustBookingProperties();
                    return true;
                });

                operation.AdjustSaleDetails(bookingProfile, additionalDetail);

                if (!editMode && arrivalDateChanged)
                    operation.ReapplyPriceRulesOnDateChanged(additionalDetail, currentDetailArrivalDate);
            })) {
            UpdateDateControls(null, null);
        }
    }

    /// <summary>
    /// Opens the date chooser on the typed date, or on the row's current arrival when useCellValue
    /// is set; an invalid or missing date leaves the dialog's default. OK stores the date and moves
    /// to the next cell; cancelling returns to the arrival cell.
    /// </summary>
    private void ArrivalDateChoose(string value, bool useCellValue) {
        var arrivalDate = BusinessDomain.GetDateValue(value);

        if (useCellValue) {
            var date = operation.AdditionalDetails[grid.EditedCell.Row].ArrivalDate;
            arrivalDate = date != null ? (DateTime)date : DateTime.MinValue;
        }

        using (var dlg = new ChooseDate()) {
            if (arrivalDate != DateTime.MinValue) dlg.Selection = arrivalDate;
            var response = dlg.Run();

            if (response == ResponseType.Ok) {
                SetArrivalDate(grid.EditedCell, dlg.Selection);
                GridNavigator.EditNext(clmArrival.Index, grid.EditedCell.Row, Key.Return);
            } else {
                EditGridField(grid.EditedCell.Row, clmArrival.Index);
            }
        }
    }

    /// <summary>
    /// Any pending column edit is evaluated before the edit moves to the clicked cell. Only a
    /// double click, on a grid that allows editing, opens the chooser, seeded with the current
    /// value.
    /// </summary>
    private void OnArrivalCellButtonPressed(object sender, CellButtonEventArgs args) {
        CurrentColumnEvaluate();
        if (!EditGridCell(args.Cell.Row, args.Cell.Column)) return;

        if (grid.DisableEdit || args.EventButton.Type != EventType.TwoButtonPress) return;

        var editedCellValue = grid.EditedCellValue;
        GridNavigator.ChooseCellValue(ArrivalDateEvaluate, ArrivalDateChoose,
            editedCellValue != null ? BusinessDomain.GetFormattedDate((DateTime)editedCellValue) : string.Empty);
    }

    private void OnArrivalCellKeyPressed(object sender, CellKeyPressEventArgs args) {
        GridNavigator.ColumnKeyPress(args, ArrivalDateEvaluate, ArrivalDateChoose);
    }

    /// <summary>
    /// The parsed time is added to today's date to form the DateTime the property takes. Unlike the
    /// date setters this runs outside RunInTransaction and reports success for any text.
    /// </summary>
    private bool ArrivalTimeEvaluate(CellPosition cell, string value) {
        var arrivalTime = BusinessDomain.GetTimeValue(value);
        operation.AdditionalDetails[cell.Row].ArrivalTime = DateTime.Today.Add(arrivalTime);

        UpdateDateControls(null, () => {
            operation.AdjustBookingProperties();
            return true;
        });

        return true;
    }

    /// <summary>
    /// Time cells have no chooser; a click only evaluates the pending edit and moves editing here.
    /// </summary>
    private void OnArrivalTimeCellButtonPressed(object sender, CellButtonEventArgs args) {
        CurrentColumnEvaluate();
        EditGridCell(args.Cell.Row, args.Cell.Column);
    }

    private void OnArrivalTimeCellKeyPressed(object sender, CellKeyPressEventArgs args) {
        // Passing null as the chooser means these cells accept typed input only.
        GridNavigator.ColumnKeyPress(args, ArrivalTimeEvaluate, null);
    }

    /// <summary>
    /// Same rule as ArrivalDateEvaluate: a date that does not parse is rejected before anything
    /// changes.
    /// </summary>
    private bool DepartureDateEvaluate(CellPosition cell, string value) {
        var departureDate = BusinessDomain.GetDateValue(value);
        if (departureDate == DateTime.MinValue) return false;

        SetDepartureDate(cell.Row, departureDate);
        return true;
    }

    /// <summary>
    /// Mirror of SetArrivalDate for the departure date, keyed by row index instead of a cell.
    /// </summary>
    private void SetDepartureDate(int row, DateTime departureDate) {
        if (!RunInTransaction(() => {
                var additionalDetail = operation.AdditionalDetails[row];

                var departureDateChanged = additionalDetail.DepartureDate == null ||
                                           additionalDetail.DepartureDate != departureDate;

                var currentDetailDepartureDate = additionalDetail.DepartureDate ?? DateTime.MinValue;

                additionalDetail.DepartureDate = departureDate;

                UpdateDateControls(null, () => {
                    operation.AdjustBookingProperties();
                    return true;
                });

                operation.AdjustSaleDetails(bookingProfile, additionalDetail);

                if (!editMode && departureDateChanged)
                    operation.ReapplyPriceRulesOnDateChanged(additionalDetail, currentDetailDepartureDate);
            })) {
            UpdateDateControls(null, null);
        }
    }

    /// <summary>
    /// Mirror of ArrivalDateChoose; it seeds the dialog from the row's departure and returns to the
    /// departure column.
    /// </summary>
    private void DepartureDateChoose(string value, bool useCellValue) {
        var departureDate = BusinessDomain.GetDateValue(value);

        if (useCellValue) {
            var date = operation.AdditionalDetails[grid.EditedCell.Row].DepartureDate;
            departureDate = date != null ? (DateTime)date : DateTime.MinValue;
        }

        using (var dlg = new ChooseDate()) {
            if (departureDate != DateTime.MinValue) dlg.Selection = departureDate;
            var response = dlg.Run();

            if (response == ResponseType.Ok) {
                SetDepartureDate(grid.EditedCell.Row, dlg.Selection);
                GridNavigator.EditNext(clmDeparture.Index, grid.EditedCell.Row, Key.Return);
            } else {
                EditGridField(grid.EditedCell.Row, clmDeparture.Index);
            }
        }
    }

    /// <summary>
    /// Same click behaviour as the arrival column.
    /// </summary>
    private void OnDepartureCellButtonPressed(object sender, CellButtonEventArgs args) {
        CurrentColumnEvaluate();
        if (!EditGridCell(args.Cell.Row, args.Cell.Column)) return;

        if (grid.DisableEdit || args.EventButton.Type != EventType.TwoButtonPress) return;

        var editedCellValue = grid.EditedCellValue;
        GridNavigator.ChooseCellValue(DepartureDateEvaluate, DepartureDateChoose,
            editedCellValue != null ? BusinessDomain.GetFormattedDate((DateTime)editedCellValue) : string.Empty);
    }

    private void OnDepartureCellKeyPressed(object sender, CellKeyPressEventArgs args) {
        GridNavigator.ColumnKeyPress(args, DepartureDateEvaluate, DepartureDateChoose);
    }

    private bool DepartureTimeEvaluate(CellPosition cell, string value) {
        var departureTime = BusinessDomain.GetTimeValue(value);
        operation.AdditionalDetails[cell.Row].DepartureTime = DateTime.Today.Add(departureTime);

        // AdjustBookingPropertiesCallback does the same as the inline lambda used for arrival
        // time.
        UpdateDateControls(null, AdjustBookingPropertiesCallback);

        return true;
    }

    private void OnDepartureTimeCellButtonPressed(object sender, CellButtonEventArgs args) {
        CurrentColumnEvaluate();
        EditGridCell(args.Cell.Row, args.Cell.Column);
    }

    private void OnDepartureTimeCellKeyPressed(object sender, CellKeyPressEventArgs args) {
        GridNavigator.ColumnKeyPress(args, DepartureTimeEvaluate, null);
    }

    /// <summary>
    /// Clears the base page's barcode and quantity flags before evaluating. An unchanged name on a
    /// row that already has a type id of 0 or more succeeds without doing anything. Otherwise the
    /// type is looked up by name; the lookup may give null, which goes on to SetLocationType.
    /// </summary>
    private bool LocationTypeEvaluate(CellPosition cell, string value) {
        barcodeUsed = false;
        qttyHandled = false;

        var locationDetail = operation.AdditionalDetails[cell.Row];

        if (locationDetail.LocationTypeId >= 0 && locationDetail.LocationTypeName == value) return true;

        var locationType = LocationsTag.Cache.GetByName(value);
        return SetLocationType(cell, locationType);
    }

    /// <summary>
    /// Offers the type to the row. If the row accepts it, the location cache is dropped, and a
    /// location not tagged with the new type is cleared; the sale details are then adjusted. If the
    /// row refuses and already has a location, the attempt is retried with that location's own type
    /// from the profile. The loop ends because a retry happens only when that type differs from the
    /// one just tried. The result reports whether the transaction succeeded, not whether the type
    /// was taken.
    /// </summary>
    private bool SetLocationType(CellPosition cell, LocationsTag locationType) {
        return RunInTransaction(() => {
            var locationDetail = operation.AdditionalDetails[cell.Row];
            bool retry;
            do {
                retry = false;
                if (locationDetail.LocationTypeEvaluate(locationType)) {
                    locationsModel = null;
                    if (locationDetail.LocationId > 0 &&
                        !LocationsTag.ConnectionCache.CheckIfAssigned(locationDetail.LocationId, locationType.Id,
                            TagConnectionType.Location))
                        LocationEvaluate(cell, (string)null);

                    operation.AdjustSaleDetails(bookingProfile, locationDetail);
                } else if (locationDetail.LocationId > 0) {
                    var locationTypeId = bookingProfile.GetLocationType(locationDetail.LocationId);
                    if (locationTypeId > 0 && locationTypeId != locationType?.Id) {
                        locationType = LocationsTag.Cache.GetById(locationTypeId);
                        if (locationType != null)
                            retry = true;
                    }
                }
            } while (retry);
        });
    }

    /// <summary>
    /// Uses the edited row's dates when a cell is being edited, otherwise the booking's. The cached
    /// list is reused only while both dates equal the ones it was built for.
    /// </summary>
    private IManageableListModel<BookingTypeAvailability> GetLocationTypesModel() {
        var bookingArrival = operation.Arrival;
        var bookingDeparture = operation.Departure;

        if (grid.EditedCell.IsValid) {
            bookingArrival = operation.AdditionalDetails[grid.EditedCell.Row].Arrival;
            bookingDeparture = operation.AdditionalDetails[grid.EditedCell.Row].Departure;
        }

        if (locationTypesModel != null && locationTypesModelArrival == bookingArrival &&
            locationTypesModelDeparture == bookingDeparture) return locationTypesModel;

        var model = operation.GetAllAvailableLocationTypes(
            bookingProfile.LocationTypesSettings.Select(setting => setting.TagId).ToArray(), bookingArrival,
            bookingDeparture);
        model.FilterProperties.Add(new[] { "FirstCheckOutLocation" });

        locationTypesModel = model;
        locationTypesModelArrival = bookingArrival;
        locationTypesModelDeparture = bookingDeparture;

        return model;
    }

    /// <summary>
    /// The chooser opens only for users with access to the resolved restriction key; others get an
    /// error naming the location. The grid moves on only if a type was picked and set, and
    /// otherwise returns to the type cell.
    /// </summary>
    private void LocationTypeChoose(string value, bool useCellValue) {
        LocationsTag locationType = null;

        if (BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291023813))) {
            using (var dlg = new BookingTypeChooseDialog(GetLocationTypesModel(), bookingProfile)) {
                if (dlg.Run() == ResponseType.Ok)
                    locationType = dlg.SelectedItem.Type;
            }
        } else {
            MessageError.ShowDialog(string.Format(
                    Translator.GetString(StringResolver.ResolveString(-1291023872),
                        StringResolver.ResolveString(-1290941646)),
                    bookingProfile.LocationSingleName, value).ToFirstUpper(),
                ErrorSeverity.Important, null, MessageButtons.Ok);
        }

        if (locationType != null && SetLocationType(grid.EditedCell, locationType)) {
            GridNavigator.EditNext(clmLocationType.Index, grid.EditedCell.Row, Key.Return);
        } else {
            EditGridField(grid.EditedCell.Row, clmLocationType.Index);
        }
    }

    /// <summary>
    /// Clicking another cell evaluates the pending edit and moves editing there. Clicking the cell
    /// already being edited calls EditGridCell(-1, -1) instead. A double click opens the type
    /// chooser.
    /// </summary>
    protected void OnLocationTypeCellButtonPressed(object sender, CellButtonEventArgs args) {
        if (grid.EditedCell != args.Cell) {
            CurrentColumnEvaluate();
            EditGridCell(args.Cell.Row, args.Cell.Column);
        } else {
            EditGridCell(-1, -1);
        }

        if (!grid.DisableEdit && args.EventButton.Type == EventType.TwoButtonPress)
            GridNavigator.ChooseCellValue(LocationTypeEvaluate, LocationTypeChoose,
                grid.EditedCellValue?.ToString() ?? string.Empty);
    }

    private void OnLocationTypeCellKeyPressed(object sender, CellKeyPressEventArgs args) {
        GridNavigator.ColumnKeyPress(args, LocationTypeEvaluate, LocationTypeChoose);
    }

    /// <summary>
    /// An unchanged name succeeds at once. So does a row with no location (id -1, empty name) that
    /// has a type, which lets a location be cleared. Otherwise the text is looked up as a name and
    /// then as a code. A location already used by another row, or not among those available for the
    /// profile's types, is rejected. Text that matches nothing gives null, which clears the row's
    /// location through SetLocation.
    /// </summary>
    private bool LocationEvaluate(CellPosition cell, string value) {
        barcodeUsed = false;
        qttyHandled = false;

        var locationDetail = operation.AdditionalDetails[cell.Row];

        if (locationDetail.LocationId >= 0 && locationDetail.LocationName == value) return true;

        if (locationDetail.LocationId == -1 && locationDetail.LocationName == string.Empty &&
            locationDetail.LocationTypeId > 0)
            return true;

        var location = Location.Cache.GetByName(value) ?? Location.GetByCode(value);

        if (location != null) {
            if (operation.AdditionalDetails.Any(d => d.LocationId == location.Id && d != locationDetail))
                return false;

            if (operation.GetAllAvailableLocations(bookingProfile.LocationTypesSettings.Select(setting => setting.TagId).ToArray())
                .All(l => l.Id != location.Id))
                return false;
        }

        return SetLocation(cell, location);
    }

    /// <summary>
    /// Returns true only if the transaction succeeded and the row took the location.
    /// locationChanged is true when a row gains a location or switches to a different one, and
    /// false when a location is cleared. A replacement the row refuses shows the row's error and
    /// leaves the lambda early, so setLocation stays false.
    /// </summary>
    private bool SetLocation(CellPosition cell, Location location) {
        var setLocation = false;

        return RunInTransaction(() => {
            var locationDetail = operation.AdditionalDetails[cell.Row];

            var locationChanged = locationDetail.Location == null && location != null ||
                                  locationDetail.Location != null && location != null &&
                                  locationDetail.LocationId != location.Id;

            var currentLocation = locationDetail.Location;
            string errorMessage = null;

            if (location != null && !locationDetail.CheckLocationCanBeReplaced(location, bookingProfile, out errorMessage)) {
                MessageError.ShowDialog(errorMessage, ErrorSeverity.Important, null, MessageButtons.Ok);
                return;
            }

            if (locationDetail.LocationEvaluate(location, bookingProfile)) {
                // The first location given to a booking whose own location is still unset also
                // becomes the booking's location.
                if (operation.LocationId <= 0)
                    if (location?.Id > 0) {
                        operation.LocationId = location.Id;
                        operation.Location = location.Name ?? string.Empty;
                    }

                // Both availability caches depend on which locations are taken, so they are
                // dropped here.
                locationsModel = null;
                locationTypesModel = null;
                UpdateButtonsSensitivity();
                setLocation = true;

                // A rate type already chosen is evaluated again against the row's item after the
                // location changes.
                if (!string.IsNullOrWhiteSpace(locationDetail.RateTypeName) && locationDetail.ItemId > 0)
                    locationDetail.RateTypeEvaluate(locationDetail.RateTypeName, locationDetail.ItemId);
            }

            // Runs whether or not the location was taken, so the sale details always match the
            // row.
            operation.AdjustSaleDetails(bookingProfile, locationDetail);

            if (!editMode && locationChanged)
                operation.ReapplyPriceRulesOnLocationChanged(locationDetail, currentLocation);
        }) && setLocation;
    }

    /// <summary>
    /// Same caching rule as GetLocationTypesModel, for the locations list.
    /// </summary>
    private IManageableListModel<BookingLocation3> GetLocationsModel() {
        var bookingArrival = operation.Arrival;
        var bookingDeparture = operation.Departure;

        if (grid.EditedCell.IsValid) {
            bookingArrival = operation.AdditionalDetails[grid.EditedCell.Row].Arrival;
            bookingDeparture = operation.AdditionalDetails[grid.EditedCell.Row].Departure;
        }

        if (locationsModel != null && locationsModelArrival == bookingArrival &&
            locationsModelDeparture == bookingDeparture) return locationsModel;

        locationsModel = CreateLocationsModel();
        locationsModelArrival = bookingArrival;
        locationsModelDeparture = bookingDeparture;

        return locationsModel;
    }

    /// <summary>
    /// Requires a valid edited cell, since it indexes AdditionalDetails by grid.EditedCell.Row. It
    /// lists locations available for the row's dates, limited to the row's type if it has one and
    /// to all profile types otherwise. Locations held by any row are left out, including the edited
    /// row's own. Example: rows holding locations 101 and 102 get a list without both.
    /// </summary>
    private IManageableListModel<BookingLocation3> CreateLocationsModel() {
        var bookingArrival = operation.Arrival;
        var bookingDeparture = operation.Departure;

        if (grid.EditedCell.IsValid) {
            bookingArrival = operation.AdditionalDetails[grid.EditedCell.Row].Arrival;
            bookingDeparture = operation.AdditionalDetails[grid.EditedCell.Row].Departure;
        }

        var selectedDetail = operation.AdditionalDetails[grid.EditedCell.Row];

        var locationOperation = operation;
        var locationTypeIds = selectedDetail.LocationTypeId > 0
            ? new[] { (long)selectedDetail.LocationTypeId }
            : bookingProfile.LocationTypesSettings.Select(setting => setting.TagId).ToArray();

        var locations = locationOperation.GetAllAvailableLocations(locationTypeIds, bookingArrival,
            bookingDeparture);

        var secondaryDetailsLocationIds =
            new HashSet<long>(operation.AdditionalDetails.Where(d => d.LocationId > 0).Select(d => d.LocationId)
                .Distinct());

        var model =
            new BindingListModel<BookingLocation3>(locations.Where(l => !secondaryDetailsLocationIds.Contains(l.Id))
                .Select(l => new BookingLocation3(l)), true);

        model.FilterProperties.Add(new[] {
            "FirstCheckInLocation",
            "FirstCheckOutLocation"
        });

        return model;
    }

    /// <summary>
    /// Always builds a fresh list instead of using the cache. An empty list gives an error naming
    /// the location instead of opening the chooser. The grid moves on only if the first chosen
    /// location is set.
    /// </summary>
    private void LocationChoose(string value, bool useCellValue) {
        BookingLocation3[] selectedLocations = null;

        if (BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291023813))) {
            var model = CreateLocationsModel();
            if (model.Count > 0) {
                using (var dlg = new BookingLocationChooser(model, bookingProfile, false, false)) {
                    if (dlg.Run() == ResponseType.Ok)
                        selectedLocations = dlg.SelectedItems.ToArray();
                }
            } else {
                MessageError.ShowDialog(string.Format(
                        Translator.GetString(StringResolver.ResolveString(-1291023746),
                            StringResolver.ResolveString(-1290941646)),
                        bookingProfile.LocationSingleName, value),
                    ErrorSeverity.Important, null, MessageButtons.Ok);
            }
        } else {
            MessageError.ShowDialog(string.Format(
                    Translator.GetString("List of {0} view restricted (missing user rights).",
                        StringResolver.ResolveString(-1290941646)),
                    bookingProfile.LocationSingleName, value).ToFirstUpper(),
                ErrorSeverity.Important, null, MessageButtons.Ok);
        }

        if (selectedLocations != null && selectedLocations.Length != 0 &&
            SetLocation(grid.EditedCell, (Location)selectedLocations[0])) {
            GridNavigator.EditNext(clmLocation.Index, grid.EditedCell.Row, Key.Return);
        } else {
            EditGridField(grid.EditedCell.Row, clmLocation.Index);
        }
    }

    protected void OnLocationCellButtonPressed(object sender, CellButtonEventArgs args) {
        if (grid.EditedCell != args.Cell) {
            CurrentColumnEvaluate();
            EditGridCell(args.Cell.Row, args.Cell.Column);
        } else {
            EditGridCell(-1, -1);
        }

        if (!grid.DisableEdit && args.EventButton.Type == EventType.TwoButtonPress)
            GridNavigator.ChooseCellValue(LocationEvaluate, LocationChoose,
                grid.EditedCellValue?.ToString() ?? string.Empty);
    }

    private void OnLocationCellKeyPressed(object sender, CellKeyPressEventArgs args) {
        GridNavigator.ColumnKeyPress(args, LocationEvaluate, LocationChoose);
    }

    /// <summary>
    /// Any chosen status other than InCheckIn is stored as CheckedOut. Example: picking a third
    /// status from the dialog gives CheckedOut. Cancelling or choosing nothing leaves the row as it
    /// is.
    /// </summary>
    private void ChooseBookingStatus(CellPosition cell) {
        var bookingDetail = operation.AdditionalDetails[cell.Row];

        KeyValuePair<int, string> newBookingStatus;
        using (var bookingStatusEditor = new BookingStatusChooseDialog(bookingDetail.BookingStatus)) {
            if (bookingStatusEditor.Run() != ResponseType.Ok ||
                bookingStatusEditor.SelectedItems.Length == 0)
                return;

            newBookingStatus = bookingStatusEditor.SelectedItem;
        }

        bookingDetail.BookingStatus = newBookingStatus.Key == (int)BookingStatus.InCheckIn
            ? BookingStatus.InCheckIn
            : BookingStatus.CheckedOut;

        UpdateButtonsSensitivity();
    }

    /// <summary>
    /// Same click behaviour as the location columns; a double click opens the status dialog.
    /// </summary>
    private void OnStatusCellButtonPressed(object sender, CellButtonEventArgs args) {
        if (grid.EditedCell != args.Cell) {
            CurrentColumnEvaluate();
            EditGridCell(args.Cell.Row, args.Cell.Column);
        } else {
            EditGridCell(-1, -1);
        }

        if (!grid.DisableEdit && args.EventButton.Type == EventType.TwoButtonPress)
            ChooseBookingStatus(args.Cell);
    }

    protected override void GridCellStyleProvider(object sender, CellStyleQueryEventArgs args) {
        // Rows with zero quantity are drawn in the deleted-row style.
        if (operation.AdditionalDetails[args.Cell.Row].Quantity.IsZero())
            args.Style = deletedRowHighlight;
    }

    /// <summary>
    /// Snapshots the booking before the action and completes the transaction only if the action
    /// returns normally. Only ReadOnlyOperationException is caught, shown and turned into false;
    /// any other exception reaches the caller.
    /// </summary>
    private bool RunInTransaction(System.Action action) {
        try {
            using (var trns = new DbTransaction(BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted)) {
                trns.SnapshotObject(operation);

                action.Invoke();

                trns.Complete();
            }
        } catch (ReadOnlyOperationException ex) {
            ShowReadOnlyError(ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only two reasons get a message: an existing invoice and an already-corrected base document.
    /// Any other reason shows nothing.
    /// </summary>
    private static void ShowReadOnlyError(ReadOnlyOperationException ex) {
        var anyPageClosed = false;

        switch (ex.Reason) {
            case ReadOnlyOperationException.ErrorReason.HasInvoice:
                FormHelper.ShowMessageHasInvoice(OperationType.Sale, ex.SaleId, ex.InvoiceNumber,
                    "Action impossible...", ref anyPageClosed, false, DocumentChoiceType.None, null);
                return;
            case ReadOnlyOperationException.ErrorReason.BasedDocumentsAlreadyCorrected:
                MessageError.ShowDialog(Translator.GetString("You have already made a correction in this full sales document."), "Action impossible...", ErrorSeverity.Important);
                return;
        }
    }

    /// <summary>
    /// Returns at once when the feature flag is already set or the license's secondary status is
    /// valid. Otherwise it shows the expiry error and sets the flag, so the next call returns
    /// without showing it again.
    /// </summary>
    private static void CheckTrialLicense() {
        if (LicenseStatusConsumer.GetFeatureFlag19())
            return;

        var license = LicenseStatusConsumer.GetInstance();
        if (license != null && license.GetSecondaryStatus() == LicenseConsumerStatus.Valid)
            return;

        LicenseManager.ShowErrorDialog(Translator.GetString("Sales cannot be saved, trial period expired."));
        LicenseStatusConsumer.SetFeatureFlag19(true);
    }

    protected override void OperationTotalHide() {
        lblAmountValue.Hide();
        lblAmount.Hide();
        lblTotalValue.Hide();
        lblTotal.Hide();
    }

    /// <summary>
    /// Booking pages show no totals; every total update just keeps the four labels hidden.
    /// </summary>
    protected override void SetOperationTotal() {
        OperationTotalHide();
    }

    /// <summary>
    /// Steps run in this order: header validation, row validation, license check,
    /// BeforeOperationSaved, optional confirmation, then prepare and commit. If any step fails,
    /// nothing is committed.
    /// </summary>
    public override void OnOperationSave(bool askForConfirmation) {
        if (!OperationValidate(true)) return;
        if (!OperationDetailsValidate(true)) return;

        var license = LicenseStatusConsumer.GetInstance();
        if (license == null || license.GetSecondaryStatus() != LicenseConsumerStatus.Valid) {
            LicenseManager.ShowErrorDialog(Translator.GetString("CloudClient license expired."));
            return;
        }

        if (!BeforeOperationSaved()) return;

        if (askForConfirmation) {
            Message message;
            if (editMode)
                message = new MessageOkCancel(
                    Translator.GetString("Are you sure, you want to modify booking data?"),
                    string.Empty,
                    Translator.GetString("Modify"),
                    "cancel");
            else
                message = new MessageOkCancel(
                    Translator.GetString("Are you sure, you want to record booking?"),
                    string.Empty,
                    Translator.GetString("Record"),
                    "cancel");

            if (!TryAskForConfirmation(message)) return;
        }

        try {
            // AdditionalDetails[0] exists here because OperationDetailsValidate returns false for
            // a booking with no rows.
            PrepareOperationForSaving(null, operation.AdditionalDetails[0].LocationId);
            CommitOperation();
        } catch (InsufficientItemAvailabilityException ex) {
            // A busy location is reported by name, and editing goes to the row that holds it. A
            // busy location type is handled the same way in the type column.
            if (ex.LocationId != null) {
                var location = Location.Cache.GetById((long)ex.LocationId);

                if (location != null) {
                    MessageError.ShowDialog(
                        string.Format(Translator.GetString("In selected time is the {0} &quot;{1}&quot; busy or unavailable.",
                                StringResolver.ResolveString(-1291023908)),
                            bookingProfile.LocationSingleName, location.Name), ErrorSeverity.Important, ex, MessageButtons.Ok);

                    var index = operation.AdditionalDetails.IndexOf(m => m.LocationId == location.Id);
                    if (index >= 0) EditGridField(index, clmLocation.Index);
                    return;
                }
            } else if (ex.LocationTypeId != null) {
                var locationType = LocationsTag.Cache.GetById((long)ex.LocationTypeId);
                if (locationType != null) {
                    MessageError.ShowDialog(
                        string.Format(Translator.GetString("In selected time is the {0} &quot;{1}&quot; busy or unavailable.",
                                StringResolver.ResolveString(-1291023908)),
                            bookingProfile.LocationSingleName, locationType.Name), ErrorSeverity.Important, ex, MessageButtons.Ok);

                    var index = operation.AdditionalDetails.IndexOf(m => m.LocationTypeId == locationType.Id);
                    if (index >= 0) EditGridField(index, clmLocationType.Index);
                    return;
                }
            }

            // Reached when the exception names neither a location nor a type that the caches can
            // resolve.
            MessageError.ShowDialog(Translator.GetString("Error saving, see log for details."), ErrorSeverity.Critical, ex, MessageButtons.Ok);
            return;
        } catch (Exception ex) {
            MessageError.ShowDialog(Translator.GetString("Error saving, see log for details."), ErrorSeverity.Critical, ex, MessageButtons.Ok);
            return;
        }

        // Final price rules and the saved notice run only after a successful commit. Edit mode
        // then closes the page; a new booking resets the form for the next one.
        ApplyFinalPriceRules();
        OnOperationSaved();

        if (editMode) {
            OnPageClose();
        } else {
            ReInitializeForm(null);
        }
    }

    protected override void CommitOperation() {
        // When committing produced a receipt, the cash-receipt handling is told about it.
        operation.Commit();

        if (operation.Receipt != null) {
            ECRReceipt.OnCashReceiptCreated(operation, operation.Receipt, operation.Receipt.ReceiptType, null, null);
        }
    }

    protected override Message GetAskSaveEditDialog() {
        return new MessageOkCancel(
            Translator.GetString("Are you sure, you want to modify booking data?"),
            string.Empty,
            Translator.GetString("Modification"),
            "cancel");
    }

    protected override Message GetAskSaveNewDialog() {
        return new MessageOkCancel(
            Translator.GetString("Are you sure, you want to record booking?"),
            string.Empty,
            Translator.GetString("Record"),
            "cancel");
    }

    protected override bool OperationDetailsValidate(bool showWarning, bool stopOnValid = false, bool strict = false) {
        // A booking with no location rows is invalid.
        if (operation.AdditionalDetails.Count == 0) return false;

        CurrentColumnEvaluate();

        var anyDetailsCorrect = false;

        for (var i = operation.AdditionalDetails.Count - 1; i >= 0; i--) {
            anyDetailsCorrect = true;
            var additionalDetail = operation.AdditionalDetails[i];
            try {
                var locationName = additionalDetail.LocationName;
                var locationItem = Location.Cache.GetById(additionalDetail.LocationId);

                if (anyDetailsCorrect)
                    if (locationItem == null || string.IsNullOrWhiteSpace(locationName) ||
                        locationItem.Name != locationName) {
                        var locationType = additionalDetail.LocationTypeName;
                        var locationTypeItem = additionalDetail.LocationTypeId != null
                            ? LocationsTag.Cache.GetById((long)additionalDetail.LocationTypeId)
                            : null;

                        if (locationTypeItem == null || string.IsNullOrWhiteSpace(locationType) ||
                            locationTypeItem.Name != locationType) {
                            OperationDetailValidationWarning(
                                string.Format(Translator.GetString("The {0} is not filled at line {1}.",
                                        StringResolver.ResolveString(-1290941646)),
                                    bookingProfile.LocationSingleName, i + 1), showWarning);
                            EditGridField(i, clmLocation.Index);

                            if (showWarning)
                                return false;
                            anyDetailsCorrect = false;
                        }
                    }
            } catch {
                OperationDetailValidationWarning(
                    string.Format(Translator.GetString("Line {0} is not filled correctly."), i + 1), showWarning);
                EditGridField(i, clmLocation.Index);

                if (showWarning) return false;
                anyDetailsCorrect = false;
            }

            // With stopOnValid the scan ends at the first good row; if the last row checked was
            // bad, the result is false.
            if (stopOnValid && anyDetailsCorrect)
                break;
        }

        if (stopOnValid && !anyDetailsCorrect)
            return false;

        CancelEditing();

        return true;
    }

    protected override string GetNoValidRowsWarning() {
        return Translator.GetString("There are no valid lines in the booking table.");
    }

    protected override string GetInsufficientAvailabilityWarning() {
        // Availability is checked at commit through InsufficientItemAvailabilityException, so no
        // warning text is needed here.
        return string.Empty;
    }

    /// <summary>
    /// Bookings have no purchase prices to check.
    /// </summary>
    protected override bool ValidatePurchasePrice(Warehouse.Business.Entities.Item item, int row, bool showWarning) {
        return true;
    }

    /// <summary>
    /// In edit mode, clearing annuls the whole booking and closes the page, once every sale detail
    /// allows editing. Errors from the annul are logged. For a new booking it resets the stay and
    /// the count to "1"; those assignments fire their handlers and readjust the rows. If both
    /// already read "1", AdjustBookingDetails is called directly with one unit and one location.
    /// </summary>
    protected override void btnClear_Clicked(object sender, EventArgs args) {
        if (!BeforeOperationSaved()) return;

        if (!AskForOperationClear()) return;

        if (editMode) {
            if (grid.EditedCell.IsValid)
                grid.CancelCellEdit();

            if (!RunInTransaction(CheckDetailsEditingAllowed)) return;

            try {
                operation.Annul();
                OnOperationSaved();
                OnPageClose();
            } catch (Exception ex) {
                ErrorHandling.LogException(ex, null, ErrorSeverity.Critical);
            }
        } else {
            EditFirstGridField();

            var controlsUpdated = false;

            if (cbeStay.Entry.Text != "1") {
                cbeStay.Entry.Text = "1";
                controlsUpdated = true;
            }

            if (cbeLocations.Entry.Text != "1") {
                cbeLocations.Entry.Text = "1";
                controlsUpdated = true;
            }

            if (!controlsUpdated)
                operation.AdjustBookingDetails(bookingProfile, null, null, null, null, 1, 1, true);
        }
    }

    /// <summary>
    /// Edit mode asks whether to cancel the booking; new bookings use the base question.
    /// </summary>
    protected override bool ShowQuestionForOperationClear() {
        return editMode
            ? Message.ShowDialog(Translator.GetString("Canceling ordering?"), string.Empty,
                  Translator.GetString("Cancel ordering"), "cancel",
                  MessageButtons.YesNo, false) == ResponseType.Yes
            : base.ShowQuestionForOperationClear();
    }

    /// <summary>
    /// Lists only rows whose status is CheckedOut, confirms each chosen row separately, and marks
    /// the confirmed ones InCheckIn.
    /// </summary>
    private void btnAccept_Clicked(object sender, EventArgs args) {
        var allSelectedDetails = BookingLocationChooser.ChooseBookingDetails(operation,
            detail => detail.BookingStatus == BookingStatus.CheckedOut, bookingProfile, true, false);
        if (allSelectedDetails.Length == 0) return;

        foreach (var detail in allSelectedDetails) ConfirmDetail(detail, bookingProfile);

        UpdateButtonsSensitivity();
    }

    /// <summary>
    /// A row whose location is not in the cache is skipped without a question.
    /// </summary>
    private static bool ConfirmDetail(BookingDetail detail, BookingProfile bookingProfile) {
        var checkInLocation = Location.Cache.GetById(detail.LocationId);
        if (checkInLocation == null) return false;

        var answer = Message.ShowQuestionDialog(Translator.GetString("Accept"),
            string.Format(Translator.GetString("Is the {0} {1} occupied?", StringResolver.ResolveString(-1290941646)),
                bookingProfile.LocationSingleName, checkInLocation.Name),
            string.Empty, "cancel", MessageButtons.YesNo);

        if (answer != ResponseType.Yes) return false;

        detail.BookingStatus = BookingStatus.InCheckIn;
        return true;
    }

    /// <summary>
    /// Reverse of Accept: lists rows that are InCheckIn and, once each is confirmed, sets it back
    /// to CheckedOut.
    /// </summary>
    private void btnCancel_Clicked(object sender, EventArgs args) {
        var allSelectedDetails = BookingLocationChooser.ChooseBookingDetails(operation,
            detail => detail.BookingStatus == BookingStatus.InCheckIn, bookingProfile, true, false);
        if (allSelectedDetails.Length == 0) return;

        foreach (var detail in allSelectedDetails) CancelDetail(detail, bookingProfile);

        UpdateButtonsSensitivity();
    }

    private static bool CancelDetail(BookingDetail detail, BookingProfile bookingProfile) {
        var checkInLocation = Location.Cache.GetById(detail.LocationId);
        if (checkInLocation == null) return false;

        var answer = Message.ShowQuestionDialog(Translator.GetString("Cancel booking"), string.Format(
                Translator.GetString("Is {0} {1} stay canceled?", StringResolver.ResolveString(-1290941646)),
                bookingProfile.LocationSingleName, checkInLocation.Name),
            string.Empty, "cancel", MessageButtons.YesNo);

        if (answer != ResponseType.Yes) return false;

        detail.BookingStatus = BookingStatus.CheckedOut;
        return true;
    }

    private void UpdateButtonsSensitivity() {
        // Only rows with a location count. Accept is enabled while any is CheckedOut, and Cancel
        // booking while any is InCheckIn.
        var allCheckOutPossibleDetails = operation.AdditionalDetails.Where(d => d.LocationId > 0).ToArray();

        btnAccept.Sensitive = allCheckOutPossibleDetails.Any(d => d.BookingStatus == BookingStatus.CheckedOut);

        btnCancel.Sensitive = allCheckOutPossibleDetails.Any(d => d.BookingStatus == BookingStatus.InCheckIn);
    }

    /// <summary>
    /// The saved state records the page under the class name "WbpBookingPurchase", with the booking
    /// and its read-only flag.
    /// </summary>
    public override AutoSavePageState GetCurrentState() {
        return new AutoSavePageState {
            ClassName = "WbpBookingPurchase",
            Operation = operation,
            IsReadOnly = isReadOnly
        };
    }

    private void ArrivalDateSelected(object sender, string value) {
        ArrivalDateFocusNext();
    }

    private void txtArrivalDate_Changed(object sender, EventArgs args) {
        UpdateDateControls(sender, ApplyArrivalDate);
    }

    /// <summary>
    /// Returning false makes UpdateDateControls reset the entry from the booking. That happens for
    /// text that does not parse and for a past date the user declines to book. Otherwise the new
    /// arrival goes to AdjustBookingDetails together with both current times.
    /// </summary>
    private bool ApplyArrivalDate() {
        CancelEditing();

        var arrivalDate = BusinessDomain.GetDateValue(txtArrivalDate.Text);
        if (arrivalDate == DateTime.MinValue) return false;

        if (arrivalDate < BusinessDomain.Today && Message.ShowQuestionDialog(
                Translator.GetString("Creating a reservation for the past?"), Translator.GetString("Creating a reservation for the past?"),
                string.Empty, "cancel", MessageButtons.YesNo) !=
            ResponseType.Yes)
            return false;

        return RunInTransaction(() => {
            operation.AdjustBookingDetails(bookingProfile, arrivalDate, getArrivalTime(), null, getDepartureTime(),
                null, null, true);
        });
    }

    private bool ApplyArrivalTime() {
        CancelEditing();

        var arrivalTime = getArrivalTime();

        // No usable time means nothing to apply; it counts as success, so the typed text stays.
        return arrivalTime == null || RunInTransaction(() => {
            operation.AdjustBookingDetails(bookingProfile, null, arrivalTime, null, null, null, null, true);
        });
    }

    private void DepartureDateSelected(object sender, string value) {
        DepartureDateFocusNext();
    }

    private void txtDepartureDate_Changed(object sender, EventArgs args) {
        UpdateDateControls(sender, ApplyDepartureDate);
    }

    private bool ApplyDepartureDate() {
        CancelEditing();

        var bookingDepartureDate = BusinessDomain.GetDateValue(txtDepartureDate.Text);

        // A date that does not parse returns true before AdjustBookingDetails, so the typed text
        // stays and the booking is unchanged.
        return bookingDepartureDate == DateTime.MinValue || RunInTransaction(() =>
            operation.AdjustBookingDetails(bookingProfile, null, getArrivalTime(), bookingDepartureDate,
                getDepartureTime(), null, null, true)
        );
    }

    private void txtDepartureTime_Changed(object sender, EventArgs args) {
        UpdateDateControls(sender, ApplyDepartureTime);
    }

    private bool ApplyDepartureTime() {
        CancelEditing();

        var bookingDepartureTime = getDepartureTime();

        // Same as ApplyArrivalTime, for the departure time.
        return bookingDepartureTime == null || RunInTransaction(() =>
            operation.AdjustBookingDetails(bookingProfile, null, null, null, bookingDepartureTime, null, null, true));
    }

    private void cbeStay_Changed(object sender, EventArgs args) {
        UpdateDateControls(sender, ApplyStayDuration);
    }

    /// <summary>
    /// Only a positive integer is applied. Example: "0" or "abc" returns false, and the box is
    /// reset to the stay computed from the booking.
    /// </summary>
    private bool ApplyStayDuration() {
        CancelEditing();
        if (!int.TryParse(cbeStay.Entry.Text, out var stayDuration)) return false;
        if (stayDuration <= 0) return false;

        return RunInTransaction(() => {
            operation.AdjustBookingDetails(bookingProfile, null, null, null, null, stayDuration, null, true);
        });
    }

    /// <summary>
    /// Unlike the other header fields, this skips UpdateDateControls and the datesUpdating guard.
    /// The parsed count is not range-checked here.
    /// </summary>
    private void cbeLocations_Changed(object sender, EventArgs args) {
        CancelEditing();
        if (int.TryParse(cbeLocations.Entry.Text, out var newLocationCount))
            RunInTransaction(() => {
                operation.AdjustBookingDetails(bookingProfile, null, null, null, null, null, newLocationCount, true);
            });
    }

    private void OnArrivalCellEditEnd(object sender, CellEditEndEventArgs args) {
        // A null value becomes an empty string, which fails to parse and rejects the edit.
        args.Result = ArrivalDateEvaluate(args.Cell, (args.NewValue ?? string.Empty).ToString());
    }

    private void OnArrivalTimeCellEditEnd(object sender, CellEditEndEventArgs args) {
        // The edited DateTime is turned back into text with the resolved format so
        // ArrivalTimeEvaluate can parse it; a null value becomes empty.
        var arrivalTime = (DateTime?)args.NewValue;
        args.Result = ArrivalTimeEvaluate(args.Cell,
            arrivalTime?.ToString(StringResolver.ResolveString(-1291020427)) ?? string.Empty);
    }

    private void OnDepartureCellEditEnd(object sender, CellEditEndEventArgs args) {
        args.Result = DepartureDateEvaluate(args.Cell, (args.NewValue ?? string.Empty).ToString());
    }

    private void OnDepartureTimeCellEditEnd(object sender, CellEditEndEventArgs args) {
        var departureTime = (DateTime?)args.NewValue;
        args.Result = DepartureTimeEvaluate(args.Cell,
            departureTime?.ToString(StringResolver.ResolveString(-1291020427)) ?? string.Empty);
    }

    private void OnLocationTypeCellEditEnd(object sender, CellEditEndEventArgs args) {
        args.Result = LocationTypeEvaluate(args.Cell, (args.NewValue ?? string.Empty).ToString());
    }

    private void OnLocationTypeSelected(object sender, EntryAutoCompleteSelectedEventArgs<BookingTypeAvailability> args) {
        // Sets the chosen type on the edited cell directly, without the name lookup that
        // LocationTypeEvaluate does.
        SetLocationType(grid.EditedCell, args.SelectedEntity.Type);
    }

    private void OnLocationCellEditEnd(object sender, CellEditEndEventArgs args) {
        args.Result = LocationEvaluate(args.Cell, (args.NewValue ?? string.Empty).ToString());
    }

    private void OnLocationSelected(object sender, EntryAutoCompleteSelectedEventArgs<BookingLocation3> args) {
        // Casts the chosen entry to Location and sets it on the edited cell without the checks in
        // LocationEvaluate.
        SetLocation(grid.EditedCell, (Location)args.SelectedEntity);
    }

    /// <summary>
    /// Called when editing moves past the last row. After confirmation it raises the count text by
    /// one, for example "2" to "3". cbeLocations_Changed then adds the row through
    /// AdjustBookingDetails, and returning true lets the navigator continue.
    /// </summary>
    private bool AddGridRow() {
        var removeLocationNotice = string.Format(Translator.GetString("Are you sure you want to delete the whole line? Another {0} will be booked instead.",
                StringResolver.ResolveString(-1290941646)),
            bookingProfile.LocationSingleName);
        var removeLocationTitle = string.Format(Translator.GetString("Delete the number of booked {0}",
                StringResolver.ResolveString(-1290941646)),
            bookingProfile.LocationSingleName);

        if (Message.ShowQuestionDialog(removeLocationNotice, removeLocationTitle,
                string.Empty, "cancel", MessageButtons.YesNo) != ResponseType.Yes) return false;

        if (!int.TryParse(cbeLocations.Entry.Text, out var locationCount)) return false;

        cbeLocations.Entry.Text =
            (locationCount + 1).ToString();

        return true;
    }

    /// <summary>
    /// Method form of the callback that UpdateDateControls runs before refreshing the header; it
    /// always reports success.
    /// </summary>
    private bool AdjustBookingPropertiesCallback() {
        operation.AdjustBookingProperties();
        return true;
    }

    /// <summary>
    /// Runs inside RunInTransaction when clearing in edit mode. A ReadOnlyOperationException from
    /// any sale detail there stops the annul and shows its reason.
    /// </summary>
    private void CheckDetailsEditingAllowed() {
        foreach (var detail in operation.Details) detail.CheckEditingAllowed();
    }
}

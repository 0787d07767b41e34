/*
 * Builds a GTK editing page for a booking operation on top of a price-rules operation base class.
 * It adds arrival, departure, stay and location widgets loaded from a glade panel, plus toggles,
 * labels, buttons and drop-down menus created in code. The constructor reads the current booking
 * profile, and InitializeControls then uses it to wire widgets and handlers. InitializeControls
 * ends by calling ReInitializeForm, which loads the booking for an id or creates a new one, then
 * initializes and binds the grids. Two toggle buttons act as an exclusive pair that switches
 * between a primary and a secondary scrolled view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Glade;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Gtk;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
    #region Editor widgets

    /// <summary>
    /// Root of the glade-loaded panel. InitializeControls places it inside algTopAddonPanel, so the
    /// fields below live inside it.
    /// </summary>
    [Widget]
    private Alignment algPanel;

    [Widget]
    private Label lblStayDuration;

    [Widget]
    private Label lblArrival;

    [Widget]
    private Entry txtArrivalDate;
    [Widget]
    private Button btnArrivalDate;
    /// <summary>
    /// Shown and wired only when the profile enables arrival and departure times. GetArrivalTime
    /// returns null while it is hidden.
    /// </summary>
    [Widget]
    private Entry txtArrivalTime;

    [Widget]
    private Label lblDeparture;

    [Widget]
    private Entry txtDepartureDate;
    [Widget]
    private Button btnDepartureDate;
    [Widget]
    private Entry txtDepartureTime;

    [Widget]
    private Label lblStay;
    /// <summary>
    /// Filled with the choices 1 to 10 in InitializeControls. Edits to its entry go to
    /// OnStayCountChanged.
    /// </summary>
    [Widget]
    private ComboBoxEntry cbeStay;
    [Widget]
    private Label lblStayMeasUnit;

    [Widget]
    private Label lblLocations;
    /// <summary>
    /// Filled with the choices 1 to 5. ReInitializeForm overwrites its entry text for both existing
    /// and new bookings.
    /// </summary>
    [Widget]
    private ComboBoxEntry cbeLocations;

    #endregion

    #region Editor widgets defined in code

    /// <summary>
    /// Forms an exclusive pair with chkUseDefaultLocation through OnViewToggled. It starts active,
    /// which shows primaryScroller.
    /// </summary>
    private ToggleButton gridModeToggle;
    private ToggleButton chkUseDefaultLocation;
    private HBox toggleBox;

    private ScrolledWindow primaryScroller;
    private ScrolledWindow secondaryScroller;

    private ListView listView;
    /// <summary>
    /// Takes over the tblTotal cell that chkTax held, and lblPaidValue takes the cell of
    /// lblTaxValue.
    /// </summary>
    private Label lblPaid;
    private Label lblPaidValue;

    /// <summary>
    /// These three buttons are packed into vbxAdditionalButtons in the order declared here. Each
    /// click handler refreshes the grid only after at least one detail was chosen.
    /// </summary>
    private PictureButton ArrivalActionButton;
    private PictureButton DepartureActionButton;
    private PictureButton ConfirmedActionButton;

    private ImageMenuItem PaymentMenuItem;
    private ImageMenuItem CollectDueMenuItem;
    private ImageMenuItem CheckOutMenuItem;
    private ImageMenuItem DetailsMenuItem;
    private PictureButton ActionsMenuItem;

    private ImageMenuItem RefundDepositMenuItem;
    private PictureButton RefundDepositButton;

    private ImageMenuItem SplitDetailMenuItem;
    private ImageMenuItem MergeDetailsMenuItem;
    private PictureButton SplitMergeButton;

    #endregion

    #region Private members

    /// <summary>
    /// Set in the constructor before InitializeControls runs. InitializeControls reads
    /// BillingInterval, EnableArrivalAndDepartureTimes, LocationPluralName and the default times
    /// from it, so it must not be null by then.
    /// </summary>
    private BookingProfile bookingProfile;

    private bool isInitialized;

    #region Locations

    private Column ArrivalColumn;
    private Column dateColumn;
    private Column DepartureColumn;
    private Column quantityColumn;
    private Column LocationColumn;

    private IManageableListModel<BookingTypeAvailability> AvailabilityModel;
    private DateTime? CachedArrival;
    private DateTime? CachedDeparture;

    #endregion

    #region Booking types

    private Column LocationColumn2;

    private IManageableListModel<BookingLocation3> itemModel;
    private DateTime? cachedArrival;
    private DateTime? cachedDeparture;

    private Column colAdditionalQuantity;
    private Column colAdditionalTotal;
    private Column guestsColumn;
    private Column RateTypeColumn;

    #endregion

    #region Rate types

    private IManageableListModel<RateTypeSettings> rateTypeModel;
    private Column rateTypeColumn;

    #endregion

    private GridNavigator gridNavigator;

    private Column arrivalColumn;
    private Column fromColumn;
    private Column departureColumn;
    private Column countColumn;
    private Column locationColumn;
    private Column colTypeQuantity;
    private Column rateTypeColumn2;

    #endregion

    /// <summary>
    /// Builds a page for a new booking through the id constructor.
    /// </summary>
    public BookingOperationPage()
        : this(null)
    {
        // Runs after ReInitializeForm has finished. It puts the grid cursor on dateColumn when
        // that is set, otherwise on ArrivalColumn.
        cursorAtColumn = (dateColumn ?? ArrivalColumn).Index;
    }

    /// <summary>
    /// A null id starts a new booking. A value loads that booking, or ReInitializeForm throws
    /// OperationNotFoundException.
    /// </summary>
    public BookingOperationPage(long? id)
    {
        bookingProfile = BookingProfile.GetCurrent();
        InitializeControls(id);
    }

    /// <summary>
    /// The same resolved key also serves as the fallback page title and as the argument of the
    /// arrival and departure labels.
    /// </summary>
    public override string PageDescription
    {
        get { return StringResolver.ResolveString(-1290941362); }
    }

    public override string HelpFile
    {
        get { return StringResolver.ResolveString(-1291021076); }
    }

    /// <summary>
    /// The title is built once and kept in pageTitle, so later reads return the cached text even if
    /// the state or edit mode changes. A virtual operation gets the quote title first, an edited
    /// operation gets its number title next, and anything else gets the resolved fallback.
    /// </summary>
    public override string PageTitle
    {
        get
        {
            if (pageTitle == null)
            {
                if (operation != null && operation.State == OperationState.Virtual)
                    pageTitle = Translator.GetString("BookingQuote");
                else if (editMode && operation != null)
                    pageTitle = string.Format(
                        "{0} {1}",
                        Translator.GetString("BookingNumberTitle"),
                        operation.FormattedOperationNumber);
                else
                    pageTitle = Translator.GetString(StringResolver.ResolveString(-1290941362));
            }

            return pageTitle;
        }
    }

    #region Create UI elements
    /// <summary>
    /// Order matters here. The glade panel must be loaded before its [Widget] fields are used,
    /// every widget must exist before ReInitializeForm fills them, and CheckLicense runs last on
    /// the fully built page.
    /// </summary>
    private void InitializeControls(long? id)
    {
        #region Set Window icon

        var image = FormHelper.LoadLocalImage("BookingSale.png");
        this.evbIcon.Add(image);
        image.Show();

        #endregion

        #region Create UI elements defined in edit panel

        // Loads only the "algPanel" subtree of the glade file into this page's [Widget] fields. It
        // is then hosted in the parent's top addon panel.
        ComponentHelper.LoadLocalGlade(this, "BookingAdvancedOperations.glade", "algPanel");

        algTopAddonPanel.Add(algPanel);
        algTopAddonPanel.Show();

        lblStayDuration.SetText(Translator.GetString("ConStayDuration"));

        lblArrival.SetText(Translator.GetString("ConArrival", StringResolver.ResolveString(-1290941362)));
        lblDeparture.SetText(Translator.GetString("ConDeparture", StringResolver.ResolveString(-1290941362)));

        lblStay.SetText(Translator.GetString("Stay"));
        // BillingInterval.ByNight shows "Nights", and any other interval shows "Days".
        lblStayMeasUnit.SetText(
            bookingProfile.BillingInterval == BillingInterval.ByNight ?
                Translator.GetString("Nights") :
                Translator.GetString("Days"));

        // The profile's plural location name is given an upper-case first letter before it is
        // formatted into the translated text.
        lblLocations.SetText(
            string.Format(
                Translator.GetString("LocationsRangeToInfo", "AdvancedOperations"),
                bookingProfile.LocationPluralName.ToFirstUpper()));
        #region Arrival date and time

        // Connects the date entry and its chooser button as a single choose field, with a callback
        // for the chooser result.
        ChooseFieldHelper.AttachHandlers(
                txtArrivalDate,
                btnArrivalDate,
                DataField.Booking_ArrivalDate,
                OnFillingRepositoryChecklistWindowSaved,
                null);
        txtArrivalDate.KeyPressEvent += OnArrivalDateKeyPress;
        txtArrivalDate.Focused += OnArrivalDateFocused;
        txtArrivalDate.ButtonPressEvent += OnArrivalDateButtonPress;
        txtArrivalDate.Changed += OnButtonAcceptDeparturesClicked;

        // When the profile disables times, the entry stays hidden and no Changed handler is
        // attached. The time getters then return null.
        if (bookingProfile.EnableArrivalAndDepartureTimes)
        {
            txtArrivalTime.Visible = true;
            txtArrivalTime.Changed += OnArrivalDateChanged;
        }
        else
            txtArrivalTime.Visible = false;

        #endregion

        #region Departure date and time

        // Departure gets the same entry, button and key handlers as arrival, but with its own
        // focus and change handlers.
        ChooseFieldHelper.AttachHandlers(
                txtDepartureDate,
                btnDepartureDate,
                DataField.Booking_ArrivalDate,
                OnArrivalTextChanged,
                null);
        txtDepartureDate.KeyPressEvent += OnDepartureDateKeyPress;
        txtDepartureDate.Focused += OnDepartureDateFocused;
        txtDepartureDate.ButtonPressEvent += OnDepartureDateButtonPress;
        txtDepartureDate.Changed += OnDepartureDateChanged;

        if (bookingProfile.EnableArrivalAndDepartureTimes)
        {
            txtDepartureTime.Visible = true;
            txtDepartureTime.Changed += OnDepartureTimeChanged;
        }
        else
            txtDepartureTime.Visible = false;

        #endregion

        #region Stay

        // Keys are the integers 1 to 10. Values use the invariant culture, so the shown text is
        // "1" through "10" regardless of the user's locale.
        var stays = new List<KeyValuePair<int, string>>();

        for (var i = 1; i <= 10; ++i)
        {
            stays.Add(new KeyValuePair<int, string>(i, i.ToString(CultureInfo.InvariantCulture)));
        }

        // "KeyValue" and "Value" name the pair members that the combo uses for its key and its
        // display text.
        cbeStay.Load(
            stays,
            "KeyValue",
            "Value",
            true);

        cbeStay.Entry.Changed += OnStayCountChanged;

        #endregion

        #region Locations

        // Same scheme as the stay list, with the range limited to 1 through 5.
        var lcations = new List<KeyValuePair<int, string>>();

        for( var i = 1; i <= 5; ++i )
        {
            lcations.Add( new KeyValuePair<int, string>( i, i.ToString( CultureInfo.InvariantCulture ) ) );
        }

        cbeLocations.Load(
            lcations,
            "KeyValue",
            "Value",
            true);

        cbeLocations.Entry.Changed += OnLocationCountChanged;

        #endregion

        #endregion

        #region Initialize UI elements defined in parent class

        PartnerVisible = true;
        UserVisible = true;

        // The toggle pair is added to algMiddlePannel before the second grid is made visible.
        BuildToggleButtons();
        SecondGridDescriptionVisible = true;
        SecondGridVisible = true;

        lblPaid = new Label
        {
            Xalign = 1,
            Xpad = 5,
            Markup = new PangoStyle
            {
                Italic = true,
                Bold = true,
                Size = PangoStyle.TextSize.Small,
                Text = Translator.GetString("InfoAutomaticTax")
            },
        };
        // Row 1 to 2 and column 0 to 1 of tblTotal held chkTax. Removing it first frees the cell
        // for lblPaid.
        tblTotal.Remove(chkTax);
        tblTotal.Attach(lblPaid, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        lblPaidValue = new Label
        {
            Xalign = 1,
            Xpad = 5,
            Markup = new PangoStyle
            {
                Italic = true,
                Bold = true,
                Size = PangoStyle.TextSize.Small,
                Text = "InfoTotalWithoutTax"
            },
        };
        tblTotal.Remove(lblTaxValue);
        tblTotal.Attach(lblPaidValue, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        ArrivalActionButton = new PictureButton(Translator.GetString("EquivalentBills"));
        ArrivalActionButton.SetImage(FormHelper.LoadLocalImage("EquivalentBills.png"));
        ArrivalActionButton.Clicked += CheckInPendingDetails;
        vbxAdditionalButtons.PackStart(ArrivalActionButton, false, true, 0);

        DepartureActionButton = new PictureButton(Translator.GetString("BookingQuotes"));
        DepartureActionButton.SetImage(FormHelper.LoadLocalImage("BookingQuote.png"));
        // The check-out validation runs before the chooser opens, so an invalid state shows no
        // chooser. Only details that pass CanCheckOutDetail are offered, and an empty choice
        // returns with no change. Each chosen detail is checked out, then the grid refreshes once.
        DepartureActionButton.Clicked +=
            (o, args) =>
            {
                if (!ValidateCheckOut(operation, null, bookingProfile))
                    return;

                var chosenDetails = BookingLocationChooser.ChooseBookingDetails(operation, CanCheckOutDetail, bookingProfile, true, false);
                if( chosenDetails.Length == 0 )
                    return;

                foreach (var d in chosenDetails)
                    CheckOutDetail(d, bookingProfile);

                UpdateGridView();

                return;
            };
        vbxAdditionalButtons.PackStart(DepartureActionButton, false, true, 0);

        ConfirmedActionButton = new PictureButton(Translator.GetString("MaintenanceOrder"));
        ConfirmedActionButton.SetImage(FormHelper.LoadLocalImage("TechnicalDocumentation.png"));
        // Offers only details for which IsPendingStatus holds, and marks each chosen one as a
        // no-show. No validation step runs before the chooser.
        ConfirmedActionButton.Clicked +=
            (o, args) =>
            {
                var chosenDetails = BookingLocationChooser.ChooseBookingDetails(operation, IsPendingStatus, bookingProfile, true, false);
                if (chosenDetails.Length == 0)
                    return;

                foreach (var d in chosenDetails)
                    MarkNoShow(operation, d, bookingProfile);

                UpdateGridView();

                return;
            };
        vbxAdditionalButtons.PackStart(ConfirmedActionButton, false, true, 0);

        #region Actions

        var relatedOperationsMenu = new Menu();

        PaymentMenuItem = new ImageMenuItem(Translator.GetString("CreateEquivalentBill"));
        PaymentMenuItem.Image = FormHelper.LoadImage(StringResolver.ResolveString(-1291020917));
        PaymentMenuItem.Activated += OnPaymentActivated;
        relatedOperationsMenu.Append(PaymentMenuItem);

        CollectDueMenuItem = new ImageMenuItem(Translator.GetString("BookingQuote"));
        CollectDueMenuItem.Image = FormHelper.LoadImage("NewBookingQuote.png");
        CollectDueMenuItem.Activated += OnCollectDueActivated;
        relatedOperationsMenu.Append(CollectDueMenuItem);

        CheckOutMenuItem = new ImageMenuItem(Translator.GetString("CreateMaintenanceOrder"));
        CheckOutMenuItem.Image = FormHelper.LoadImage(StringResolver.ResolveString(-1291020917));
        CheckOutMenuItem.Activated += OnCheckOutClicked;
        relatedOperationsMenu.Append(CheckOutMenuItem);

        DetailsMenuItem = new ImageMenuItem(Translator.GetString("UpdateMaintenanceOrder"));
        DetailsMenuItem.Image = FormHelper.LoadLocalImage("UpdateMaintenance.png");
        DetailsMenuItem.Activated += OnRefreshDetails;
        relatedOperationsMenu.Append(DetailsMenuItem);

        relatedOperationsMenu.ShowAll();

        // A picture button with a drop-down menu stands in for a menu bar. The Alignment's
        // 20-pixel top padding sets it apart from the buttons above.
        ActionsMenuItem = new PictureButton(
            Translator.GetString("RelatedOperations", StringResolver.ResolveString(-1291021007)));
        ActionsMenuItem.SetImage(FormHelper.LoadImage("Operations.png"));
        ActionsMenuItem.DropDownMenu = relatedOperationsMenu;

        var insetPayments = new Alignment(0, 0, 1, 1)
        {
            TopPadding = 20
        };
        insetPayments.Add(ActionsMenuItem);

        vbxAdditionalButtons.PackStart(insetPayments, false, true, 0);

        #endregion

        // The split and merge items share one drop-down button, and each item has its own
        // activation handler.
        var menuRecommendedRate = new Menu();

        SplitDetailMenuItem = new ImageMenuItem(Translator.GetString("AssignRate"));
        SplitDetailMenuItem.Image = FormHelper.LoadImage("AssignRate.png");
        SplitDetailMenuItem.Activated += OnMenuSplitItemActivated;
        menuRecommendedRate.Append(SplitDetailMenuItem);

        MergeDetailsMenuItem = new ImageMenuItem(Translator.GetString("DeassignRate"));
        MergeDetailsMenuItem.Image = FormHelper.LoadImage("DeassignRate.png");
        MergeDetailsMenuItem.Activated += OnMenuButtonMergeActivated;
        menuRecommendedRate.Append(MergeDetailsMenuItem);

        menuRecommendedRate.ShowAll();

        SplitMergeButton = new PictureButton(Translator.GetString(StringResolver.ResolveString(-1290944164)));
        SplitMergeButton.SetImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290987802)));
        SplitMergeButton.DropDownMenu = menuRecommendedRate;

        vbxAdditionalButtons.PackStart(SplitMergeButton, false, true, 0);

        var menuRatesGlobal = new Menu();

        RefundDepositMenuItem = new ImageMenuItem(Translator.GetString("BookingQuote"));
        RefundDepositMenuItem.Image = FormHelper.LoadImage("NewBookingQuote.png");
        RefundDepositMenuItem.Activated += OnCancelPaymentsClicked;
        menuRatesGlobal.Append(RefundDepositMenuItem);
        menuRatesGlobal.ShowAll();

        RefundDepositButton = new PictureButton(Translator.GetString("RemoveNotAvailableGlobal"));
        RefundDepositButton.SetImage(FormHelper.LoadImage("Remove.png"));
        RefundDepositButton.DropDownMenu = menuRatesGlobal;

        vbxAdditionalButtons.PackStart(RefundDepositButton, false, true, 0);

        // Shows every button and menu host packed above in a single call.
        algAdditionalButtons.ShowAll();

        // Without this access right, the Settings button gets no image, label or click handler,
        // and it is not shown here.
        if (BusinessDomain.LoggedInUser.HasAccess("Module.Booking.Setting"))
        {
            btnSettings.SetChildImage(FormHelper.LoadImage("Settings.png"));
            btnSettings.SetChildLabelText(Translator.GetString("Settings"), false);
            btnSettings.Clicked += AdvancedOperationsMainMenuLauncher.CloseAllPagesThenRun;

            btnSettings.ShowAll();
        }

        #endregion

        // Runs last because it writes into widgets created above, such as cbeLocations.Entry. It
        // also builds the grids that the toggle views switch between.
        ReInitializeForm(id);

        CheckLicense();
    }
    /// <summary>
    /// Both toggles have CanFocus turned off, so keyboard focus stays on the editing widgets. Both
    /// route to OnViewToggled, and only the grid toggle starts active.
    /// </summary>
    private void BuildToggleButtons()
    {
        var vb = new HBox();
        vb.Spacing = 8;

        gridModeToggle = new ToggleButton { Active = true };
        gridModeToggle.CanFocus = false;
        gridModeToggle.Add(
            new Label
            {
                Markup = new PangoStyle
                {
                    Bold = true,
                    Size = PangoStyle.TextSize.Medium,
                    Text = string.Format(Translator.GetString("BookingTypeAvailability", "AdvancedOperations"), bookingProfile.LocationPluralName).ToFirstUpper()
                }
            });
        gridModeToggle.Toggled += OnViewToggled;
        vb.PackStart(gridModeToggle, false, true, 0);

        chkUseDefaultLocation = new ToggleButton();
        chkUseDefaultLocation.CanFocus = false;
        chkUseDefaultLocation.Add(
            new Label
            {
                Markup = new PangoStyle
                {
                    Bold = true,
                    Size = PangoStyle.TextSize.Medium,
                    Text = string.Format(Translator.GetString(StringResolver.ResolveString(-1291021600), "AdvancedOperations"), bookingProfile.LocationPluralName).ToFirstUpper()
                }
            });
        chkUseDefaultLocation.Toggled += OnViewToggled;
        vb.PackStart(chkUseDefaultLocation, false, true, 0);

        algMiddlePannel.Add(vb);
        algMiddlePannel.ShowAll();
    }
    /// <summary>
    /// Keeps exactly one of the two toggles active. Clicking the inactive one makes it active, and
    /// it deactivates its partner. Clicking the active one deactivates it, so the else branch
    /// activates the partner, whose own Toggled call then switches the views. For example, clicking
    /// an active gridModeToggle ends with chkUseDefaultLocation active and the secondary scroller
    /// visible. GTK emits Toggled only when Active really changes, which stops the loop.
    /// </summary>
    private void OnViewToggled(object o, EventArgs args)
    {
        var btn = (Gtk.ToggleButton)o; 

        if (btn.Active)
        {
            if (btn == gridModeToggle)
            {
                chkUseDefaultLocation.Active = false;
                // Closes any open cell edit in listView before its scroller is hidden, so no edit
                // stays pending in the hidden view.
                listView.CancelCellEdit();
                secondaryScroller.Visible = false;
                primaryScroller.Visible = true;
            }
            else
            {
                gridModeToggle.Active = false;
                grid.CancelCellEdit();
                secondaryScroller.Visible = true;
                primaryScroller.Visible = false;
            }
        }
        else
        {
            // Turning a button off re-activates its partner. That partner's Toggled call then does
            // the view switch.
            if (btn == gridModeToggle)
            {
                chkUseDefaultLocation.Active = true;
            }
            else
            {
                gridModeToggle.Active = true;
            }
        }
    }
    #endregion

    #region Specific methods

    /// <summary>
    /// The typed text is tried first. It counts only when it yields more than zero minutes or
    /// equals the resolved literal, so text that gives zero minutes falls back to the profile's
    /// DefaultArrivalTime under the same test. If both fail, the result is null.
    /// </summary>
    private TimeSpan? GetArrivalTime()
    {
        if (!txtArrivalTime.Visible)
            return null;

        var arrivalTime = BusinessDomain.GetTimeValue(txtArrivalTime.Text);
        if (arrivalTime.TotalMinutes > 0d || txtArrivalTime.Text == StringResolver.ResolveString(-1291023065))
            return arrivalTime;

        arrivalTime = BusinessDomain.GetTimeValue(bookingProfile.DefaultArrivalTime);
        if (arrivalTime.TotalMinutes > 0d || bookingProfile.DefaultArrivalTime == StringResolver.ResolveString(-1291023065))
            return arrivalTime;

        return null;
    }
    /// <summary>
    /// Mirrors GetArrivalTime for the departure entry and DefaultDepartureTime, with the same
    /// zero-minute fallback rule.
    /// </summary>
    private TimeSpan? GetDepartureTime()
    {
        if (!txtDepartureTime.Visible)
            return null;

        var departureTime = BusinessDomain.GetTimeValue(txtDepartureTime.Text);
        if (departureTime.TotalMinutes > 0d || txtDepartureTime.Text == StringResolver.ResolveString(-1291023065))
            return departureTime;

        departureTime = BusinessDomain.GetTimeValue(bookingProfile.DefaultDepartureTime);
        if (departureTime.TotalMinutes > 0d || bookingProfile.DefaultDepartureTime == StringResolver.ResolveString(-1291023065))
            return departureTime;

        return null;
    }

    #endregion

    #region WbpOperationBase implementation

    /// <summary>
    /// The base reset runs first. An existing booking then has its partner, user and note restored
    /// and enters edit mode. A new one gets the logged-in user and a default partner and enters new
    /// mode. Both paths refresh the booking fields before any grid is built.
    /// </summary>
    protected override void ReInitializeForm(long? id)
    {
        base.ReInitializeForm(id);

        if (id.HasValue)
        {
            operation = Booking.GetById(id.Value);
            if (operation == null)
                throw new OperationNotFoundException();

            SetPartnerName(operation.PartnerId);
            SetUserName(operation.UserId);
            SetNote();

            RefreshBookingFields(null, null);

            // Shows how many additional details the booking has. When the text differs, assigning
            // it raises the OnLocationCountChanged handler attached in InitializeControls.
            cbeLocations.Entry.Text = operation.AdditionalDetails.Count.ToString();

            SetOperationTotalAndEditMode();
        }
        else
        {
            operation = new Booking();
            // A new booking records the logged-in user's id before SetUser fills the user field.
            operation.LoggedInUserId = BusinessDomain.LoggedInUser.Id;

            SetPartnerName();
            SetUser(BusinessDomain.LoggedInUser);
            SetNote();

            RefreshBookingFields(null, null);

            cbeLocations.Entry.Text = StringResolver.ResolveString(-1290932583);

            SetOperationTotalAndNewMode();
        }

        // The three views are initialized only after operation is set. Binding follows all three,
        // and the saved grid and panel state is applied last.
        InitializeGrid();
        InitializeLocationView();
        InitializePriceRateView();

        BindGrid();

        LoadGridsAndPanelsState();
    }

    #endregion
}

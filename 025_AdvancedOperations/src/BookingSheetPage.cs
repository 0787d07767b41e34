/*
 * Drives the booking sheet page. It shows a grid with one row per location or location type and
 * one column per day or hour, draws the bookings over it, and lets the user drag a booking to new
 * dates or rows. Every reload goes through ScheduleRefresh, which throttles, takes a shared
 * semaphore and queues ModelLoaderIdle on the GTK idle loop. The periodic timer, external
 * operation changes, popup saves and the side-panel controls all reach it, the last two through
 * the debounce helper. ModelLoaderIdle calls RecreateModelIfNeed, which copies the side-panel
 * settings into BookingConfiguration and rebuilds the columns, then builds the rows and assigns
 * the loaded bookings. The press, motion and release handlers share drag state stored on each
 * LocationRow, and a finished drag is saved only after a confirmation dialog and a transaction
 * that can be retried.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Action = System.Action;
using GtkResponseType = Gtk.ResponseType;
using MessageButtons = Warehouse.Business.MessageButtons;

/// <summary>
/// Booking sheet WBP
/// </summary>
internal sealed partial class BookingSheetPage
: WbpBase, IAutoSaveablePage, IOperationSingletonPage
{

#region members

#pragma warning disable 649
#pragma warning disable 169
#pragma warning disable 414

	/// <summary>
	/// Root container
	/// </summary>
	[Widget] private VBox vbxBookingSheetRoot = null;

	/// <summary>
	/// Side panel
	/// </summary>
	[Widget] private VBox vboView = null;

	/// <summary>
	/// Name of selected location
	/// </summary>
	[Widget] private Label lblLocation = null;
	/// <summary>
	/// Text typed here is copied into the grid's auto filter, and the grid's filter text is copied
	/// back; inAutoFilterEvent stops the two handlers from triggering each other.
	/// </summary>
	[Widget] private Entry txtLocation = null;

	/// <summary>
	/// Location type label
	/// </summary>
	[Widget] private Label lblLocationType = null;

	/// <summary>
	/// Location types tree
	/// </summary>
	[Widget] private Alignment algLocationType = null;

	/// <summary>
	/// View
	/// </summary>
	[Widget] private Label lblView = null;

	/// <summary>
	/// View mode combo
	/// </summary>
	[Widget] private ComboBox cboView = null;

	/// <summary>
	/// Caption above the group of summary-row check boxes.
	/// </summary>
	[Widget] private Label lblDisplayedInformation = null;

	/// <summary>
	/// Chooses which figure the location-type cells show; RecreateModelIfNeed makes it visible only
	/// in the location-types view and stores its value in BookingSheetLocationTypeViewType.
	/// </summary>
	[Widget] private ComboBox cboLocationTypeView = null;
	/// <summary>
	/// Adds the status column in the location views; in the location-types view RecreateModelIfNeed
	/// clears and hides it.
	/// </summary>
	[Widget] private CheckButton chkLocationStatus = null;
	/// <summary>
	/// This check box and the four after it each turn on one summary row built by MergeRows, and
	/// each is mirrored into a ShowBookingSheetSummary setting.
	/// </summary>
	[Widget] private CheckButton chkTotalLocations = null;
	[Widget] private CheckButton chkTotalGuests = null;
	[Widget] private CheckButton chkInUseLocations = null;
	[Widget] private CheckButton chkFreeLocations = null;
	[Widget] private CheckButton chkOccupancyPercent = null;

	/// <summary>
	/// Toggles side panel
	/// </summary>
	[Widget] private ToggleButton btnView = null;

	/// <summary>
	/// Grid container
	/// </summary>
	[Widget] private Alignment algGrid = null;

	/// <summary>
	/// Holds the date picker created in SetupEnableCheckCenterByTime; the picked date becomes the
	/// middle of the visible range.
	/// </summary>
	[Widget] private Alignment algBookingDate = null;

	/// <summary>
	/// Zoom
	/// </summary>
	[Widget] private Label lblZoom = null;
	/// <summary>
	/// Shows the zoom as a day count, rewritten by UpdateZoom.
	/// </summary>
	[Widget] private Label lblZoomValue = null;
	/// <summary>
	/// Zoom in days, bounded by the profile's minimum and maximum zoom; it sets how many days the
	/// grid spans.
	/// </summary>
	[Widget] private HScale hscZoom = null;
	/// <summary>
	/// Each press of these buttons moves the zoom by one day, and the scale's value-changed handler
	/// then updates the label, the setting and the refresh.
	/// </summary>
	[Widget] private Button btnZoomDec = null;
	[Widget] private Button btnZoomInc = null;

#pragma warning restore 649
#pragma warning restore 169
#pragma warning restore 414

	/// <summary>
	/// Page global title
	/// </summary>
	private string additionalPageDescription = null;

	/// <summary>
	/// Current profile
	/// </summary>
	private readonly BookingProfile profile = null;

	/// <summary>
	/// Status refresh timer
	/// </summary>
	private System.Timers.Timer refreshTimer = null;

	/// <summary>
	/// Debounce
	/// </summary>
	private DebounceHelper debounce = null;

	/// <summary>
	/// Check tree of location types with a special row of id -1 standing for all types; its checked
	/// ids feed enabledGroupIds.
	/// </summary>
	private GroupsPanel<GroupBase> locationTypesPanel = null;
	/// <summary>
	/// Date picker whose selected date is the centre of the range computed in RecreateModelIfNeed.
	/// </summary>
	private DateTimePickerBox bookingDatePanel = null;

	/// <summary>
	/// Booking grid
	/// </summary>
	private ListView bookingList = null;

	/// <summary>
	/// Grid scrolling panel
	/// </summary>
	private ScrolledWindow bookingListScrollPanel = null;

	/// <summary>
	/// Grid model
	/// </summary>
	private BindingListModel<LocationBase> bookingListModel = null;

	/// <summary>
	/// <c>true</c> if the date was changed in the date panel
	/// </summary>
	private bool moveToLeft = false;

	/// <summary>
	/// Single booking popup panel
	/// </summary>
	private BookingPreviewTooltip periodsPropertiesCardView = null;

	/// <summary>
	/// Multiple bookings popup panel
	/// </summary>
	private BookingListPreviewTooltip periodsQuote = null;

	/// <summary>
	/// Semaphore for auto filter check
	/// </summary>
	private bool inAutoFilterEvent = false;

	/// <summary>
	/// Column with location statuses
	/// </summary>
	private Column columnStatus = null;

	/// <summary>
	/// Time of last update of locations
	/// </summary>
	private DateTime? locationsUpdateTime = null;

	/// <summary>
	/// Locations
	/// </summary>
	private List<Location> locations = null;

	/// <summary>
	/// Time of last update of location types
	/// </summary>
	private DateTime? locationTypesUpdateTime = null;

	/// <summary>
	/// Location types
	/// </summary>
	private List<LocationsTag> locationTypes = null;

	/// <summary>
	/// Internal semaphore
	/// </summary>
	private bool inCheckEvent = false;

	/// <summary>
	/// Enabled groups
	/// </summary>
	/// <remarks>
	/// If <c>null</c> then no group filter
	/// </remarks>
	private HashSet<long> enabledGroupIds = null;

	/// <summary>
	/// Time of last model refresh
	/// </summary>
	private DateTime? lastFilterUpdate = null;

	/// <summary>
	/// First visible date
	/// </summary>
	private DateTime leftDate;

	/// <summary>
	/// Last visible date
	/// </summary>
	private DateTime rightDate;

	/// <summary>
	/// <c>true</c> if the booking operation page was prepared
	/// </summary>
	private bool operationPagePrepared = false;

	/// <summary>
	/// Last state of changing of displayed items
	/// </summary>
	private ObjectsContainer<DateTime, long> lastBooking = null;

	/// <summary>
	/// Last state of changing of displayed items
	/// </summary>
	private ObjectsContainer<DateTime, long> lastBookingDetail = null;

	/// <summary>
	/// Last state of changing of displayed items
	/// </summary>
	private ObjectsContainer<DateTime, long> lastBookingPlan = null;

	/// <summary>
	/// Last state of changing of displayed items
	/// </summary>
	private ObjectsContainer<DateTime, long> lastPeriod = null;

	/// <summary>
	/// Inner model filling semaphore
	/// </summary>
	private static readonly Semaphore model_semaphore = new Semaphore(1, 1);

	/// <summary>
	/// Loaded bookings or <c>null</c>
	/// </summary>
	private List<Booking> lastSelectedArea = null;

#endregion

	public BookingSheetPage()
	{
		// The profile is read before LeftAlign because the initialization steps use its location
		// names, billing interval and zoom limits.
		profile = BookingProfile.GetCurrent();

		LeftAlign();
	}

	/// <summary>
	/// Returned as an untranslated key; PageTitle returns the translated text set in
	/// InitializeControls.
	/// </summary>
	public override string PageDescription => "WBP_Booking_sheet";

	/// <summary>
	/// Passed to FormHelper.TryHandleKeyPress together with every key that is not Escape.
	/// </summary>
	private string WidgetPath => "Warehouse/Warehouse.AdvancedOperations/Glade/Booking/mz.glade";

	public bool AlwaysAllowAdd => false;

	/// <summary>
	/// Grid state is not persisted; RealignList rebuilds the columns from the booking configuration
	/// instead.
	/// </summary>
	protected override bool PersistGridsState => false;

#region init

	/// <summary>
	/// Load glade, create controllers
	/// </summary>
	private void LeftAlign()
	{
		// The Glade file is loaded first because it fills the [Widget] fields that every following
		// step uses.
		ComponentHelper.LoadLocalGlade(this, "Booking", "mz.glade");

		Add(vbxBookingSheetRoot);

		// Keys are handled both on the root box and when forwarded from outside the page through
		// OuterKeyPressed.
		vbxBookingSheetRoot.KeyPressEvent += BaseKeyPressed;
		OuterKeyPressed += BaseKeyPressed;

		InitializeFields();
		InitializeControls();

		InitializeControllers();

		InitializeGrid();

		SetupEnableCheckCenterByTime();

		// The debounce and the date panel must exist before this first refresh, because
		// ModelLoaderIdle returns early while debounce is null and RecreateModelIfNeed reads the
		// date panel.
		ScheduleRefresh();

		UpdateStatus(false);

		// Operations saved elsewhere reach this page through this static event;
		// OnPageCloseRequested removes the handler again.
		Operation.ExternalChange += HandleOperationExternalChange;

		// The periodic timer starts last, after the first load has been queued.
		StartPeriodicRefresh();
	}

	/// <summary>
	/// Keypress method
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Key event args</param>
	private void BaseKeyPressed(object o, KeyPressEventArgs @as)
	{
		// Escape closes the page and skips any further key handling.
		if (@as.Event.Key == Gdk.Key.Escape)
		{
			RequestClose();
			return;
		}

		// Every other key is handed to FormHelper.TryHandleKeyPress.
		FormHelper.TryHandleKeyPress(o, @as, WidgetPath);
	}

	/// <summary>
	/// Checks booking sheet status
	/// </summary>
	/// <param name="o">Update anyway</param>
	private bool UpdateStatus(bool o)
	{
		// Returns false, meaning no limit, when the secondary license status is Available.
		// Otherwise the limit dialog shows at most once: after it sets feature flag 21, calls with
		// o false return true silently, while o true forces the dialog again.
		var consumer = LicenseStatusConsumer.GetInstance();
		if (consumer != null && consumer.GetSecondaryStatus() == LicenseConsumerStatus.Available)
		{
			return false;
		}

		if (LicenseStatusConsumer.GetFeatureFlag21() && !o)
		{
			return true;
		}

		LicenseManager.ShowErrorDialog(Translator.GetString("Limitations_Booking_Sheet_status_Limited"));
		LicenseStatusConsumer.SetFeatureFlag21(true);
		return true;
	}

	/// <summary>
	/// Seters and getters
	/// </summary>
	private void InitializeFields()
	{
	}

	/// <summary>
	/// Controls initialize
	/// </summary>
	private void InitializeControls()
	{
		// PageTitle returns this translated text.
		additionalPageDescription = Translator.GetString("WBP_Booking_sheet");

		lblLocation.SetText(Str.ToFirstUpper(profile.LocationSingleName));

		lblLocationType.SetText(Str.ToFirstUpper(profile.LocationTypeSingleName));

		lblView.SetText(Translator.GetString("View_mode"));
		lblDisplayedInformation.SetText(Translator.GetString("Displayed_information"));

		// Each label puts the profile's location name into a translated template, and
		// Str.ToFirstUpper capitalizes the result.
		chkLocationStatus.Label = Str.ToFirstUpper(string.Format(Translator.GetString("Show_the__0__status", StringResolver.ResolveString(-1290941646)), profile.LocationSingleName));
		chkTotalLocations.Label = Str.ToFirstUpper(string.Format(Translator.GetString("Total__0_", StringResolver.ResolveString(-1290941646)), profile.LocationPluralName));
		chkTotalGuests.Label = Translator.GetString("Total_guests");
		chkInUseLocations.Label = Str.ToFirstUpper(string.Format(Translator.GetString("In_use__0_", StringResolver.ResolveString(-1290941646)), profile.LocationPluralName));
		chkFreeLocations.Label = Str.ToFirstUpper(string.Format(Translator.GetString("Free__0_", StringResolver.ResolveString(-1290941646)), profile.LocationPluralName));
		chkOccupancyPercent.Label = Translator.GetString("Occupancy_percent");

		btnView.SetChildLabelText(Translator.GetString("View_mode"), false);

		lblZoom.SetText(Translator.GetString("Zoom_out"));
	}

	/// <summary>
	/// On page adding method
	/// </summary>
	public override void OnPageAdding()
	{
		// Throwing WorkPageAddException stops the page from being added when the user lacks access
		// to the resolved restriction entry.
		if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291004029)))
		{
			throw new WorkPageAddException(Translator.GetString("can_t_open_this_page_because_the_access_to_this_page_has_been_restricted"));
		}

		OnPageAddingFinish();
	}

	/// <summary>
	/// On page close method
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Page close args</param>
	protected override void OnPageCloseRequested(object o, WorkBookPageCloseArgs @as)
	{
		// Teardown removes the event handler first so that no new loads get queued, then stops and
		// releases the timer. It disposes and nulls the debounce, which makes any already queued
		// ModelLoaderIdle return without loading.
		Operation.ExternalChange -= HandleOperationExternalChange;

		refreshTimer.Stop();
		refreshTimer.Dispose();
		refreshTimer = null;

		debounce.Dispose();
		debounce = null;

		BookingPlanEntity.Flush();
	}

	/// <summary>
	/// View profile
	/// </summary>
	public override ViewProfile ViewProfile =>
		ViewProfile.GetByName(StringResolver.ResolveString(-1291014551)) ?? new ViewProfile { Name = StringResolver.ResolveString(-1291014551) };

	/// <summary>
	/// WBP title.
	/// You have the right to write extended description of the WBP contents
	/// </summary>
	public override string PageTitle => additionalPageDescription;

	/// <summary>
	/// Handle external changes (any change in the entity class, including change in other WBPs)
	/// </summary>
	private void HandleOperationExternalChange(object o, OperationExternalChangeEventArgs @as)
	{
		// In this handler only booking, invoice, payment and waybill changes trigger a reload, and
		// ScheduleRefresh may still drop it within 1.5 seconds of the last load.
		var set = @as.ChangedOperationTypes;
		if (set.Contains(OperationType.BookingConfirmation) || set.Contains(OperationType.BookingGuestsArrival) || set.Contains(OperationType.BookingGuestsDeparture) ||
		    set.Contains(OperationType.Invoice) || set.Contains(OperationType.Payment) || set.Contains(OperationType.Waybill))
		{
			ScheduleRefresh();
		}
	}

	/// <summary>
	/// Periodic update method
	/// </summary>
	private void StartPeriodicRefresh()
	{
		// A second call leaves the running timer as it is.
		if (refreshTimer != null)
		{
			return;
		}
		else
		{
			// System.Timers.Timer raises Elapsed on a thread-pool thread; HandleRefreshTimeout
			// only queues work with GLib.Idle.Add, so the grid is touched on the GTK loop.
			// Example: a setting of 60 seconds gives an interval of 60000 ms.
			refreshTimer = new System.Timers.Timer()
			{
				Interval = BookingConfiguration.Addin.LocationsStatusRefresh * 1000 /* make interval to milliseconds */
			};

			refreshTimer.Elapsed += HandleRefreshTimeout;
			refreshTimer.Start();
		}
	}

	public AutoSavePageState GetCurrentState()
	{
		// The saved state carries only the class name, and SetCurrentState ignores what it
		// receives, so a reopened page starts from the booking configuration.
		var pageState = new AutoSavePageState();

		pageState.ClassName = StringResolver.ResolveString(-1290995430);

		return pageState;
	}

	public void SetCurrentState(AutoSavePageState o)
	{
	}

#endregion

	/// <summary>
	/// Get all locations
	/// </summary>
	private List<Location> GetLocations()
	{
		// Reloads when nothing is cached, the list is empty or 30 seconds have passed. Example: a
		// list loaded at 10:00:00 is reused by a call at 10:00:20 and reloaded by one at 10:00:31.
		if (locations == null || locations.Count == 0 || !locationsUpdateTime.HasValue || locationsUpdateTime.Value.AddSeconds(30) < DateTime.Now)
		{
			locationsUpdateTime = DateTime.Now;
			locations = profile.GetAllLocations();
		}

		return locations;
	}

	/// <summary>
	/// Get all location types
	/// </summary>
	private List<LocationsTag> GetLocationTypes()
	{
		// Same 30-second cache as GetLocations, kept separately for location types.
		if (locationTypes == null || locationTypes.Count == 0 || !locationTypesUpdateTime.HasValue || locationTypesUpdateTime.Value.AddSeconds(30) < DateTime.Now)
		{
			locationTypesUpdateTime = DateTime.Now;
			locationTypes = profile.GetAllLocationTypes();
		}

		return locationTypes;
	}

	/// <summary>
	/// Filled controls
	/// </summary>
	private void InitializeControllers()
	{
		// Side panel

		// Location text

		txtLocation.Changed += HandleTextLocationChanged;

		// Location types tree

		locationTypesPanel = new GroupsPanel<GroupBase>(true)
		{
			HideDeletedGroup = true,
			GroupType = GroupType.Location
		};

		locationTypesPanel.GroupsTree.HeadersVisible = false;

		locationTypesPanel.HscrollbarPolicy = PolicyType.Never;

		locationTypesPanel.Show();

		// A fresh list is fetched here, not the cached one, because a special row with id -1 for
		// all types is inserted at its head.
		var locationTypes = profile.GetAllLocationTypes();

		locationTypes.Insert(0, new LocationsTag()
		{
			Id = -1,
			Name = string.Format(Translator.GetString("_All_location_types_1_", "Common"), profile.LocationTypePluralName),
			IsSpecial = true
		});

		locationTypesPanel.LoadGroups(locationTypes);

		// The all-types row starts checked, so enabledGroupIds stays null and no type filter
		// applies at first.
		locationTypesPanel.EnableGroupById(-1, true);

		locationTypesPanel.RowToggled += HandleRowToggled;

		var vp = new Viewport()
		{
			ShadowType = ShadowType.EtchedIn
		};

		vp.Show();

		vp.Add(locationTypesPanel);

		algLocationType.Add(vp);

		// View combo

		cboView.Load(new KeyValuePair<int, string>[]
		{
			new KeyValuePair<int, string>((int)BookingSheetViewType.Locations, Str.ToFirstUpper(profile.LocationSingleName)),
			new KeyValuePair<int, string>((int)BookingSheetViewType.LocationAndLocationType, Str.ToFirstUpper(profile.LocationSingleName + " & " + Str.ToFirstUpper(profile.LocationTypeSingleName))),
			new KeyValuePair<int, string>((int)BookingSheetViewType.LocationTypes, Str.ToFirstUpper(profile.LocationTypeSingleName))
		},
			selectedValue: (int)BookingConfiguration.Addin.BookingSheetViewType);

		// Location type view

		cboLocationTypeView.Load(new[]
		{
			new KeyValuePair<int, string>((int)BookingSheetLocationTypeViewType.Free, Translator.GetString("Free")),
			new KeyValuePair<int, string>((int)BookingSheetLocationTypeViewType.Total, Translator.GetString("Total")),
			new KeyValuePair<int, string>((int)BookingSheetLocationTypeViewType.Occupied, Translator.GetString("Occupied")),
			new KeyValuePair<int, string>((int)BookingSheetLocationTypeViewType.Occupancy, Translator.GetString("Occupancy"))
		},
			selectedValue: (int)BookingConfiguration.Addin.BookingSheetLocationTypeViewType);

		// Panels

		chkLocationStatus.Active = BookingConfiguration.Addin.ShowBookingSheetLocationStatus;

		// The controls start from the stored configuration; RecreateModelIfNeed later writes their
		// current values back into it.
		chkTotalLocations.Active = BookingConfiguration.Addin.ShowBookingSheetSummaryTotalLocations;
		chkTotalGuests.Active = BookingConfiguration.Addin.ShowBookingSheetSummaryTotalGuests;
		chkInUseLocations.Active = BookingConfiguration.Addin.ShowBookingSheetSummaryInUseLocations;
		chkFreeLocations.Active = BookingConfiguration.Addin.ShowBookingSheetSummaryFreeLocations;
		chkOccupancyPercent.Active = BookingConfiguration.Addin.ShowBookingSheetSummaryOccupancyPercent;

		// The handlers are attached only after the initial values are set, so loading the controls
		// does not trigger reloads.
		cboView.Changed += HandleViewChanged;
		cboLocationTypeView.Changed += HandleViewChanged;

		chkLocationStatus.Toggled += HandleViewChanged;
		chkTotalLocations.Toggled += HandleViewChanged;
		chkTotalGuests.Toggled += HandleViewChanged;
		chkInUseLocations.Toggled += HandleViewChanged;
		chkFreeLocations.Toggled += HandleViewChanged;
		chkOccupancyPercent.Toggled += HandleViewChanged;
	}

	private void HandleViewChanged(object sender, EventArgs e)
	{
		// Clearing lastFilterUpdate bypasses the 1.5-second throttle in ScheduleRefresh, so a view
		// change reloads at once.
		lastFilterUpdate = null;

		debounce.ExecuteNow();
	}

	/// <summary>
	/// Applies the checked location types as a filter
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Toggle args</param>
	private void HandleRowToggled(object o, ToggledArgs @as)
	{
		// inCheckEvent blocks re-entry while this handler changes checks in the panel itself.
		if (inCheckEvent)
		{
			return;
		}

		try
		{
			inCheckEvent = true;

			var store = locationTypesPanel.Store;
			// Column 1 of the store holds the checked flag and column 2 the LocationsTag of the
			// toggled row.
			store.GetIterFromString(out TreeIter iter, @as.Path);

			var enabled = (bool)store.GetValue(iter, 1);
			var locationType = (LocationsTag)store.GetValue(iter, 2);

			// Checking the all-types row leaves only it checked, and checking a type unchecks the
			// all-types row. Unchecking the last checked type checks the all-types row again, so
			// at least one row stays checked.
			if (enabled)
			{
				if (locationType.IsSpecial)
				{
					locationTypesPanel.SetEnabledGroupIds(new long[] { -1 });
				}
				else
				{
					locationTypesPanel.EnableGroupById(-1, false);
				}
			}
			else if (locationTypesPanel.GetEnabledGroupIds().Length == 0)
			{
				locationTypesPanel.EnableGroupById(-1, true);
			}
		}
		finally
		{
			inCheckEvent = false;
		}

		// A checked all-types row (-1) means no filter, stored as null.
		enabledGroupIds = new HashSet<long>(locationTypesPanel.GetEnabledGroupIds());
		if (enabledGroupIds.Contains(-1))
		{
			enabledGroupIds = null;
		}

		// Re-applying the current auto filter makes the model run its Adjustment again with the
		// new type set.
		bookingList.SetAutoFilter(bookingList.AutoFilterValue, true, false);
	}

	/// <summary>
	/// Filled grid
	/// </summary>
	private void InitializeGrid()
	{
		this.bookingList = new ListView()
		{
			Name = "bookingList"
		};

		bookingList.Show();

		var w = new ScrolledWindow();

		w.Add(bookingList);

		this.bookingListScrollPanel = w;

		bookingListScrollPanel.Show();

		algGrid.Add(bookingListScrollPanel);

		// Cells take focus and presses one by one with row selection off, and the auto filter is
		// the one mirrored by the location text box.
		bookingList.EnableAutoFilter = true;
		bookingList.AllowSelect = false;
		bookingList.CellsFucusable = true;
		bookingList.ManualFocusChange = true;
		bookingList.RulesHint = true;
		bookingList.Header1Visible = true;

		bookingList.CellButtonPressEvent += HandleBookingListButtonPress;
		bookingList.CellMotionNotifyEvent += HandleBookingListMotionNotify;
		bookingList.CellButtonReleaseEvent += HandleBookingListButtonRelease;

		bookingList.AutoFilterChanged += BookingListAutoFilterChanged;

		// When the pointer leaves the grid, the hover highlight kept as each row's first filter id
		// is cleared, with a redraw only if one was set.
		bookingList.LeaveNotifyEvent += (o, @as) =>
		{
			if (bookingListModel == null)
			{
				return;
			}

			var filterCleared = false;

			foreach (var item in bookingListModel.OfType<LocationRow>())
			{
				if (item.GetFirstFilterId().HasValue)
				{
					item.SetFirstFilterId(null);

					filterCleared = true;
				}
			}

			if (filterCleared)
			{
				bookingList.QueueDraw();
			}
		};

		// Both preview popups report saved operations back, so the sheet reloads at once.
		periodsPropertiesCardView = new BookingPreviewTooltip(this);
		periodsPropertiesCardView.AddOperationSaved(HandleOperationSaved);

		periodsQuote = new BookingListPreviewTooltip(this);
		periodsQuote.AddOperationSavedHandler(HandleListOperationSaved);
	}

	/// <summary>
	/// Closes the saved operation page and refreshes the sheet
	/// </summary>
	/// <param name="o">Saved operation page</param>
	/// <param name="as">Operation save args</param>
	private void HandleChangePart1Save(object o, OperationSavedEventArgs @as)
	{
		// The sender must be a WbpOperationBase. The handler removes itself so it runs once for
		// that page, closes the page on the idle loop after the save event returns, and then
		// reloads the sheet.
		WbpOperationBase dummy = (WbpOperationBase)o;

		dummy.OperationSaved -= HandleChangePart1Save;

		GLib.Idle.Add(() =>
		{
			dummy.RequestClose();
			return false;
		});

		debounce.ExecuteNow();
	}

	/// <summary>
	/// Handles press on booking grid: starts moving of a booking, shows booking preview or location status chooser
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Button event args</param>
	private void HandleBookingListButtonPress(object o, CellButtonEventArgs @as)
	{
		// A press on an area edge starts a resize and ends here; a press on an area body marks the
		// row for moving but returns false, so a preview may still open.
		if (CheckMovePeriodOnMouseMove(@as))
		{
			return;
		}

		// Previews are skipped in the location-types view, and only waiting, merged and confirmed
		// bookings are previewed.
		if (BookingConfiguration.Addin.BookingSheetViewType != BookingSheetViewType.LocationTypes &&
		    TryShowBookingPreview(@as, new[]
		    {
			    BookingStatus.Waiting,
			    BookingStatus.MergedUnit,
			    BookingStatus.Confirmed
		    }))
		{
			return;
		}

		// With no preview shown, both popups are hidden before the press is handled as a cell
		// click.
		periodsPropertiesCardView.Hide();
		periodsQuote.Hide();

		// Column 0 is the frozen name column, so only later columns start a range.
		if (@as.Cell.Column > 0)
		{
			if (bookingList.ColumnController.Count > @as.Cell.Column && @as.Cell.Row >= 0)
			{
				if (bookingListModel.Count > @as.Cell.Row)
				{
					var model = bookingListModel[@as.Cell.Row];

					LocationRow row = model as LocationRow;

					if (row != null)
					{
						// Starts a range selection at the pressed column; motion handling widens
						// it.
						row.SetLayout(new ObjectsContainer<int, int>(@as.Cell.Column, @as.Cell.Column));

						// A press on the status column opens the status chooser on the idle loop,
						// outside the press handler; the new status is kept only when the user
						// picks Ok with a selection made.
						if (columnStatus != null && columnStatus.Index == @as.Cell.Column)
						{
							GLib.Idle.Add(() =>
							{
								var form = new BookingStatusChooser(row.LocationStatus);

								try
								{
									if ((int)form.Run() == (int)GtkResponseType.Ok && form.SelectedItems.Length > 0)
									{
										row.LocationStatus = form.SelectedItem.Key;

										bookingList.QueueDraw();
									}
								}
								finally
								{
									form.Dispose();
								}

								return false;
							});
						}
					}

					bookingList.QueueDraw();
				}
			}
		}
	}

	/// <summary>
	/// Shows preview of the bookings under the pointer
	/// </summary>
	/// <param name="o">Button event args</param>
	/// <param name="statuses">Booking statuses that can be previewed</param>
	/// <returns><c>true</c> if a preview was shown</returns>
	private bool TryShowBookingPreview(CellButtonEventArgs o, BookingStatus[] statuses)
	{
		// No preview without a button event or a model.
		if (o?.EventButton == null || bookingListModel == null)
		{
			return false;
		}

		// A row with a dragged area marked as moved is in the middle of a drag, and no preview is
		// shown then.
		if (bookingListModel.OfType<LocationRow>().Any(row => row.HasFilterPair() && row.IsSelected()))
		{
			return false;
		}

		// Event coordinates are offset by the grid allocation so they match the rectangles stored
		// in the rows.
		var pointerX = o.EventButton.X + bookingList.Allocation.X;
		var pointerY = o.EventButton.Y + bookingList.Allocation.Y;

		var found = new List<ObjectsContainer<Booking, BookingDetail>>();

		// Collects the detail ids of every drawn rectangle under the pointer, across all rows.
		var detailIds = new HashSet<long>(bookingListModel.OfType<LocationRow>()
			.SelectMany(row => row.GetRectangles().Where(pair => pair.Value.Contains(pointerX, pointerY)).Select(pair => pair.Key)));

		if (detailIds.Count > 0)
		{
			foreach (var row in bookingListModel.OfType<LocationRow>().Where(row => row.GetBookings() != null))
			{
				foreach (var booking in row.GetBookings().Where(booking => booking?.AdditionalDetails != null))
				{
					foreach (var detail in booking.AdditionalDetails)
					{
						if (!detailIds.Contains(detail.DetailId))
						{
							continue;
						}

						// A booking is added once even when several of its details are hit, and
						// only when the hit detail's status is in statuses.
						if (Array.IndexOf(statuses, detail.BookingStatus) >= 0 && found.All(pair => pair.Value1.Id != booking.Id))
						{
							found.Add(new ObjectsContainer<Booking, BookingDetail>(booking, detail));
						}

						detailIds.Remove(detail.DetailId);

						// Each matched id is removed; once all ids are matched and nothing was
						// found, the search stops early with false.
						if (detailIds.Count == 0 && found.Count == 0)
						{
							return false;
						}
					}
				}
			}
		}

		periodsPropertiesCardView.Hide();
		periodsQuote.Hide();

		if (found.Count == 0)
		{
			return false;
		}

		// One booking opens the single card at the pointer; two or more open the list popup.
		if (found.Count == 1)
		{
			periodsPropertiesCardView.SetPosition(bookingList, new Gdk.Point((int)pointerX, (int)pointerY));
			periodsPropertiesCardView.ShowBooking(found[0].Value1, found[0].Value2);
			periodsPropertiesCardView.Show();
			return true;
		}

		periodsQuote.SetPosition(bookingList, new Gdk.Point((int)pointerX, (int)pointerY));
		periodsQuote.ShowBookings(found);
		periodsQuote.Show();
		return true;
	}

	/// <summary>
	/// Handles mouse motion
	/// </summary>
	/// <param name="o">On mouse moving</param>
	/// <param name="as">Motion event args</param>
	private void HandleBookingListMotionNotify(object o, CellMotionEventArgs @as)
	{
		// Motion first updates the drag offsets, then the hover highlight or the range selection.
		HighlightArea(@as);
		HandleBookingListMotionNotifyCore(@as);
	}

	private void HandleBookingListMotionNotifyCore(CellMotionEventArgs @as)
	{
		// PressedColumnIndex below zero means no button is held, so motion only moves the hover
		// highlight.
		if (bookingList.PressedColumnIndex < 0)
		{
			var absX = ((double)@as.EventMotion.X + bookingList.Allocation.X);
			var absY = ((double)@as.EventMotion.Y + bookingList.Allocation.Y);

			HighlightArea((int)absX, (int)absY, @as.Cell.Row);
			return;
		}

		// A range selection needs a time column and a valid pressed row.
		if (@as.Cell.Column < 1 || @as.Cell.Column >= bookingList.ColumnController.Count || bookingList.PressedRowIndex < 0 || bookingList.PressedRowIndex >= bookingListModel.Count)
		{
			return;
		}

		var targetPeriodItem = bookingListModel[bookingList.PressedRowIndex] as LocationRow;

		if (targetPeriodItem?.GetLayout() == null)
		{
			return;
		}

		var oldStart = targetPeriodItem.GetLayout().Value1;
		var oldEnd = targetPeriodItem.GetLayout().Value2;
		// The layout stays ordered, start before end, whichever way the pointer moves. Example:
		// pressed column 5 with the pointer at column 3 gives layout (3, 5).
		if (@as.Cell.Column > bookingList.PressedColumnIndex)
		{
			targetPeriodItem.GetLayout().Value1 = bookingList.PressedColumnIndex;
			targetPeriodItem.GetLayout().Value2 = @as.Cell.Column;
		}
		else
		{
			targetPeriodItem.GetLayout().Value1 = @as.Cell.Column;
			targetPeriodItem.GetLayout().Value2 = bookingList.PressedColumnIndex;
		}

		// Redraws only when the range has changed.
		if (oldStart != targetPeriodItem.GetLayout().Value1 || oldEnd != targetPeriodItem.GetLayout().Value2)
		{
			bookingList.QueueDraw();
		}
	}

	/// <summary>
	/// Starts moving of a booking area when the press is on its edge or body
	/// </summary>
	/// <param name="o">on mouse click</param>
	/// <returns><c>true</c> if an edge of the area was pressed</returns>
	private bool CheckMovePeriodOnMouseMove(CellButtonEventArgs o)
	{
		// Event coordinates are converted the same way as in TryShowBookingPreview.
		var absX = ((double)o.EventButton.X + bookingList.Allocation.X);
		var absY = ((double)o.EventButton.Y + bookingList.Allocation.Y);

		if (o.Cell.Row < 0 || o.Cell.Row >= bookingListModel.Count)
		{
			return false;
		}

		LocationRow row = (bookingListModel[o.Cell.Row] as LocationRow);

		if (row == null)
		{
			return false;
		}

		// Each area gets a hit zone 8 pixels wider on both sides. Example: a rectangle at X 100
		// with width 50 gives a zone from 92 to 158; a press at 95 or 105 grabs the start edge, at
		// 145 the finish edge, and at 120 the whole area.
		foreach (var item in row.GetRectangles())
		{
			var rectangle = item.Value;
			var hitArea = new RectangleI(rectangle.X - 8, rectangle.Y, rectangle.Width + 16, rectangle.Height);

			if (!hitArea.Contains(absX, absY))
			{
				continue;
			}

			if (absX <= rectangle.X + 8)
			{
				// Marks the row as dragging this detail. The kind says which edge moves, and scale
				// 0.5 with zero offsets is the state that ResetDraggingArea later undoes. Drag
				// scrolling is turned off so the grid does not scroll during the drag.
				row.SetSecondFilterId(item.Key);
				row.SetFilterKind(ItemKind.Start);
				row.SetScale(0.5);
				row.SetRowIndex(0);
				row.SetColumnIndex(0);

				bookingList.AllowDragScroll = false;

				bookingList.QueueDraw();
				return true;
			}
			else if (absX >= rectangle.Right - 8d)
			{
				row.SetSecondFilterId(item.Key);
				row.SetFilterKind(ItemKind.Finish);
				row.SetScale(0.5);
				row.SetRowIndex(0);
				row.SetColumnIndex(0);

				bookingList.AllowDragScroll = false;

				bookingList.QueueDraw();
				return true;
			}
			else if (rectangle.Contains(absX, absY))
			{
				// A body press sets the same state but returns false, so
				// HandleBookingListButtonPress goes on to try the preview.
				row.SetSecondFilterId(item.Key);
				row.SetFilterKind(ItemKind.AreaFull);
				row.SetScale(0.5);
				row.SetRowIndex(0);
				row.SetColumnIndex(0);

				bookingList.AllowDragScroll = false;

				bookingList.QueueDraw();
				return false;
			}
		}

		return false;
	}

	/// <summary>
	/// Highlights the booking area under the cursor
	/// </summary>
	/// <param name="x">cursor Event coord x</param>
	/// <param name="y">cursor Event coord y</param>
	/// <param name="row">Row index</param>
	private void HighlightArea(int x, int y, int row)
	{
		if (bookingListModel == null)
		{
			return;
		}

		var needRedraw = false;

		// Any earlier hover highlight is cleared in every row first.
		foreach (var item in bookingListModel.OfType<LocationRow>())
		{
			if (item.GetFirstFilterId().HasValue)
			{
				item.SetFirstFilterId(null);
				needRedraw = true;
			}
		}

		// A row that holds drag state keeps it and gets no hover highlight.
		if (row >= 0 && row < bookingListModel.Count && bookingListModel[row] is LocationRow itemRow && !itemRow.HasFilterPair())
		{
			var foundPeriodIndex = (long?)null;

			// An exact rectangle hit wins, and the zone widened by 8 pixels is tried only when
			// none is found, so a neighbour's margin cannot take over the area under the pointer.
			foreach (var areaColumn in itemRow.GetRectangles())
			{
				if (areaColumn.Value.Contains((double)x, (double)y))
				{
					foundPeriodIndex = areaColumn.Key;
					break;
				}
			}

			if (!foundPeriodIndex.HasValue)
			{
				foreach (var areaPosition in itemRow.GetRectangles())
				{
					var areaRectangle = areaPosition.Value;
					var hitArea = new RectangleI(areaRectangle.X - 8, areaRectangle.Y, areaRectangle.Width + 16, areaRectangle.Height);
					if (hitArea.Contains((double)x, (double)y))
					{
						foundPeriodIndex = areaPosition.Key;
						break;
					}
				}
			}

			if (foundPeriodIndex.HasValue)
			{
				itemRow.SetFirstFilterId(foundPeriodIndex.Value);
				needRedraw = true;
			}
		}

		if (needRedraw)
		{
			bookingList.QueueDraw();
		}
	}

	private void HighlightArea(CellMotionEventArgs o)
	{
		if (bookingListModel == null)
		{
			return;
		}

		// The first row holding drag state is the one being dragged.
		var sel = bookingListModel.OfType<LocationRow>().FirstOrDefault(u => u.HasFilterPair());
		if (sel == null)
		{
			return;
		}

		// deltaX is the column offset and deltaY the row offset from the press. They are stored
		// through SetRowIndex and SetColumnIndex respectively, and BookingListButtonReleaseCore
		// reads them back the same way. Example: a press at column 7, row 2 with the pointer at
		// column 9, row 4 gives 2 and 2.
		var deltaX = (o.Cell.Column - bookingList.PressedColumnIndex);
		var deltaY = (o.Cell.Row - bookingList.PressedRowIndex);

		if (sel.GetRowIndex() != deltaX || sel.GetColumnIndex() != deltaY)
		{
			sel.SetRowIndex(deltaX);
			sel.SetColumnIndex(deltaY);

			// Any non-zero offset marks the row as moved, which hides the previews and makes the
			// release apply the move.
			if (deltaX != 0 || deltaY != 0)
			{
				sel.SetSelected(true);

				periodsPropertiesCardView.Hide();
				periodsQuote.Hide();
			}

			// Updates the drop marker for the row now under the pointer.
			HighlightBookingListRect(sel, o.Cell.Row);

			bookingList.QueueDraw();
		}
	}

	private void HighlightBookingListRect(LocationRow row, int selectedRow)
	{
		if (bookingListModel == null || !row.HasFilterPair())
		{
			return;
		}

		// Finds the booking that owns the dragged detail.
		Booking booking = null;
		foreach (var item in row.GetBookings())
		{
			foreach (var sale in item.AdditionalDetails)
			{
				if (sale.DetailId == row.GetSecondFilterId())
				{
					booking = item;
					break;
				}
			}

			if (booking != null)
			{
				break;
			}
		}

		if (booking == null)
		{
			return;
		}

		// Old drop markers are cleared before a new one is set.
		DraggingMarkerClearAll();

		var currentRow = -1;

		for (var index = 0; index < bookingListModel.Count; index++)
		{
			if (bookingListModel[index] == row)
			{
				currentRow = index;
				break;
			}
		}

		// No marker is set when the pointer row is outside the model or back on the dragged row.
		if (selectedRow < 0 || selectedRow >= bookingListModel.Count || selectedRow == currentRow)
		{
			return;
		}

		var bookingItem = bookingListModel[selectedRow] as LocationRow;

		if (bookingItem != null && bookingItem != row)
		{
			// The row under the pointer is marked with the booking as the drop target.
			bookingItem.SetSelectedBooking(booking);
		}
	}

	/// <summary>
	/// Finishes moving of a booking area on the booking grid
	/// </summary>
	/// <param name="o">Mouse button</param>
	private bool BookingListButtonReleaseCore(CellButtonEventArgs o)
	{
		if (bookingListModel == null)
		{
			return false;
		}

		var row = bookingListModel.OfType<LocationRow>().FirstOrDefault(u => u.HasFilterPair());
		if (row == null)
		{
			return false;
		}

		BookingDetail bookingDetail = null;
		ItemKind movingType;

		int deltaX;
		int deltaY;

		Booking booking = null;

		TimeSpan shift;

		// One grid step is a day for daily billing and an hour otherwise, matching the column step
		// in RealignList.
		var dayInterval = profile.BillingInterval == BillingInterval.Daily ? new TimeSpan(1, 0, 0, 0) : new TimeSpan(1, 0, 0);

		var planIndex = row.GetSecondFilterId().Value;

		movingType = row.GetFilterKind().Value;

		// RowIndex holds the column offset and ColumnIndex the row offset, as stored by
		// HighlightArea.
		deltaX = row.GetRowIndex();
		deltaY = row.GetColumnIndex();

		var moved = row.IsSelected();

		// With no offset or no move the drag state is cleared. The result says whether the row was
		// marked as moved, as when an area is dragged away and back again.
		if ((deltaX == 0 && deltaY == 0) || !moved)
		{
			ResetDraggingArea(row);

			bookingList.QueueDraw();

			return moved;
		}

		foreach (var rowBooking in row.GetBookings())
		{
			foreach (var detail in rowBooking.AdditionalDetails)
			{
				if (detail.DetailId == planIndex)
				{
					bookingDetail = detail;
					booking = rowBooking;
					break;
				}
			}

			if (bookingDetail != null)
			{
				break;
			}
		}

		// If the detail is no longer among the row's bookings, the release counts as handled and
		// nothing is saved.
		if (bookingDetail == null || booking == null)
		{
			bookingList.QueueDraw();
			return true;
		}

		// Example: daily billing with deltaX -2 shifts two days earlier, and hourly billing with 3
		// shifts three hours later. Start moves only the arrival, Finish only the departure and
		// AreaFull both; a missing date stays null and is left unchanged later.
		shift = TimeSpan.FromTicks(dayInterval.Ticks * deltaX);

		DateTime? arrivalTime = null;
		DateTime? departureTime = null;

		switch (movingType)
		{
			case ItemKind.Start:
				arrivalTime = bookingDetail.Arrival?.Add(shift);
				break;

			case ItemKind.Finish:
				departureTime = bookingDetail.Departure?.Add(shift);
				break;

			case ItemKind.AreaFull:
				arrivalTime = bookingDetail.Arrival?.Add(shift);
				departureTime = bookingDetail.Departure?.Add(shift);
				break;
		}

		Location newLocation = null;
		LocationsTag newLocationType = null;
		// A new location is taken only when the row offset is non-zero, from the row under the
		// pointer at release.
		if (deltaY != 0)
		{
			var newSelectedRow = o.Cell.Row;
			if (newSelectedRow >= 0 && newSelectedRow < bookingListModel.Count && bookingListModel[newSelectedRow] is LocationRow locationRow)
			{
				newLocation = locationRow.GetLocation();
				newLocationType = locationRow.GetLocationType();
			}
		}

		BookingReplaceAreaWithCheck(booking, bookingDetail, arrivalTime, departureTime, newLocation, newLocationType, movingType, deltaX, deltaY, dayInterval, row);

		return true;
	}

	/// <summary>
	/// This function reset all booking plans moving
	/// </summary>
	/// <param name="o">Reset booking plan position and behaviors</param>
	private void ResetDraggingArea(LocationRow o)
	{
		o.SetSecondFilterId(null);

		o.SetFilterKind(null);

		o.SetScale(1.0);
		o.SetRowIndex(0);
		o.SetColumnIndex(0);
		o.SetSelected(false);

		bookingList.AllowDragScroll = true;

		DraggingMarkerClearAll();
	}

	private void DraggingMarkerClearAll()
	{
		if (bookingListModel == null)
		{
			return;
		}

		foreach (var entityToClear in bookingListModel.OfType<LocationRow>())
		{
			entityToClear.SetSelectedBooking(null);
		}
	}

	/// <summary>
	/// Asks for confirmation and moves the booking to the new dates and location
	/// </summary>
	private void BookingReplaceAreaWithCheck(Booking booking, BookingDetail detail, DateTime? newArrival, DateTime? newDeparture, Location location, LocationsTag locationType,
		ItemKind movingType, int deltaX, int deltaY, TimeSpan interval, LocationRow row)
	{
		// Details are loaded before the checks and changes that read them.
		booking.LoadDetails(false, null);

		var steps = Math.Abs(deltaX);

		string locationWarning = null;
		string locationError = null;

		// needsStateChange is true only when the current location is refused with an error text;
		// the booking is then put into a pending state during the save.
		var needsStateChange = !BusinessDomain.CanUseLocationInOperation(booking, detail.LocationId, out locationWarning, out locationError) && locationError != null;
		// A target needs a row offset plus either a location or, in the types view, a location
		// type.
		var hasLocationTarget = deltaY != 0 && (location != null || locationType != null);

		var targetName = string.Empty;
		var targetKind = string.Empty;
		if (hasLocationTarget)
		{
			if (location != null)
			{
				targetName = location.Name;
				targetKind = profile.LocationSingleName;
			}
			else if (locationType != null)
			{
				targetName = locationType.Name;
				targetKind = profile.LocationTypeSingleName;
			}
		}

		var byDay = profile.BillingInterval == BillingInterval.Daily;
		string question;

		// The question text depends on the kind (start, finish or whole area), on whether there is
		// a target, on whether the dates move, on the billing interval and on the direction.
		// Templates with a target take steps, target kind and target name, or only kind and name
		// when just the row changed; the others take steps only.
		if (movingType == ItemKind.Start)
		{
			if (deltaX == 0 && hasLocationTarget)
			{
				question = string.Format(Translator.GetString(StringResolver.ResolveString(-1291014923), StringResolver.ResolveString(-1290941646)), targetKind, targetName);
			}
			else if (hasLocationTarget)
			{
				question = byDay
					? string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291014758), StringResolver.ResolveString(-1290941646)) : Translator.GetString(StringResolver.ResolveString(-1291015082), StringResolver.ResolveString(-1290941646)), steps, targetKind, targetName)
					: string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291015149), StringResolver.ResolveString(-1290941646)) : Translator.GetString(StringResolver.ResolveString(-1291015122), StringResolver.ResolveString(-1290941646)), steps, targetKind, targetName);
			}
			else
			{
				question = byDay
					? string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291014831)) : Translator.GetString(StringResolver.ResolveString(-1291014814)), steps)
					: string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291014900)) : Translator.GetString(StringResolver.ResolveString(-1291014692)), steps);
			}
		}
		else if (movingType == ItemKind.Finish)
		{
			if (deltaX == 0 && hasLocationTarget)
			{
				question = string.Format(Translator.GetString(StringResolver.ResolveString(-1291015546), StringResolver.ResolveString(-1290941646)), targetKind, targetName);
			}
			else if (hasLocationTarget)
			{
				question = byDay
					? string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291015261), StringResolver.ResolveString(-1290941646)) : Translator.GetString(StringResolver.ResolveString(-1291015555), StringResolver.ResolveString(-1290941646)), steps, targetKind, targetName)
					: string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291015624), StringResolver.ResolveString(-1290941646)) : Translator.GetString(StringResolver.ResolveString(-1291015431), StringResolver.ResolveString(-1290941646)), steps, targetKind, targetName);
			}
			else
			{
				question = byDay
					? string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291015310)) : Translator.GetString(StringResolver.ResolveString(-1291015423)), steps)
					: string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291015215)) : Translator.GetString(StringResolver.ResolveString(-1291015193)), steps);
			}
		}
		else if (deltaX == 0 && hasLocationTarget)
		{
			question = string.Format(Translator.GetString(StringResolver.ResolveString(-1291016031), StringResolver.ResolveString(-1290941646)), targetKind, targetName);
		}
		else if (hasLocationTarget)
		{
			question = byDay
				? string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291016118), StringResolver.ResolveString(-1290941646)) : Translator.GetString(StringResolver.ResolveString(-1291016185), StringResolver.ResolveString(-1290941646)), steps, targetKind, targetName)
				: string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291015971), StringResolver.ResolveString(-1290941646)) : Translator.GetString(StringResolver.ResolveString(-1291016039), StringResolver.ResolveString(-1290941646)), steps, targetKind, targetName);
		}
		else
		{
			question = byDay
				? string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291015931)) : Translator.GetString(StringResolver.ResolveString(-1291015721)), steps)
				: string.Format(deltaX > 0 ? Translator.GetString(StringResolver.ResolveString(-1291015710)) : Translator.GetString(StringResolver.ResolveString(-1291015757)), steps);
		}

		// The location error is confirmed first, and any answer other than Yes drops the drag.
		if (needsStateChange && (int)MessageError.ShowDialog(locationError, ErrorSeverity.Warning, null, MessageButtons.YesNo) != (int)GtkResponseType.Yes)
		{
			ResetDraggingArea(row);
			bookingList.QueueDraw();
			return;
		}

		var answer = Message.ShowQuestionDialog(Translator.GetString(StringResolver.ResolveString(-1291022001)), question, string.Empty,
			StringResolver.ResolveString(-1290936915), MessageButtons.YesNo, null);

		// The drag visuals are reset whatever the answer, before any saving.
		ResetDraggingArea(row);
		bookingList.QueueDraw();

		if ((int)answer != (int)GtkResponseType.Yes)
		{
			return;
		}

		string replaceError = null;
		// A new location is checked against the detail first, and a refusal is shown without
		// saving.
		if (location != null && !detail.CheckLocationCanBeReplaced(location, profile, out replaceError))
		{
			MessageError.ShowDialog(replaceError, ErrorSeverity.Warning, null, MessageButtons.OK);
			return;
		}

		var overrideBlocks = false;
		bool retry;
		bool saved;
		// A saved booking becomes SavedPending, and any other state becomes Pending. The state is
		// read once, before the first pass changes it.
		var pendingState = booking.State == OperationState.Saved ? OperationState.SavedPending : OperationState.Pending;

		// Each pass applies the changes through TryApplyChanges. When the user agrees to override
		// the availability limits, the pass repeats with OverrideOutOfServiceBlocks set to true; a
		// failure without that consent ends the loop.
		do
		{
			saved = TryApplyChanges(() =>
			{
				if (needsStateChange)
				{
					booking.SetState(pendingState);
				}

				if (newArrival.HasValue)
				{
					detail.Arrival = newArrival.Value;
				}

				if (newDeparture.HasValue)
				{
					detail.Departure = newDeparture.Value;
				}

				if (hasLocationTarget)
				{
					if (location != null)
					{
						detail.LocationEvaluate(location, profile);
					}
					else if (locationType != null)
					{
						detail.LocationTypeEvaluate(locationType);
					}
				}

				// AdjustSaleDetails runs after the new dates and location are set and before
				// Commit.
				booking.AdjustSaleDetails(profile, detail, null);
				booking.OverrideOutOfServiceBlocks = overrideBlocks;
				booking.Commit();
			}, out retry);

			DraggingMarkerClearAll();
			bookingList.QueueDraw();

			if (retry)
			{
				overrideBlocks = true;
			}
		} while (retry);

		// A failed save clears the change markers, and a save that needed the pending state is
		// followed by an information message. The sheet reloads at once either way.
		if (!saved)
		{
			SetBookingRestrictions();
		}
		else if (needsStateChange)
		{
			MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291015815)), ErrorSeverity.Information, null, MessageButtons.OK);
		}

		debounce.ExecuteNow();
	}

	/// <summary>
	/// Applies the changes in a transaction and reports errors
	/// </summary>
	/// <param name="apply">Changes to apply</param>
	/// <param name="retryWithOverride"><c>true</c> if the user chose to override the availability limits</param>
	/// <returns><c>true</c> if the changes were saved</returns>
	private bool TryApplyChanges(Action apply, out bool retryWithOverride)
	{
		retryWithOverride = false;

		try
		{
			// The changes run inside a read-committed DbTransaction that is completed only after
			// apply returns. Exceptions other than the two caught here pass on to the caller.
			using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
			{
				apply();
				transaction.Complete();
			}

			return true;
		}
		catch (ReadOnlyOperationException ex)
		{
			ShowReadOnlyError(ex);
			return false;
		}
		catch (InsufficientItemAvailabilityException ex)
		{
			// An availability error names a location or a location type. When the cached entity is
			// found and the error can be overridden, the user is asked, and retryWithOverride
			// reports a Yes; errors that cannot be overridden show a warning.
			if (ex.LocationId.HasValue)
			{
				var location = Location.Cache.GetById(ex.LocationId.Value);
				if (location != null)
				{
					if (ex.CanOverride)
					{
						if ((int)Message.ShowQuestionDialog(
							string.Format(Translator.GetString(StringResolver.ResolveString(-1291018585), StringResolver.ResolveString(-1290941646)), Str.ToFirstUpper(profile.LocationSingleName)),
							string.Format(Translator.GetString(StringResolver.ResolveString(-1291012470), StringResolver.ResolveString(-1290941646)), Str.ToFirstUpper(profile.LocationSingleName), location.Name),
							string.Empty, StringResolver.ResolveString(-1290936915), MessageButtons.YesNo, null) == (int)GtkResponseType.Yes)
						{
							retryWithOverride = true;
						}

						return false;
					}

					MessageError.ShowDialog(string.Format(Translator.GetString(StringResolver.ResolveString(-1291018713), StringResolver.ResolveString(-1290941646)), profile.LocationSingleName, location.Name),
						ErrorSeverity.Warning, ex, MessageButtons.OK);
					return false;
				}
			}
			else if (ex.LocationTypeId.HasValue)
			{
				var locationType = LocationsTag.Cache.GetById(ex.LocationTypeId.Value);
				if (locationType != null)
				{
					if (ex.CanOverride)
					{
						if ((int)Message.ShowQuestionDialog(
							string.Format(Translator.GetString(StringResolver.ResolveString(-1291018585), StringResolver.ResolveString(-1290941646)), Str.ToFirstUpper(profile.LocationTypeSingleName)),
							string.Format(Translator.GetString(StringResolver.ResolveString(-1291012470), StringResolver.ResolveString(-1290941646)), Str.ToFirstUpper(profile.LocationTypeSingleName), locationType.Name),
							string.Empty, StringResolver.ResolveString(-1290936915), MessageButtons.YesNo, null) == (int)GtkResponseType.Yes)
						{
							retryWithOverride = true;
						}

						return false;
					}

					MessageError.ShowDialog(string.Format(Translator.GetString(StringResolver.ResolveString(-1291018713), StringResolver.ResolveString(-1290941646)), profile.LocationTypeSingleName, locationType.Name),
						ErrorSeverity.Warning, ex, MessageButtons.OK);
					return false;
				}
			}

			// An availability error whose location or type is not known ends in a generic error
			// message.
			MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291018683)), ErrorSeverity.Error, ex, MessageButtons.OK);
			return false;
		}
	}

	/// <summary>
	/// Shows the reason why the operation can't be changed
	/// </summary>
	/// <param name="o">Read only exception</param>
	private static void ShowReadOnlyError(ReadOnlyOperationException o)
	{
		var answered = false;

		// An invoiced booking gets the invoice message and a locked one a warning; other reasons
		// show nothing.
		if (o.Reason == ReadOnlyOperationException.ErrorReason.HasInvoice)
		{
			FormHelper.ShowMessageHasInvoice(OperationType.BookingConfirmation, o.SaleId, o.InvoiceNumber, StringResolver.ResolveString(-1290952827), ref answered, false, DocumentChoiceType.None, null);
			return;
		}

		if (o.Reason == ReadOnlyOperationException.ErrorReason.Locked)
		{
			MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291012551)), StringResolver.ResolveString(-1291012592), ErrorSeverity.Warning, null);
		}
	}

	/// <summary>
	/// Recreate grid if need
	/// </summary>
	private void RecreateModelIfNeed()
	{
		// The old dates and settings are kept so the method can tell whether the columns must be
		// rebuilt.
		var oldLeftDate = leftDate;
		var oldRightDate = rightDate;

		var zoom = hscZoom.Adjustment.Value;

		var config = BookingConfiguration.Addin;

		var oldViewType = config.BookingSheetViewType;
		var oldLocationTypeViewType = config.BookingSheetLocationTypeViewType;

		// By default the type-view combo is hidden and the status check shown; the location-types
		// view reverses this and turns the status column off.
		cboLocationTypeView.Visible = false;
		chkLocationStatus.Visible = true;

		// The control values are written into BookingConfiguration here, one setting each.
		config.BookingSheetViewType = (BookingSheetViewType)cboView.GetSelectedValue();
		if (config.BookingSheetViewType == BookingSheetViewType.LocationTypes)
		{
			cboLocationTypeView.Visible = true;
			chkLocationStatus.Active = false;
			chkLocationStatus.Visible = false;
		}

		config.BookingSheetLocationTypeViewType = (BookingSheetLocationTypeViewType)cboLocationTypeView.GetSelectedValue();

		var oldShowLocationStatus = config.ShowBookingSheetLocationStatus;
		config.ShowBookingSheetLocationStatus = chkLocationStatus.Active;
		var oldShowTotalLocations = config.ShowBookingSheetSummaryTotalLocations;
		config.ShowBookingSheetSummaryTotalLocations = chkTotalLocations.Active;
		var oldShowTotalGuests = config.ShowBookingSheetSummaryTotalGuests;
		config.ShowBookingSheetSummaryTotalGuests = chkTotalGuests.Active;
		var oldShowInUseLocations = config.ShowBookingSheetSummaryInUseLocations;
		config.ShowBookingSheetSummaryInUseLocations = chkInUseLocations.Active;
		var oldShowFreeLocations = config.ShowBookingSheetSummaryFreeLocations;
		config.ShowBookingSheetSummaryFreeLocations = chkFreeLocations.Active;
		var oldShowOccupancyPercent = config.ShowBookingSheetSummaryOccupancyPercent;
		config.ShowBookingSheetSummaryOccupancyPercent = chkOccupancyPercent.Active;

		DateTime centerDate;

		// After a date pick, the picked date is used as it is and no column is centred; MinValue
		// marks that case.
		if (moveToLeft)
		{
			moveToLeft = false;
			centerDate = DateTime.MinValue;
		}
		else
		{
			var now = BusinessDomain.Now;

			// Otherwise the centre column's start time, or now, is kept in view.
			var centerIndex = bookingList.GetColumnAtCenter();
			var centerCell = centerIndex >= 0 && bookingList.ColumnController != null && centerIndex < bookingList.ColumnController.Count
				? bookingList.ColumnController[centerIndex].ListCell as TimeSlotCell
				: null;

			centerDate = centerCell != null ? centerCell.GetStartTime() : now;

			// When now is visible, the left edge is moved so that now keeps its relative position
			// under the new zoom. Example: with 7 visible days, now 2 days after the first column
			// and zoom 14, the offset is 14 × 2 / 7 = 4 days, so newLeft is now minus 4 days and
			// the centre is now plus 3 days.
			var nowIndex = bookingList.ColumnController?.IndexOf(column => column.ListCell is TimeSlotCell cell && cell.ContainsTime(now));
			if (nowIndex >= 0)
			{
				var firstDate = bookingList.ColumnController.Select(column => column.ListCell).OfType<TimeSlotCell>().FirstOrDefault()?.GetStartTime();
				var lastDate = bookingList.ColumnController.Select(column => column.ListCell).OfType<TimeSlotCell>().LastOrDefault()?.GetEndTime();

				if (firstDate.HasValue && lastDate.HasValue)
				{
					var visibleSeconds = (lastDate.Value - firstDate.Value).TotalSeconds;
					var elapsedSeconds = Math.Floor((now - firstDate.Value).TotalSeconds);
					var zoomSeconds = TimeSpan.FromDays(zoom).TotalSeconds;
					var offsetSeconds = Math.Floor(zoomSeconds * elapsedSeconds / visibleSeconds);

					var newLeft = now.AddSeconds(-offsetSeconds);
					var format = StringResolver.ResolveString(-1291014172);

					// The picker is moved only when the new left edge formats differently from the
					// first column under the resolved format, or when the visible span differs
					// from the zoom.
					if (firstDate.Value.ToString(format) != newLeft.ToString(format) || visibleSeconds != zoomSeconds)
					{
						centerDate = newLeft.AddSeconds(zoomSeconds / 2d);
						bookingDatePanel.SetSelectedDate(centerDate);
					}
				}
			}
		}

		var selectedDate = bookingDatePanel.GetSelectedDate();

		// Example: zoom 7 around the 10th gives the 7th to the 13th at 23:59; zoom 6 gives the 7th
		// to the 12th at 23:59.
		leftDate = selectedDate.Date.AddDays(-Math.Floor(zoom / 2d));
		rightDate = selectedDate.Date.AddDays(Math.Ceiling(zoom / 2d)).AddMinutes(-1);

		// Nothing is rebuilt when every setting and both edges are unchanged.
		if (oldViewType == config.BookingSheetViewType &&
		    oldLocationTypeViewType == config.BookingSheetLocationTypeViewType &&
		    oldShowLocationStatus == config.ShowBookingSheetLocationStatus &&
		    oldShowTotalLocations == config.ShowBookingSheetSummaryTotalLocations &&
		    oldShowTotalGuests == config.ShowBookingSheetSummaryTotalGuests &&
		    oldShowInUseLocations == config.ShowBookingSheetSummaryInUseLocations &&
		    oldShowFreeLocations == config.ShowBookingSheetSummaryFreeLocations &&
		    oldShowOccupancyPercent == config.ShowBookingSheetSummaryOccupancyPercent &&
		    oldLeftDate == leftDate && oldRightDate == rightDate)
		{
			return;
		}

		// Rebuilding clears the grid model, so the next ModelLoaderIdle builds new rows; centring
		// then looks for the column that contains centerDate.
		RealignList();

		if (centerDate > DateTime.MinValue)
		{
			bookingList.CenterColumn(bookingList.ColumnController.IndexOf(column => column.ListCell is TimeSlotCell cell && cell.ContainsTime(centerDate)));
		}

		// The change markers are cleared after a rebuild, so the next BookingProfileChanged call
		// compares against null markers.
		SetBookingRestrictions();
	}

	/// <summary>
	/// Realigns booking grid
	/// </summary>
	private void RealignList()
	{
		var config = BookingConfiguration.Addin;

		var columnController = new ColumnController();

		// The name column exists in both location views and the type column in the types view and
		// the combined view, where it is narrower (70) as the second frozen column.
		if (Array.IndexOf(new[]
			{
				BookingSheetViewType.Locations,
				BookingSheetViewType.LocationAndLocationType
			}, config.BookingSheetViewType) >= 0)
		{
			var columnTextList = new CellText("Value")
			{
				DrawColumnSeparators = true
			};

			columnController.Add(new Column(Str.ToFirstUpper(profile.LocationSingleName), columnTextList, 1.0)
			{
				MinWidth = 100,
				IsFrozen = true
			});
		}

		if (Array.IndexOf(new[]
			{
				BookingSheetViewType.LocationTypes,
				BookingSheetViewType.LocationAndLocationType
			}, config.BookingSheetViewType) >= 0)
		{
			var columnText = new CellText("LocationTypeName")
			{
				DrawColumnSeparators = true
			};

			columnController.Add(new Column(Str.ToFirstUpper(profile.LocationTypeSingleName), columnText, 1.0)
			{
				MinWidth = columnController.Count > 0 ? 70 : 100,
				IsFrozen = true
			});
		}

		// Location status column
		columnStatus = null;

		// The status column appears only in the location views when it is enabled; columnStatus
		// lets the press handler recognise it.
		if (config.ShowBookingSheetLocationStatus &&
		    Array.IndexOf(new[]
		    {
			    BookingSheetViewType.Locations,
			    BookingSheetViewType.LocationAndLocationType
		    }, config.BookingSheetViewType) >= 0)
		{
			var columnLookup = new CellTextLookup<int>(StringResolver.ResolveString(-1291014153))
			{
				DrawColumnSeparators = true
			};

			columnLookup.Load(LocationBookingStatusProperty.GetAllBase());

			columnStatus = new Column(Str.ToFirstUpper(string.Format(Translator.GetString("Show_the__0__status", StringResolver.ResolveString(-1290941646)), profile.LocationSingleName)), columnLookup, 1.0)
			{
				MinWidth = 70,
				IsFrozen = true
			};

			columnController.Add(columnStatus);
		}

		var dayStep = profile.BillingInterval == BillingInterval.Daily ? new TimeSpan(1, 0, 0, 0) : new TimeSpan(1, 0, 0);

		string headerText = null;
		CellTextHeader headerCell = null;

		// One time column is made per step from leftDate while before rightDate, so zoom 7 gives 7
		// daily columns or 168 hourly ones.
		for (var absTime = leftDate; absTime < rightDate; absTime = absTime.Add(dayStep))
		{
			string headerText1, header1Text;
			if (profile.BillingInterval == BillingInterval.Daily)
			{
				headerText1 = absTime.ToString("HH:mm");
				header1Text = absTime.ToString("ddd dd");
			}
			else
			{
				headerText1 = absTime.ToString("dd MMM");
				header1Text = BusinessDomain.GetFormattedDate(absTime);
			}

			Cell lcCell;
			if (config.BookingSheetViewType == BookingSheetViewType.LocationTypes)
			{
				// The third argument marks the first time column.
				var columnLocationType = new LocationTypeCell(absTime, dayStep, absTime == leftDate)
				{
					DrawColumnSeparators = true
				};

				columnLocationType.SetViewType(config.BookingSheetLocationTypeViewType);

				lcCell = columnLocationType;
			}
			else
			{
				lcCell = new BookingCellRenderer(absTime, dayStep, absTime == leftDate)
				{
					DrawColumnSeparators = true
				};
			}

			var modelColumn = new Column(headerText1, lcCell, 1.0)
			{
				MinWidth = 40
			};

			((CellText)modelColumn.HeaderCell).Alignment = Pango.Alignment.Center;

			// Neighbouring columns with the same upper header text share one header cell: the
			// first column owns it and each following column adds one to its ColumnSpan. Example:
			// in hourly mode, all columns of one date share a cell.
			if (headerText != header1Text)
			{
				var headerCellText = new CellTextHeader()
				{
					Alignment = Pango.Alignment.Center,
					CellTextSource = CellTextHeader.TextSource.Header1
				};

				modelColumn.Header1Text = header1Text;
				modelColumn.Header1Cell = headerCellText;

				headerText = header1Text;
				headerCell = headerCellText;
			}
			else if (headerCell != null)
			{
				headerCell.ColumnSpan++;
			}

			columnController.Add(modelColumn);
		}

		bookingList.ColumnController = columnController;

		// Clearing the model makes ModelLoaderIdle build rows that match the new columns.
		bookingList.Model = null;
	}

	/// <summary>
	/// Sets up refresh debounce, date panel and zoom
	/// </summary>
	private void SetupEnableCheckCenterByTime()
	{
		// The debounce calls ScheduleRefresh. Zoom and date changes go through Signal, while view
		// changes and saves go through ExecuteNow.
		debounce = new GtkDebounceHelper(ScheduleRefresh, 500);

		btnView.Toggled += ChkView_OnClick;
		btnView.Active = BookingConfiguration.Addin.LastShowBookingSheetSidePanel;

		bookingDatePanel = new DateTimePickerBox();

		bookingDatePanel.AddChangedHandler(MoveToLeftAbsSetDateChanged);

		// Example: zoom 7 gives 7 / 2 - 1 = 2 in integer division, so the picker starts two days
		// ahead and the first column is yesterday.
		bookingDatePanel.SetSelectedDate(BusinessDomain.Now.AddDays(BookingConfiguration.Addin.BookingSheetZoom / 2 - 1));

		algBookingDate.Add(bookingDatePanel);

		// Zoom

		hscZoom.Adjustment.Lower = profile.BookingSheetMinZoom;
		hscZoom.Adjustment.Upper = profile.BookingSheetMaxZoom;
		hscZoom.Adjustment.Value = BookingConfiguration.Addin.BookingSheetZoom;

		// A zoom change updates the label, stores the value as an integer and signals the
		// debounce.
		hscZoom.Adjustment.ValueChanged += (o, @as) =>
		{
			UpdateZoom();
			BookingConfiguration.Addin.BookingSheetZoom = (int)hscZoom.Adjustment.Value;

			debounce.Signal();
		};

		btnZoomDec.Clicked += BtnZoomDec_OnClick;
		btnZoomInc.Clicked += BtnZoomInc_OnClick;

		UpdateZoom();
	}

	/// <summary>
	/// Synchronizes with column combo box that value was changed by code
	/// </summary>
	/// <param name="o">Text location</param>
	private void HandleTextLocationChanged(object o, EventArgs @as)
	{
		// The flag drops the echo from BookingListAutoFilterChanged while the filter is being set
		// from here.
		if (inAutoFilterEvent)
		{
			return;
		}

		inAutoFilterEvent = true;
		bookingList.AutoFilterValue = txtLocation.Text;
		inAutoFilterEvent = false;
	}

	/// <summary>
	/// Synchronizes with column combo box that value was changed by code
	/// </summary>
	/// <param name="o">Booking list filter</param>
	private void BookingListAutoFilterChanged(object o, EventArgs @as)
	{
		if (inAutoFilterEvent)
		{
			return;
		}

		inAutoFilterEvent = true;
		txtLocation.Text = bookingList.AutoFilterValue;
		inAutoFilterEvent = false;
	}

	/// <summary>
	/// Updates zoom description. Must be called after zoom changed
	/// </summary>
	private void UpdateZoom()
	{
		// Example: a zoom of 7 fills the "_0_day" template with 7.
		var zoom = (int)hscZoom.Adjustment.Value;
		lblZoomValue.SetText(string.Format(Translator.GetString("_0_day"), zoom));
	}

	/// <summary>
	/// Schedules reloading of the booking sheet data
	/// </summary>
	public void ScheduleRefresh()
	{
		// Within 1.5 seconds of the last finished load nothing is queued. Example: after a load at
		// 10:00:00.0, calls until 10:00:01.5 are dropped.
		if (lastFilterUpdate.HasValue && lastFilterUpdate.Value.AddSeconds(1.5) > DateTime.Now)
		{
			return;
		}

		// The static semaphore, shared by every instance of the page, is tried for 1 ms; if a load
		// is already queued or running, the call is dropped. ModelLoaderIdle releases it.
		if (!model_semaphore.WaitOne(1))
		{
			return;
		}

		GLib.Idle.Add(ModelLoaderIdle);
	}

	/// <summary>
	/// Prepares the booking operation page once
	/// </summary>
	private void EnsureOperationPagePrepared()
	{
		// The flag is set in finally, so the profile warning runs at most once even if it throws.
		if (operationPagePrepared)
		{
			return;
		}

		try
		{
			BookingOperationPage.LocationProfileWarning(profile);
		}
		finally
		{
			operationPagePrepared = true;
		}
	}

	/// <summary>
	/// Loads data to grid
	/// </summary>
	/// <returns><c>true</c> if the grid is not shown yet and the load must be repeated</returns>
	private bool ModelLoaderIdle()
	{
		var notMapped = false;

		try
		{
			// The timer is paused during loading and restarted in finally.
			refreshTimer?.Stop();

			// Returns without loading after close (debounce null), after disposal or when the
			// logged-in user is not saved; the finally still releases the semaphore.
			if (!BusinessDomain.LoggedInUser.IsSaved || debounce == null || disposed)
			{
				return false;
			}

			RecreateModelIfNeed();

			// While the grid is not mapped the handler returns true so GLib calls it again, and
			// the finally keeps the semaphore held and the timer stopped.
			if (!bookingList.IsMapped)
			{
				notMapped = true;
				return true;
			}

			var isChanged = false;

			// Rows are rebuilt only when RealignList cleared the model or it holds no location
			// rows.
			if (bookingList.Model == null || !bookingList.Model.OfType<LocationRow>().Any())
			{
				var config = BookingConfiguration.Addin;
				if (config.BookingSheetViewType == BookingSheetViewType.LocationTypes)
				{
					// The types view gets one row per location type and the other views one row
					// per location with its type; summary rows from MergeRows follow.
					bookingListModel = new BindingListModel<LocationBase>(GetLocationTypes().Select(o => ToGk(o)).Union(MergeRows(config)));

					bookingListModel.FilterProperties.Add("LocationTypeName");
				}
				else
				{
					bookingListModel = new BindingListModel<LocationBase>(GetLocations().Select(o => new LocationRow(o, profile.GetLocationType(o.Id), profile)).Union(MergeRows(config)));

					bookingListModel.FilterProperties.Add("Value");
					bookingListModel.FilterProperties.Add("LocationTypeName");
				}

				// LocationCustomFilterMatch accepts the summary rows (OperationPageBase) and the rows
				// whose listed filter properties hold every word typed.
				bookingListModel.CustomFilterMatch = LocationCustomFilterMatch;

				// Returns null for a LocationRow whose type is not in enabledGroupIds. Other rows,
				// rows without a type, and every row while the filter is null pass through
				// unchanged.
				bookingListModel.Adjustment = o =>
				{
					LocationRow row = o as LocationRow;
					if (row != null)
					{
						if (enabledGroupIds == null || row.GetLocationType() == null || enabledGroupIds.Contains(row.GetLocationType().Id))
						{
							return o;
						}

						return null;
					}

					return o;
				};

				bookingList.Model = bookingListModel;

				isChanged = true;
			}

			// Bookings in the visible range are reloaded on the first load or when a change marker
			// moved; a failed load is ignored and the earlier list kept.
			if (lastSelectedArea == null || BookingProfileChanged())
			{
				try
				{
					lastSelectedArea = Booking.GetAll(null, null, null, leftDate, rightDate, false, true, null, null).OrderBy(booking => booking.Arrival).ToList();
					isChanged = true;
				}
				catch (Exception)
				{
				}
			}

			// Bookings are assigned to every row again only when the rows or the bookings changed,
			// and failures are ignored.
			if (lastSelectedArea != null && isChanged)
			{
				try
				{
					foreach (var dummy in bookingListModel)
					{
						dummy.AssignBookings(lastSelectedArea);
					}
				}
				catch (Exception)
				{
				}

				bookingList.QueueDrawIdle();
			}

			EnsureOperationPagePrepared();

			return false;
		}
		finally
		{
			// This time feeds the throttle in ScheduleRefresh.
			if (!notMapped)
			{
				lastFilterUpdate = DateTime.Now;

				model_semaphore.Release();

				refreshTimer?.Start();
			}
		}
	}

	/// <summary>
	/// Custom filter of the grid model
	/// </summary>
	private static bool LocationCustomFilterMatch(LocationBase o, string[] values, string[] properties)
	{
		// Words are matched case-insensitively against string properties read by reflection, and a
		// missing or non-string property never matches. With no words every row passes. Example:
		// "blue 12" matches a row whose Value holds "Blue" and whose LocationTypeName holds "12".
		return o is OperationPageBase || values.All(value => properties.Any(property =>
			(o.GetType().GetProperty(property)?.GetValue(o) as string)?.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0));
	}

	/// <summary>
	/// Create item for rows
	/// </summary>
	/// <param name="o">Rows</param>
	private LocationRow ToGk(LocationsTag o)
	{
		// Rows for the types view carry no location, only the type id.
		return new LocationRow(null, o.Id, profile);
	}

	/// <summary>
	/// Sets extra rows
	/// </summary>
	/// <param name="o">Booking configuration</param>
	private IEnumerable<LocationBase> MergeRows(BookingConfiguration o)
	{
		// Each enabled summary row receives the location count, and when any exist a
		// NullLocationInfo is placed ahead of them.
		var custom = new List<LocationBase>();

		if (o.ShowBookingSheetSummaryTotalLocations)
		{
			custom.Add(new BookingLocation(GetLocations().Count, o, profile));
		}

		if (o.ShowBookingSheetSummaryTotalGuests)
		{
			custom.Add(new BookingLocationItem(GetLocations().Count, o, profile));
		}

		if (o.ShowBookingSheetSummaryInUseLocations)
		{
			custom.Add(new BookingSheetLocation(GetLocations().Count, o, profile));
		}

		if (o.ShowBookingSheetSummaryFreeLocations)
		{
			custom.Add(new BookingLocationInfo(GetLocations().Count, o, profile));
		}

		if (o.ShowBookingSheetSummaryOccupancyPercent)
		{
			custom.Add(new BookingLocation2(GetLocations().Count, o));
		}

		if (custom.Count > 0)
		{
			custom.Insert(0, new NullLocationInfo());
		}

		return custom;
	}

	/// <summary>
	/// Checks if need update rows
	/// </summary>
	private bool BookingProfileChanged()
	{
		// The four markers are compared in turn, and each changed one is stored. When bookings are
		// already loaded and non-empty, the method returns at the first change and leaves the
		// later markers for the next call; otherwise all four are updated and the combined result
		// returned.
		var isChanged = false;

		var containerBooking = GetLastBooking(Array.Empty<long>());
		if (Operation.CheckChangeOccurred(containerBooking, lastBooking))
		{
			lastBooking = containerBooking;

			if (lastSelectedArea != null && lastSelectedArea.Count > 0)
			{
				return true;
			}

			isChanged = true;
		}

		var containerBookingDetail = GetLastBookingDetail(Array.Empty<long>());
		if (Operation.CheckChangeOccurred(containerBookingDetail, lastBookingDetail))
		{
			lastBookingDetail = containerBookingDetail;

			if (lastSelectedArea != null && lastSelectedArea.Count > 0)
			{
				return true;
			}

			isChanged = true;
		}

		var containerBookingPlan = GetLastBookingPlan(Array.Empty<long>());
		if (Operation.CheckChangeOccurred(containerBookingPlan, lastBookingPlan))
		{
			lastBookingPlan = containerBookingPlan;

			if (lastSelectedArea != null && lastSelectedArea.Count > 0)
			{
				return true;
			}

			isChanged = true;
		}

		var containerPeriod = GetLastPeriod(Array.Empty<long>());
		if (Operation.CheckChangeOccurred(containerPeriod, lastPeriod))
		{
			lastPeriod = containerPeriod;

			if (lastSelectedArea != null && lastSelectedArea.Count > 0)
			{
				return true;
			}

			isChanged = true;
		}

		return isChanged;
	}

	/// <summary>
	/// Gets the time last booking period was changed
	/// </summary>
	private static ObjectsContainer<DateTime, long> GetLastPeriod(long[] ids)
	{
		// Latest update among invoice operations for the one resolved property and the given ids,
		// which this page passes empty.
		return OperationProperty.GetLastUpdate(new OperationType[]
		{
			OperationType.Invoice
		}, ids, null, new[]
		{
			StringResolver.ResolveString(-1291021183)
		});
	}

	/// <summary>
	/// Resets change tracker
	/// </summary>
	private void SetBookingRestrictions()
	{
		// All four markers are dropped, so BookingProfileChanged compares the next ones against
		// null.
		lastBooking = null;
		lastBookingDetail = null;
		lastBookingPlan = null;
		lastPeriod = null;
	}

	/// <summary>
	/// Timer callback
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Args</param>
	private void HandleRefreshTimeout(object o, System.Timers.ElapsedEventArgs @as)
	{
		// Runs on a timer thread; ScheduleRefresh only queues the load onto the GTK loop.
		ScheduleRefresh();
	}

	/// <summary>
	/// Refreshes UI
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Args</param>
	private void HandleOperationSaved(object o, OperationSavedEventArgs @as)
	{
		// A booking saved from a popup reloads the sheet at once, past the debounce delay.
		debounce.ExecuteNow();
	}

	/// <summary>
	/// Refreshes UI
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Args</param>
	private void HandleListOperationSaved(object o, OperationSavedEventArgs @as)
	{
		debounce.ExecuteNow();
	}

	/// <summary>
	/// Changes accessibility of side panel
	/// </summary>
	/// <param name="o">Turn off/turn on</param>
	/// <param name="as">Args</param>
	private void ChkView_OnClick(object o, EventArgs @as)
	{
		// The side-panel visibility is stored in the configuration and restored by
		// SetupEnableCheckCenterByTime.
		vboView.Visible = btnView.Active;
		BookingConfiguration.Addin.LastShowBookingSheetSidePanel = btnView.Active;
	}

	/// <summary>
	/// Centers booking sheet
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Args</param>
	private void MoveToLeftAbsSetDateChanged(object o, EventArgs @as)
	{
		// The flag tells RecreateModelIfNeed to keep the picked date instead of recentring; the
		// load goes through the debounce.
		moveToLeft = true;

		debounce.Signal();
	}

	/// <summary>
	/// Decreases zoom
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Args</param>
	private void BtnZoomDec_OnClick(object o, EventArgs @as)
	{
		// Changing the adjustment value raises its value-changed handler, which updates the label,
		// the stored zoom and the refresh.
		hscZoom.Adjustment.Value--;
	}

	/// <summary>
	/// Increases zoom
	/// </summary>
	/// <param name="o">Sender</param>
	/// <param name="as">Args</param>
	private void BtnZoomInc_OnClick(object o, EventArgs @as)
	{
		hscZoom.Adjustment.Value++;
	}
}

/*
 * Runs the touch-screen restaurant order page: it loads a glade layout and builds custom-drawn
 * books, lists and buttons, then keeps the open order, its table and customer in fields that the
 * methods share. Keys, barcode scans and card reads go through OnKeyPress, OnBarcodeScanned and
 * OnCardReaderRead; a scanned code first tries to pick a customer by loyalty card and otherwise
 * adds an item to the current order. The status timer and external operation changes both call
 * ScheduleRefresh, which throttles to one run per two seconds unless forced and queues the work on
 * the GTK idle loop. Closing the page first runs ConfirmPendingChanges, then unhooks events and
 * disposes timers and debouncers. Autosave uses GetCurrentState to clone the order and
 * SetCurrentState to restore it by operation type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Glade;
using System.Timers;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component.ListView;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Widgets.CustomDraw.Themes;
using Warehouse.Business.Documents;
using Entity = Warehouse.TouchScreen.Entity;
using Item = Warehouse.Business.Entities.Item;
using Key = Gdk.Key;
using Warehouse.Presentation.Widgets;
using Warehouse.Business.TouchOperations;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	/// <summary>What a tap on a table, an order or a button does at the moment.</summary>
	private enum FilterMode
	{
		None,
		Locations,
		Orders,
		Customers,
		Items,
		Requests,
		Reservation,
		Reservations,
		Waiting,
		Sale,
		OperationList,
		OperationDetails,
		Edit,
		EditImage,
		EditLayout,
		Copy,
		Delete,
		Clear,
		Move,
		Resize,
		FlipSize
	}

	/// <summary>What the customers' and partners' lists show and what a tap on a row does.</summary>
	private enum PageMode
	{
		None,
		Default,
		/// <summary>
		/// An alias of Default, so both names share one value and a switch can't list both as
		/// cases; CUSTOMERS below is the same kind of alias.
		/// </summary>
		DEFAULT = Default,
		Normal,
		Order,
		Customers,
		CUSTOMERS = Customers,
		Partners,
		OPERATORS,
		PERIODS,
		MENU,
		Search,
		Filter,
		Select,
		Bypass,
		OperationList,
		OperationDetails
	}

	#region Widgets of the page's layout

	[Widget] private VBox vbxTouchScreenRoot;
	[Widget] private HPaned hpaOperation;
	[Widget] private VBox vbxOperation;
	[Widget] private Alignment algActions;
	[Widget] private Alignment algEntities;
	[Widget] private Alignment algLocationsView;
	[Widget] private Alignment algOrdersView;
	[Widget] private Alignment algRequestsView;
	[Widget] private Alignment algItemsView;
	[Widget] private Alignment algItemsGrid;
	[Widget] private Alignment algDetailView;
	[Widget] private Alignment algCustomProperties;
	[Widget] private HBox hboCustomersView;
	[Widget] private VBox vboCustomersView;
	[Widget] private Alignment algCustomersView;
	[Widget] private Label lblCustomersSearch;
	[Widget] private Entry txtCustomersFilter;
	[Widget] private ToggleButton btnCustomersFilterKeypad;
	[Widget] private Button btnCustomersFilterClear;
	[Widget] private Alignment algCustomersSearchKeypad;
	[Widget] private VBox vboCustomersSearchKeypad;
	[Widget] private ToggleButton searchToggle;
	[Widget] private Frame frmItemsSearchView;
	[Widget] private Label lblItemsSearch;
	[Widget] private Entry txtItemsFilter;
	[Widget] private ToggleButton btnItemsFilterKeypad;
	[Widget] private Button btnItemsFilterClear;
	[Widget] private Alignment algItemsSearchGrid;
	[Widget] private Alignment algItemsSearchKeypad;
	[Widget] private VBox vboItemsSearchKeypad;
	[Widget] private CheckButton taxCheckBox;
	[Widget] private Label lblTax;
	[Widget] private Label lblTaxValue;
	[Widget] private Label lblAmount;
	[Widget] private Label lblAmountValue;
	[Widget] private Label lblBigTotal;
	[Widget] private Label lblBigTotalValue;
	[Widget] private Label lblSecondaryTotalValue;

	#endregion

	#region The order, its table and its customer

	/// <summary>
	/// The page's operation type. GetCurrentState stamps it on the saved clone, and
	/// UpdateTabVisibility shows the fifth tab only when this isn't RestaurantOrder.
	/// </summary>
	private OperationType operationType = OperationType.RestaurantOrder;
	private RestaurantOrder currentOrder;
	/// <summary>
	/// The order that the shown methods read and change. Null means no order is open:
	/// IsOrderReadOnly is then true and TryAddItemByBarcode returns without adding anything.
	/// </summary>
	private RestaurantOrder currentOrder2;
	private RestaurantOrderRequest linkedOrderRequest;
	private Location currentLocation;
	private OrderRow selectedCustomer;
	private OrderRow pendingCustomer;
	private RestaurantOrderDetail selectedDetail;
	private int? selectedDetailIndex;
	private long? lastItemId;
	private long? loadedComboId;
	/// <summary>
	/// Set by SwitchUser and copied onto the open order; null means the logged-in user takes the
	/// order.
	/// </summary>
	private long? impersonatedUserId;
	private Sale sourceSale;
	private Invoice invoice;
	private bool hasInvoice;
	private double multipliedQuantity = 1;
	private readonly HashSet<long> ignoredLocationIds = new HashSet<long> ();
	private Action<OrderRow> onEntryChosen;

	#endregion

	#region What the page shows and does

	/// <summary>
	/// The stage of the order. It picks which tabs UpdateTabVisibility shows, how Return, BackSpace
	/// and Down are handled, and whether a scanned card selects a customer.
	/// </summary>
	private OrderStage editMode = OrderStage.Locations;
	private FilterMode currentMode = FilterMode.None;
	private PageMode currentState = PageMode.None;
	private EditMode CurrentAction = EditMode.DefaultAction;
	private PageIndex lastPageIndex;
	private Warehouse.TouchScreen.Kiosk.ScreenMode DisplayMode;
	private string pageTitleText;
	/// <summary>
	/// Guard for UpdateTabVisibility: while it is true, a nested call from SetMode or
	/// UpdateTabVisibility2 only updates the first tab's visibility and then returns.
	/// </summary>
	private bool isLoaded;
	private bool disposed;
	private bool isSwitchingMode;
	private bool isSwitchingMode2;
	private bool isChangingView;
	private bool isSyncing;
	private bool isFilterSyncing;
	private bool isStateUpdating;
	private bool isHandlingNote;
	private bool isSelectingPartner;
	private bool isHighlighted;
	private bool forceRefresh;
	private bool hasUnsavedChanges;
	private bool suppressTaxToggle;
	private bool? hasActiveTagsCache;
	private bool? hasInactiveTagsCache;
	private int snapStep = 10;
	private int tempScreenResize = -1;
	private int lastPageCount;
	private int measuredRowHeight;
	private int? cachedNameWidth;
	/// <summary>
	/// Time of the last refresh queued by ScheduleRefresh; unforced calls within two seconds of it
	/// are dropped.
	/// </summary>
	private DateTime? lastRefreshTime;
	private DateTime? lastRefreshTime2;
	private DateTime? lastRequestCheck;

	#endregion

	#region Typed input: keys, scanner and keypad

	/// <summary>
	/// Characters typed as a customer filter. Return and BackSpace work on it, and in the Customers
	/// stage TryAddItemByBarcode puts it in front of the scanned code.
	/// </summary>
	private readonly StringBuilder inputBuffer = new StringBuilder ();
	private readonly StringBuilder codeBuffer = new StringBuilder ();
	/// <summary>
	/// Scanner characters gathered in the OrderDetails stage; Return runs the pending scan at once
	/// when more than two are held.
	/// </summary>
	private readonly StringBuilder scanBuffer = new StringBuilder ();
	private IMMulticontext inputContext;
	/// <summary>
	/// Signalled on every key press in the OrderDetails stage, so a burst of scanner keys counts as
	/// one read.
	/// </summary>
	private GtkDebounceHelper scanDebounce;
	private GtkDebounceHelper filterDebouncer;
	private GtkDebounceHelper refreshDebounce;
	private GtkDebounceHelper gtkDebounce;
	/// <summary>
	/// Calls ScheduleRefresh(false) every StatusRefresh seconds. StartStatusTimer creates it once,
	/// and OnPageCloseRequested stops and disposes it.
	/// </summary>
	private System.Timers.Timer autoSaveTimer;
	private System.Threading.Timer idleTimer;
	/// <summary>
	/// Shared by all instances and starts signalled; PlayNotificationSound sets it again after each
	/// beep, even when the beep throws.
	/// </summary>
	private static readonly System.Threading.AutoResetEvent soundSignal = new System.Threading.AutoResetEvent (true);

	#endregion

	#region Lists and their models

	private ListView customersList;
	private ListView customerList;
	private ListView orderList;
	private BindingListModel<OrderRow> customerModel;
	private BindingListModel<OrderRow> orderCustomers;
	private BindingListModel<OrderRow> customerTabs;
	private LazyListModel<Partner> partnerModel;
	private Column sortColumn;
	private Column nameColumn;
	private Column orderColumn;
	private Column amountColumn;
	private Column statusColumn;
	private Column operatorColumn;
	private Column totalColumn;
	private OrderDetailCell itemCellProvider;
	private PangoStyle cellStyle;
	private PangoStyle possibleItemQuantityStyle;
	private ScrolledWindow itemsScroller;
	private ScrolledWindow availableItemsHolder;
	private Gtk.Table actionTable;

	#endregion

	#region Custom-drawn books, layouts and buttons

	private ButtonTheme theme;
	private ButtonTheme all;
	private ButtonTheme buttonTheme;
	private ButtonTheme buttonTheme2;
	private ButtonTheme detailButtonTheme;
	private ButtonTheme toggleTheme;
	private ButtonTheme toggleButtonTheme;
	private ButtonTheme dialogTheme;
	private MessageTheme messageTheme;
	private CustomDrawBook<CustomDrawBookPage> pageBook;
	private CustomDrawBookPage sizePage;
	private FrozenPageBook itemsBook;
	private CustomDrawBook<LocationBookPage> locationsBook;
	private EmptyLayout emptyLayout;
	private EmptyLayout emptyLayout2;
	private EmptyLayout ordersLayout;
	private CustomDrawableContainer detailContainer;
	private CustomDrawableContainer detailScrollContainer;
	private CustomDrawableContainer comboPanel;
	private CustomDrawableContainer comboContainer;
	private CustomDrawableContainer comboOverflowPanel;
	private CustomDrawTable comboSelectionTable;
	private CustomDrawPanelMove movePanel;
	private CustomDrawDivider detailDivider;
	private TouchScreenDateTimeEditor reservationNotice;
	private ChooseNumberPanel numberPad;
	private ChooseNumberPanel numKeypad;
	private RoundedMessage statusMessage;
	private RoundedMessage primaryNotice;
	private RoundedMessage hintMessage;
	private RoundedMessage messageBanner;
	private RoundedMessage promptMessage;
	private RoundedMessage lockedMessage;
	private TextMessage positionLabel;
	private TextMessage reportsMessage;
	private TextMessage widthLabel;
	private TextMessage heightLabel;
	private TextMessage gridWidthLabel;
	private TextMessage gridHeightLabel;
	private TextMessage panePositionLabel;
	private TextMessage rowHeightLabel;
	private CustomDrawLabel nameLabel;
	private CustomDrawLabel nameValueLabel;
	private CustomDrawLabel phoneLabel;
	private CustomDrawLabel phoneValueLabel;
	private CustomDrawLabel simpleItemLabel;
	private MarkupLabelButton firstHeaderCell;
	private MarkupLabelButton discountHeaderCell;
	private MarkupLabelButton discountValueLabel;
	private MarkupLabelButton incrementLabel;
	private MarkupLabelButton addonUnitNameLabel;
	private ToggleLabelButton actionButton;
	private ToggleLabelButton autoLogoutButton;
	private ToggleLabelButton operationsButton;
	private ToggleLabelButton requestsButton;
	private ToggleLabelButton itemsButton;
	private ToggleLabelButton chooseLocationCheck;
	private ToggleLabelButton age;
	private ToggleLabelButton customersButton;
	private CustomDrawToggleButton cashToggle;
	private CustomDrawToggleButton cardToggle;
	private CustomDrawToggleButton checkToggle;
	private MarkupToggleButton itemsFilterToggle;
	private MarkupToggleButton ordersListToggle;
	private MarkupToggleButton requestModeToggle;
	private MarkupToggleButton reservationModeToggle;
	private MarkupToggleButton editLayoutToggle;
	private MarkupToggleButton deleteModeToggle;
	private MarkupToggleButton moveModeToggle;
	private MarkupToggleButton resizeModeToggle;
	private MarkupToggleButton rotateModeToggle;
	private MarkupToggleButton modeToggle2;
	private MarkupToggleButton modeToggle5;
	private MarkupToggleButton cellToggle;
	private MarkupToggleButton bypassToggle;
	private MarkupToggleButton frameToggle;
	private MarkupToggleButton columnToggle;
	private MarkupToggleButton fillToggle;
	private MarkupToggleButton leftPositionButton;
	private MarkupToggleButton topPositionButton;
	private MarkupToggleButton centerPositionButton;
	private MarkupToggleButton bottomPositionButton;
	private MarkupToggleButton rightPositionButton;
	private CustomDrawToggleButton [] positionButtons;
	private CustomDrawButton backButton;
	private CustomDrawButton removePageButton;
	private CustomDrawButton scaleButton;
	private CustomDrawButton percentDiscountButton;
	private CustomDrawButton percentDiscountEditButton;
	private CustomDrawButton totalDecreaseButton;
	private CustomDrawButton totalIncreaseButton;
	private CustomDrawButton decreaseButton;
	private CustomDrawButton clearButton;
	private CustomDrawButton addItemButton;
	private BoldButton widthButton;
	private BoldButton heightButton;
	private BoldButton gridWidthButton;
	private BoldButton gridHeightButton;
	private BoldButton panePositionButton;
	private BoldButton rowHeightButton;
	private BoldButton finalizeButton;
	private BoldButton finalizeButton2;
	private BoldButton cancelButton;
	private BoldButton cancelButton2;
	private BoldButton confirmButton;
	private BoldButton discountButton;
	private BoldButton customerButton;
	private BoldButton addButton;
	private BoldButton newButton;
	private BoldButton editButton;
	private BoldButton mergeButton;
	private BoldButton removeButton;
	private BoldButton reassignButton;
	private BoldButton locationButton;
	private BoldButton selectFirstButton;
	private BoldButton categoriesButton;
	private BoldButton homeButton;
	private BoldButton any;
	private BoldButton salesReportButton;
	private BoldButton reservationReportsButton;
	private BoldButton receiptReportsButton;
	private BoldButton gridWidthDecreaseButton;
	private BoldButton gridWidthIncreaseButton;
	private BoldButton gridHeightDecreaseButton;
	private BoldButton gridHeightIncreaseButton;
	private RepeaterButton widthDecreaseButton;
	private RepeaterButton widthIncreaseButton;
	private RepeaterButton heightDecreaseButton;
	private RepeaterButton heightIncreaseButton;
	private RepeaterButton panePositionDecreaseButton;
	private RepeaterButton panePositionIncreaseButton;
	private RepeaterButton rowHeightDecreaseButton;
	private RepeaterButton rowHeightIncreaseButton;
	private readonly Dictionary<CustomDrawToggleButton, string> noteByButton = new Dictionary<CustomDrawToggleButton, string> ();
	/// <summary>
	/// Each entry pairs a tag with its items and the toggle buttons drawn for them; comboGroups
	/// below has the same shape.
	/// </summary>
	private readonly List<ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>>> modifierGroups = new List<ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>>> ();
	private readonly List<ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>>> comboGroups = new List<ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>>> ();

	#endregion

	#region Add-ins

	private List<ITouchOperationScreenCustomizer> screenCustomizers;
	private List<CustomDrawable> allCustomizersEditTools;
	private List<IOperationDetailEditor> detailEditors;

	#endregion

	/// <summary>The pages of the page book, in the order they are added.</summary>
	private enum PageIndex
	{
		Orders,
		Locations,
		Customers,
		Partners,
		Items,
		ItemGrid,
		Layout,
		Grid
	}

	private const string NEW_ITEM_KEY_CODE = "*+-.,";
	/// <summary>
	/// Puts a slash after a parent location's name, e.g. "Hall" becomes "Hall / ".
	/// </summary>
	private const string ParentLocationUnitFormat = "{0} / ";

	/// <summary>
	/// Opens the touch-screen sale: loads the page's layout and builds its books, lists and
	/// buttons, then listens to the card reader.
	/// </summary>
	public RestaurantOrderPage ()
	{
		// Loads the layout whose root is vbxTouchScreenRoot from the glade file; that root is then
		// added as the page's child.
		ComponentHelper.LoadLocalGlade (this, "RestaurantOrderPage.glade", "vbxTouchScreenRoot");
		Add (vbxTouchScreenRoot);
		pageTitleText = Translator.GetString ("Touch Screen Sale");
		DisplayMode = Warehouse.TouchScreen.Kiosk.ScreenMode.Light;

		CreateWidgets ();
		InitializeControls ();
		SetLabelTexts ();
		SetSearchLabel ();
		SetSearchLabelText ();
		LoadButtonImages ();
		SetFilterButtonImages ();

		// Both handlers are removed in OnPageCloseRequested, so their lifetime matches the open
		// page.
		Operation.ExternalChange += OnOperationExternalChange;
		PresentationDomain.EnableCardReader (OnCardReaderRead);
		// Starts the periodic refresh; calling it again does nothing while the timer exists.
		StartStatusTimer ();
	}

	/// <summary>The lines of a saved order may be changed only where corrections are allowed.</summary>
	private bool IsOrderReadOnly ()
	{
		// With no order it is read-only. A saved order (Id 0 or more) is read-only unless either
		// corrections setting is on. An unsaved order with a negative Id is never read-only.
		return currentOrder2 == null ||
			(currentOrder2.Id >= 0 && !TouchScreenConfiguration.AllowCorrections && !TouchScreenConfiguration.AllowNewOrderCorrections);
	}

	/// <summary>The items' pages take taps only while the order can be changed.</summary>
	private bool GetItemPagesFlag ()
	{
		return !IsOrderReadOnly ();
	}

	/// <summary>
	/// The help topic passed to FormHelper.TryHandleKeyPress for keys that no handler of the page
	/// takes.
	/// </summary>
	private string GetHelpFile ()
	{
		return "TouchScreen";
	}

	/// <summary>
	/// Forced, so it skips the two-second throttle of ScheduleRefresh; RefreshOrderList below does
	/// the same.
	/// </summary>
	private void RefreshView ()
	{
		ScheduleRefresh (true);
	}

	private void RefreshPage ()
	{
		ApplyPageView ();
	}

	private void RefreshOrderList ()
	{
		ScheduleRefresh (true);
	}

	private void RefreshLocationFilter ()
	{
		RefreshScope ();
	}

	/// <summary>
	/// Sends typed text down the same path as a scanner read, so cards and item codes are matched
	/// alike.
	/// </summary>
	private void ProcessScannedCode (string code)
	{
		OnBarcodeScanned (this, new IdentificationReadArgs (code));
	}

	/// <summary>
	/// A card scanned while the customers are chosen selects its customer (or moves the order to
	/// him, as the settings say).
	/// </summary>
	private bool ItemCardInput (string code)
	{
		// Returning false outside the customer stages lets OnBarcodeScanned go on to the item
		// lookup.
		if (editMode != OrderStage.Customers && editMode != OrderStage.SelectCustomer)
			return false;

		return SelectCardCustomer (code);
	}

	private void OnCardReaderRead (object sender, IdentificationReadArgs e)
	{
		// A card read never adds an item: an unknown card only tells the scanner device that
		// nothing was found.
		if (!SelectCardCustomer (e.Identification))
			BusinessDomain.DeviceManager.BarcodeScannerItemNotFound ();
	}

	/// <summary>
	/// The return value tells callers whether the code was used: true once the active loyalty
	/// provider knows the card, false otherwise.
	/// </summary>
	private bool SelectCardCustomer (string code)
	{
		Partner partner = LoyaltyProvider.GetActive ().FindPartnerByCard (code);
		if (partner == null)
			return false;

		new CardScanHandler { Page = this, Partner = partner }.HandleCardScan ();
		return true;
	}

	/// <summary>A user other than the one logged in takes the order until the next switch back (null).</summary>
	private void SwitchUser (long? userId, bool reset)
	{
		// reset wins over userId, so SwitchUser(5, true) still clears the impersonation.
		impersonatedUserId = reset ? null : userId;
		if (currentOrder2 != null)
			currentOrder2.ImpersonatedUserId = impersonatedUserId;
		SetLabelTexts ();
	}

	/// <summary>An order may move to another only when neither is locked by another user's open order.</summary>
	private bool CanTransferOrder (RestaurantOrder source, RestaurantOrder target)
	{
		// A null order on either side refuses the transfer before any location is looked up.
		if (source == null || target == null)
			return false;

		return CheckLocationAllowed (Location.Cache.GetById (source.LocationId)) && CheckLocationAllowed (Location.Cache.GetById (target.LocationId));
	}

	/// <summary>Keeps the tables moved, added or removed while the floor plan was edited.</summary>
	private void SaveLocationChanges ()
	{
		// With no current layout the sequence is empty and nothing is committed.
		foreach (LocationButton button in GetCurrentLocationLayout ()?.Entities ?? Enumerable.Empty<LocationButton> ())
			button.ButtonSettings.CommitChanges ();
	}

	/// <summary>A free table tapped in the reservation mode gets a reservation for the chosen date.</summary>
	private void ReserveLocation (Location location)
	{
		// Goes through LoadReservation, the same path SetCurrentState takes to restore a saved
		// reservation.
		var reservation = new Reservation {
			LocationId = location.Id,
			Location = location.Name,
			Arrival = reservationNotice.GetSelectedDate ()
		};
		LoadReservation (reservation);
	}

	/// <summary>In the add mode, a tap on a button of the grid adds an item button of its group in the tapped cell.</summary>
	private void ItemOrAddMenuGroupAdd_Click (CustomDrawButtonEntity<Entity> cell, TouchScreenEntityButton button)
	{
		// Cells with no X or Y land at 0. The parent container must be a CustomDrawGridLayout or
		// the cast throws InvalidCastException. The new button takes the tapped button's parent
		// entity.
		AddTypedButton ((CustomDrawGridLayout<TouchScreenEntityButton, Entity>) cell.ParentContainer,
			button.ButtonSettings.ParentEntityId, cell.ButtonSettings.X ?? 0, cell.ButtonSettings.Y ?? 0, "item");
	}

	/// <summary>In the add mode, a tap on a blank cell adds an item button there.</summary>
	private void CategoryGroupAdd_Click (CustomDrawButtonEntity<Entity> cell)
	{
		// Same as the handler above, but the parent entity comes from the blank cell itself.
		AddTypedButton ((CustomDrawGridLayout<TouchScreenEntityButton, Entity>) cell.ParentContainer,
			cell.ButtonSettings.ParentEntityId, cell.ButtonSettings.X ?? 0, cell.ButtonSettings.Y ?? 0, "item");
	}

	/// <summary>The customer display shows that the register waits for the next sale.</summary>
	private void ShowRegisterStatusMessage ()
	{
		// Shows a zero total on the customer display; OnSwitchAwayFromThisPage runs it through
		// TryDeviceCommand.
		BusinessDomain.DeviceManager.DisplayTotal (0);
	}

	/// <summary>The lambdas the page hands to lists, price rules and devices, made once.</summary>
	private sealed class DelegateCache
	{
		/// <summary>
		/// The single instance whose methods are handed out as delegates, so each delegate is made
		/// only once.
		/// </summary>
		public static readonly DelegateCache Instance = new DelegateCache ();
		public static Func<RestaurantOrderDetail, bool> IsDetailInsufficient;
		public static Func<RestaurantOrderDetail, bool> IsDetailAutoProduced;

		internal void ApplyFrameCornerRadius (Warehouse.Component.ListView.Theme theme) => theme.CornerRadius = 10;
		/// <summary>
		/// Short when the line needs more than is available at its location, e.g. quantity 3 with
		/// availability 2.
		/// </summary>
		internal bool IsDetailStockShort (RestaurantOrderDetail detail) => detail.Quantity > Item.GetAvailability (detail.ItemId, detail.LocationId);
		/// <summary>
		/// Availability of zero or less counts as out of stock; IsDetailStockUnfulfilled below
		/// needs strictly less than zero.
		/// </summary>
		internal bool IsDetailOutOfStock (RestaurantOrderDetail detail) => !IsNonInventory (detail) && Item.GetAvailability (detail.ItemId, detail.LocationId) <= 0;
		internal bool IsDetailShortOnStock (RestaurantOrderDetail detail) => !IsNonInventory (detail) && IsDetailStockShort (detail);
		internal bool IsDetailStockUnfulfilled (RestaurantOrderDetail detail) => !IsNonInventory (detail) && Item.GetAvailability (detail.ItemId, detail.LocationId) < 0;
		/// <summary>
		/// An item missing from the cache counts as inventory, since a null IsNonInventory compared
		/// with true is false.
		/// </summary>
		private static bool IsNonInventory (RestaurantOrderDetail detail) => Item.Cache.GetById (detail.ItemId)?.IsNonInventory == true;
		internal bool IsDetailIdNegative (RestaurantOrderDetail detail) => detail.DetailId < 0;
		internal bool IsDetailIdBelowZero (RestaurantOrderDetail detail) => detail.DetailId < 0;
		internal bool IsDetailZeroQty (RestaurantOrderDetail detail) => Number.IsZero (detail.Quantity);
		internal bool IsDetailZeroQuantityCheck (RestaurantOrderDetail detail) => Number.IsZero (detail.Quantity);
		/// <summary>
		/// True when a price rule moved the price, e.g. original 5.00 now 4.50; equal prices within
		/// Number.IsZero give false.
		/// </summary>
		internal bool HasPriceRuleFlag (RestaurantOrderDetail detail) => !Number.IsZero (detail.PriceOut - detail.OriginalPriceOut);
		internal bool IsRequestItemNegative (RestaurantOrderRequestDetail detail) => detail.ItemId < 0;
		internal bool IsDineInEntity (Entity entity) => entity.Type == Entity.Types.Location;
		internal bool IsParentlessEntity (Entity entity) => entity.ParentEntityId == null;
		internal double GetPaymentQuantity (Payment payment) => payment.Quantity;
		internal string FormatRequestDetail (RestaurantOrderRequestDetail detail) => Quantity.ToString (detail.Quantity) + " x " + detail.ItemName;
		internal string GetRequestDetailNote (RestaurantOrderRequestDetail detail) => detail.Note;
		/// <summary>
		/// Needs at least one detail: Max over an empty sequence of DateTime throws
		/// InvalidOperationException.
		/// </summary>
		internal DateTime GetLatestRequestCreatedAt (ObjectsContainer<RestaurantOrderRequest, bool> request) => request.Value1.Details.Max (d => d.TimeStamp);
		internal void ShowRegisterBusyMessage () => BusinessDomain.DeviceManager.DisplayTotal (0);
		/// <summary>Beeps for a new request and lets the next tick beep again.</summary>
		internal void PlayNotificationSound ()
		{
			try {
				// The beep runs through ComponentHelper.Invoke, and the finally sets soundSignal
				// even when the beep fails.
				ComponentHelper.Invoke (() => Gdk.Display.Default.Beep (), false);
			} finally {
				soundSignal.Set ();
			}
		}
	}

	private void UpdateTabVisibility()
	{
		var allowEdit = TouchScreenConfiguration.AllowUIEdit;
		var hasLocation = currentLocation != null;
		var hasCustomer = selectedCustomer != null;
		// The tabs are read by index: page3 takes tab 3 and page4 takes tab 2. The book must hold
		// at least nine tabs or the indexer fails.
		var page1 = pageBook.Tabs[0];
		var page2 = pageBook.Tabs[1];
		var page3 = pageBook.Tabs[3];
		var page4 = pageBook.Tabs[2];
		var page5 = pageBook.Tabs[4];
		var page6 = pageBook.Tabs[5];
		var page7 = pageBook.Tabs[6];
		var page8 = pageBook.Tabs[7];
		var page9 = pageBook.Tabs[8];
		// Set before the guard, so nested calls still update the first tab's visibility.
		page1.Visible = hasCustomer;
		if (isLoaded)
		{
			return;
		}
		try
		{
			// Raised before the switch so that SetMode and UpdateTabVisibility2, if they come back
			// here, return early.
			isLoaded = true;
			switch (editMode)
			{
			case OrderStage.OrderNumber:
				page4.Visible = allowEdit;
				page2.Visible = true;
				page5.Visible = false;
				page3.Visible = false;
				page6.Visible = false;
				page7.Visible = allowEdit;
				page8.Visible = false;
				page9.Visible = false;
				SetMode(currentMode);
				pageBook.CurrentPageIndex = 1;
				break;
			case OrderStage.Date:
				page4.Visible = false;
				page2.Visible = true;
				page5.Visible = false;
				page3.Visible = false;
				page6.Visible = false;
				page7.Visible = false;
				page8.Visible = false;
				page9.Visible = false;
				SetMode(currentMode);
				pageBook.CurrentPageIndex = 1;
				break;
			case OrderStage.OrderDetails:
				page4.Visible = false;
				page2.Visible = false;
				// The fifth tab shows only when editing is allowed, a table is chosen, and the
				// page isn't a plain restaurant order.
				page5.Visible = allowEdit && hasLocation && operationType != OperationType.RestaurantOrder;
				page3.Visible = hasLocation;
				page6.Visible = false;
				page7.Visible = false;
				page8.Visible = false;
				page9.Visible = false;
				// The operation list and details states open index 3; every other state opens
				// index 4.
				if (currentState == PageMode.OperationList || currentState == PageMode.OperationDetails)
				{
					pageBook.CurrentPageIndex = 3;
				}
				else
				{
					pageBook.CurrentPageIndex = 4;
				}
				break;
			case OrderStage.Help:
				page4.Visible = false;
				page2.Visible = false;
				page5.Visible = false;
				page3.Visible = false;
				page9.Visible = allowEdit;
				UpdateTabVisibility2();
				messageBanner.Text = Translator.GetString(StringDecoder.Decode(-56743629));
				pageBook.CurrentPageIndex = 0;
				break;
			case OrderStage.Payment:
				page4.Visible = false;
				page2.Visible = false;
				page5.Visible = false;
				page3.Visible = false;
				page6.Visible = false;
				page7.Visible = false;
				page8.Visible = false;
				page9.Visible = allowEdit;
				// When card and check are both active, the first message wins; cash is checked
				// only after that.
				if (cardToggle.Active && checkToggle.Active)
				{
					messageBanner.Text = Translator.GetString(StringDecoder.Decode(-56743651));
				}
				else if (cashToggle.Active)
				{
					messageBanner.Text = Translator.GetString(StringDecoder.Decode(-56743604));
				}
				else
				{
					messageBanner.Text = Translator.GetString(StringDecoder.Decode(-56743493));
				}
				pageBook.CurrentPageIndex = 0;
				break;
			case OrderStage.Customers:
				page4.Visible = false;
				page2.Visible = false;
				page5.Visible = false;
				page3.Visible = false;
				page6.Visible = false;
				page7.Visible = false;
				page8.Visible = false;
				page9.Visible = allowEdit;
				messageBanner.Text = string.Empty;
				pageBook.CurrentPageIndex = 0;
				break;
			// Hides every tab, including the first, whatever hasCustomer set above. Stages not
			// listed here, such as Locations, keep their tabs and current page as they were.
			case OrderStage.None:
				page1.Visible = false;
				page4.Visible = false;
				page2.Visible = false;
				page5.Visible = false;
				page3.Visible = false;
				page6.Visible = false;
				page7.Visible = false;
				page8.Visible = false;
				page9.Visible = false;
				messageBanner.Text = string.Empty;
				pageBook.CurrentPageIndex = 0;
				break;
			}
		}
		finally
		{
			// Cleared in finally so a throwing SetMode can't leave later calls stuck on the early
			// return.
			isLoaded = false;
		}
	}

	/// <summary>
	/// ConnectBefore makes this handler run before the default handling of the focused widget, so
	/// the page sees Return, arrows and scanner keys first.
	/// </summary>
	[GLib.ConnectBefore]
	private void OnKeyPress(object sender, KeyPressEventArgs args)
	{
		if (editMode == OrderStage.OrderDetails)
		{
			scanDebounce.Signal();
		}
		switch (args.Event.Key)
		{
			case Key.Return:
			case Key.KP_Enter:
				// In the Customers stage, or with typed input, Return activates the focused row.
				// While the list's auto-filter is still debouncing, a failed activation is silent
				// and the filter is kept.
				if (editMode == OrderStage.Customers || inputBuffer.Length > 0)
				{
					if (customerList == null || !customerList.AutoFilterDebouncing)
					{
						if (!TryActivateFocusedItem())
						{
							MessageError.ShowDialog(Translator.GetString("You don't have permission to do this.."), ErrorSeverity.Normal, null, MessageButtons.Close);
						}
						ClearFilter();
					}
					else if (TryActivateFocusedItem())
					{
						ClearFilter();
					}
					args.RetVal = true;
					return;
				}
				// A scan ends with Return; with more than two buffered characters the pending scan
				// runs now instead of waiting out the debounce.
				if (editMode == OrderStage.OrderDetails && scanBuffer.Length > 2)
				{
					scanDebounce.ExecuteIfDebouncing();
					args.RetVal = true;
					return;
				}
				break;
			case Key.BackSpace:
				if (editMode == OrderStage.Customers)
				{
					if (inputBuffer.Length > 0)
					{
						// Drops the last typed character and refilters, e.g. "abc" becomes "ab";
						// with nothing typed, BackSpace clears the filter.
						inputBuffer.Remove(inputBuffer.Length - 1, 1);
						RequestFilterRefresh();
					}
					else
					{
						ClearFilter();
					}
					args.RetVal = true;
					return;
				}
				break;
			case Key.Escape:
				RequestClose();
				args.RetVal = true;
				return;
			// Moves focus into the customer list and selects its first row. RetVal is set even
			// outside the Customers stage, so Down is always swallowed here.
			case Key.Down:
			case Key.KP_Down:
				if (editMode == OrderStage.Customers && customerList != null)
				{
					// If the list already has focus, the key is left unhandled so the list moves
					// its own selection.
					if (customerList.HasFocus)
					{
						return;
					}
					customerList.GrabFocus();
					if (customerList.Model.Count > 0)
					{
						customerList.FocusRow(0, true);
						customerList.Selection.Clear();
						customerList.Selection.Select(0);
					}
				}
				args.RetVal = true;
				return;
			// F9 presses the second cancel button when the first tab is visible; if the press
			// fails, the key goes on to the handlers below.
			case Key.F9:
				if (pageBook.Tabs[0].Visible && cancelButton2.SimulatePress())
				{
					return;
				}
				break;
		}
		// Tried in order: buffered key input, the page's key handler, quick item shortcuts, and
		// finally the shared help handler; the first to take the key stops the chain.
		if (AppendKeyInput(args.Event))
		{
			args.RetVal = true;
			return;
		}
		if (HandleKeyPress(args.Event))
		{
			args.RetVal = true;
			return;
		}
		if (TryQuickItemShortcut(args.Event))
		{
			args.RetVal = true;
			return;
		}
		FormHelper.TryHandleKeyPress(sender, args, GetHelpFile());
	}

	/// <summary>
	/// Returns false only when the correction access check fails, which also moves the book to page
	/// 0. Every other path allows the caller to go on.
	/// </summary>
	private bool ConfirmPendingChanges(bool cleanup)
	{
		if (currentOrder2 != null && currentOrder2.IsDirty)
		{
			// Access is checked when the order has lines, or when a restaurant order is being
			// cleaned up even with no lines.
			if (currentOrder2.Details.Count > 0 || (cleanup && operationType == OperationType.RestaurantOrder))
			{
				if (!CheckCorrectionAccess())
				{
					pageBook.CurrentPageIndex = 0;
					return false;
				}
			}
			if (hasUnsavedChanges || BusinessDomain.AppConfiguration.LogAllChangesInOperations || BusinessDomain.WorkflowManager.AlwaysLogAllChangesInOperations)
			{
				// For a new order, dirty lines are set back before logging: saved lines (DetailId
				// 0 or more) to their original quantity, unsaved ones to 0. E.g. a saved line
				// changed from 2 to 5 is logged back at 2.
				if (currentOrder2.State == OperationState.New)
				{
					foreach (var detail in currentOrder2.Details.Where(id => id.IsDirty))
					{
						detail.Quantity = detail.DetailId >= 0 ? detail.OriginalQuantity : 0;
					}
					currentOrder2.LogChanges(false, true);
				}
				else
				{
					currentOrder2.LogChanges(true, true);
				}
			}
		}
		return true;
	}

	protected override void OnPageCloseRequested(object sender, WorkBookPageCloseArgs e)
	{
		// Cancelling here keeps the page open with all its handlers and timers still attached.
		if (!ConfirmPendingChanges(true))
		{
			e.Canceled = true;
			return;
		}
		Operation.ExternalChange -= OnOperationExternalChange;
		PresentationDomain.DisableCardReader(OnCardReaderRead);
		autoSaveTimer?.Stop();
		autoSaveTimer?.Dispose();
		autoSaveTimer = null;
		filterDebouncer?.Dispose();
		filterDebouncer = null;
		refreshDebounce?.Dispose();
		refreshDebounce = null;
		idleTimer?.Dispose();
		idleTimer = null;
		Warehouse.TouchScreen.Entity.Flush();
		Warehouse.TouchScreen.ItemModifier.Flush();
		TouchScreenDialogHooks.LeaveTouchScreenPage();
	}

	public override ViewProfile ViewProfile
	{
		// When no profile with this name exists, a new one without toolbar, tabs or status bar is
		// built on each get; it isn't stored here.
		get
		{
			var profile = ViewProfile.GetByName("OrderEntryTouchScreen");
			if (profile == null)
			{
				profile = new ViewProfile();
				profile.Name = "OrderEntryTouchScreen";
				profile.ShowToolbar = false;
				profile.ShowTabs = false;
				profile.ShowStatusBar = false;
			}
			return profile;
		}
	}

	public override string PageTitle
	{
		get { return pageTitleText; }
	}

	private void OnOperationExternalChange(object sender, OperationExternalChangeEventArgs e)
	{
		var types = e.ChangedOperationTypes;
		// Sales, stock transfers, point-of-sale chits, restaurant orders and reservations each
		// count, with both of their extra variants: fifteen types in all.
		if (types.Contains(OperationType.Sale)
			|| types.Contains(OperationType.Sale_p1)
			|| types.Contains(OperationType.Sale_p2)
			|| types.Contains(OperationType.StockTransfer)
			|| types.Contains(OperationType.StockTransfer_p1)
			|| types.Contains(OperationType.StockTransfer_p2)
			|| types.Contains(OperationType.PointOfSaleChit)
			|| types.Contains(OperationType.PointOfSaleChit_p1)
			|| types.Contains(OperationType.PointOfSaleChit_p2)
			|| types.Contains(OperationType.RestaurantOrder)
			|| types.Contains(OperationType.RestaurantOrder_p1)
			|| types.Contains(OperationType.RestaurantOrder_p2)
			|| types.Contains(OperationType.Reservation)
			|| types.Contains(OperationType.Reservation_p1)
			|| types.Contains(OperationType.Reservation_p2))
		{
			// Unforced, so changes that arrive in a burst cause at most one refresh per two
			// seconds.
			ScheduleRefresh(false);
		}
	}

	private void StartStatusTimer()
	{
		if (autoSaveTimer != null)
		{
			return;
		}
		autoSaveTimer = new System.Timers.Timer();
		// StatusRefresh is in seconds and Interval in milliseconds, e.g. 30 becomes 30000.
		autoSaveTimer.Interval = TouchScreenConfig.Addin.StatusRefresh * 1000;
		// Elapsed fires on a pool thread; ScheduleRefresh only queues TryAutoSave with
		// GLib.Idle.Add, so the GTK work runs on the main loop.
		autoSaveTimer.Elapsed += (sender, e) => ScheduleRefresh(false);
		autoSaveTimer.Start();
	}

	private void ScheduleRefresh(bool force)
	{
		// Nothing is queued until the logged-in user is saved.
		if (!BusinessDomain.LoggedInUser.IsSaved)
		{
			return;
		}
		// Throttle: after a refresh at t=0, an unforced call at t=1.5 s is dropped and one at
		// t=2.1 s goes through. Forced calls also reset the time.
		if (!force && lastRefreshTime != null && (lastRefreshTime.Value.AddSeconds(2) > DateTime.Now))
		{
			return;
		}
		lastRefreshTime = DateTime.Now;
		GLib.Idle.Add(TryAutoSave);
	}

	public AutoSavePageState GetCurrentState()
	{
		Operation op;
		if (currentOrder2 != null)
		{
			// The Id and operation type are set on the clone from the page itself, so the restore
			// can branch on the page's type.
			op = (Operation)currentOrder2.Clone();
			op.Id = currentOrder2.Id;
			op.OperationType = operationType;
		}
		else
		{
			// With no open order an empty restaurant order is saved, and SetCurrentState ignores
			// it because it has no lines.
			op = new RestaurantOrder();
		}
		return new AutoSavePageState { ClassName = "OrderMainPage", Operation = op };
	}

	public void SetCurrentState(AutoSavePageState state)
	{
		// Reservations are restored first; anything else that isn't a restaurant order, or has no
		// lines, is ignored.
		if (state.Operation is Reservation reservation)
		{
			LoadReservation(reservation);
			return;
		}
		if (!(state.Operation is RestaurantOrder gtkOperation)
			|| gtkOperation.Details.Count == 0)
		{
			return;
		}
		// A saved sale is turned back into a Sale clone and shown in details mode; a point-of-sale
		// chit opens in list mode; every other type opens in details mode.
		if (gtkOperation.OperationType == OperationType.Sale)
		{
			SetMode(FilterMode.OperationDetails);
			LoadSaleAsOrder(gtkOperation.Clone<Sale, SaleDetail>());
		}
		else if (gtkOperation.OperationType == OperationType.PointOfSaleChit)
		{
			SetMode(FilterMode.OperationList);
			LoadOrderForLocation(gtkOperation, false);
		}
		else
		{
			SetMode(FilterMode.OperationDetails);
			LoadOrderForLocation(gtkOperation, false);
		}
		// Relies on the load above having set currentOrder2; the saved receipt is copied onto it
		// afterwards.
		currentOrder2.Receipt = gtkOperation.Receipt;
	}

	public override void OnSwitchToThisPage()
	{
		// The scanner is live only while this page is in front; OnSwitchAwayFromThisPage disables
		// it again.
		PresentationDomain.EnableBarcodeScanner(OnBarcodeScanned);
		if (currentOrder2 != null)
		{
			DisplaySaleDetail(null);
		}
	}

	public override void OnSwitchAwayFromThisPage()
	{
		PresentationDomain.DisableBarcodeScanner(OnBarcodeScanned);
		BusinessDomain.DeviceManager.TryDeviceCommand(ShowRegisterStatusMessage, true, true);
	}

	private void OnBarcodeScanned(object sender, IdentificationReadArgs e)
	{
		// A code that matches a customer card in a customer stage never reaches the item lookup.
		if (ItemCardInput(e.Identification))
		{
			return;
		}
		if (!TryAddItemByBarcode(e.Identification))
		{
			MessageError.ShowDialog(Translator.GetString("You don't have permission to do this.."), ErrorSeverity.Normal, null, MessageButtons.Close);
		}
	}

	private bool TryAddItemByBarcode(string sinput)
	{
		// With no open order the scan is dropped, and returning true keeps the caller from showing
		// its error dialog.
		if (currentOrder2 == null)
		{
			return true;
		}
		var type = currentOrder2.OperationType;
		// Stock transfers look up items as sales.
		if (type == OperationType.StockTransfer)
		{
			type = OperationType.Sale;
		}
		if (editMode == OrderStage.Customers
			&& inputBuffer.Length > 0)
		{
			// In the Customers stage, typed characters go in front of the scan, e.g. typed "12"
			// plus scanned "345" gives "12345".
			sinput = inputBuffer + sinput;
		}
		var scaled = false;
		var quantity = 0d;
		Lot lot = null;
		// A weighing barcode sets scaled and a quantity; a plain code leaves the quantity at zero.
		var item = Item.GetByAny(sinput, out scaled, out quantity, out _, out _, type);

		if (item != null && item.HasAddonUnitItems)
		{
			item = item.GetForOperationType(type);
		}
		// Cleared before the result is known, so a typed prefix is never reused by the next scan.
		ClearFilter();

		if (item == null)
		{
			// A code that isn't an item may still be a loyalty code; if so, price rules are
			// applied to the order again.
			if (LoyaltyProvider.GetActive().CanApplyCode(currentOrder2, sinput))
			{
				PriceRule.ApplyBeforeOperationSaved(currentOrder2, null, false, null);
				return true;
			}
			BusinessDomain.DeviceManager.BarcodeScannerItemNotFound();
			return false;
		}
		// A zero quantity from the code becomes 1, so a plain barcode adds one unit.
		AddItemToOrder(item, Number.IsZero(quantity) ? 1.0 : quantity, true, false, null, scaled);
		return true;
	}

	public override void Dispose()
	{
		// Disposes every debouncer, including the two that closing the page leaves, and unhooks
		// the scale handler.
		filterDebouncer?.Dispose();
		filterDebouncer = null;
		scanDebounce?.Dispose();
		scanDebounce = null;
		gtkDebounce?.Dispose();
		gtkDebounce = null;
		refreshDebounce?.Dispose();
		refreshDebounce = null;
		BusinessDomain.DeviceManager.ElectronicScaleChanged -= OnElectronicScaleChanged;
		base.Dispose();
	}

	private BindingListModel<OrderRow> GetCustomersModel()
	{
		// The customers model is loaded on first use and reused after that.
		if (customerTabs == null)
		{
			LoadOrderCustomers();
		}
		return customerTabs;
	}

	private void LoadButtonImages()
	{
		btnCustomersFilterKeypad.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56699500)), null);
		btnCustomersFilterClear.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56710228)), null);
	}

	private void SetSearchLabel()
	{
		lblCustomersSearch.SetText(Translator.GetString(StringDecoder.Decode(-56742365)));
	}
}

/*
 * Shows a stack of floor plans as pages of an EntityBook, each holding a FlowLayout of buttons
 * built from BookingPlanEntity records of type "Location" or "FloorPlan", and lets the user book,
 * add, remove, move, resize or rotate them according to the current LocationMode. Construction
 * loads the Glade tree, builds the book with a home page, opens the pages leading to the logged in
 * user's locked location, and subscribes to external operation changes and a refresh timer. All
 * status refreshes funnel through UpdateDisplayModeState, which throttles, takes a static
 * semaphore and queues RepeatedLocationStatusUpdate on the GLib main loop. Clicking a location
 * checks permissions and licence, then opens an existing booking for the chosen date or starts a
 * new one. The grid size buttons resize the current floor plan within 100 to 2000, repeating while
 * held.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Gdk;
using GLib;
using Glade;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Business.TouchOperations;
using Warehouse.Component;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;
using Operation = Warehouse.Business.Operations.Operation;
using ViewProfile = Warehouse.Business.Entities.ViewProfile;

internal sealed partial class BookingPlanPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
    public BookingPlanPage()
    {
        // Builds the whole widget tree and wires every handler; the page is usable only after this
        // returns.
        ConstructWidget();
    }

    /// <summary>
    /// One slot shared by every instance of the page. UpdateDisplayModeState takes it with a 1 ms
    /// wait and RepeatedLocationStatusUpdate releases it in its finally block, so at most one
    /// status reload is queued or running at a time; a reload that is rescheduled keeps holding it.
    /// </summary>
    private static readonly Semaphore reloadLock = new Semaphore(1, 1);

    private string PageTitleInternal;
    /// <summary>
    /// Reentrancy guard for tab handling. While set, the notebook SwitchPage handler neither resets
    /// the edit mode nor records the tab, and ShowFloorPlanPagesForCurrentTab and
    /// UpdateEditPageDisplay return at once.
    /// </summary>
    private bool updatingLocationsViewDisplay;
    /// <summary>
    /// Reentrancy guard for SetEditMode. Clearing a toggle button there raises its Toggled handler,
    /// which calls SetEditMode again; the guard turns those nested calls into no-ops.
    /// </summary>
    private bool updatingEditModeDisplay;
    /// <summary>
    /// Set only while ShowFloorPlanPages runs and cleared in its finally block, so it blocks nested
    /// calls rather than remembering that pages were shown.
    /// </summary>
    private bool pageInitialized;
    /// <summary>
    /// Fires every LocationsStatusRefresh seconds; RepeatedLocationStatusUpdate stops it while a
    /// reload runs and starts it again afterwards. Set to null when the page closes.
    /// </summary>
    private System.Timers.Timer refreshTimer;
    /// <summary>
    /// Mode most recently applied by SetEditMode. It decides what a press or release on a layout
    /// item does and, through GetInitialTime, which date the statuses are loaded for.
    /// </summary>
    private LocationMode currentDisplayMode;
    /// <summary>
    /// Tab recorded by the SwitchPage handler, read on the next switch to notice that the user is
    /// leaving the LocationsEdit tab.
    /// </summary>
    private NotebookPage currentNotebookPage = NotebookPage.None;
    /// <summary>
    /// Pixels added or removed per step by the grid size buttons; recomputed by
    /// CalibrateGridHeightAndWidthButtons.
    /// </summary>
    private int snapDelta;
    /// <summary>
    /// Repeat timer for whichever size button is held; one field serves all four buttons and each
    /// release handler disposes it.
    /// </summary>
    private System.Threading.Timer gridSizeTimer;
    /// <summary>
    /// Filled from the add-in extension point in CreateSizeButtons, sorted ascending by Order.
    /// </summary>
    private List<ITouchOperationScreenCustomizer> screenCustomizers;
    /// <summary>
    /// Location ids for which the user answered Yes to the booking warning in CanBookLocation;
    /// those locations are not asked about again while this page instance lives.
    /// </summary>
    private readonly HashSet<long> confirmedLocations = new HashSet<long>();

    #region Properties

    public override string PageDescription
    {
        get { return "Booking plan"; }
    }

    private string GetItemType()
    {
        return "Booking plan";
    }

    public bool AlwaysAllowAdd => false;

    #endregion

    #region Main form events

    [Widget]
    private VBox vbxBookingPlanRoot;

    private void ConstructWidget()
    {
        // Must run first: it binds every [Widget] field, and all the Initialize calls below read
        // those fields.
        ComponentHelper.LoadLocalGlade(this, "livro1.glade", "vbxBookingPlanRoot");
        Add(vbxBookingPlanRoot);
        vbxBookingPlanRoot.KeyPressEvent += HandleKeyPress;
        OuterKeyPressed += HandleKeyPress;
        InitializeImages();
        InitializeLabels();
        // Creates locationsView and the notebook handler, so it has to precede ShowFloorPlanPages.
        InitializeLayouts();
        // Creates the date picker and message panel that SetEditMode uses, and the debouncer;
        // ShowFloorPlanPages reaches SetEditMode through UpdateEditPageDisplay, so this comes
        // before it.
        InitializeUpdates();
        ShowFloorPlanPages();
        // Runs after the home page exists because it searches the buttons of page 0.
        JumpToUserFloorPlan();
        // Called with false, so the licence error is shown only if it has not already been
        // flagged; the result is ignored here and checked again before any booking.
        IsBlockedByLicense(false);
        // Removed again in OnPageCloseRequested.
        Operation.ExternalChange += this_ExternalChange;

        RegisterAutoUpdate();
    }

    private void HandleKeyPress(object sender, KeyPressEventArgs e)
    {
        // Escape closes the page; every other key goes to FormHelper together with the item type
        // string. The handler is attached both to the root box and to OuterKeyPressed.
        if (e.Event.Key == Gdk.Key.Escape)
        {
            RequestClose();
        }
        else
        {
            FormHelper.TryHandleKeyPress(sender, e, GetItemType());
        }
    }

    /// <summary>
    /// Opens the floor plans that lead to the location the logged in user is locked to.
    /// </summary>
    private void JumpToUserFloorPlan()
    {
        // Drops every page except index 0 (the home page), counting down so the remaining indexes
        // stay valid while pages are removed.
        int i;
        for (i = locationsView.PagesCount - 1; i > 0; i--)
        {
            locationsView.RemovePage(i);
        }

        // Null when the book has no pages; then there is nothing to search.
        FlowLayout<LocationBookingButton, BookingPlanEntity> firstFloorPlan = locationsView.GetPageAt(0)?.GetLayout();
        if (firstFloorPlan == null)
        {
            return;
        }

        // A non-positive id means the user is not locked to a location, so the view stays on the
        // home page.
        long lockedLocationId = BusinessDomain.LoggedInUser.LockedLocationId;
        if (lockedLocationId <= 0)
        {
            return;
        }

        // The search runs only when some Location or FloorPlan record carries the locked id.
        if (BookingPlanEntity.Get().Any(IsLockedLocationEntity))
        {
            // Each home button is searched in turn with ignoreStatus true. Example: home holds
            // floor plan 5, which holds floor plan 9, which holds location 42 (the locked id); the
            // call for button 5 fills the list with 5 then 9, opens the booking for 42, and the
            // loop below opens page 5 then page 9, in path order.
            foreach (LocationBookingButton button in firstFloorPlan.Entities)
            {
                List<long> floorPlanLocations = new List<long>();
                if (IsEntityOnAnyLocationPanel(button.ButtonSettings.EntityId, floorPlanLocations, true))
                {
                    // Clears the flag so the floor plan pages loaded here and later
                    // ShowFloorPlanPages calls are not blocked by it.
                    pageInitialized = false;
                    foreach (long floorPlanId in floorPlanLocations)
                    {
                        LoadFloorPlanPage(LocationPlanHelper.GetLocation(floorPlanId));
                    }

                    // Stops at the first home button whose subtree holds the locked location.
                    return;
                }
            }
        }

        bool IsLockedLocationEntity(BookingPlanEntity o)
        {
            return (o.Type == "Location" || o.Type == "FloorPlan") &&
                   o.EntityId == lockedLocationId;
        }
    }

    /// <summary>
    /// Returns true when bookings are blocked. The page is licensed only when a consumer exists and
    /// its secondary status is Active.
    /// </summary>
    private bool IsBlockedByLicense(bool forceMessage)
    {
        LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance();
        bool licensed;
        if (consumer == null)
        {
            licensed = false;
        }
        else
        {
            licensed = consumer.GetSecondaryStatus() == LicenseConsumerStatus.Active;
        }

        if (licensed)
        {
            return false;
        }

        // Once feature flag 20 is set, calls without forceMessage stay silent; showing the dialog
        // below sets the flag, so the constructor's call shows the error at most once, while
        // CreateEntityPage forces it every time.
        if (LicenseStatusConsumer.GetFeatureFlag20() && !forceMessage)
        {
            return true;
        }

        LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291016437)));
        LicenseStatusConsumer.SetFeatureFlag20(true);
        return true;
    }

    /// <summary>
    /// Searches <paramref name="panelId"/> for the locked location, returning
    /// whether it was reached, and adding to the parameter collection all the
    /// floor plans touched in the process.
    /// </summary>
    /// <param name="panelId">Panel id.</param>
    /// <param name="floorPlanLocations">Found floor plan locations.</param>
    /// <param name="ignoreStatus">Whether to search for the locked location through all floor plans.</param>
    /// <returns>Whether the location was found.</returns>
    private bool IsEntityOnAnyLocationPanel(long panelId, IList<long> floorPlanLocations, bool ignoreStatus)
    {
        // Reads all BookingPlanEntity records twice: once for the Location and FloorPlan children
        // of panelId and once for the record of panelId itself.
        BookingPlanEntity childEntity = null;
        List<BookingPlanEntity> childEntities = BookingPlanEntity.Get()
            .Where(FindParent)
            .ToList();
        BookingPlanEntity selfEntity = BookingPlanEntity.Get()
            .FirstOrDefault(FindSelf);
        if (ignoreStatus && panelId == BusinessDomain.LoggedInUser.LockedLocationId)
        {
            childEntity = selfEntity;
        }
        else if (selfEntity != null && selfEntity.Type == "FloorPlan")
        {
            floorPlanLocations.Add(panelId);
        }

        if (childEntity == null)
        {
            // With ignoreStatus the child carrying the locked id is sought; without it, a panel
            // holding exactly one child uses that child, and more than one child gives no target.
            if (ignoreStatus)
            {
                childEntity = childEntities.Find(FindAllChildLocations);
            }
            else if (childEntities.Count == 1)
            {
                childEntity = childEntities[0];
            }
        }

        if (childEntity != null)
        {
            string entityType = childEntity.Type;
            // A found Location opens its booking at once, while a found FloorPlan is only added to
            // the list for the caller to open as a page. Any other type still counts as found.
            if (entityType == "Location")
            {
                OpenLocationBooking(LocationPlanHelper.GetLocation(childEntity.EntityId));
            }
            else if (entityType == "FloorPlan")
            {
                floorPlanLocations.Add(childEntity.EntityId);
            }

            return true;
        }

        if (ignoreStatus)
        {
            // Depth-first search through the child floor plans; the first branch that reaches the
            // locked location ends the whole search.
            foreach (BookingPlanEntity entity in childEntities.FindAll(FindAllFloorPlans))
            {
                if (IsEntityOnAnyLocationPanel(entity.EntityId, floorPlanLocations, true))
                {
                    return true;
                }

                floorPlanLocations.RemoveAt(floorPlanLocations.Count - 1);
            }
        }

        return false;

        bool FindAllChildLocations(BookingPlanEntity o)
        {
            return o.EntityId == BusinessDomain.LoggedInUser.LockedLocationId;
        }

        bool FindAllFloorPlans(BookingPlanEntity o)
        {
            return o.Type == "FloorPlan";
        }

        bool FindParent(BookingPlanEntity o)
        {
            return o.ParentEntityId == panelId &&
                   (o.Type == "Location" || o.Type == "FloorPlan");
        }

        bool FindSelf(BookingPlanEntity o)
        {
            return o.EntityId == panelId &&
                   (o.Type == "Location" || o.Type == "FloorPlan");
        }
    }

    private void InitializeImages()
    {
        SetEditImages();
        SetButtonsImages();
    }

    private void InitializeLabels()
    {
        PageTitleInternal = Translator.GetString("Booking plan");
        SetEditLabels();
        SetButtonsLabels();
    }

    private void InitializeLayouts()
    {
        CreateBooksLayouts();
        CreateSizeButtons();
        // Runs on every tab change, including changes made by code.
        nbkActions.SwitchPage += (o, args) =>
        {
            // Tab indexes are read as NotebookPage values, so the enum order has to follow the
            // notebook's tab order.
            NotebookPage page = (NotebookPage)args.PageNum;
            // Leaving the LocationsEdit tab through user action drops any layout edit mode;
            // SetEditMode turns None into Booking when reservations are allowed.
            if (!updatingLocationsViewDisplay && currentNotebookPage == NotebookPage.LocationsEdit)
            {
                SetEditMode(LocationMode.None);
            }

            ShowFloorPlanPagesForCurrentTab();
            bool allowUIEdit = BookingConfiguration.AllowUIEdit;
            Widget nthPage = nbkActions.GetNthPage(1);
            Widget nthPage2 = nbkActions.GetNthPage(2);
            Widget nthPage3 = nbkActions.GetNthPage(3);
            // Tabs 2 and 3 are shown only when the configuration allows UI editing; tab 1 is
            // always shown.
            nthPage2.Visible = allowUIEdit;
            nthPage.Visible = true;
            nthPage3.Visible = allowUIEdit;
            btnGridBackground.Visible = true;
            if (page == NotebookPage.GridEdit)
            {
                // Refreshes the width and height labels and the button handlers for the floor plan
                // that is now current.
                CalibrateGridHeightAndWidthButtons();
            }

            if (!updatingLocationsViewDisplay)
            {
                currentNotebookPage = page;
            }
        };
        // Tab 0 is never shown.
        nbkActions.GetNthPage(0).Visible = false;
    }

    private void InitializeUpdates()
    {
        RegisterInterfaceUpdates();
    }

    #endregion

    #region Options side panel / Buttons

    [Widget]
    private Alignment algLocationsView;
    [Widget]
    private Gtk.Notebook nbkActions;

    [Widget]
    private Gtk.Label lblGridEdit;
    [Widget]
    private Button btnGridWidthDown;
    [Widget]
    private Button btnGridWidthUp;
    [Widget]
    private Button btnGridWidth;
    [Widget]
    private Gtk.Label lblGridWidth;
    [Widget]
    private Button btnGridHeightDown;
    [Widget]
    private Button btnGridHeightUp;
    [Widget]
    private Button btnGridHeight;
    [Widget]
    private Gtk.Label lblGridHeight;
    [Widget]
    private Button btnGridBackground;

    [Widget]
    private Gtk.Label lblLocationManage;
    [Widget]
    private Alignment algLocationManagePanel;

    [Widget]
    private Gtk.Label lblLocationsEdit;
    [Widget]
    private ToggleButton btnLocationAdd;
    [Widget]
    private ToggleButton btnLocationRemove;
    [Widget]
    private ToggleButton btnLocationMove;
    [Widget]
    private ToggleButton btnLocationRotate;
    [Widget]
    private ToggleButton btnLocationResize;

    [Widget]
    private Alignment algLocationPanel;

    private void SetButtonsImages()
    {
        btnGridHeightUp.SetChildImage(FormHelper.LoadImage("up32.png"), null);
        btnGridHeightDown.SetChildImage(FormHelper.LoadImage("down32.png"), null);
        btnGridWidthUp.SetChildImage(FormHelper.LoadImage("up32.png"), null);
        btnGridWidthDown.SetChildImage(FormHelper.LoadImage("down32.png"), null);
        btnGridBackground.SetChildImage(FormHelper.LoadImage("Settings/background_picture.png"), null);
    }

    private void SetButtonsLabels()
    {
        lblGridEdit.SetText(Translator.GetString("Edit grid"));
        lblGridWidth.SetText(Translator.GetString("Width"));
        lblGridHeight.SetText(Translator.GetString("Height"));
        btnGridBackground.SetChildLabelText(Translator.GetString("Background image"), false);
    }

    private void SetEditImages()
    {
        btnLocationAdd.SetChildImage(FormHelper.LoadImage("show_32.png"), null);
        btnLocationRemove.SetChildImage(FormHelper.LoadImage("removemultiuser_32.png"), null);
        btnLocationMove.SetChildImage(FormHelper.LoadImage("move_32.png"), null);
        btnLocationResize.SetChildImage(FormHelper.LoadImage("signsize_32.png"), null);
        btnLocationRotate.SetChildImage(FormHelper.LoadImage("roulette_32.png"), null);
    }

    private void SetEditLabels()
    {
        lblLocationManage.SetText(Translator.GetString("Location"));
        lblLocationsEdit.SetText(Translator.GetString("Display layout"));
        btnLocationAdd.SetChildLabelText(Translator.GetString("Check-in"), false);
        btnLocationRemove.SetChildLabelText(Translator.GetString("Check-out"), false);
        btnLocationMove.SetChildLabelText(Translator.GetString("Move item"), false);
        btnLocationResize.SetChildLabelText(Translator.GetString("Display mode"), false);
        btnLocationRotate.SetChildLabelText(Translator.GetString("Groups"), false);
    }

    private void CreateBooksLayouts()
    {
        // The book holds one BookingPlanPage2 per opened floor plan; a page change refreshes the
        // edit mode through HandlePageChanged.
        locationsView = new EntityBook<BookingPlanPage2>();
        locationsView.Show();
        locationsView.CurrentPageChanged += HandlePageChanged;
        algLocationsView.Add(locationsView);
        // Each toggle selects one LocationMode; the labels differ from the mode names (Check-in
        // drives Add, Check-out drives Remove, Groups drives Rotate, Display mode drives Resize).
        btnLocationAdd.Toggled += HandleLocationCheckIn;
        btnLocationRemove.Toggled += HandleLocationCheckOut;
        btnLocationMove.Toggled += HandleLocationRepositioning;
        btnLocationResize.Toggled += HandleResizeLocation;
        btnLocationRotate.Toggled += HandleViewGroupingsButton;
    }

    #endregion

    #region Update locations status

    private DebounceHelper updateDebouncer;
    private EntityBook<BookingPlanPage2> locationsView;
    private EventBox EventBoxLocationsView;
    private BookingDateTimePicker dateTimePickerLocationManage;
    private EventBox EventBoxDisplayMode;
    private PanelMessage displayModeLayoutMessage;

    private void RegisterInterfaceUpdates()
    {
        // Calls UpdateDisplayModeState 500 ms after the last Signal, so a burst of date picker
        // changes causes a single reload; OnOrderSaved uses ExecuteNow to skip the wait.
        updateDebouncer = new GtkDebounceHelper(
            UpdateDisplayModeState,
            500);

        // Placeholder shown by SetLocationManagePanel when it is given null.
        EventBoxLocationsView = new EventBox();
        dateTimePickerLocationManage = new BookingDateTimePicker();
        dateTimePickerLocationManage.AddValueChanged(HandleListSelectionChanged);
        // Placeholder shown by SetLocationPanel when it is given null.
        EventBoxDisplayMode = new EventBox();
        displayModeLayoutMessage = new PanelMessage();
    }

    #endregion

    #region Options side panel / Bottom buttons change state

    private void HandleLocationCheckIn(object sender, EventArgs args)
    {
        // Toggling on selects the mode and toggling off returns to None, which SetEditMode turns
        // into Booking when reservations are allowed. The other mode handlers below follow the
        // same pattern.
        SetEditMode(btnLocationAdd.Active ? LocationMode.Add : LocationMode.None);
    }

    private void HandleLocationCheckOut(object sender, EventArgs args)
    {
        SetEditMode(btnLocationRemove.Active ? LocationMode.Remove : LocationMode.None);
    }

    private void HandleLocationRepositioning(object sender, EventArgs args)
    {
        SetEditMode(btnLocationMove.Active ? LocationMode.Move : LocationMode.None);
    }

    private void HandleResizeLocation(object sender, EventArgs args)
    {
        SetEditMode(btnLocationResize.Active ? LocationMode.Resize : LocationMode.None);
    }

    private void HandleViewGroupingsButton(object sender, EventArgs args)
    {
        SetEditMode(btnLocationRotate.Active ? LocationMode.Rotate : LocationMode.None);
    }

    private void HandlePageChanged(object sender, EventArgs args)
    {
        // Deferred to an idle callback so the newly selected page is current when RefreshProfile
        // reads it.
        GLib.Idle.Add(RefreshProfile);
    }

    #endregion

    #region Initialize floor level

    /// <summary>
    /// Creates the layout panel holding the entities placed on the given location.
    /// </summary>
    /// <param name="location">Location of the panel, or null for the home panel.</param>
    /// <returns>New layout panel instance.</returns>
    private FlowLayout<LocationBookingButton, BookingPlanEntity> CreateLayoutPanel(Location location)
    {
        // The layout works on the plan settings from LocationArranger.GetOrCreatePlan, with null
        // meaning the home plan; its snap comes from the add-in configuration.
        FlowLayout<LocationBookingButton, BookingPlanEntity> layoutPanel = new FlowLayout<LocationBookingButton, BookingPlanEntity>(LocationArranger.GetOrCreatePlan(location))
            {
                IsDirty = false,
                MovementSnap = BookingConfiguration.Addin.LocationsMovementSnap,
            };
        layoutPanel.ButtonPressEvent += OnItemButtonPressEvent;
        layoutPanel.ButtonReleased += OnItemButtonReleased;
        layoutPanel.ButtonPressed += OnItemButtonPressed;
        // Any change that marks the panel dirty is saved at once by OnPanelDirtyChanged.
        layoutPanel.IsDirtyChanged += OnPanelDirtyChanged;
        // Null for the home page, so records with no parent belong on the home page.
        long? parentId = location?.Id;
        /* From the existing booking plan entities, uses the ones that correspond to this floor plan
         to load data into it (adding locations or nesting floor plans).*/
        BookingPlanEntity[] childrenEntities = BookingPlanEntity.Get()
            .Where(FindLocationsOnThisFloorPlan)
            .ToArray();
        // Loads all child locations into the cache in one call before the buttons are built one by
        // one.
        Location.Cache.EnsureByIds(childrenEntities.Select((o) => o.EntityId).ToArray());
        foreach (BookingPlanEntity bookingPlanEntity in childrenEntities)
        {
            try
            {
                LocationBookingButton child = new LocationBookingButton(bookingPlanEntity);
                // Places the button at the stored X and Y of its record.
                layoutPanel.AddEntity(child, bookingPlanEntity.X.Value, bookingPlanEntity.Y.Value);
            }
            catch (ArgumentException argex)
            {
                // A record whose button raises ArgumentException is deleted from the store and the
                // error is logged, so that entry does not appear on later loads and the rest of
                // the plan still loads.
                if (bookingPlanEntity != null)
                {
                    BookingPlanEntity.Delete(bookingPlanEntity.Id);
                }

                ErrorHandling.LogException(argex, null, ErrorSeverity.Error);
            }
        }

        return layoutPanel;

        bool FindLocationsOnThisFloorPlan(BookingPlanEntity o)
        {
            return (o.Type == "Location" || o.Type == "FloorPlan") && o.ParentEntityId == parentId;
        }
    }

    private void LoadFloorPlanPage(Location location)
    {
        // The location is required here: its Name becomes the page title.
        BookingPlanPage2 page = new BookingPlanPage2(CreateLayoutPanel(location), location.Name, location);
        page.PageClose += (sender, e) =>
        {
            // Closing a floor plan tab removes that page from the book.
            locationsView.RemovePage(sender);
        };
        locationsView.AddPage(page, true);
        // Loads the statuses for the new page; the throttle in UpdateDisplayModeState is bypassed
        // because the page count changed.
        UpdateDisplayModeState();
    }

    private static void OnPanelDirtyChanged(object sender, EventArgs args)
    {
        // Only the change to dirty triggers a save; the later change back to clean is ignored.
        FlowLayout<LocationBookingButton, BookingPlanEntity> layout = (FlowLayout<LocationBookingButton, BookingPlanEntity>)sender;
        if (layout.IsDirty)
        {
            layout.SaveSettings();
        }
    }

    #endregion

    #region Location buttons events

    /// <summary>
    /// Connected before the default handler. Only in Add mode does a press on the panel insert new
    /// locations, at the pointer position.
    /// </summary>
    [GLib.ConnectBefore]
    private void OnItemButtonPressEvent(object sender, ButtonPressEventArgs args)
    {
        if (currentDisplayMode != LocationMode.Add)
        {
            return;
        }

        InsertNewLocation(args);
    }

    [GLib.ConnectBefore]
    private void OnItemButtonPressed(object sender, ButtonPressEventArgs args)
    {
        // Move and Resize give feedback on press: the panel's action image is cleared and the
        // pressed item shows the mode's icon; the release handler restores the panel image. A null
        // sender is tolerated by both helpers.
        LocationBookingButton itemClicked = sender as LocationBookingButton;
        switch (currentDisplayMode)
        {
            case LocationMode.Move:
                SetFloorPlanProfile(itemClicked, true);
                break;
            case LocationMode.Resize:
                SetFloorPlanWidthAndHeightProfile(
                    itemClicked,
                    true);
                break;
        }
    }

    /// <summary>
    /// Perform operation depending on the chosen display state
    /// </summary>
    private void OnItemButtonReleased(object sender, EventArgs args)
    {
        // Remove deletes the item, Rotate swaps its width and height, and Booking or Add opens the
        // item; Move and Resize only restore the panel image, and None does nothing.
        LocationBookingButton itemClicked = (LocationBookingButton)sender;
        switch (currentDisplayMode)
        {
            case LocationMode.Remove:
                Delete(itemClicked);
                break;
            case LocationMode.Move:
                SetFloorPlanProfile(itemClicked, false);
                break;
            case LocationMode.Resize:
                SetFloorPlanWidthAndHeightProfile(
                    itemClicked,
                    false);
                break;
            case LocationMode.Rotate:
                SwapWidthWithHeight(itemClicked);
                break;
            case LocationMode.Booking:
            case LocationMode.Add:
                OpenLocationDetails(itemClicked);
                break;
        }
    }

    private void InsertNewLocation(ButtonPressEventArgs @event)
    {
        // Null on the home page; it is passed to the arranger as the parent of the new entries.
        Location location = locationsView.CurrentPage.GetLocation();
        LocationTypeChooseDialog dlg = new LocationTypeChooseDialog();
        LocationTypeChooseDialog.LocationChoice choosenValue;
        try
        {
            // Cancelling either dialog leaves the plan unchanged; both dialogs are disposed in
            // finally blocks.
            if (dlg.Run() != ResponseType.Ok)
            {
                return;
            }

            choosenValue = dlg.GetChoice();
        }
        finally
        {
            dlg.Dispose();
        }

        ChooseEditLocation locationChooser = new ChooseEditLocation(true, null, null);
        Location[] sl;
        try
        {
            if (locationChooser.Run() != ResponseType.Ok)
            {
                return;
            }

            sl = locationChooser.SelectedItems;
        }
        finally
        {
            locationChooser.Dispose();
        }

        // The location chooser can return Ok with no selection; nothing is added then.
        if (sl.Length == 0)
        {
            return;
        }

        string entityTypeOf;
        // Choosing a locations group creates a nested floor plan record; any other choice creates
        // a plain location.
        if (choosenValue == LocationTypeChooseDialog.LocationChoice.LocationsGroup)
        {
            entityTypeOf = "FloorPlan";
        }
        else
        {
            entityTypeOf = "Location";
        }

        // The arranger gets the current plan's settings, layout and the date used for statuses.
        LocationArranger arranger = new LocationArranger(GetCurrentFloorPlan().PanelSettings, GetInitialTime(), GetCurrentFloorPlan());
        // Places the selected locations starting at the clicked point; false means they did not
        // fit and only a warning is shown.
        if (!arranger.ArrangeLocations(sl, location, (int)@event.Event.X, (int)@event.Event.Y, entityTypeOf))
        {
            MessageError.ShowDialog(
                Translator.GetString("No space left on floor plan"),
                ErrorSeverity.Warning, null, MessageButtons.OK);
        }
    }

    private void Delete(LocationBookingButton jlClicked)
    {
        long locationId = jlClicked.ButtonSettings.EntityId;
        // Locations with restaurant orders cannot be removed from the plan.
        if (Location.HasRestaurantOrders(locationId, null, null))
        {
            MessageError.ShowDialog(
                string.Format(Translator.GetString(
                    "It is not possible to remove \"{0}\" because it is associated with restaurant orders."),
                    jlClicked.Location.Name),
                "Operation not allowed", ErrorSeverity.Error, null);
            return;
        }

        if (jlClicked.Type == "FloorPlan")
        {
            // A floor plan that still holds locations or floor plans cannot be removed; the user
            // must empty it first.
            if (BookingPlanEntity.Get().Any(IsChildOfLocation))
            {
                MessageError message = new MessageError(
                    string.Format(Translator.GetString(StringResolver.ResolveString(-1291017315)),
                        jlClicked.Location.Name),
                    "Operation not allowed", ErrorSeverity.Error, null);
                try
                {
                    message.Run();
                }
                finally
                {
                    message.Dispose();
                }

                return;
            }

            // The floor plan's own "Display region" record, parented to the removed location, is
            // deleted with it.
            BookingPlanEntity currentPlan = BookingPlanEntity.Get()
                .FirstOrDefault(FindOldFloorPlan);
            if (currentPlan != null)
            {
                BookingPlanEntity.Delete(currentPlan.Id);
            }
        }

        // The stored record is deleted before the button leaves the layout.
        BookingPlanEntity.Delete(jlClicked.ButtonSettings.Id);
        GetCurrentFloorPlan().RemoveEntity(jlClicked);

        bool IsChildOfLocation(BookingPlanEntity o)
        {
            return o.ParentEntityId == locationId &&
                   (o.Type == "Location" || o.Type == "FloorPlan");
        }

        bool FindOldFloorPlan(BookingPlanEntity o)
        {
            return o.ParentEntityId == locationId && o.Type == "Display region";
        }
    }

    private void SetFloorPlanProfile(LocationBookingButton silhouette, bool @fixed)
    {
        if (silhouette == null)
        {
            return;
        }

        // On press the item carries the move icon; on release the icon goes back to the panel.
        if (@fixed)
        {
            GetCurrentFloorPlan().SetActionImage(null, null);
            silhouette.SetActionImage(FormHelper.LoadImage("transaction_32.png"));
            return;
        }

        GetCurrentFloorPlan().SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName("transaction_32.png"));
    }

    private void SetFloorPlanWidthAndHeightProfile(ILayoutEntity<BookingPlanEntity> item, bool regularSize)
    {
        if (item == null)
        {
            return;
        }

        // Same press/release pattern as SetFloorPlanProfile, with the resize icon.
        if (regularSize)
        {
            GetCurrentFloorPlan().SetActionImage(null, null);
            item.SetActionImage(
                FormHelper.LoadImage("roulette_32.png"));
            return;
        }

        GetCurrentFloorPlan().SetActionImage(DataHelper.ResourcesAssembly,
            FormHelper.GetResourceName("roulette_32.png"));
    }

    /// <summary>
    /// Swaps the width with height dimensions of the item.
    /// </summary>
    /// <param name="item">Bounding box layout item to swap dimensions in.</param>
    private static void SwapWidthWithHeight(ILayoutEntity<BookingPlanEntity> item)
    {
        // Example: an item 120 wide and 60 high becomes 60 wide and 120 high.
        int temp = item.AbsoluteWidth;
        item.AbsoluteWidth = item.AbsoluteHeight;
        item.AbsoluteHeight = temp;
    }

    private void OpenLocationDetails(LocationBookingButton jlClicked)
    {
        // Floor plans open as a new page in the book and locations open their booking; other types
        // do nothing.
        switch (jlClicked.Type)
        {
            case "FloorPlan":
                LoadFloorPlanPage(jlClicked.Location);
                break;
            case "Location":
                OpenLocationBooking(jlClicked.Location);
                break;
        }
    }

    #endregion

    #region Edit mode

    private void SetEditMode(LocationMode mode)
    {
        if (updatingEditModeDisplay)
        {
            return;
        }

        try
        {
            updatingEditModeDisplay = true;
            // None becomes Booking when reservations are allowed; otherwise None matches no case
            // below, so the layout keeps its previous drag and press settings while
            // currentDisplayMode becomes None.
            if (mode == LocationMode.None && BookingConfiguration.AllowReservations)
            {
                mode = LocationMode.Booking;
            }

            // Clears every toggle except the one for the new mode; the Toggled events this raises
            // are swallowed by the guard flag.
            if (mode != LocationMode.Add)
            {
                btnLocationAdd.Active = false;
            }

            if (mode != LocationMode.Remove)
            {
                btnLocationRemove.Active = false;
            }

            if (mode != LocationMode.Move)
            {
                btnLocationMove.Active = false;
            }

            if (mode != LocationMode.Rotate)
            {
                btnLocationRotate.Active = false;
            }

            if (mode != LocationMode.Resize)
            {
                btnLocationResize.Active = false;
            }

            // The mode is applied to the current page's layout only; RefreshEditMode reapplies it
            // after a page change.
            FlowLayout<LocationBookingButton, BookingPlanEntity> floorPlan = GetCurrentFloorPlan();
            switch (mode)
            {
                case LocationMode.Booking:
                    floorPlan.SetEntityDragMode(DragMode.None);
                    floorPlan.SetEntityPressMode(PressMode.Button);
                    floorPlan.AllowLayoutScroll = true;
                    floorPlan.RegularCursor = null;
                    floorPlan.SetActionImage(null, null);
                    displayModeLayoutMessage.Text = Translator.GetString(StringResolver.ResolveString(-1291017351));
                    SetLocationPanel(displayModeLayoutMessage);
                    // The picker resets to now and two adults when booking mode is entered from
                    // another mode or no date is set; re-applying Booking keeps the user's date.
                    if (currentDisplayMode != mode || dateTimePickerLocationManage.GetSelectedDate() == DateTime.MinValue)
                    {
                        dateTimePickerLocationManage.SetSelectedDate(BusinessDomain.Now);
                        dateTimePickerLocationManage.SetAdultCount(2);
                    }

                    dateTimePickerLocationManage.SetMessage(Translator.GetString(StringResolver.ResolveString(-1291017351)));
                    SetLocationManagePanel(dateTimePickerLocationManage);
                    // Reloads statuses for the picker date.
                    UpdateDisplayModeState();
                    break;
                case LocationMode.Add:
                    floorPlan.SetEntityDragMode(DragMode.None);
                    floorPlan.SetEntityPressMode(PressMode.Button);
                    floorPlan.AllowLayoutScroll = false;
                    // Add mode shows a crosshair and disables layout scrolling.
                    floorPlan.RegularCursor = new Gdk.Cursor(CursorType.Crosshair);
                    floorPlan.SetActionImage(null, null);
                    displayModeLayoutMessage.Text = Translator.GetString(StringResolver.ResolveString(-1291018071));
                    SetLocationPanel(displayModeLayoutMessage);
                    break;
                case LocationMode.Remove:
                    floorPlan.SetEntityDragMode(DragMode.None);
                    floorPlan.SetEntityPressMode(PressMode.Button);
                    floorPlan.AllowLayoutScroll = true;
                    floorPlan.RegularCursor = null;
                    floorPlan.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringResolver.ResolveString(-1290961566)));
                    displayModeLayoutMessage.Text = Translator.GetString(StringResolver.ResolveString(-1291018109));
                    SetLocationPanel(displayModeLayoutMessage);
                    break;
                case LocationMode.Move:
                    // Only Move and Resize let items be dragged; all other modes use
                    // DragMode.None.
                    floorPlan.SetEntityDragMode(DragMode.Move);
                    floorPlan.SetEntityPressMode(PressMode.Button);
                    floorPlan.AllowLayoutScroll = true;
                    floorPlan.RegularCursor = null;
                    floorPlan.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName("transaction_32.png"));
                    displayModeLayoutMessage.Text = Translator.GetString(StringResolver.ResolveString(-1291017990));
                    SetLocationPanel(displayModeLayoutMessage);
                    break;
                case LocationMode.Resize:
                    floorPlan.SetEntityDragMode(DragMode.Resize);
                    floorPlan.SetEntityPressMode(PressMode.Button);
                    floorPlan.AllowLayoutScroll = true;
                    floorPlan.RegularCursor = null;
                    floorPlan.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName("roulette_32.png"));
                    displayModeLayoutMessage.Text = Translator.GetString(StringResolver.ResolveString(-1291018180));
                    SetLocationPanel(displayModeLayoutMessage);
                    break;
                case LocationMode.Rotate:
                    floorPlan.SetEntityDragMode(DragMode.None);
                    floorPlan.SetEntityPressMode(PressMode.Button);
                    floorPlan.AllowLayoutScroll = true;
                    floorPlan.RegularCursor = null;
                    floorPlan.SetActionImage(DataHelper.ResourcesAssembly, FormHelper.GetResourceName(StringResolver.ResolveString(-1291018216)));
                    displayModeLayoutMessage.Text = Translator.GetString(StringResolver.ResolveString(-1291018143));
                    SetLocationPanel(displayModeLayoutMessage);
                    break;
            }

            currentDisplayMode = mode;
        }
        finally
        {
            updatingEditModeDisplay = false;
        }
    }

    private void SetLocationManagePanel(Widget widget)
    {
        // Setting the same widget again does nothing, so repeated SetEditMode calls do not rebuild
        // the panel.
        if (algLocationManagePanel.Child == widget)
        {
            return;
        }

        algLocationManagePanel.RemoveChild();
        if (widget != null)
        {
            algLocationManagePanel.Add(widget);
            widget.Show();
            // Message panels get 10 px padding above and below; other widgets get none.
            if (widget is PanelMessage)
            {
                algLocationManagePanel.TopPadding = 10;
                algLocationManagePanel.BottomPadding = 10;
                return;
            }

            algLocationManagePanel.TopPadding = 0;
            algLocationManagePanel.BottomPadding = 0;
            return;
        }

        // A null widget shows the empty placeholder box instead.
        algLocationManagePanel.Add(EventBoxLocationsView);
        EventBoxLocationsView.Show();
    }

    private void SetLocationPanel(Widget widget)
    {
        // Same pattern as SetLocationManagePanel without the padding rules.
        if (algLocationPanel.Child == widget)
        {
            return;
        }

        algLocationPanel.RemoveChild();
        if (widget != null)
        {
            algLocationPanel.Add(widget);
            widget.Show();
            return;
        }

        algLocationPanel.Add(EventBoxDisplayMode);
        EventBoxDisplayMode.Show();
    }

    #endregion

    #region Add new book

    private void OpenLocationBooking(Location location)
    {
        // Booking starts only when CanBookLocation allows it.
        if (CanBookLocation(location))
        {
            CreateEntityPage(location);
        }
    }

    private bool CanBookLocation(Location location)
    {
        // A null location cannot be booked; nothing is shown.
        if (location == null)
        {
            return false;
        }

        string error;
        string warning;
        // The check is made for an Order operation on this location and yields either an error or
        // a warning message when not allowed.
        if (BookingPlanEntity.IsLocationAllowed(new Booking { OperationType = OperationType.Order }, location.Id, out error, out warning))
        {
            return true;
        }

        if (warning != null)
        {
            // A warning already accepted for this location is not asked again; a No answer is not
            // remembered, so the question returns next time.
            if (confirmedLocations.Contains(location.Id))
            {
                return true;
            }

            bool confirmed = MessageError.ShowDialog(warning, ErrorSeverity.Warning, null, MessageButtons.YesNo) == ResponseType.Yes;
            if (confirmed)
            {
                confirmedLocations.Add(location.Id);
            }

            return confirmed;
        }

        // An error is only reported; the result stays false.
        if (error != null)
        {
            MessageError.ShowDialog(error, ErrorSeverity.Warning, null, MessageButtons.OK);
        }

        return false;
    }

    private void CreateEntityPage(Location location)
    {
        LocationBookingFinder finder = new LocationBookingFinder();
        finder.location = location;
        // The licence check forces its message, so a blocked user sees the error on every attempt.
        if (IsBlockedByLicense(true))
        {
            return;
        }

        // The picker date is used even outside booking mode.
        DateTime dateTime = dateTimePickerLocationManage.GetSelectedDate();
        BookingProfile current = BookingProfile.GetCurrent();
        DateTime startDate;
        DateTime endDate;
        // For daily (nightly) billing, the search window runs from noon of the chosen day to 11:59 the
        // next day. For example, a date of 5 March gives 12:00 on 5 March through 11:59 on 6
        // March.
        if (current.BillingInterval == BillingInterval.Daily)
        {
            dateTime = dateTime.Date;
            startDate = dateTime.AddHours(12.0);
            endDate = startDate.AddDays(1.0).AddMinutes(-1.0);
        }
        else
        {
            // For other billing intervals the search covers the single selected instant.
            startDate = dateTime;
            endDate = dateTime;
        }

        // Bookings for this location in the window, kept only when one of their details passes the
        // finder's filter.
        List<Booking> source = Booking.GetAll(finder.location.Id, null, null, startDate, endDate, false, true, null, null)
            .Where(finder.HasMatchingDetail)
            .ToList();
        if (source.Count > 0)
        {
            // The first detail of the first booking decides whether the found bookings are treated
            // as in service (paid in advance or checked in).
            bool inService = source[0].AdditionalDetails[0].BookingStatus.IsIn(new[]
            {
                BookingStatus.PaidInAdvance,
                BookingStatus.CheckedIn
            });
            long? operationId;
            // A single booking opens directly; several open a chooser, BookingChooseDialog when in
            // service and BookingChoice otherwise. Ok and Apply are accepted, and a dialog with no
            // selection opens nothing.
            if (source.Count == 1)
            {
                operationId = source[0].Id;
            }
            else if (inService)
            {
                BookingChooseDialog bookingChooser = new BookingChooseDialog(DocumentChoiceType.Update, finder.location.Id, startDate, endDate);
                try
                {
                    ResponseType response = bookingChooser.Run();
                    if (response != ResponseType.Ok && response != ResponseType.Apply)
                    {
                        return;
                    }

                    operationId = bookingChooser.SelectedItemId;
                    if (!operationId.HasValue)
                    {
                        return;
                    }
                }
                finally
                {
                    bookingChooser.Dispose();
                }
            }
            else
            {
                BookingChoice chooseOperation = new BookingChoice(DocumentChoiceType.Update, finder.location.Id, startDate, endDate);
                try
                {
                    ResponseType response = chooseOperation.Run();
                    if (response != ResponseType.Ok && response != ResponseType.Apply)
                    {
                        return;
                    }

                    operationId = chooseOperation.SelectedItemId;
                    if (!operationId.HasValue)
                    {
                        return;
                    }
                }
                finally
                {
                    chooseOperation.Dispose();
                }
            }

            try
            {
                // In-service bookings open in BookingPage, the rest in BookingOperationPage.
                if (inService)
                {
                    PresentationDomain.MainForm.AddNewPage(new BookingPage(operationId), false);
                }
                else
                {
                    PresentationDomain.MainForm.AddNewPage(new BookingOperationPage(operationId), false);
                }
            }
            catch (OperationNotFoundException)
            {
            }

            // An existing booking was found, so no new one is created.
            return;
        }

        TimeSpan? departureTime = null;
        // Only daily billing with arrival and departure times enabled adds default times; dateTime
        // is already the bare date from the branch above, so an arrival of 14:00 on 5 March gives
        // 5 March 14:00. A zero arrival leaves midnight.
        if (current.BillingInterval == BillingInterval.Daily && current.EnableArrivalAndDepartureTimes)
        {
            TimeSpan arrivalTime = BusinessDomain.GetTimeValue(current.DefaultArrivalTime);
            if (arrivalTime.TotalMinutes > 0.0)
            {
                dateTime = dateTime.Add(arrivalTime);
            }

            departureTime = BusinessDomain.GetTimeValue(current.DefaultDepartureTime);
        }

        Booking booking = new Booking
        {
            UserId = -1L,
            LoggedInUserId = -1L
        };
        // One detail for the location, quantity 1, adults taken from the picker.
        BookingDetail bookingDetail = booking.AddNewAdditionalDetail();
        bookingDetail.LocationEvaluate(finder.location, current);
        bookingDetail.Quantity = 1.0;
        bookingDetail.Adults = dateTimePickerLocationManage.GetAdultCount();
        booking.AdjustBookingDetails(current, dateTime, null, null, departureTime, 1, null, false);
        try
        {
            BookingOperationPage page = new BookingOperationPage();
            page.OperationSaved += OnOrderSaved;
            // The page is added before the booking is loaded into it.
            PresentationDomain.MainForm.AddNewPage(page, false);
            page.LoadOperation(booking);
            // Every loaded detail has ManualSalePrice cleared.
            foreach (OperationDetail operationDetail in page.Operation.DetailsBase)
            {
                operationDetail.ManualSalePrice = false;
            }
        }
        catch (OperationNotFoundException)
        {
        }
    }

    private void OnOrderSaved(object sender, OperationSavedEventArgs args)
    {
        WbpOperationBase wbpOperationBase = (WbpOperationBase)sender;
        // Unsubscribes so only the first save of this page is handled.
        wbpOperationBase.OperationSaved -= OnOrderSaved;
        // Closing is deferred to an idle callback rather than done inside the save event.
        GLib.Idle.Add(delegate
        {
            wbpOperationBase.Close();
            return false;
        });
        // Reloads statuses at once instead of waiting for the debounce delay.
        updateDebouncer.ExecuteNow();
    }

    #endregion

    #region Call once it reloads locations status

    /// <summary>
    /// -1 never equals a page count, so the first call is never throttled.
    /// </summary>
    private int lastReloadCount = -1;
    /// <summary>
    /// Set when a reload finishes; read by the 1.5 s throttle.
    /// </summary>
    private DateTime? lastReloadDateTime;
    /// <summary>
    /// Set after the first profile warning check so it runs once per page instance.
    /// </summary>
    private bool updatingChanges;

    private void UpdateDisplayModeState()
    {
        // Skips the call when the page count is unchanged and the last reload finished under 1.5 s
        // ago. Example: a reload ends at 10:00:00.0; a call at 10:00:01.0 with the same pages is
        // skipped, one at 10:00:02.0 runs, and opening or closing a page runs at once.
        if (lastReloadCount == locationsView.PagesCount && lastReloadDateTime.HasValue)
        {
            if (lastReloadDateTime.Value.AddSeconds(1.5) > DateTime.Now)
            {
                return;
            }
        }

        // Another reload is queued or running, so this call is dropped.
        if (!reloadLock.WaitOne(1))
        {
            return;
        }

        lastReloadCount = locationsView.PagesCount;
        // The date is captured now: the picker date in booking mode, the current time otherwise.
        DateTime planDate = GetInitialTime();
        // Also reached from the refresh timer's thread; the actual work is queued on the GLib main
        // loop.
        GLib.Idle.Add(() => RepeatedLocationStatusUpdate(planDate));
    }

    /// <summary>
    /// Idle callback: returning true asks GLib to call it again, false removes it.
    /// </summary>
    private bool RepeatedLocationStatusUpdate(DateTime planDate)
    {
        bool reschedule = false;
        try
        {
            refreshTimer?.Stop();
            // Stops without refreshing once the user is no longer saved or the page is disposed;
            // the finally block still releases the semaphore.
            if (!BusinessDomain.LoggedInUser.IsSaved || disposed)
            {
                return false;
            }

            // Only the last page of the book is refreshed, not the selected one.
            BookingPlanPage2 currentPage = locationsView.GetPageAt(locationsView.PagesCount - 1);
            if (currentPage == null)
            {
                return false;
            }

            // While that page is not mapped the callback returns true to run again at the next
            // idle; the reschedule flag keeps the semaphore held and the timer stopped until it
            // runs.
            if (!currentPage.IsMapped)
            {
                // Reschedule, the current page is not visible
                reschedule = true;
                return true;
            }

            try
            {
                List<Booking> cachedEntityBooking = null;
                foreach (LocationBookingButton button in currentPage.GetLayout().Entities)
                {
                    // One list is shared by reference across all buttons, so bookings fetched for
                    // one button can be reused by the next. An exception from any button ends the
                    // loop for the remaining buttons, and the UI step still runs.
                    button.UpdateBooking(planDate, ref cachedEntityBooking);
                }
            }
            catch (Exception)
            {
            }

            RepeatedUIStateUpdate();
            return false;
        }
        finally
        {
            if (!reschedule)
            {
                // Runs on every exit except a reschedule: records the finish time for the
                // throttle, frees the slot and resumes the timer.
                lastReloadDateTime = DateTime.Now;
                reloadLock.Release();
                refreshTimer?.Start();
            }
        }
    }

    private void RepeatedUIStateUpdate()
    {
        if (updatingChanges)
        {
            return;
        }

        try
        {
            BookingOperationPage.LocationProfileWarning(BookingProfile.GetCurrent());
        }
        finally
        {
            // Set in finally, so even a failing warning check is not repeated.
            updatingChanges = true;
        }
    }

    private void HandleListSelectionChanged(object sender, EventArgs args)
    {
        updateDebouncer.Signal();
    }

    private bool RefreshProfile()
    {
        // RefreshEditMode returns true to ask for another try while no floor plan is current; 200
        // is passed to SafeRepeat with it.
        ComponentHelper.SafeRepeat(RefreshEditMode, 200);
        return false;
    }

    private bool RefreshEditMode()
    {
        if (disposed)
        {
            return false;
        }

        if (GetCurrentFloorPlan() == null)
        {
            return true;
        }

        LocationMode mode;
        // Booking mode survives a page change; every other mode falls back to None, which
        // SetEditMode may turn into Booking.
        if (currentDisplayMode == LocationMode.Booking)
        {
            mode = currentDisplayMode;
        }
        else
        {
            mode = LocationMode.None;
        }

        // Drag and press modes are per layout, so the mode is reapplied to the newly current floor
        // plan.
        SetEditMode(mode);
        CalibrateGridHeightAndWidthButtons();
        return false;
    }

    #endregion

    #region IWorkBookPage overridden methods

    public override void OnPageAdding()
    {
        // Without access to the booking plan the page is not added; the exception carries the
        // message for the user.
        if (!BusinessDomain.RestrictionTree.HasAccess("Book services/book-plan"))
        {
            throw new WorkPageAddException(Translator.GetString("The current user does not have permission to execute this operation."));
        }

        OnPageAddingFinish();
    }

    public override void OnPageShown()
    {
        base.OnPageShown();
        nbkActions.GrabFocus();
    }

    private void ShowFloorPlanPagesForCurrentTab()
    {
        if (updatingLocationsViewDisplay)
        {
            return;
        }

        try
        {
            updatingLocationsViewDisplay = true;
            NotebookPage page = (NotebookPage)nbkActions.CurrentPage;
            // Floor plans are shown only for the LocationManage and LocationsEdit tabs.
            if (page != NotebookPage.LocationManage && page != NotebookPage.LocationsEdit)
            {
                return;
            }

            ShowFloorPlanPages();
        }
        finally
        {
            updatingLocationsViewDisplay = false;
        }
    }

    private void ShowFloorPlanPages()
    {
        if (pageInitialized)
        {
            return;
        }

        try
        {
            pageInitialized = true;
            // The home page is created once, when the book is empty, with no location and the
            // title "Home".
            if (locationsView.PagesCount == 0)
            {
                BookingPlanPage2 homePage = new BookingPlanPage2(
                    CreateLayoutPanel(null),
                    Translator.GetString("Home"),
                    null);
                locationsView.AddPage(homePage, true);
                UpdateDisplayModeState();
            }

            algLocationsView.Visible = true;
            // Needs a current page, which the branch above guarantees.
            GetCurrentFloorPlan().GrabFocus();
            UpdateEditPageDisplay();
        }
        finally
        {
            pageInitialized = false;
        }
    }

    /// <summary>
    /// Shows the pages allowed for editing and selects the location page
    /// </summary>
    private void UpdateEditPageDisplay()
    {
        // The tab widgets are read before the guard check, but only changed inside it.
        bool allowUIEdit = BookingConfiguration.AllowUIEdit;
        Widget nthPage = nbkActions.GetNthPage(1);
        Widget nthPage2 = nbkActions.GetNthPage(2);
        Widget nthPage3 = nbkActions.GetNthPage(3);
        if (updatingLocationsViewDisplay)
        {
            return;
        }

        try
        {
            // With the flag set, the SwitchPage raised by selecting tab 1 neither resets the edit
            // mode nor records the tab.
            updatingLocationsViewDisplay = true;
            nthPage2.Visible = allowUIEdit;
            nthPage.Visible = true;
            nthPage3.Visible = allowUIEdit;
            // Reapplies the current mode to the current floor plan.
            SetEditMode(currentDisplayMode);
            nbkActions.CurrentPage = 1;
        }
        finally
        {
            updatingLocationsViewDisplay = false;
        }
    }

    protected override void OnPageCloseRequested(object sender, WorkBookPageCloseArgs e)
    {
        Operation.ExternalChange -= this_ExternalChange;
        // The timer is disposed and set to null; RepeatedLocationStatusUpdate reaches it only
        // through null-conditional calls.
        refreshTimer.Stop();
        refreshTimer.Dispose();
        refreshTimer = null;
        updateDebouncer.Dispose();
        updateDebouncer = null;
        // Flushes the booking plan entity data when the page closes.
        BookingPlanEntity.Flush();
    }

    public override ViewProfile ViewProfile
    {
        get
        {
            // Falls back to a new profile named "Booking plan" when none is found by that name.
            ViewProfile viewProfile = ViewProfile.GetByName("Booking plan");
            if (viewProfile == null)
            {
                viewProfile = new ViewProfile { Name = "Booking plan" };
            }

            return viewProfile;
        }
    }

    public override string PageTitle
    {
        get { return PageTitleInternal; }
    }

    #endregion

    #region Update when entities are changed somewhere else

    // Watches for changes in booking entities.
    private void this_ExternalChange(object sender, OperationExternalChangeEventArgs args)
    {
        // Orders, reservations, reservation requests, sales, sale drafts and sale requests trigger
        // a reload; other operation types are ignored. The reload is still subject to the throttle
        // and semaphore.
        HashSet<OperationType> changes = args.ChangedOperationTypes;

        if (changes.Contains(OperationType.Order) ||
            changes.Contains(OperationType.Reservation) ||
            changes.Contains(OperationType.ReservationRequest) ||
            changes.Contains(OperationType.Sale) ||
            changes.Contains(OperationType.SaleDraft) ||
            changes.Contains(OperationType.SaleRequest))
        {
            UpdateDisplayModeState();
        }
    }

    private void RegisterAutoUpdate()
    {
        // Guards against a second timer when called again.
        if (refreshTimer != null)
        {
            return; // already registered
        }

        refreshTimer = new System.Timers.Timer();
        // The setting is in seconds: 30 gives an interval of 30000 ms.
        refreshTimer.Interval = BookingConfiguration.Addin.LocationsStatusRefresh * 1000;
        // Elapsed runs on a thread pool thread; UpdateDisplayModeState queues the real work on the
        // main loop.
        refreshTimer.Elapsed += (s, ea) =>
        {
            UpdateDisplayModeState();
        };
        refreshTimer.Start();
    }

    #endregion

    #region IEditableWorkBookPage Members

    public AutoSavePageState GetCurrentState()
    {
        // Only the class name is saved, so restoring needs no further state.
        return new AutoSavePageState { ClassName = "Booking plan" };
    }

    public void SetCurrentState(AutoSavePageState state)
    {
    }

    #endregion

    #region Size-changing

    private void CreateSizeButtons()
    {
        // Background picker with three responses: Reject removes the image, Accept loads a new
        // one, Cancel changes nothing.
        btnGridBackground.Pressed += (o, ea) =>
        {
            FlowLayout<LocationBookingButton, BookingPlanEntity> floorPlan = GetCurrentFloorPlan();
            EntityBase<BookingPlanEntity> panelSettings = floorPlan.PanelSettings;
            FileChooserDialog fileChooser = new FileChooserDialog(
                Translator.GetString("Select an image file"),
                null,
                FileChooserAction.Open,
                Translator.GetString("Remove"),
                ResponseType.Reject,
                Translator.GetString("gtk-open"),
                ResponseType.Accept,
                Translator.GetString("gtk-cancel"),
                ResponseType.Cancel);
            try
            {
                fileChooser.Filter = new FileFilter();
                fileChooser.Filter.AddPixbufFormats();
                string lastFolder = BookingConfiguration.Addin.LastFileChooserFolder;
                // The last folder is reused only when it still exists.
                if (!string.IsNullOrEmpty(lastFolder) && Directory.Exists(lastFolder))
                {
                    fileChooser.SetCurrentFolder(lastFolder);
                }

                DialogBase.PushModalDialog(fileChooser, "DeleteThisHack");
                DialogBase.OnShown(fileChooser);
                ResponseType response = (ResponseType)fileChooser.Run();
                if (response == ResponseType.Accept)
                {
                    BookingConfiguration.Addin.LastFileChooserFolder = fileChooser.CurrentFolder;
                    try
                    {
                        Gtk.Image g = CairoExtensions.LoadGtkImage(fileChooser.Filename);
                        ItemImage i = new ItemImage();
                        // The image is stored at no more than 2000 by 2000.
                        i.LoadFromImageLimitSize(g, fileChooser.Filename, 2000, 2000);
                        // The image is stored as an attachment keyed by the panel settings id, and
                        // the settings' Icon points to it.
                        CustomConfig attachmentImg = BookingPlanEntity.GetOrNewAttachment(panelSettings.Id);
                        attachmentImg.Data = i.Data;
                        attachmentImg.Format = i.Format;
                        BookingPlanEntity.SaveAttachment(attachmentImg);
                        panelSettings.Icon = attachmentImg.Key;
                        panelSettings.CommitChanges();
                        floorPlan.SetBackground(g);
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to load is logged and the previous background stays.
                        ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
                    }
                }
                else if (response == ResponseType.Reject)
                {
                    // Removing deletes the attachment, clears Icon and shows no background.
                    BookingPlanEntity.DeleteAttachment(panelSettings.Id);
                    panelSettings.Icon = string.Empty;
                    panelSettings.CommitChanges();
                    floorPlan.SetBackground(null);
                }

                fileChooser.Destroy();
                // Popped from the modal stack after the dialog is destroyed; Dispose runs in
                // finally even when an exception escapes.
                DialogBase.PopModalDialog(fileChooser, "DeleteThisHack", true);
            }
            finally
            {
                fileChooser.Dispose();
            }
        };
        // Extensions are loaded once per page, ordered by their Order value.
        screenCustomizers = AddinManager.GetExtensionObjects<ITouchOperationScreenCustomizer>("/TouchScreen/OperationScreenCustomizers")
            .OrderBy(o => o.Order).ToList();
    }

    private void CalibrateGridHeightAndWidthButtons()
    {
        // Handlers are removed before being added, so calling this on every tab switch or page
        // change leaves exactly one handler per event.
        btnGridHeightDown.Pressed -= HandleReduceHeightPressed;
        btnGridHeightDown.Released -= HandleStopReductionOnRelease;
        btnGridHeightUp.Pressed -= HandleIncreaseHeightPressed;
        btnGridHeightUp.Released -= HandleStopIncreaseHeightOnRelease;
        btnGridHeight.Pressed -= HandleGridHeightPressed;
        btnGridWidthDown.Pressed -= HandleReduceWidthPressed;
        btnGridWidthDown.Released -= HandleStopWidthReductionOnRelease;
        btnGridWidthUp.Pressed -= HandleIncreaseWidthPressed;
        btnGridWidthUp.Released -= HandleStopWidthIncreaseOnRelease;
        btnGridWidth.Pressed -= HandleGridWidthPressed;
        // The labels show the current floor plan's stored size.
        btnGridHeight.SetChildLabelText(GetCurrentFloorPlan().PanelSettings.Height.ToString(), false);
        btnGridWidth.SetChildLabelText(GetCurrentFloorPlan().PanelSettings.Width.ToString(), false);
        btnGridHeightDown.Pressed += HandleReduceHeightPressed;
        btnGridHeightDown.Released += HandleStopReductionOnRelease;
        btnGridHeightUp.Pressed += HandleIncreaseHeightPressed;
        btnGridHeightUp.Released += HandleStopIncreaseHeightOnRelease;
        btnGridHeight.Pressed += HandleGridHeightPressed;
        btnGridWidthDown.Pressed += HandleReduceWidthPressed;
        btnGridWidthDown.Released += HandleStopWidthReductionOnRelease;
        btnGridWidthUp.Pressed += HandleIncreaseWidthPressed;
        btnGridWidthUp.Released += HandleStopWidthIncreaseOnRelease;
        btnGridWidth.Pressed += HandleGridWidthPressed;
        // The step is twice the movement snap, doubled until it reaches at least 10; a snap of 3
        // gives 6 then 12, 5 gives 10, and a snap of 0 or less gives 10.
        snapDelta = BookingConfiguration.Addin.LocationsMovementSnap * 2;
        if (snapDelta > 0)
        {
            while (snapDelta < 10)
            {
                snapDelta *= 2;
            }
            return;
        }
        snapDelta = 10;
    }

    private bool RepeatedHorizontalAugment()
    {
        // Lowers the height by one step but not below 100; a height of 105 with a step of 10
        // becomes 100. Returns false so each GLib timeout runs it once.
        GetCurrentFloorPlan().SetSize(GetCurrentFloorPlan().Width, Math.Max(100, GetCurrentFloorPlan().Height - snapDelta));
        btnGridHeight.SetChildLabelText(GetCurrentFloorPlan().PanelSettings.Height.ToString(), false);
        return false;
    }

    private void HandleReduceHeightPressed(object o, EventArgs args)
    {
        // One step at once; holding the button repeats it after 500 ms and then every 40 ms until
        // release disposes the timer.
        RepeatedHorizontalAugment();
        gridSizeTimer = new System.Threading.Timer(delegate (object o2)
        {
            // The timer fires on a thread pool thread; a zero timeout hands the step to the GLib
            // main loop.
            GLib.Timeout.Add(0, RepeatedHorizontalAugment);
        }, null, 500, 40);
    }

    private void HandleStopReductionOnRelease(object o, EventArgs args)
    {
        if (gridSizeTimer != null)
        {
            gridSizeTimer.Dispose();
            gridSizeTimer = null;
        }
    }

    private void ExecWeeklyTask(object o)
    {
        // Timer callback for the height increase; it hands the step to the main loop.
        GLib.Timeout.Add(0, DelayedIncreaseHeight);
    }

    private bool DelayedIncreaseHeight()
    {
        // Raises the height by one step but not above 2000.
        GetCurrentFloorPlan().SetSize(GetCurrentFloorPlan().Width, Math.Min(2000, GetCurrentFloorPlan().Height + snapDelta));
        btnGridHeight.SetChildLabelText(GetCurrentFloorPlan().PanelSettings.Height.ToString(), false);
        return false;
    }

    private void HandleIncreaseHeightPressed(object o, EventArgs args)
    {
        DelayedIncreaseHeight();
        // Same repeat timing as the height decrease: 500 ms delay, then every 40 ms.
        gridSizeTimer = new System.Threading.Timer(ExecWeeklyTask, null, 500, 40);
    }

    private void HandleStopIncreaseHeightOnRelease(object o, EventArgs args)
    {
        if (gridSizeTimer != null)
        {
            gridSizeTimer.Dispose();
            gridSizeTimer = null;
        }
    }

    private void HandleGridHeightPressed(object o, EventArgs args)
    {
        ChooseNumber numberChooser = new ChooseNumber(null, false, true, null, null);
        try
        {
            if (numberChooser.Run() != ResponseType.Ok)
            {
                return;
            }

            // A typed value is clamped to 100 through 2000: 50 becomes 100 and 3000 becomes 2000.
            GetCurrentFloorPlan().SetSize(GetCurrentFloorPlan().Width, Math.Max(100, Math.Min(2000, numberChooser.GetInteger())));
            btnGridHeight.SetChildLabelText(GetCurrentFloorPlan().Height.ToString(CultureInfo.InvariantCulture), false);
        }
        finally
        {
            numberChooser.Dispose();
        }
    }

    private void DelayedHorizontalAugment(object state)
    {
        // Timer callback for the width decrease; it hands the step to the main loop.
        GLib.Timeout.Add(0, DelayedRightHandCourtDelay);
    }

    private bool DelayedRightHandCourtDelay()
    {
        // Lowers the width by one step but not below 100.
        GetCurrentFloorPlan().SetSize(Math.Max(100, GetCurrentFloorPlan().Width - snapDelta), GetCurrentFloorPlan().Height);
        btnGridWidth.SetChildLabelText(GetCurrentFloorPlan().PanelSettings.Width.ToString(), false);
        return false;
    }

    private void HandleReduceWidthPressed(object o, EventArgs args)
    {
        DelayedRightHandCourtDelay();
        // Repeats the width decrease after 500 ms and then every 40 ms while held.
        gridSizeTimer = new System.Threading.Timer(DelayedHorizontalAugment, null, 500, 40);
    }

    private void HandleStopWidthReductionOnRelease(object o, EventArgs args)
    {
        if (gridSizeTimer != null)
        {
            gridSizeTimer.Dispose();
            gridSizeTimer = null;
        }
    }

    private bool DelayedLeftAugment()
    {
        // Raises the width by one step but not above 2000.
        GetCurrentFloorPlan().SetSize(Math.Min(2000, GetCurrentFloorPlan().Width + snapDelta), GetCurrentFloorPlan().Height);
        btnGridWidth.SetChildLabelText(GetCurrentFloorPlan().PanelSettings.Width.ToString(), false);
        return false;
    }

    private void HandleIncreaseWidthPressed(object o, EventArgs args)
    {
        DelayedLeftAugment();
        // Repeats the width increase after 500 ms and then every 40 ms while held.
        gridSizeTimer = new System.Threading.Timer(delegate (object o2)
        {
            GLib.Timeout.Add(0, DelayedLeftAugment);
        }, null, 500, 40);
    }

    private void HandleStopWidthIncreaseOnRelease(object o, EventArgs args)
    {
        if (gridSizeTimer != null)
        {
            gridSizeTimer.Dispose();
            gridSizeTimer = null;
        }
    }

    private void HandleGridWidthPressed(object o, EventArgs args)
    {
        ChooseNumber numberChooser = new ChooseNumber(null, false, true, null, null);
        try
        {
            if (numberChooser.Run() != ResponseType.Ok)
            {
                return;
            }

            // Same clamp to 100 through 2000 as the height entry.
            GetCurrentFloorPlan().SetSize(Math.Max(100, Math.Min(2000, numberChooser.GetInteger())), GetCurrentFloorPlan().Height);
            btnGridWidth.SetChildLabelText(GetCurrentFloorPlan().Width.ToString(CultureInfo.InvariantCulture), false);
        }
        finally
        {
            numberChooser.Dispose();
        }
    }

    #endregion

    #region Utility

    private FlowLayout<LocationBookingButton, BookingPlanEntity> GetCurrentFloorPlan()
    {
        // Layout of the book's selected page; callers rely on a page existing, which
        // ShowFloorPlanPages ensures.
        return locationsView.CurrentPage.GetLayout();
    }

    private DateTime GetInitialTime()
    {
        // Statuses follow the picker date only in booking mode; other modes use the current time.
        if (currentDisplayMode == LocationMode.Booking)
        {
            return dateTimePickerLocationManage.GetSelectedDate();
        }

        return BusinessDomain.Now;
    }

    #endregion

    private sealed partial class LocationBookingFinder
    {
        /// <summary>
        /// Set by CreateEntityPage before bookings are queried.
        /// </summary>
        public Location location;
        /// <summary>
        /// Detail predicate; when null on first use, HasMatchingDetail assigns IsLocationDetail and
        /// reuses it afterwards.
        /// </summary>
        public Func<BookingDetail, bool> detailFilter;

        internal bool HasMatchingDetail(Booking booking)
        {
            // True when any detail of the booking passes the predicate.
            return booking.AdditionalDetails.Any(detailFilter ?? (detailFilter = IsLocationDetail));
        }
    }
}

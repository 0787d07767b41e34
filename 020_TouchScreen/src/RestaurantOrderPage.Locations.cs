/*
 * Runs the floor-plan side of the restaurant order page. locationsBook holds a stack of pages, and
 * each page holds a flow layout of location buttons built from Entity records whose ParentEntityId
 * matches that page's location. SetMode stores currentMode and sets up the current layout's
 * dragging, pressing, scrolling, cursor and action image. Background presses and button presses
 * are then routed by currentMode to adding, deleting, moving, resizing, flipping, opening a nested
 * page or selecting a location. Selecting a location passes through CheckLocationAllowed and then
 * starts a reservation, reuses a nearby reservation, or starts or updates an order through shared
 * fields such as currentOrder, currentLocation, operationType and pendingCustomer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;
using Warehouse.TouchScreen;

internal sealed partial class RestaurantOrderPage : WbpBase,
    IAutoSaveablePage,
    IOperationSingletonPage
{
    /// <summary>
    /// Turning rotate on enters FlipSize. Turning it off passes None, which SetMode replaces with
    /// the first mode the configuration allows (Sale, Reservation or Waiting), or keeps as None
    /// when none is allowed.
    /// </summary>
    private void OnRotateToggled(CustomDrawToggleButton sender)
    {
        SetMode(rotateModeToggle.Active ? FilterMode.FlipSize : FilterMode.None);
    }

    /// <summary>
    /// Removes the top page of locationsBook. The guard keeps the first page, so the root floor
    /// plan can never be removed this way.
    /// </summary>
    private void OnBackButtonPressed(CustomDrawButton sender)
    {
        if (locationsBook.PagesCount > 1)
        {
            locationsBook.RemovePage(locationsBook.PagesCount - 1);
        }
    }

    /// <summary>
    /// Shows the back button only while more than one page is open, and labels it with the title of
    /// the page one index before the current one.
    /// </summary>
    private void RefreshBackButton()
    {
        bool hasPreviousPage = locationsBook.PagesCount > 1;
        bool visibilityChanged = hasPreviousPage != backButton.Visible;
        backButton.Visible = hasPreviousPage;
        if (hasPreviousPage) {
            backButton.Text = "("
                              + Translator.GetString("customers", "order")
                              + " - "
                              + locationsBook[locationsBook.CurrentPageIndex - 1].PageTitle;
        }
        if (visibilityChanged) { return; }
        emptyLayout2.QueueRecalculateWindowSizes();
    }

    /// <summary>
    /// Builds the layout for one floor-plan page. A null parentLocation gives the root page, which
    /// holds only entities that have no parent. The layout is wired to this page's press, release
    /// and dirty handlers, so every mode-dependent action is decided by currentMode in those
    /// handlers and not by the layout itself.
    /// </summary>
    private CustomDrawFlowLayout<LocationButton, Entity> CreateLayout(
        CustomDrawableContainer container,
        Location parentLocation)
    {
        // The settings record for the layout itself, looked up per parent location; the entries
        // placed on the layout come from separate records below.
        Entity settings = FloorPlanLayout.FindOrCreateRootEntity(parentLocation);
        CustomDrawFlowLayout<LocationButton, Entity> result =
            new CustomDrawFlowLayout<LocationButton, Entity>(container, settings)
            {
                IsDirty = false,
                MovementSnap = TouchScreenConfig.Addin.LocationsMovementSnap
            };
        result.ButtonPressEvent += OnBackgroundPressed;
        // Pairs with OnEntityButtonPressed2. In Edit and EditImage modes a press moves the action
        // image onto the pressed button, and this release hands it back to the whole layout.
        result.ButtonReleased += (sender, args) =>
        {
            LocationButton button = (LocationButton)sender;
            switch (currentMode)
            {
                case FilterMode.Edit:
                    ToggleMoveAction(button, false);
                    break;
                case FilterMode.EditImage:
                    ToggleResizeAction(button, false);
                    break;
            }
        };
        result.EntityButtonPressed += OnEntityButtonPressed2;
        result.IsDirtyChanged += OnLayoutDirtyChanged;
        // parentId is null on the root page, where parentLocation is null.
        long? parentId = parentLocation?.Id;
        Entity[] entitySettings = Enumerable.ToArray(Enumerable.Where(Entity.Get(true), x =>
        {
            // Only the three type strings that AddLocationEntity can assign (its LocationsGroup,
            // Warehouse and default choices) count as floor-plan entries; entities of any other
            // type are skipped.
            if (x.Type == StringDecoder.Decode(-56719534) || x.Type == StringDecoder.Decode(-56719453) || x.Type == StringDecoder.Decode(-56698871))
            {
                long? entityParentId = x.ParentEntityId;
                // Nullable-aware equality: two nulls match, and two set values match only when
                // equal. Example: on the root page parentId is null, and an entity whose parent is
                // 0 gives 0 == 0 but differs in HasValue, so it is excluded.
                return entityParentId.GetValueOrDefault() == parentId.GetValueOrDefault() && entityParentId.HasValue == parentId.HasValue;
            }
            return false;
        }));
        // Loads the locations for all matching EntityIds into Location.Cache in a single call,
        // before the loop builds one button per entity.
        Location.Cache.EnsureByIds(Enumerable.ToArray(Enumerable.Select(entitySettings, x => x.EntityId)));

        foreach (Entity setting in entitySettings)
        {
            // An ArgumentException while building or placing one button deletes that entity record
            // and logs the error. The remaining buttons still load, and the bad record is gone on
            // the next build.
            try
            {
                LocationButton entity = new LocationButton(result, setting);
                entity.Theme = buttonTheme2;
                LocationButton add = entity;
                result.AddEntity(add, setting.X.Value, setting.Y.Value);
            }
            catch (ArgumentException ex)
            {
                if (setting != null)
                {
                    Entity.Delete(setting.Id);
                }

                ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            }
        }

        return result;
    }

    /// <summary>
    /// Background presses do something only in Copy mode, where a press on empty space adds
    /// locations at the press position.
    /// </summary>
    private void OnBackgroundPressed(object sender, ButtonPressEventArgs args)
    {
        if (currentMode == FilterMode.Copy)
        {
            AddLocationEntity(args);
        }
    }

    /// <summary>
    /// Every press on a location button restarts the auto-logout timer, then acts according to
    /// currentMode. Sale, Reservation, Waiting and Copy all go through EditEntity, which dispatches
    /// on the button's type; None has no case here.
    /// </summary>
    private void OnEntityButtonPressed2(object sender, ButtonPressEventArgs args)
    {
        AutoLogoutTimer.Restart();
        LocationButton button = sender as LocationButton;
        switch (currentMode)
        {
            case FilterMode.Delete:
                DeleteEntity(button);
                break;
            case FilterMode.Edit:
                ToggleMoveAction(button, true);
                break;
            case FilterMode.EditImage:
                ToggleResizeAction(button, true);
                break;
            case FilterMode.FlipSize:
                SwapDimensions(button);
                break;
            case FilterMode.Sale:
            case FilterMode.Reservation:
            case FilterMode.Waiting:
            case FilterMode.Copy:
                EditEntity(button);
                break;
        }
    }

    /// <summary>
    /// Runs two dialogs in turn, first for the kind of entry and then for the locations to place.
    /// It stops on any response other than Ok or on an empty selection, and each dialog is disposed
    /// in finally even when returning early. LocationTypeDialog is told whether the current page is
    /// the root page.
    /// </summary>
    private void AddLocationEntity(ButtonPressEventArgs args)
    {
        Location parent = locationsBook.CurrentPage.GetLocation();
        LocationTypeDialog locationTypeDialog = new LocationTypeDialog(parent == null);
        LocationTypeDialog.LocationChoice choice;
        try
        {
            if ((ResponseType)locationTypeDialog.Run() != ResponseType.Ok)
            {
                return;
            }

            choice = locationTypeDialog.GetSelectedChoice();
        }
        finally
        {
            locationTypeDialog.Dispose();
        }
        ChooseEditPOS locationChooser = new ChooseEditPOS(true, string.Empty);
        Location[] locations;
        try
        {
            if ((ResponseType)locationChooser.Run() != ResponseType.Ok)
            {
                return;
            }

            locations = locationChooser.SelectedItems;
        }
        finally
        {
            locationChooser.Dispose();
        }

        if (locations.Length == 0)
        {
            return;
        }

        // Maps the dialog choice to an entity type string; any choice other than LocationsGroup or
        // Warehouse falls back to the default type.
        string entityType;
        switch (choice)
        {
            case LocationTypeDialog.LocationChoice.LocationsGroup:
                entityType = StringDecoder.Decode(-56719453);
                break;
            case LocationTypeDialog.LocationChoice.Warehouse:
                entityType = StringDecoder.Decode(-56698871);
                break;
            default:
                entityType = StringDecoder.Decode(-56719534);
                break;
        }

        // Group and warehouse entries are refused when any selected location already has
        // restaurant orders. The message wording depends on whether one location or several were
        // selected.
        if (entityType != StringDecoder.Decode(-56719534))
        {
            if (Enumerable.Any(locations, location => Location.HasRestaurantOrders(location.Id, null, null))) {
                MessageError error = new MessageError(locations.Length > 1
                                                          ? Translator.GetString(
                                                              "Selected locations contain existing orders.",
                                                              null)
                                                          : Translator.GetString(
                                                              "Selected location contains existing orders.", null),
                                                      StringDecoder.Decode(-56731466), ErrorSeverity.Error,
                                                      null);
                try
                {
                    error.Run();
                }
                finally
                {
                    error.Dispose();
                }
                return;
            }
        }

        // PlaceLocations puts the selected locations under parent at the coordinates of the press;
        // a false result is reported only as a generic warning.
        FloorPlanLayout layout = new FloorPlanLayout(GetCurrentLocationLayout().PanelSettings, GetOperationTime(), GetCurrentLocationLayout(), buttonTheme2);
        if (!layout.PlaceLocations(locations, parent, (int)args.Event.X, (int)args.Event.Y, entityType))
        {
            MessageError.ShowDialog(Translator.GetString("Operation is not allowed.", null),
                                    ErrorSeverity.Warning, (Exception)null, MessageButtons.Ok);
        }
    }

    /// <summary>
    /// Refuses deletion while the location has restaurant orders. A button of the LocationsGroup
    /// type is also refused while any floor-plan entity names this location as its parent, which is
    /// the same ParentEntityId test CreateLayout uses to fill a nested page. When no child exists,
    /// the first entity record whose EntityId equals this location id is deleted too. Finally the
    /// button's own settings record is deleted and the button is removed from the current layout.
    /// </summary>
    private void DeleteEntity(LocationButton button)
    {
        long entityId = button.ButtonSettings.EntityId;
        if (Location.HasRestaurantOrders(entityId, null, null))
        {
            MessageError.ShowDialog(
                String.Format(Translator.GetString("Selected location ({0}) contains existing orders."),
                              button.Location.Name), StringDecoder.Decode(-56731466),
                ErrorSeverity.Error, (Exception)null);
            return;
        }
        if (button.Type == StringDecoder.Decode(-56719453))
        {
            if (Enumerable.Any(Entity.Get(true), x => (x.Type == StringDecoder.Decode(-56719534) || x.Type == StringDecoder.Decode(-56719453) || x.Type == StringDecoder.Decode(-56698871)) && x.ParentEntityId == entityId))
            {
                MessageError error = new MessageError(
                    String.Format(
                        Translator.GetString(
                            "Unable to delete location ({0}) because it is associated with one or more places."),
                        button.Location.Name), StringDecoder.Decode(-56731466), ErrorSeverity.Error,
                    (Exception)null);
                try
                {
                    error.Run();
                }
                finally
                {
                    error.Dispose();
                }
                return;
            }

            Entity removedLocation =
                Enumerable.FirstOrDefault(Entity.Get(true), x => x.EntityId == entityId);
            if (removedLocation != null)
            {
                Entity.Delete(removedLocation.Id);
            }
        }
        Entity.Delete(button.ButtonSettings.Id);
        GetCurrentLocationLayout().RemoveEntity(button);
    }

    /// <summary>
    /// Moves the move-mode action image between the layout and a single button. When selected, it
    /// clears the layout-wide image and shows the image on the pressed button only; when
    /// deselected, it restores the image layout-wide from the resources assembly. A null button,
    /// possible through the as cast in OnEntityButtonPressed2, is ignored.
    /// </summary>
    private void ToggleMoveAction(LocationButton button, bool selected)
    {
        if (button == null)
        {
            return;
        }

        if (selected)
        {
            GetCurrentLocationLayout().SetActionImage(null, null);
            button.SetActionImage(FormHelper.LoadImage(StringDecoder.Decode(-56732399)));
            return;
        }

        GetCurrentLocationLayout().SetActionImage(DataHelper.ResourcesAssembly,
                                                  FormHelper.GetResourceName(StringDecoder.Decode(-56732399)));
    }

    /// <summary>
    /// Follows the same pattern as ToggleMoveAction, using the resize-mode image instead.
    /// </summary>
    private void ToggleResizeAction(ILayoutEntity<Entity> button, bool selected)
    {
        if (button == null)
        {
            return;
        }

        if (selected)
        {
            GetCurrentLocationLayout().SetActionImage(null, null);
            button.SetActionImage(FormHelper.LoadImage(StringDecoder.Decode(-56732310)));
            return;
        }

        GetCurrentLocationLayout().SetActionImage(DataHelper.ResourcesAssembly,
                                                  FormHelper.GetResourceName(StringDecoder.Decode(-56732310)));
    }

    /// <summary>
    /// Exchanges the absolute width and height, so a button of 120 by 60 becomes 60 by 120.
    /// </summary>
    private static void SwapDimensions(ILayoutEntity<Entity> button)
    {
        int width = button.AbsoluteWidth;
        button.AbsoluteWidth = button.AbsoluteHeight;
        button.AbsoluteHeight = width;
    }

    /// <summary>
    /// Dispatches on the button's type string. The LocationsGroup type opens a nested page, the
    /// default type selects the location, and the Warehouse type edits the item groups stored on
    /// the entity's settings. Any other type does nothing.
    /// </summary>
    private void EditEntity(LocationButton button)
    {
        string type = button.Type;
        if (type == StringDecoder.Decode(-56719453))
        {
            OpenLocationPage(button.Location);
            return;
        }

        if (type == StringDecoder.Decode(-56719534))
        {
            OnLocationSelected(button.Location);
            return;
        }

        if (type != StringDecoder.Decode(-56698871))
        {
            return;
        }

        // Group editing needs AllowUIEdit; without it only an information message is shown.
        // Changes are committed only when the chooser returns Ok, and the chooser is disposed in
        // either case.
        if (TouchScreenConfiguration.AllowUIEdit)
        {
            Entity entitySettings = button.ButtonSettings;
            ChooseEditItemsGroup groupChooser =
                new ChooseEditItemsGroup(entitySettings.GroupIds, true, true);
            try
            {
                groupChooser.AllGroupsSelected = entitySettings.UseAllGroups;
                groupChooser.DialogControl.Title = Translator.GetString("Items Group Choose");
                if ((ResponseType)groupChooser.Run() != ResponseType.Ok)
                {
                    return;
                }

                // GroupIds and UseAllGroups are both set from the chooser before the single
                // CommitChanges call.
                entitySettings.GroupIds = groupChooser.GetEnabledGroupIds();
                entitySettings.UseAllGroups = groupChooser.AllGroupsSelected;
                entitySettings.CommitChanges();
            }
            finally
            {
                groupChooser.Dispose();
            }

            return;
        }

        MessageError.ShowDialog(
            Translator.GetString(
                "Changing location's items search group is not allowed with the current security settings."),
            ErrorSeverity.Information, (Exception)null, MessageButtons.Ok);
    }

    /// <summary>
    /// Adds a nested page for a group location after the same permission check that selection uses.
    /// The page gets its own layout from CreateLayout, filled with the entities whose parent is
    /// this location, and removes itself from the book when closed. Scope and the back button are
    /// refreshed after the page is added, so they reflect the new page.
    /// </summary>
    private void OpenLocationPage(Location location)
    {
        if (!CheckLocationAllowed(location))
        {
            return;
        }

        LocationBookPage floor = new LocationBookPage(locationsBook,
                                                      location.Name,
                                                      location);
        floor.SetFlowLayout(CreateLayout(floor, location));
        floor.PageClose += (sender, args) =>
        {
            locationsBook.RemovePage((LocationBookPage)sender);
        };
        locationsBook.AddPage(floor, true);
        RefreshScope();
        RefreshBackButton();
    }

    /// <summary>
    /// Saves a layout's settings as soon as it turns dirty; a change back to clean does nothing.
    /// </summary>
    private static void OnLayoutDirtyChanged(object sender, EventArgs args)
    {
        CustomDrawFlowLayout<LocationButton, Entity> layout = (CustomDrawFlowLayout<LocationButton, Entity>)sender;
        if (layout.IsDirty)
        {
            layout.SaveSettings();
        }
    }

    private void SetMode(FilterMode mode)
    {
        // The flag makes nested calls return at once, for example when clearing a toggle below
        // raises a toggled handler such as OnRotateToggled. The finally block resets the flag even
        // if a step throws.
        if (isSwitchingMode2) { return; }
        try
        {
            isSwitchingMode2 = true;

            // Example: with orders and finish-sale off but reservations allowed, None becomes
            // Reservation. With all four settings off, mode stays None, no case of the switch
            // below matches, and currentMode becomes None.
            if (mode == FilterMode.None)
            {
                // default to preferred mode
                if (TouchScreenConfiguration.AllowOrders
                    || TouchScreenConfig.AllowFinishSale
                    )
                {
                    mode = FilterMode.Sale;
                }
                else if (TouchScreenConfiguration.AllowReservations)
                {
                    mode = FilterMode.Reservation;
                }
                else if (TouchScreenConfiguration.AllowRequests)
                {
                    mode = FilterMode.Waiting;
                }
            }

            // ordersListToggle follows editMode rather than the target mode. Each of the other
            // toggles is cleared when it does not belong to the target mode.
            if (editMode != OrderStage.OrdersList)
            {
                ordersListToggle.Active = false;
            }
            if (mode != FilterMode.Sale)
            {
                itemsFilterToggle.Active = false;
            }
            if (mode != FilterMode.Reservation)
            {
                reservationModeToggle.Active = false;
            }
            if (mode != FilterMode.Waiting)
            {
                requestModeToggle.Active = false;
            }
            if (mode != FilterMode.Copy)
            {
                editLayoutToggle.Active = false;
            }
            if (mode != FilterMode.Delete)
            {
                deleteModeToggle.Active = false;
            }
            if (mode != FilterMode.Edit)
            {
                moveModeToggle.Active = false;
            }
            if (mode != FilterMode.FlipSize)
            {
                rotateModeToggle.Active = false;
            }
            if (mode != FilterMode.EditImage)
            {
                resizeModeToggle.Active = false;
            }

            CustomDrawFlowLayout<LocationButton, Entity> layout = GetCurrentLocationLayout();

            switch (mode)
            {
                case FilterMode.Reservation:
                    layout.SetEntityDragMode(DragMode.None);
                    layout.SetEntityPressMode(PressMode.Button);
                    layout.AllowLayoutScroll = true;
                    layout.RegularCursor = null;
                    layout.SetActionImage(null, null);

                    // The date and the quantity of 2 are reset when entering Reservation from
                    // another mode or when no date was ever set. They are kept when Reservation is
                    // selected again.
                    if (currentMode != mode || reservationNotice.GetSelectedDate() == DateTime.MinValue)
                    {
                        reservationNotice.SetSelectedDate(BusinessDomain.Now);
                        reservationNotice.SetQuantity(2);
                    }

                    reservationNotice.SetCaption(Translator.GetString("Reservation"));
                    reservationNotice.Visible = true;
                    primaryNotice.Visible = false;

                    RefreshScope();

                    break;
                // Copy is the only mode that turns off layout scrolling and shows a crosshair
                // cursor, matching OnBackgroundPressed, which places new entries at the press
                // position in this mode.
                case FilterMode.Copy:
                    layout.SetEntityDragMode(DragMode.None);
                    layout.SetEntityPressMode(PressMode.Button);
                    layout.AllowLayoutScroll = false;
                    layout.RegularCursor = new Cursor(CursorType.Crosshair);
                    layout.SetActionImage(null, null);
                    statusMessage.Text = Translator.GetString("Touch the desired location to copy");
                    break;
                case FilterMode.Delete:
                    layout.SetEntityDragMode(DragMode.None);
                    layout.SetEntityPressMode(PressMode.Button);
                    layout.AllowLayoutScroll = true;
                    layout.RegularCursor = null;
                    layout.SetActionImage(DataHelper.ResourcesAssembly,
                                          FormHelper.GetResourceName("delete.png"));
                    statusMessage.Text = Translator.GetString("Touch the desired location to delete");
                    break;
                case FilterMode.Edit:
                    // Edit and EditImage are the only modes that allow dragging entities, with
                    // Move and Resize respectively.
                    layout.SetEntityDragMode(DragMode.Move);
                    layout.SetEntityPressMode(PressMode.Button);
                    layout.AllowLayoutScroll = true;
                    layout.RegularCursor = null;
                    layout.SetActionImage(DataHelper.ResourcesAssembly,
                                          FormHelper.GetResourceName(StringDecoder.Decode(-56732399)));
                    statusMessage.Text = Translator.GetString("Touch and move the location to edit position");
                    break;
                case FilterMode.EditImage:
                    layout.SetEntityDragMode(DragMode.Resize);
                    layout.SetEntityPressMode(PressMode.Button);
                    layout.AllowLayoutScroll = true;
                    layout.RegularCursor = null;
                    layout.SetActionImage(DataHelper.ResourcesAssembly,
                                          FormHelper.GetResourceName(StringDecoder.Decode(-56732310)));
                    statusMessage.Text = Translator.GetString("Touch the desired location to swap images");
                    break;
                case FilterMode.FlipSize:
                    layout.SetEntityDragMode(DragMode.None);
                    layout.SetEntityPressMode(PressMode.Button);
                    layout.AllowLayoutScroll = true;
                    layout.RegularCursor = null;
                    layout.SetActionImage(DataHelper.ResourcesAssembly,
                                          FormHelper.GetResourceName("editFlipSize.png"));
                    statusMessage.Text = Translator.GetString("Touch the desired location to flip");
                    break;
                case FilterMode.Sale:
                    // stage is a local copy, and editMode is not changed here. When the page is in
                    // some other stage (neither OrdersList nor None), the add-in prefers the
                    // orders list and orders are pending, the orders-list branch is taken. That
                    // branch leaves the layout's drag and press settings unchanged.
                    OrderStage stage = editMode;
                    if (stage != OrderStage.OrdersList
                     && stage != OrderStage.None
                     && TouchScreenConfig.Addin.ShowOrdersListByDefault && GetPendingOrders().Count > 0)
                    {
                        stage = OrderStage.OrdersList;
                    }
                    if (stage == OrderStage.OrdersList)
                    {
                        statusMessage.Text = Translator.GetString("Touch the desired customer order to open");
                        primaryNotice.Text = Translator.GetString("Touch the desired customer order to open");
                        primaryNotice.Visible = true;
                        reservationNotice.Visible = false;
                        itemsFilterToggle.Active = false;
                        ordersListToggle.Active = true;
                    }
                    else
                    {
                        layout.SetEntityDragMode(DragMode.None);
                        layout.SetEntityPressMode(PressMode.Button);
                        layout.AllowLayoutScroll = true;
                        layout.RegularCursor = null;
                        layout.SetActionImage(null, null);
                        statusMessage.Text = Translator.GetString("Touch the desired location to make a sale");
                        primaryNotice.Text = Translator.GetString("Touch the desired location to make a sale");
                        primaryNotice.Visible = true;
                        reservationNotice.Visible = false;
                        itemsFilterToggle.Active = true;
                        ordersListToggle.Active = false;
                        RefreshScope();
                    }
                    break;
                case FilterMode.Waiting:
                    layout.SetEntityDragMode(DragMode.None);
                    layout.SetEntityPressMode(PressMode.Button);
                    layout.AllowLayoutScroll = true;
                    layout.RegularCursor = null;
                    layout.SetActionImage(null, null);
                    statusMessage.Text = Translator.GetString("Touch the desired location to set a wait");
                    primaryNotice.Text = Translator.GetString("Touch the desired location to set a wait");
                    primaryNotice.Visible = true;
                    reservationNotice.Visible = false;
                    // Waiting switches its own toggle on here, just as the Sale branch sets
                    // itemsFilterToggle, so the toggle also shows the mode when it was reached
                    // through the None fallback.
                    requestModeToggle.Active = true;
                    RefreshScope();
                    break;
            }

            // currentMode is updated only after the switch, so the Reservation case above can
            // still compare against the previous mode.
            currentMode = mode;
            RefreshActionButton();
        }
        finally
        {
            isSwitchingMode2 = false;
        }
    }

    /// <summary>
    /// Quotation and sale-order operations show the open-orders image and text whatever the mode
    /// is. Otherwise Reservation and Waiting each get their own image and hint, and every other
    /// mode gets the order view image.
    /// </summary>
    private void RefreshActionButton()
    {
        if (operationType == OperationType.QuotationOrder)
        {
            actionButton.Resource = FormHelper.LoadImage("mediaOpen.png").Pixbuf;
            actionButton.SetSubTextStyle(
                new PangoStyle { Text = Translator.GetString("SpanOpenQuotations"), Italic = true, Size = PangoStyle.TextSize.Normal });
            return;
        }
        if (operationType == OperationType.SaleOrder)
        {
            actionButton.Resource = FormHelper.LoadImage("mediaOpen.png").Pixbuf;
            actionButton.SetSubTextStyle(
                new PangoStyle { Text = Translator.GetString("SpanOpenSaleOrders"), Italic = true, Size = PangoStyle.TextSize.Normal });
            return;
        }
        switch (currentMode)
        {
            case FilterMode.Reservation:
                actionButton.Resource = FormHelper.LoadLocalImage("Reservation.png").Pixbuf;
                actionButton.SetSubTextStyle(
                    new PangoStyle { Text = Translator.GetString("Choose location\r\nwhere a reservation will be made"), Italic = true, Size = PangoStyle.TextSize.Normal });
                break;
            case FilterMode.Waiting:
                actionButton.Resource = FormHelper.LoadLocalImage("WaitingFor.png").Pixbuf;
                actionButton.SetSubTextStyle(
                    new PangoStyle { Text = Translator.GetString("Choose location\r\nwhere waiting will be set"), Italic = true, Size = PangoStyle.TextSize.Normal });
                break;
            default:
                actionButton.Resource = FormHelper.LoadImage("orderView24.png").Pixbuf;
                actionButton.SetSubTextStyle(
                    new PangoStyle { Text = Translator.GetString("SpanChooseLocationOrder"), Italic = true, Size = PangoStyle.TextSize.Normal });
                break;
        }
    }

    /// <summary>
    /// Handles a touch on a default-type location. After the permission check, it stops when there
    /// is no current order, the operation is not a reservation and ConfirmPendingChanges(false)
    /// fails. In Reservation mode it either attaches the location to the reservation being edited
    /// or reserves the location. In other modes it sets currentLocation and operationType from the
    /// mode, then moves on to the customer or order step.
    /// </summary>
    private void OnLocationSelected(Location location)
    {
        if (!CheckLocationAllowed(location))
        {
            return;
        }

        if (currentOrder == null
            && operationType != OperationType.Reservation
            && !ConfirmPendingChanges(false))
        {
            return;
        }

        if (currentMode == FilterMode.Reservation)
        {
            // For an existing reservation, the location is stored in currentLocation and the
            // order's LocationId is set to -1 before its details are shown.
            if (operationType == OperationType.Reservation && currentOrder2 != null)
            {
                currentLocation = location;
                if (!isLoaded) { UpdateSelectionLabels(); }
                if (currentOrder2 != null)
                {
                    currentOrder2.LocationId = -1;
                }

                ShowOrder(currentOrder2);
                SwitchView(OrderStage.OrderDetails);
            }
            else
            {
                ReserveLocation(location);
            }
        }
        else
        {
            currentLocation = location;
            if (currentMode == FilterMode.Waiting)
            {
                operationType = OperationType.RestaurantWaitingList;
            }
            else
            {
                operationType = OperationType.RestaurantOrder;
                // Orders are counted for any operator when AllowOperatorsManage is on, and only
                // for the logged-in user otherwise. A nearby reservation is offered only when no
                // such orders exist, and a true result from TryOpenReservation ends the selection
                // here.
                if (!Location.HasRestaurantOrders(location.Id, null,
                    TouchScreenConfiguration.AllowOperatorsManage ? (long?)null : BusinessDomain.LoggedInUser.Id) && TryOpenReservation(location))
                {
                    return;
                }
            }

            // When a customer was picked first and ChooseLocationAfterCustomer is set, the
            // location's id, Name and Name2 are copied into that customer's order before the
            // customer is selected. pendingCustomer is then cleared so it is used only once.
            if (pendingCustomer != null && TouchScreenConfig.Addin.ChooseLocationAfterCustomer)
            {
                if (pendingCustomer.GetOrder() != null)
                {
                    pendingCustomer.GetOrder().LocationId = currentLocation.Id;
                    pendingCustomer.GetOrder().Location = currentLocation.Name;
                    pendingCustomer.GetOrder().Location2 = currentLocation.Name2;
                }
                TrySelectCustomer(pendingCustomer, true, true, true);
                pendingCustomer = null;
            }
            else
            {
                // Otherwise the selected customer and tabs are cleared. With no current order, the
                // page switches to customers and the new-order stage.
                selectedCustomer = null;
                customerTabs = null;

                if (!isLoaded) { UpdateSelectionLabels(); }

                if (currentLocation == null)
                {
                    return;
                }

                if (currentOrder != null)
                {
                    if (currentLocation.Id != currentOrder.LocationId)
                    {
                        ApplyOrderChanges(pendingCustomer, false);
                    }
                    else if (TouchScreenConfiguration.AllowOperatorsManage &&
                        currentOrder.State == OperationState.Opened)
                    {
                        ApplyOrderChanges(pendingCustomer, false);
                    }
                    else
                    {
                        MessageError.ShowDialog(
                            Translator.GetString("Selected location is not available in this store."), ErrorSeverity.Warning, null, MessageButtons.Ok);
                    }
                }
                else
                {
                    ApplyState(PageMode.Customers);
                    SwitchView(OrderStage.NewOrder);
                }
            }
        }
    }

    /// <summary>
    /// Searches the location's reservations in a window around the current time of
    /// DefaultReservationStay minutes on each side, capped at 60. Example at 12:00: a stay of 90
    /// gives 11:00 to 13:00, and a stay of 30 gives 11:30 to 12:30. The user is asked first, and
    /// when several reservations match a chooser picks one. Declining or cancelling leaves no
    /// reservation, so false is returned and the caller goes on with a normal order.
    /// </summary>
    private bool TryOpenReservation(Location location)
    {
        DateTime fromTime;
        DateTime toTime;
        DateTime now = DateTime.Now;
        fromTime = now.AddMinutes(-Math.Min(BusinessDomain.AppConfiguration.DefaultReservationStay, 60));
        toTime = now.AddMinutes(Math.Min(BusinessDomain.AppConfiguration.DefaultReservationStay, 60));

        Reservation reservation = null;
        LazyListModel<Reservation> list = Reservation.GetAll(location.Id, null, null, fromTime, toTime, false);

        if (list.Count > 0 && Message.ShowDialog(
            Translator.GetString("There are one or more reservations nearly due in this location."), null,
            Translator.GetString("Do you want to use one of these reservations and convert it to an order?"),
            StringDecoder.Decode(-56711419), MessageButtons.YesNo) == ResponseType.Yes)
        {
            // Only the first selected item of the chooser is used.
            if (list.Count > 1)
            {
                ChooseReservationDialog reservationChooser = new ChooseReservationDialog(location, fromTime, toTime, false);
                try
                {
                    if ((ResponseType)reservationChooser.Run() == ResponseType.Ok
                        && reservationChooser.SelectedItems.Length > 0)
                    {
                        reservation = reservationChooser.SelectedItems[0];
                    }
                }
                finally
                {
                    reservationChooser.Dispose();
                }
            }
            else
            {
                reservation = list[0];
            }
        }

        // A reservation with details is loaded as it is. An empty one goes to
        // CheckForSavedModification with a callback that sets LoadBackup and commits; if that
        // returns true, the user is told it is empty and false is returned. Otherwise its partner
        // is selected as the customer, and a new RestaurantOrder with UserId and LoggedUserId of
        // -1 is shown and marked clean. Every path with a chosen reservation other than the empty
        // one returns true.
        if (reservation != null)
        {
            reservation.LoadDetails(false);
            if (reservation.Details.Count > 0)
            {
                LoadReservation(reservation);
                return true;
            }
            else if (reservation.CheckForSavedModification(() =>
                {
                    reservation.Options |= OperationOption.LoadBackup;
                    ((RestaurantOrder)reservation).CommitChanges ();
                }, true))
            {
                MessageError.ShowDialog(Translator.GetString("This reservation is empty."), ErrorSeverity.Warning, null, MessageButtons.Ok);
                return false;
            }
            else if (TrySelectCustomer(new OrderRow(EntityLookup.FindPartner(reservation.PartnerId)), true, false, false))
            {
                ShowOrder(new RestaurantOrder { UserId = -1, LoggedUserId = -1 });
                selectedCustomer.SetOrder(currentOrder2);
                currentOrder2.IsDirty = false;
                SwitchView(OrderStage.OrderDetails);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// The operation type checked follows the mode: Waiting and Reservation check their own types,
    /// and other modes check the page's operationType. A refusal that comes with a bypass message
    /// asks the user once per location, and a Yes adds the id to ignoredLocationIds so later checks
    /// of that id pass without asking. A refusal without a bypass shows the hint, if any, and
    /// fails. A null location always fails.
    /// </summary>
    private bool CheckLocationAllowed(Location location)
    {
        if (location == null)
        {
            return false;
        }

        OperationType check;
        if (currentMode == FilterMode.Waiting) { check = OperationType.RestaurantWaitingList; }
        else if (currentMode == FilterMode.Reservation) { check = OperationType.Reservation; }
        else { check = operationType; }

        string hintMsg;
        string bypassMsg;
        if (Entity.IsLocationAllowed(new RestaurantOrder { OperationType = check }, location.Id, out hintMsg, out bypassMsg))
        {
            return true;
        }
        else if (bypassMsg != null)
        {
            if (ignoredLocationIds.Contains(location.Id)) { return true; }
            bool bypass = MessageError.ShowDialog(bypassMsg, ErrorSeverity.Warning, null, MessageButtons.YesNo) == ResponseType.Yes;
            if (bypass) { ignoredLocationIds.Add(location.Id); }
            return bypass;
        }
        else
        {
            if (hintMsg != null)
            {
                MessageError.ShowDialog(hintMsg, ErrorSeverity.Warning, null, MessageButtons.Ok);
            }
            return false;
        }
    }
}

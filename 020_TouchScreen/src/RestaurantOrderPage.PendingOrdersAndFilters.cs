/*
 * Part of the restaurant order page that turns pending order requests into table rows and orders,
 * and handles autosave, customer filtering, search and card-scan events. AddRequestRow builds a
 * three-button row per request, and every button carries the request in its Data so the click
 * handlers can read it back. TransferRequestToOrder loads a target order through
 * LoadOrderForLocation, copies fields from the request and adds its items. ToggleSoundAlert runs a
 * repeating timer for the request sound. TryAutoSave uses the device finalize lock and the
 * autosave timer. The small nested classes hold captured values for the predicates and callbacks
 * used elsewhere on the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw;
using Entity = Warehouse.TouchScreen.Entity;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.Business.TouchOperations;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
    #region pending orders

    private void AddRequestRow(ObjectsContainer<RestaurantOrderRequest, bool> requestContainer)
    {
        // NRows is the current row count, so the three buttons go into a new bottom row of
        // actionTable: icon button in column 0, summary in column 1 (the only one that expands),
        // cancel in column 2.
        uint fr = actionTable.NRows;
        RestaurantOrderRequest request = requestContainer.Value1;

        Button btnAccept = CreateIconButton(FormHelper.LoadImage("Restaurant_OrderRequestAccept"), Translator.GetString("Accept"));
        btnAccept.Data[StringDecoder.Decode(-56736012)] = request;
        // Value2 is the flag from LocationRequestFilter.WrapRequest, true only when the request's
        // location is in its locationIds set, so this button is disabled for other locations.
        btnAccept.Sensitive = requestContainer.Value2;
        // This icon button opens existing orders through OnOpenOrderClicked, while the summary
        // button below runs the transfer through OnAcceptRequestClicked.
        btnAccept.Clicked += OnOpenOrderClicked;
        btnAccept.ShowAll();
        actionTable.Attach(btnAccept, 0, 1, fr, fr + 1, AttachOptions.Fill, AttachOptions.Fill, 5, 1);

        Button btnCombine = new Button(BuildRequestSummary(request))
        {
            Data = { [StringDecoder.Decode(-56736012)] = request }
        };
        btnCombine.Clicked += OnAcceptRequestClicked;
        btnCombine.ShowAll();
        actionTable.Attach(btnCombine, 1, 2, fr, fr + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 5, 1);

        Button btnCancel = CreateIconButton(FormHelper.LoadImage("Restaurant_OrderRequestCancel"), Translator.GetString("Cancel"));
        btnCancel.Data[StringDecoder.Decode(-56736012)] = request;
        btnCancel.Clicked += OnAnnulClicked;
        btnCancel.ShowAll();
        actionTable.Attach(btnCancel, 2, 3, fr, fr + 1, AttachOptions.Fill, AttachOptions.Fill, 5, 1);
    }

    private Widget BuildRequestSummary(RestaurantOrderRequest request)
    {
        // Declared with two rows and one column; attaching at columns 1 and 2 below makes the Gtk
        // table grow to three columns.
        Table resultLayout = new Table(2, 1, false) { ColumnSpacing = 5 };

        //image
        Image imgRequestOut = FormHelper.LoadImage("Restaurant_Order_Request");
        // Column 0 holds the request icon over a bold caption, column 1 a separator spanning both
        // rows, and column 2 the text block.
        resultLayout.Attach(imgRequestOut, 0, 1, 0, 1, 0, AttachOptions.Expand, 0, 0);
        resultLayout.Attach(new Label { Markup = new PangoStyle { Text = Translator.GetString("New order request"), Size = PangoStyle.TextSize.Medium, Bold = true } }, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        VSeparator seperator = new VSeparator();
        resultLayout.Attach(seperator, 1, 2, 0, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        //Texts
        string strState = Number.IsZero(request.TotalPlusVAT) ? string.Empty : "<span foreground='green'>" + string.Format(Translator.GetString(StringDecoder.Decode(-56736052)), Currency.ToString(request.TotalPlusVAT, PriceType.Unknown, null));
        // Item requests list each detail through FormatRequestDetail; other requests list only the
        // detail notes. Both are joined with ", ", so a request with no details gives an empty
        // description.
        var details = string.Join(", ", request.IsItemsOrder ? request.Details.Select(DelegateCache.Instance.FormatRequestDetail) : request.Details.Select(DelegateCache.Instance.GetRequestDetailNote));

        Label name = new Label { Ellipsize = Pango.EllipsizeMode.End, Xalign = 0f, Markup = new PangoStyle { Text = String.Format(StringDecoder.Decode(-56735965), request.Location, request.PartnerName, strState), Bold = true, Size = PangoStyle.TextSize.Large } };

        WrapLabel description = new WrapLabel
        {
            HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left,
            Markup = new PangoStyle
            {
                Text = details,
                Size = PangoStyle.TextSize.Medium
            }
        };

        VBox vertivalLayout = new VBox();
        vertivalLayout.PackStart(name, true, true, 0);
        vertivalLayout.PackStart(description, true, true, 0);

        resultLayout.Attach(vertivalLayout, 2, 3, 0, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        resultLayout.ShowAll();

        return resultLayout;
    }

    private Button CreateIconButton(Image icon, string text)
    {
        // Stacks the icon above a bold medium label, with 4 pixels between them.
        Table resultLayout = new Table(2, 1, false) { RowSpacing = 4 };
        resultLayout.Attach(icon, 0, 1, 0, 1, 0, AttachOptions.Expand, 0, 0);
        resultLayout.Attach(new Label { Markup = new PangoStyle { Text = text, Size = PangoStyle.TextSize.Medium, Bold = true } }, 0, 1, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        var button = new Button(resultLayout);
        button.ShowAll();
        return button;
    }

    private void OnOpenOrderClicked(object sender, EventArgs e)
    {
        // Each click restarts the auto-logout countdown, so handling requests counts as activity.
        AutoLogoutTimer.Restart();
        if (!(sender is Button button))
            return;

        var request = (RestaurantOrderRequest)button.Data[StringDecoder.Decode(-56736012)];

        //check if request is for any opened customer orders
        var result = RestaurantOrder.Get(request.LocationId, request.PartnerId,
            TouchScreenConfiguration.AllowOperatorsManage ? null : (long?)BusinessDomain.LoggedInUser.Id);
        // With no matching open order the click does nothing.
        if (result.Count == 0)
            return;

        if (result.Count == 1)
        {
            LoadOrderForLocation(result[0], false);
            return;
        }

        // With two or more matches no order is chosen; the page switches to the locations view
        // with the request's location selected, so the user picks the order there.
        SetMode(FilterMode.Locations);
        OnLocationSelected(Location.Cache.GetById(request.LocationId));
    }

    private void OnAcceptRequestClicked(object sender, EventArgs e)
    {
        AutoLogoutTimer.Restart();
        if (!(sender is Button button))
            return;

        var request = (RestaurantOrderRequest)button.Data[StringDecoder.Decode(-56736012)];

        // The request is stored in linkedOrderRequest only when the transfer fully succeeded.
        if (!TransferRequestToOrder(request, false))
            return;

        linkedOrderRequest = request;
    }

    /// <summary>
    /// Returns false, leaving linkedOrderRequest untouched in the caller, when no target order can
    /// be chosen, LoadOrderForLocation fails or an item cannot be added.
    /// </summary>
    private bool TransferRequestToOrder(RestaurantOrderRequest request, bool forAccept)
    {
        //find selected customer order with requets partner
        RestaurantOrder orderWithSameCustomer;
        bool allowOperatorsManage = TouchScreenConfiguration.AllowOperatorsManage;
        long loggedInUserId = BusinessDomain.LoggedInUser.Id;
        if (TouchScreenConfig.Addin.MergeOrderRequestsToExistingOrders)
        {
            // A null operator id searches orders of all operators; this is the case only when
            // AllowOperatorsManage is on.
            long? opertaorId = allowOperatorsManage ? null : (long?)loggedInUserId;

            //check if there is some other request with same customer
            bool ignoreOperator = false;
            // Runs at most twice. Example: operators may manage, and three orders exist for this
            // customer and location. The first pass finds 3, so it narrows to the logged-in user
            // and repeats. The second pass then creates a new order for 0 matches, takes the order
            // for 1, or returns false for more than one, because the operator id now has a value.
            do
            {
                ignoreOperator = false;
                var orderRequestsWithSameCustomer = RestaurantOrder.Get(request.LocationId, request.PartnerId, opertaorId);
                // When nothing matches, a new unsaved order is built for the request's location
                // and partner, with the logged-in user as both owner and logged user.
                if (orderRequestsWithSameCustomer.Count == 0)
                {
                    //there is no other request with same customer
                    orderWithSameCustomer = new RestaurantOrder
                    {
                        LocationId = request.LocationId,
                        Location = request.Location,
                        Location2 = request.Location2,
                        PartnerId = request.PartnerId,
                        PartnerName = request.PartnerName,
                        PartnerName2 = request.PartnerName2,
                        UserId = loggedInUserId,
                        UserName = BusinessDomain.LoggedInUser.Name,
                        UserName2 = BusinessDomain.LoggedInUser.Name2,
                        LoggedUserId = loggedInUserId,
                        LoggedUserName = BusinessDomain.LoggedInUser.Name,
                        LoggedUserName2 = BusinessDomain.LoggedInUser.Name2
                    };
                }
                else if (orderRequestsWithSameCustomer.Count == 1)
                {
                    //there is another request with same customer
                    orderWithSameCustomer = orderRequestsWithSameCustomer[0];
                }
                else
                {
                    // Several orders of one operator are ambiguous, so the transfer gives up
                    // instead of guessing.
                    if (opertaorId.HasValue)
                    {
                        //there are more request in same location from that operator
                        return false;
                    }

                    //there are more request in same location from other operators
                    orderWithSameCustomer = null;
                    //use currently logged in operator
                    opertaorId = loggedInUserId;
                    ignoreOperator = true;
                }
            } while (ignoreOperator);
        }
        else
        {
            // Without merging, every request starts a fresh order in the same shape as the
            // no-match case above.
            orderWithSameCustomer = new RestaurantOrder
            {
                LocationId = request.LocationId,
                Location = request.Location,
                Location2 = request.Location2,
                PartnerId = request.PartnerId,
                PartnerName = request.PartnerName,
                PartnerName2 = request.PartnerName2,
                UserId = loggedInUserId,
                UserName = BusinessDomain.LoggedInUser.Name,
                UserName2 = BusinessDomain.LoggedInUser.Name2,
                LoggedUserId = loggedInUserId,
                LoggedUserName = BusinessDomain.LoggedInUser.Name,
                LoggedUserName2 = BusinessDomain.LoggedInUser.Name2
            };
        }

        if (orderWithSameCustomer == null)
            return false;

        //there is a customer order in that location.
        orderWithSameCustomer.Note = request.Note;
        orderWithSameCustomer.SetPropertyValue(StringDecoder.Decode(-56720189), request.GetIntPropertyValue(StringDecoder.Decode(-56720189)));
        orderWithSameCustomer.SetPropertyValue(StringDecoder.Decode(-56735952), request.GetStringPropertyValue(StringDecoder.Decode(-56735952)), true);
        orderWithSameCustomer.SetPropertyValue(StringDecoder.Decode(-56735992), request.GetStringPropertyValue(StringDecoder.Decode(-56735992)), true);
        if (!LoadOrderForLocation(orderWithSameCustomer, forAccept))
            return false;

        //add items from request to the customer order
        foreach (RestaurantOrderRequestDetail detail in request.Details)
        {
            // Details with a negative ItemId, or whose item is not in the item cache, are skipped
            // without error.
            if (detail.ItemId >= 0)
            {
                Item item = Item.Cache.GetById(detail.ItemId);
                if (item != null)
                {
                    // The detail's quantity is added first, and then its original price, discount
                    // and note are copied over the new order line.
                    RestaurantOrderDetail orderDetail = AddItemToOrder(item, detail.Quantity, true, forAccept, null, false);
                    if (orderDetail == null)
                        return false;

                    orderDetail.OriginalPriceOut = detail.OriginalPriceOut;
                    orderDetail.SetDiscount(detail.Discount);
                    orderDetail.Note = detail.Note;
                }
            }
        }

        return true;
    }

    private void OnAnnulClicked(object sender, EventArgs e)
    {
        AutoLogoutTimer.Restart();
        if (!(sender is Button button))
            return;
        ((RestaurantOrderRequest)button.Data[StringDecoder.Decode(-56736012)]).Annul();
        // After the annul, the request list is rebuilt so the cancelled request drops out.
        RefreshOrderRequests(true, true);
    }

    private void ToggleSoundAlert(bool setVisible)
    {
        // When the sound option is off, the timer is neither created nor disposed.
        if (!TouchScreenConfig.Addin.PlaySoundOnOrderRequest)
            return;

        if (setVisible)
        {
            if (idleTimer == null)
            {
                // First tick after 500 ms, then every 5 seconds; the null check keeps a second
                // call from starting a second timer.
                idleTimer = new System.Threading.Timer(PlayRequestSound, null, 500, 5000);
            }
        }
        else
        {
            if (idleTimer != null)
            {
                // Disposing and clearing the field lets a later call with true create a new timer.
                idleTimer.Dispose();
                idleTimer = null;
            }
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread from System.Threading.Timer, not on the Gtk main loop.
    /// </summary>
    private static void PlayRequestSound(object state)
    {
        // WaitOne(0) tests the signal without blocking; when it is not available, this tick is
        // dropped instead of waiting.
        if (!soundSignal.WaitOne(0))
            return;

        // The sound is started fire-and-forget so the timer callback returns at once.
        DataHelper.FireAndForget(DelegateCache.Instance.PlayNotificationSound);
    }

    #endregion

    private void FlushScanBuffer()
    {
        // Only codes longer than two characters are processed: "12" is discarded, "123" is sent to
        // ProcessScannedCode. The buffer is cleared in both cases.
        if (scanBuffer.Length > 2)
            ProcessScannedCode(scanBuffer.ToString());
        scanBuffer.Clear();
    }

    private void OnOrderSelected(object sender, RestaurantOrderEventArgs args)
    {
        LoadOrderForLocation(args.Order(), false);
    }

    private void OnActivateItemsFilter(object sender, EventArgs args)
    {
        itemsFilterToggle.Active = true;
    }

    /// <summary>
    /// Every path returns false. Exceptions are caught and discarded, and the outer finally
    /// restarts the autosave timer after each attempt, including the early returns.
    /// </summary>
    private bool TryAutoSave()
    {
        try
        {
            // Nothing is saved while the logged-in user is not saved, or after the page is
            // disposed.
            if (!BusinessDomain.LoggedInUser.IsSaved || disposed)
                return false;

            // The timer is stopped during the save so another tick cannot start while this one
            // runs.
            autoSaveTimer?.Stop();
            // If another operation holds the finalize lock, this round is skipped instead of
            // waiting for it.
            if (!BusinessDomain.DeviceManager.FinalizeOperationLock.WaitOne(0))
                return false;
            try
            {
                // The locations stage saves location changes; the order stage pushes the current
                // order to the item pages. Other stages only refresh the buttons and request list
                // below.
                if (editMode == OrderStage.Locations)
                    SaveLocationChanges();
                else if (editMode == OrderStage.Order)
                    itemsBook.SetOrderOnPages(currentOrder2, IsOrderReadOnly());

                UpdateSelectionButton();
                RefreshOrderRequests(false, false);
                lastRefreshTime = DateTime.Now;
            }
            finally
            {
                // The inner finally releases the lock even when saving throws, before the outer
                // catch discards the exception.
                BusinessDomain.DeviceManager.FinalizeOperationLock.Release();
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            autoSaveTimer?.Start();
        }

        return false;
    }

    private void OnCustomerFilterActivated(object sender, EventArgs args)
    {
        // While the auto filter is still debouncing, Enter is ignored.
        if (customersList.AutoFilterDebouncing)
            return;

        // With at least one match, Enter activates the list row; with an empty list it is passed
        // to the number pad as its Enter.
        if (customersList.Model.Count > 0)
        {
            customersList.ActivateRow();
            return;
        }

        numberPad.ClickEnter();
    }

    private void OnClearCustomerFilter(object sender, EventArgs args)
    {
        customersList.SetAutoFilter(string.Empty, false);
    }

    private void OnCustomerFilterRejected(object sender, EventArgs args)
    {
        if (TryOpenFilteredCustomer())
            return;

        // Shown only when TryOpenFilteredCustomer fails; the filter text is then cleared.
        MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56735898)), ErrorSeverity.Warning, null, MessageButtons.OK);
        txtCustomersFilter.Text = string.Empty;
    }

    private void OnPasteCustomerFilter(object sender, EventArgs args)
    {
        // Reads the CLIPBOARD selection, not PRIMARY; WaitForText blocks until the clipboard owner
        // answers.
        Gtk.Clipboard cb = Clipboard.Get(Gdk.Atom.Intern("CLIPBOARD", false));
        txtCustomersFilter.Text = cb.WaitForText();
    }

    private void SelectPartnerForOrder(Partner partner)
    {
        // Only when the chosen partner is already the order's partner are users counted. Example:
        // five users, one of them the order's user, gives 4 others, so it goes ahead; with 2 or
        // fewer others the warning is shown and nothing changes.
        if (partner.Id == currentOrder2.PartnerId)
        {
            int numberOfUsers = User.GetAll().Count(IsNotCurrentUser);
            if (numberOfUsers <= 2)
            {
                MessageError.ShowDialog(Translator.GetString("Number of allowed users exceeded!"), ErrorSeverity.Warning, null, MessageButtons.OK);
                return;
            }
        }

        PrepareOperation();
        ApplyOrderChanges(new OrderRow(partner), false);
    }

    private bool IsNotCurrentUser(User user)
    {
        return user.Id != currentOrder2.UserId;
    }

    private void ChangeCustomer(Partner partner)
    {
        PartnerChangeContext context = new PartnerChangeContext
        {
            Page = this,
            NewPartner = partner,
            OldPartner = selectedCustomer.GetPartner()
        };

        // Picking the partner that is already selected only shows a warning.
        if (context.NewPartner.Id == context.OldPartner.Id)
        {
            MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56735765)), ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }

        // A new, unsaved order takes the partner at once; saved orders go through
        // CheckForSavedModification with ApplyPartnerChange as the callback.
        if (currentOrder2.State == OperationState.New)
        {
            PrepareOperation();
            ApplyOrderChanges(new OrderRow(context.NewPartner), true);
            return;
        }

        // A true result from CheckForSavedModification shows the warning below.
        if (currentOrder2.CheckForSavedModification(context.ApplyPartnerChange, true))
        {
            MessageError.ShowDialog(Translator.GetString("You cannot create an invoice document with partner with already saved Order!"), ErrorSeverity.Warning, null, MessageButtons.OK);
        }
    }

    private void PickCustomer()
    {
        // The flag blocks re-entry while SelectPartner runs, and the finally clears it even if
        // selection throws.
        if (isSelectingPartner)
            return;

        try
        {
            isSelectingPartner = true;
            SelectPartner(AssignCustomer);
        }
        finally
        {
            isSelectingPartner = false;
        }
    }

    private void AssignCustomer(Partner partner)
    {
        TrySelectCustomer(new OrderRow(partner), true, true, true);
        // The customerTabs reference is cleared after each assignment.
        customerTabs = null;
    }

    private bool IsEntityUnassigned(Entity entity)
    {
        // True when no customer row has this entity's id as its partner id; an empty customer
        // model gives true.
        return GetCustomersModel().All(row => row.GetPartner().Id != entity.EntityId);
    }

    private bool IsPartnerUnused(Partner partner)
    {
        OtherPartnerFilter filter = new OtherPartnerFilter { Partner = partner };
        // All over an empty customerModel is true, so every partner counts as unused then.
        return customerModel.All(filter.IsOtherPartner);
    }

    private string GetSelectedItemTitle()
    {
        // If the selected item is not in the cache, ?.Name gives null and string.Format inserts an
        // empty string.
        return string.Format(Translator.GetString(StringDecoder.Decode(-56735797)), Item.Cache.GetById(selectedDetail.ItemId)?.Name);
    }

    private void OnExpose(object sender, ExposeEventArgs args)
    {
        ClampPanedPosition();
    }

    private void OnFlagTwoToggled(CustomDrawToggleButton button)
    {
        // Turning this toggle off sets EditMode.None instead of keeping Layout.
        ChangeMode(modeToggle2.Active ? EditMode.Layout : EditMode.None);
    }

    private void OnFlagFourToggled(CustomDrawToggleButton button)
    {
        // Turning the cells toggle off likewise returns to EditMode.None.
        ChangeMode(cellToggle.Active ? EditMode.Cells : EditMode.None);
    }

    private void OnClearSearchBuffer(object sender, EventArgs args)
    {
        inputBuffer.Clear();
        // Clearing the buffer also re-runs the filter, so the full list comes back.
        RequestFilterRefresh();
    }

    private void OnSubmitSearch(object sender, EventArgs args)
    {
        if (!TryActivateFocusedItem())
            MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56743526)), ErrorSeverity.Warning, null, MessageButtons.OK);

        // The filter is cleared whether or not an item was activated.
        ClearFilter();
    }

    private void OnDetailsRealized(object sender, EventArgs args)
    {
        // GdkWindow exists only once the list is realized, so the input context's client window is
        // set here and not at construction.
        if (inputContext != null)
            inputContext.ClientWindow = orderList.GdkWindow;
    }

    private bool FocusItemsFilter()
    {
        txtItemsFilter.GrabFocus();
        int length = txtItemsFilter.Text.Length;
        // Selecting an empty region at the text length puts the caret at the end without selecting
        // the text; the false result ends a GLib idle or timeout source after one run.
        txtItemsFilter.SelectRegion(length, length);
        return false;
    }

    private bool ScrollItemsToTop()
    {
        // Scrolls only when the customer list has a model with at least one row.
        if (customerList?.Model != null && customerList.Model.Count > 0)
            customerList.ScrollToV(0);

        return false;
    }

    private void OnItemsFilterChanged(object sender, EventArgs args)
    {
        // Each change only signals the debouncer, so the filter is not re-run on every keystroke.
        filterDebouncer.Signal();
    }

    private bool ScheduleScopeRefresh()
    {
        // Checks every 200 ms through SafeRepeat; RefreshScope returns true only while the
        // location layout is still missing.
        ComponentHelper.SafeRepeat(RefreshScope, 200);
        return false;
    }

    private bool RefreshScope()
    {
        // Outside the locations stage, or after disposal, it returns false and does nothing.
        if (editMode != OrderStage.Locations || disposed)
            return false;

        if (GetCurrentLocationLayout() == null)
            return true;

        // Customers and Items modes are kept; any other mode falls back to Locations.
        FilterMode mode = currentMode == FilterMode.Customers || currentMode == FilterMode.Items ? currentMode : FilterMode.Locations;
        SetMode(mode);
        RewireSizeButtons();
        RefreshBackButton();
        return false;
    }

    private int GetPreferredWidth(Widget widget)
    {
        return measuredRowHeight;
    }

    private double GetDetailTotal(RestaurantOrderDetail detail)
    {
        // When the order's discount is based on price plus VAT, the VAT-inclusive original total
        // is used, so discounts apply to the same base.
        return currentOrder2.BaseDiscountOnPricePlusVAT ? detail.OriginalTotalPlusVAT : detail.OriginalTotal;
    }

    private bool IsDetailVisible(RestaurantOrderDetail detail)
    {
        // A detail is visible only when CheckComboSets returns false for it.
        return !CheckComboSets(detail, false);
    }

    private bool ValidateWithCustomizer(ITouchOperationScreenCustomizer customizer)
    {
        return customizer.ValidateOperation(currentOrder2);
    }

    private sealed class DeleteContext
    {
        public long parentEntityId;

        internal bool MatchesParent(Entity entity)
        {
            long? parentId = entity.ParentEntityId;
            // A null ParentEntityId never equals parentEntityId, so root entities never match; two
            // entity types are always excluded.
            return parentId == parentEntityId && entity.Type != StringDecoder.Decode(-56720123) && entity.Type != StringDecoder.Decode(-56703260);
        }
    }

    private sealed class LocationRequestFilter
    {
        public IManageableListModel<RestaurantOrderRequest> requestModel;
        public HashSet<long> locationIds;

        internal IEnumerable<RestaurantOrderRequest> FilterByLocations(ObjectsContainer<long, int> location)
        {
            LocationMatchContext match = new LocationMatchContext { Location = location };
            // Keeps only the requests that LocationMatchContext matches to the given location
            // container.
            return requestModel.Where(match.MatchesLocation);
        }

        internal ObjectsContainer<RestaurantOrderRequest, bool> WrapRequest(RestaurantOrderRequest request)
        {
            // The flag set here becomes the Accept button's Sensitive value in AddRequestRow.
            return new ObjectsContainer<RestaurantOrderRequest, bool>(request, locationIds.Contains(request.LocationId));
        }
    }

    private sealed class ItemDetailFilter
    {
        public Item item;

        internal bool MatchesItem(RestaurantOrderDetail detail)
        {
            return detail.ItemId == item.Id;
        }
    }

    private sealed class ItemEntityFilter
    {
        public Item item;

        internal bool MatchesItemEntity(Entity entity)
        {
            // Matches only entities of one type whose EntityId equals the item's id.
            return entity.Type == StringDecoder.Decode(-56720107) && entity.EntityId == item.Id;
        }
    }

    private sealed class DetailHolder
    {
        /// <summary>
        /// Holds the detail by reference, so ComboDetailMatcher reads whatever detail is stored
        /// here at the moment it runs.
        /// </summary>
        public RestaurantOrderDetail detail;
    }

    private sealed class ButtonCapture
    {
        public CustomDrawToggleButton toggle;

        internal bool ContainsButton(ObjectsContainer<ItemsTag, List<Item>, List<CustomDrawToggleButton>> group)
        {
            // Value3 is the group's list of toggle buttons; matching uses the list's Contains.
            return group.Value3.Contains(toggle);
        }
    }

    private sealed class ItemIdMatcher
    {
        public long itemId;

        internal bool MatchesItemId(Item item)
        {
            return item.Id == itemId;
        }
    }

    private sealed class ComboDetailMatcher
    {
        public ItemsTag itemsTag;
        public DetailHolder parentHolder;

        internal bool MatchesCombo(RestaurantOrderDetail detail)
        {
            // Matches details of the parent's combo whose combo set id equals the tag id.
            return detail.ComboId == parentHolder.detail.ComboId && detail.ComboSetId == itemsTag.Id;
        }
    }

    private sealed class GridHeightPromptClosure
    {
        public RestaurantOrderPage owner;
        public CustomDrawGridLayout<TouchScreenEntityButton, Entity> gridLayout;

        internal void UpdateGridHeightLabel()
        {
            // Writes the current grid height with the invariant culture, so the label has no
            // culture-specific digits or separators.
            owner.gridHeightButton.SetChildLabelText(gridLayout.Height.ToString(CultureInfo.InvariantCulture));
        }
    }

    private sealed class ComboSetMatcher
    {
        public RestaurantOrderDetail detail;
        public Func<RestaurantOrderDetail, bool> predicate;

        internal bool MatchesComboSet(RestaurantOrderDetail other)
        {
            // Matches lines of the same combo that belong to a set (ComboSetId above zero) and
            // have a non-zero quantity.
            return other.ComboId == detail.ComboId && other.ComboSetId > 0 && !Number.IsZero(other.Quantity);
        }
    }

    private sealed class EntityIdMatcher
    {
        public long entityId;

        internal bool MatchesEntityId(Entity entity)
        {
            // Both the entity type and EntityId must match.
            return entity.Type == StringDecoder.Decode(-56720076) && entity.EntityId == entityId;
        }
    }

    private sealed class SaleContext
    {
        public Sale sale;

        internal void CommitTransfers()
        {
            // Commits warehouse transfers for all of the sale's details, with the flag set to
            // true.
            Entity.CommitWarehouseTransfers<SaleDetail>(sale, sale.Details, true);
        }

        internal void ApplyPriceRules2()
        {
            // Applies price rules that run after an operation is saved, with no second argument.
            PriceRule.ApplyAfterOperationSaved(sale, null);
        }
    }

    private sealed partial class CardScanHandler
    {
        public RestaurantOrderPage Page;
        public Partner Partner;

        internal void HandleCardScan()
        {
            // Null when no customer is selected, which the Yes branch below treats like a blank
            // name.
            string currentName = Page.selectedCustomer?.GetPartner().Name;
            TouchScreenConfig config = TouchScreenConfig.Addin;
            // NotSaved asks each time: No switches to the scanned customer, Yes moves the current
            // order to that customer, and any other response changes nothing.
            if (config.AskTransferCustomerOnCardScanned == AskDialogState.NotSaved)
            {
                using (ConfirmMessage dialog = new ConfirmMessage(Translator.GetString(StringDecoder.Decode(-56743357)), Partner.Name, currentName))
                {
                    ResponseType response = dialog.Run();
                    if (response == ResponseType.No)
                    {
                        Page.TrySelectCustomer(new OrderRow(Partner), true, true, true);
                    }
                    else if (response == ResponseType.Yes)
                    {
                        Page.PrepareOperation();
                        Page.ApplyOrderChanges(new OrderRow(Partner), true);
                    }

                    // With RememberChoice set, only Yes is stored as Yes; every other response, a
                    // closed dialog included, is stored as No.
                    if (dialog.RememberChoice)
                        config.AskTransferCustomerOnCardScanned = response == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No;
                }
            }
            else if (config.AskTransferCustomerOnCardScanned == AskDialogState.Yes)
            {
                // With no named current customer there is no order to move, so the scanned
                // customer is simply selected.
                if (!string.IsNullOrWhiteSpace(currentName))
                {
                    Page.PrepareOperation();
                    Page.ApplyOrderChanges(new OrderRow(Partner), true);
                }
                else
                {
                    Page.TrySelectCustomer(new OrderRow(Partner), true, true, true);
                }
            }
            else if (config.AskTransferCustomerOnCardScanned == AskDialogState.No)
            {
                Page.TrySelectCustomer(new OrderRow(Partner), true, true, true);
            }

            // Focus returns to the customer list in every branch, including when the dialog
            // changed nothing.
            Page.customersList.GrabFocus();
        }
    }
}

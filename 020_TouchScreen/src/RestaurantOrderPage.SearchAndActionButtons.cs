/*
 * Builds the restaurant order page's customer search controls and two pages of touch buttons, and
 * handles what those controls trigger. BuildSearchControls sets up the filter entry, an on-screen
 * number pad and a customer ListView whose columns depend on TouchScreenConfig. BuildActionButtons
 * adds buttons to pageBook that route to the handlers below. Most handlers first call
 * TryCommitKeypadInput, and a pending key input then takes the place of the button's own action.
 * The handlers share page state (currentState, selectedCustomer, currentOrder, customerTabs,
 * onEntryChosen) and move the page with ApplyState and SwitchView.
 */
using System;
using System.Globalization;
using System.Linq;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
    /// <summary>
    /// Wires the filter entry, number pad, customer list and its columns. The last step sets
    /// categoriesButton.Visible, and that button is created in BuildActionButtons, so the field
    /// must already hold a button when this runs.
    /// </summary>
    private void BuildSearchControls()
    {
        ColumnController cv;

        TouchScreenConfig config;

        config = TouchScreenConfig.Addin;

        // The font description is copied so the new family and size apply only to this entry.
        // Pango sizes are in units of 1/1024 point, so 20 * 1024 = 20480 gives 20 points.
        Pango.FontDescription font = this.txtCustomersFilter.PangoContext.FontDescription.Copy();

        font.Family = DataHelper.DefaultDocumentsFont;

        font.Size = (int)(20 * Pango.Scale.PangoScale);

        this.txtCustomersFilter.ModifyFont(font);

        // Changed has two handlers, and ClearKeypadValue is marked ConnectBefore. Every edit of
        // the entry, typed or pasted, resets the pad's value before SyncListFromFilter pushes the
        // text into the list filter.
        this.txtCustomersFilter.Changed += this.ClearKeypadValue;

        this.txtCustomersFilter.Changed += this.SyncListFromFilter;

        this.txtCustomersFilter.Activated += this.OnCustomerFilterActivated;

        this.btnCustomersFilterKeypad.Active = config.ShowKeypadInCustomersSearch;

        this.btnCustomersFilterKeypad.Toggled += this.OnKeypadToggled;

        this.btnCustomersFilterClear.Clicked += this.OnClearCustomerFilter;

        // The pad is bound to txtCustomersFilter, and each ValueChanged overwrites the whole entry
        // text with the pad's string. Enter on the pad is routed to OnCustomerFilterRejected, not
        // to the entry's Activated handler.
        this.numberPad = new ChooseNumberPanel(null, this.txtCustomersFilter, true, true, false, true);

        this.numberPad.ValueChanged += (s, a) =>
        {
            this.txtCustomersFilter.Text = this.numberPad.GetString();
        };

        this.numberPad.EnterClicked += this.OnCustomerFilterRejected;

        this.numberPad.Show();

        this.vboCustomersSearchKeypad.PackStart(this.numberPad, false, true, 0);

        Label clearLabel;

        clearLabel = new Label()
        {
            Markup = new PangoStyle()
            {
                Bold = true,
                Size = PangoStyle.TextSize.Larger,
                Text = Translator.GetString("Clear"),
            },
        };

        // Padding of 8 above and below and 5 at the sides enlarges the touch target around the
        // label.
        Alignment clearAlignment = new Alignment(0.5f, 0.5f, 1, 1) { TopPadding = 8, BottomPadding = 8, LeftPadding = 5, RightPadding = 5 };

        clearAlignment.Add(clearLabel);

        Button btnCustomersFilterClearSearch;

        btnCustomersFilterClearSearch = new Button();

        btnCustomersFilterClearSearch.Add(clearAlignment);

        // The button's label says "Clear", but its Clicked handler is OnPasteCustomerFilter.
        btnCustomersFilterClearSearch.Clicked += this.OnPasteCustomerFilter;

        btnCustomersFilterClearSearch.ShowAll();

        this.vboCustomersSearchKeypad.PackStart(btnCustomersFilterClearSearch, false, true, 0);

        this.searchToggle.Toggled += this.OnSearchToggled;

        ScrolledWindow scrolledWindow;

        this.customersList = new ListView { Name = "ChooseElementList" };

        // The theme callback runs when the list creates its style and gives its cells a corner
        // radius of 10.
        this.customersList.OnThemeCreated = s =>
        {
            s.CornerRadius = 10;
        };

        this.customersList.Show();

        scrolledWindow = new ScrolledWindow()
        {
            HscrollbarPolicy = PolicyType.Automatic,
            VscrollbarPolicy = PolicyType.Automatic,
        };

        scrolledWindow.Add(this.customersList);

        scrolledWindow.Show();

        this.algCustomersView.Add(scrolledWindow);

        cv = new ColumnController();

        // This column shows Partner.Name, is named with Partner.Code and starts ascending. It is
        // stored in sortColumn.
        this.sortColumn = new Column(
            Translator.GetString("Customer's Name"),
            nameof(Partner.Name),
            0.2,
            nameof(Partner.Code))
        {
            MinWidth = 70,
            SortDirection = SortDirection.Asc,
        };

        cv.Add(this.sortColumn);

        // When ShowCustomerAddressAndPhone is off, the Address column shows plain Partner.Address
        // text. When it is on, a PartnerCell renders the column.
        if (!config.ShowCustomerAddressAndPhone)
        {
            this.nameColumn = new Column(
                Translator.GetString("Address"),
                nameof(Partner.Address),
                0.4)
            {
                MinWidth = 120,
            };
        }
        else
        {
            this.nameColumn = new Column(
                Translator.GetString("Address"),
                new PartnerCell(),
                0.4)
            {
                MinWidth = 120,
            };
        }

        cv.Add(this.nameColumn);

        // The Price column shows PriceGroup centred as a number. It is always built but only added
        // to the controller when AskForNumberOfPeople is set, so otherwise statusColumn exists yet
        // is never shown.
        this.statusColumn = new Column(
            Translator.GetString("Price"),
            new CellTextNumber(nameof(Partner.PriceGroup)) { Alignment = Pango.Alignment.Center },
            0.2,
            nameof(Partner.PriceGroup))
        {
            MinWidth = 70,
        };

        if (config.AskForNumberOfPeople)
            cv.Add(this.statusColumn);

        // Under the "Comment" header this column binds Partner.Telephone.
        this.operatorColumn = new Column(
            Translator.GetString("Comment"),
            nameof(Partner.Telephone),
            0.4)
        {
            MinWidth = 120,
        };

        cv.Add(this.operatorColumn);

        this.orderColumn = new Column(
            Translator.GetString("Code"),
            nameof(Partner.Code),
            0.2,
            nameof(Partner.Code))
        {
            MinWidth = 70,
            SortDirection = SortDirection.Asc,
        };

        cv.Add(this.orderColumn);

        // Balance is bound by the string "Balance" and not by nameof, so it is read from whatever
        // row type the model holds and formatted as currency with RetailPrice.
        this.totalColumn = new Column(
            Translator.GetString("Balance"),
            new CellTextCurrency("Balance", PriceType.RetailPrice),
            0.2,
            "Balance")
        {
            MinWidth = 120,
        };

        cv.Add(this.totalColumn);

        this.customersList.ColumnController = cv;

        // Any selection change restarts the auto-logout timer and focuses the selected row. In
        // Search mode a selection only moves focus. Otherwise the row becomes an OrderRow (a
        // Partner row is wrapped) and is passed to TrySelectCustomer as a tentative choice, with
        // the first and last flags false.
        this.customersList.Selection.Changed += (s, a) =>
        {
            AutoLogoutTimer.Restart();

            if (this.customersList.Selection.Count <= 0)
                return;

            var idx = this.customersList.Selection[0];
            this.customersList.FocusRow(idx, true);

            if (this.currentState == PageMode.Search)
                return;

            var c = this.customersList.Model[idx] as OrderRow ?? new OrderRow(this.customersList.Model[idx] as Partner);

            this.TrySelectCustomer(c, false, true, false);
        };

        // Single-row selection with no cell focus keeps Selection[0] above the only selected row.
        this.customersList.AllowSelect = true;
        this.customersList.AllowMultipleSelect = false;
        this.customersList.CellsFucusable = false;
        this.customersList.RulesHint = true;
        this.customersList.SortColumnsHint = true;

        this.customersList.RowActivated += this.OnRowActivated;
        this.customersList.KeyPressEvent += this.OnKeyPressed;

        // The filter flows both ways: the entry feeds the list through SyncListFromFilter, and
        // list-side filter edits flow back through SyncFilterFromList. After a filter or sort is
        // applied the first customer is selected again.
        this.customersList.AutoFilterChanged += this.SyncFilterFromList;
        this.customersList.AutoFilterApplied += (s, a) => this.SelectFirstCustomer();
        this.customersList.SortApplied += (s, a) => this.SelectFirstCustomer();
        // Row and header heights share one provider, and cells and headers share OnCellStyleQuery,
        // which can use cellStyle (larger, bold).
        this.customersList.RowHeightProvider = this.GetNameColumnWidth;
        this.customersList.HeaderHeightProvider = this.GetNameColumnWidth;
        this.customersList.CellStyleProvider = this.OnCellStyleQuery;
        this.customersList.HeaderStyleProvider = this.OnCellStyleQuery;
        this.cellStyle = new PangoStyle() { Size = PangoStyle.TextSize.Larger, Bold = true };

        this.categoriesButton.Visible = BusinessDomain.RestrictionTree.HasAccess("RestaurantPricesSearch");
    }

    /// <summary>
    /// Fills two pages of pageBook. The first holds actions on the selected customer and its bill,
    /// the second manages the customers shown on the touch screen. Visibility of several buttons
    /// comes from TouchScreenConfiguration flags or restriction checks, read once at build time.
    /// </summary>
    private void BuildActionButtons()
    {
        CustomDrawBookPage page;

        page = this.pageBook.AddPage(
            new CustomDrawBookPage(this.pageBook, Translator.GetString("Copy Order"), null)
            {
                Options =
                {
                    IsHorizontal = true,
                    Spacing = 15,
                },
            }, false, null);

        this.newButton = new BoldButton(page, Translator.GetString("New Partner", "Copy Order"), "Copy Order")
        {
            Theme = this.buttonTheme,
        }.OnPressed(this.OnNewPartnerPressed);

        // The button labelled Print Bill runs OnSelectPartnerPressed, which tries a bill split
        // through TryTransferOrder before falling back to partner selection.
        this.editButton = new BoldButton(page, Translator.GetString("Print Bill", "Copy Order"), FormHelper.LoadLocalImage("icon_printer").Pixbuf, -1)
        {
            Theme = this.buttonTheme,
            Visible = TouchScreenConfiguration.AllowSplitBill,
        }.OnPressed(this.OnSelectPartnerPressed);

        this.mergeButton = new BoldButton(page, Translator.GetString("Merge Bills", "Copy Order"), FormHelper.LoadLocalImage("TouchScreenOrderMergeBill").Pixbuf, -1)
        {
            Theme = this.buttonTheme,
            Visible = TouchScreenConfiguration.AllowMergeBills,
        }.OnPressed(this.OnMergeBillsPressed);

        // Transfer runs PrepareOperation, so currentOrder belongs to the selected customer, before
        // the Locations view opens in Select mode.
        this.removeButton = new BoldButton(page, Translator.GetString("Transfer Customer", "Copy Order"), "TouchScreenOrderRestaurantEditCostumer")
        {
            Theme = this.buttonTheme,
            Visible = TouchScreenConfiguration.AllowTransferCustomer,
        }.OnPressed(_ =>
        {
            if (this.TryCommitKeypadInput()) return;
            this.ApplyState(PageMode.Select);
            this.PrepareOperation();
            this.SwitchView(OrderStage.Locations);
        });

        this.reassignButton = new BoldButton(page, Translator.GetString("Change Customer", "Copy Order"), "TouchScreenOrderRestaurantChangeCustomer")
        {
            Theme = this.buttonTheme,
            Visible = TouchScreenConfiguration.AllowChangeCustomer,
        }.OnPressed(this.OnChangeCustomerPressed);

        // Shown only when the number of people is asked, matching the Price column rule in
        // BuildSearchControls.
        this.locationButton = new BoldButton(page, Translator.GetString("People"), StringDecoder.Decode(-56713083))
        {
            Theme = this.buttonTheme,
            Visible = TouchScreenConfig.Addin.AskForNumberOfPeople,
        }.OnPressed(this.OnNumberOfPeoplePressed);

        this.promptMessage = new RoundedMessage(page)
        {
            Type = RoundedMessage.MessageType.Warning,
            Theme = this.messageTheme,
            Packing =
            {
                ExpandWidth = true,
            },
        };

        // The Ok buttons on both pages (selectFirstButton and cancelButton) run OnOpenRowPressed,
        // opening the focused row.
        this.selectFirstButton = new BoldButton(page, Translator.GetString("Ok"), string.Empty)
        {
            Theme = this.buttonTheme,
        }.OnPressed(this.OnOpenRowPressed);

        var pageFilter = this.pageBook.AddPage(
            new CustomDrawBookPage(this.pageBook, Translator.GetString("Filter Restaurant"), null)
            {
                Options =
                {
                    IsHorizontal = true,
                    Spacing = 15,
                },
            }, false, null);

        this.categoriesButton = new BoldButton(pageFilter, Translator.GetString("Categories"), "filter")
        {
            Theme = this.buttonTheme,
            Visible = BusinessDomain.RestrictionTree.HasAccess("RestaurantPricesSearch"),
        }.OnPressed(this.OnChooseEditPartnersPressed);

        this.confirmButton = new BoldButton(pageFilter, Translator.GetString("Delete Filter"), "delete")
        {
            Theme = this.buttonTheme,
        }.OnPressed(this.OnRemoveRowPressed);

        // The toggle switches the page between Bypass and Normal modes through OnModeToggled.
        this.bypassToggle = new MarkupToggleButton(pageFilter, Translator.GetString("New Partner"), "TouchScreenOrderRestaurantEditCostumer")
        {
            Theme = this.buttonTheme,
        }.OnToggled(this.OnModeToggled);

        // The move panel's Up and Down events reorder the focused customer through MoveCustomerUp
        // and MoveCustomerDown.
        this.movePanel = new CustomDrawPanelMove(pageFilter, true, false) { Theme = this.buttonTheme };

        this.movePanel.Up += this.MoveCustomerUp;
        this.movePanel.Down += this.MoveCustomerDown;

        this.lockedMessage = new RoundedMessage(pageFilter)
        {
            Type = RoundedMessage.MessageType.Warning,
            Theme = this.messageTheme,
            Packing =
            {
                ExpandWidth = true,
            },
        };

        this.cancelButton = new BoldButton(pageFilter, Translator.GetString("Ok"), string.Empty)
        {
            Theme = this.buttonTheme,
        }.OnPressed(this.OnOpenRowPressed);
    }

    /// <summary>
    /// ConnectBefore makes this run before the entry's default Changed handling, so the pad's value
    /// is cleared before the text change is processed further.
    /// </summary>
    [GLib.ConnectBefore]
    private void ClearKeypadValue(object sender, System.EventArgs e)
        => this.numberPad.SetValue(null);

    /// <summary>
    /// Saves the choice into the add-in config, so later builds start the keypad in the same state,
    /// then shows or hides the keypad area and tells the pad.
    /// </summary>
    private void OnKeypadToggled(object sender, System.EventArgs e)
    {
        TouchScreenConfig.Addin.ShowKeypadInCustomersSearch = this.btnCustomersFilterKeypad.Active;

        this.algCustomersSearchKeypad.Visible = this.btnCustomersFilterKeypad.Active;

        this.numberPad.VisibilityChanged(this.btnCustomersFilterKeypad.Active);
    }

    /// <summary>
    /// Enter first tries to flush pending key input. If that flush happens the event is left
    /// unhandled and passes on. Otherwise RetVal = true consumes Enter, so the list's default Enter
    /// handling does not run.
    /// </summary>
    private void OnKeyPressed(object sender, Gtk.KeyPressEventArgs e)
    {
        var key = e.Event.Key;

        if (key == Gdk.Key.Return || key == Gdk.Key.KP_Enter)
        {
            if (this.TryCommitKeypadInput())
                return;

            e.RetVal = true;
        }
    }

    /// <summary>
    /// Turning search on moves to Select mode and the Customers view. Turning it off is ignored
    /// while isChangingView is set. Otherwise, in Filter mode, it drops customerTabs and reloads
    /// the order customer list, then always returns focus to the list.
    /// </summary>
    private void OnSearchToggled(object sender, System.EventArgs e)
    {
        if (this.searchToggle.Active)
        {
            this.ApplyState(PageMode.Select);
            this.SwitchView(OrderStage.Customers);
        }
        else
        {
            if (!this.isChangingView)
            {
                if (this.currentState == PageMode.Filter)
                {
                    this.customerTabs = null;
                    this.ShowOrderCustomerList();
                    this.RetryEmptyListLoad();
                }

                this.customersList.GrabFocus();
            }
        }
    }

    /// <summary>
    /// Gets a partner and hands it to continueWithPartner, either at once through a dialog or later
    /// through onEntryChosen. The dialog is offered only when more than one customer entity exists
    /// and there are more entities than rows in the model. For example, 3 entities and 2 rows shows
    /// it, while 2 and 2 does not. In the dialog, Ok with a partner calls back and returns. Cancel,
    /// or Ok with no partner, falls through to the search. Any other response returns.
    /// </summary>
    private void SelectPartner(Action<Partner> continueWithPartner)
    {
        var notifier = new PartnerSelectionNotifier();
        notifier.PartnerCallback = continueWithPartner;

        var id = this.GetCustomersModel().Select(x => x.Id).ToArray();

        var openedPartners = Entity.Get(true).Where(x => x.Type == Entity.Types.Customer).ToArray();

        if (openedPartners.Length > 1 && openedPartners.Length > id.Length)
        {
            Partner partner = null;

            using (var lookupDialog = new CustomerSelectDialog(id))
            {
                switch (lookupDialog.Run())
                {
                    case ResponseType.Cancel: break;
                    case ResponseType.Ok: partner = lookupDialog.GetSelectedPartner(); break;
                    default: return;
                }
            }

            if (partner != null)
            {
                notifier.PartnerCallback?.Invoke(partner);

                return;
            }
        }

        // Without the RestaurantPartnerSearch right, nothing further happens and the callback is
        // never called.
        if (!BusinessDomain.RestrictionTree.HasAccess("RestaurantPartnerSearch"))
        {
            return;
        }

        this.ApplyState(PageMode.Search);

        // The callback is parked in onEntryChosen, so a later OnOpenRowPressed on a search row
        // delivers the chosen partner through the notifier.
        this.onEntryChosen = notifier.NotifyPartner;

        this.LoadPartners();

        this.ShowPartnerSearch();
    }

    /// <summary>
    /// Keys are gathered only in the Customers edit stage while in Filter mode. A keyval with no
    /// Unicode character maps to 0, and returning false leaves that key to normal handling.
    /// </summary>
    private bool AppendKeyInput(EventKey e)
    {
        if (this.editMode != OrderStage.Customers || this.currentState != PageMode.Filter)
            return false;

        var c = (char)Gdk.Keyval.ToUnicode((uint)e.Key);

        if (c == 0)
            return false;

        this.scanBuffer.Append(c);

        return true;
    }

    /// <summary>
    /// Input counts as pending only while the debounce timer runs and more than two characters are
    /// buffered. With 3 buffered characters the debounced action runs now and true tells the caller
    /// to skip its own action. With 2, false is returned and the buffer is left alone.
    /// </summary>
    private bool TryCommitKeypadInput()
    {
        if (!this.scanDebounce.IsRunning || this.scanBuffer.Length <= 2)
            return false;

        this.scanDebounce.ExecuteIfDebouncing();

        return true;
    }

    /// <summary>
    /// In Search mode a new partner is created in EditNewPartner and selected at once, and
    /// partnerModel is cleared so the partner list is built again. Otherwise the partner comes
    /// through SelectPartner, and customerTabs is reset after selection.
    /// </summary>
    private void OnNewPartnerPressed(CustomDrawButton button)
    {
        if (this.TryCommitKeypadInput())
            return;

        if (this.currentState == PageMode.Search)
        {
            using (var f = new EditNewPartner(null, null, GroupType.None, false))
            {
                if (f.Run() != ResponseType.Ok)
                {
                    return;
                }

                var partner = f.GetPartner();

                this.TrySelectCustomer(new OrderRow(partner), true, true, true);

                this.partnerModel = null;
            }
        }
        else
        {
            this.SelectPartner(id =>
            {
                this.TrySelectCustomer(new OrderRow(id), true, true, true);

                this.customerTabs = null;
            });
        }
    }

    /// <summary>
    /// Order matters: pending key input wins, then a split through TryTransferOrder. Only when
    /// TryTransferOrder returns false does partner selection for the order start.
    /// </summary>
    private void OnSelectPartnerPressed(CustomDrawButton button)
    {
        if (this.TryCommitKeypadInput())
            return;

        if (this.TryTransferOrder())
        {
            return;
        }

        this.SelectPartner(this.SelectPartnerForOrder);
    }

    /// <summary>
    /// Returns true when the press was fully handled and false to let the caller go on to partner
    /// selection. Targets are the entities IsUnexcludedType accepts, sorted by Order, and the
    /// current model's partner ids are excluded. With no target it returns false before anything
    /// else.
    /// </summary>
    private bool TryTransferOrder()
    {
        var splitter = new OrderSplitter();

        splitter.Owner = this;

        splitter.ExcludedIds = this.GetCustomersModel().Select(x => x.GetPartner().Id).ToArray();

        splitter.TargetEntities = Entity.Get(true).Where(splitter.IsUnexcludedType).OrderBy(x => x.Order).ToArray();

        if (splitter.TargetEntities.Length == 0)
        {
            return false;
        }

        // The order is prepared and its property warning shown before asking. The dialog gets
        // targets + 1, so 3 targets offers up to 4 parts.
        this.PrepareOperation();

        this.ShowOrderPropertyWarning(this.currentOrder);

        using (var questionDialog = new SplitBillDialog(splitter.TargetEntities.Length + 1))
        {
            if (questionDialog.Run() != ResponseType.Ok)
            {
                return false;
            }

            splitter.SplitCount = questionDialog.GetSplitCount();
        }

        // An order still in NoSave state is not split. The user is warned and sent back to the
        // order view, and true stops the caller from opening partner selection.
        if (this.currentOrder.State == OperationState.NoSave)
        {
            MessageError.ShowDialog(Translator.GetString("BILL was not printed, PLEASE update the current BILL before splitting it.", StringDecoder.Decode(-56738553)), ErrorSeverity.Warning, null, MessageButtons.OK);

            this.ApplyState(PageMode.Select);
            this.SwitchView(OrderStage.Order);

            return true;
        }

        // Aborted is reset just before the check and read right after it. A true result from
        // CheckForSavedModification and a set Aborted both end with false.
        splitter.Aborted = false;

        if (this.currentOrder.CheckForSavedModification(splitter.SplitOperation, true))
        {
            MessageError.ShowDialog(Translator.GetString("Close order first, then try again."), ErrorSeverity.Warning, null, MessageButtons.OK);

            return false;
        }

        if (splitter.Aborted)
        {
            return false;
        }

        // After a split the selection and cached tabs are cleared and the customer list is shown
        // again.
        this.customerTabs = null;

        this.selectedCustomer = null;

        this.ApplyState(PageMode.Select);
        this.SwitchView(OrderStage.Customers);

        return true;
    }

    private void OnChangeCustomerPressed(CustomDrawButton button)
    {
        if (this.TryCommitKeypadInput())
            return;

        this.SelectPartner(this.ChangeCustomer);
    }

    /// <summary>
    /// The focused row picks the partner to exclude, and the other rows in the model are the merge
    /// candidates. With none it stops. With several, a dialog excluding the focused partner's id
    /// picks one. With exactly one, that row is used. The order merged comes from PrepareOperation,
    /// so it belongs to selectedCustomer, not necessarily to the focused row.
    /// </summary>
    private void OnMergeBillsPressed(CustomDrawButton button)
    {
        if (this.TryCommitKeypadInput())
            return;

        int fIdx = this.customersList.FocusedRow;

        if (fIdx < 0 || fIdx >= this.customersList.Model.Count)
        {
            return;
        }

        var f = this.customersList.Model[fIdx];

        Partner partner = f as Partner ?? ((OrderRow)f).GetPartner();

        var ipom = this.GetCustomersModel().Where(x => x.GetPartner().Id != partner.Id).ToArray();

        if (ipom.Length == 0)
            return;

        OrderRow opom;

        if (ipom.Length > 1)
        {
            using (var lookup = new CustomerSelectDialog(new[] { partner.Id }))
            {
                if (lookup.Run() != ResponseType.Ok || lookup.GetSelectedPartner() == null)
                    return;

                opom = new OrderRow(lookup.GetSelectedPartner());
            }
        }
        else
        {
            opom = ipom[0];
        }

        this.PrepareOperation();

        this.ApplyOrderChanges(opom, true);
    }

    /// <summary>
    /// Sets pendingCustomer and currentOrder from selectedCustomer, which must be set. An order
    /// already attached to the customer is reused as is. Otherwise a new RestaurantOrder is filled
    /// from the current location, the customer's partner, the logged-in user and the workstation.
    /// </summary>
    private void PrepareOperation()
    {
        this.pendingCustomer = this.selectedCustomer;

        if (this.selectedCustomer.GetOrder() != null)
        {
            this.currentOrder = this.selectedCustomer.GetOrder();
            return;
        }

        this.currentOrder = new RestaurantOrder()
        {
            LocationId = this.currentLocation.Id,
            Location = this.currentLocation.Name,
            Location2 = this.currentLocation.Name2,

            PartnerId = this.selectedCustomer.GetPartner().Id,
            PartnerName = this.selectedCustomer.GetPartner().Name,
            PartnerName2 = this.selectedCustomer.GetPartner().Name2,

            UserId = BusinessDomain.LoggedInUser.Id,
            UserName = BusinessDomain.LoggedInUser.Name,
            UserName2 = BusinessDomain.LoggedInUser.Name2,

            LoggedUserId = BusinessDomain.LoggedInUser.Id,
            LoggedUserName2 = BusinessDomain.LoggedInUser.Name2,

            WorkstationId = BusinessDomain.CurrentWorkstation.Id,
        };

        // ChildLocationId is set after construction from the root of the order's LocationId.
        this.currentOrder.ChildLocationId = Entity.GetRootLocation(this.currentOrder.LocationId);
    }

    /// <summary>
    /// Works on currentOrder2, not currentOrder. The count is stored as the TouchScreenPeopleNumber
    /// property and falls back to the configured default when missing. Values of zero or less keep
    /// the previous number: entering 0 when it was 4 leaves 4. Properties are committed only when
    /// the order is already Modified.
    /// </summary>
    private void OnNumberOfPeoplePressed(CustomDrawButton button)
    {
        if (this.TryCommitKeypadInput())
            return;

        var f = this.currentOrder2.Properties.FirstOrDefault(x => x.Key == "TouchScreenPeopleNumber");

        long number = f?.IntValue ?? TouchScreenConfig.Addin.DefaultNumberOfPeople;

        using (var cn = new ChooseNumber(null, false, true, null, number.ToString(CultureInfo.InvariantCulture)))
        {
            cn.DialogControl.Title = Translator.GetString("Change number of people");

            if (cn.Run() != ResponseType.Ok)
                return;

            var loc = (int)cn.GetNumber();

            if (loc > 0)
                number = loc;

            if (f != null)
                f.IntValue = number;
            else
                this.currentOrder2.Properties.Add(new OperationProperty() { Key = "TouchScreenPeopleNumber", IntValue = number, });

            if (this.currentOrder2.State == OperationState.Modified)
                this.currentOrder2.CommitProperties(true, false);
        }
    }

    /// <summary>
    /// The items picked in ChooseEditPartner are passed to AddPartnersToTouchScreen. Cancelling
    /// changes nothing.
    /// </summary>
    private void OnChooseEditPartnersPressed(CustomDrawButton button)
    {
        Partner[] toHide;

        using (var lookupDialog = new ChooseEditPartner(true, string.Empty))
        {
            if (lookupDialog.Run() != ResponseType.Ok)
                return;

            toHide = lookupDialog.SelectedItems;
        }

        this.AddPartnersToTouchScreen(toHide);
    }

    /// <summary>
    /// A partner with restaurant orders at any location is refused with an error. Otherwise its
    /// entity is deleted and every customer entity with a higher Order moves down by one. Deleting
    /// Order 2 from 1 to 4 turns 3 and 4 into 2 and 3. First throws if no entity matches the id.
    /// </summary>
    private void OnRemoveRowPressed(CustomDrawButton button)
    {
        var x = new EntityIdMatcher();

        int idx = this.customersList.FocusedRow;

        // Nothing valid is focused, so there is no row to remove.
        if (idx < 0 || idx >= this.customersList.Model.Count)
            return;

        var row = this.customersList.Model[idx];

        var p = row as OrderRow ?? new OrderRow(row as Partner);

        x.entityId = p.GetPartner().Id;

        if (Location.HasRestaurantOrders(null, x.entityId, null))
        {
            using (var md = new MessageError(string.Format(Translator.GetString("There are orders from this person at locations, it is not possible to remove it!\r\n{0}"), p.GetPartner().Name), "Warning", ErrorSeverity.Error, null))
            {
                md.Run();
            }
        }
        else
        {
            var t = Entity.Get(true).First(x.MatchesEntityId);

            Entity.Delete(t.Id);

            foreach (var entity in Entity.Get(true).Where(e => e.Type == Entity.Types.Customer))
            {
                if (entity.Order > t.Order)
                {
                    entity.Order = entity.Order - 1;
                    entity.CommitChanges();
                }
            }

            // The list is reloaded and shown again so the removed row and the new order values are
            // visible.
            this.LoadCustomers();
            this.ShowCustomerList();
            this.customersList.GrabFocus();
        }
    }

    /// <summary>
    /// The toggle state alone picks the mode: active gives Bypass, inactive gives Normal.
    /// </summary>
    private void OnModeToggled(CustomDrawToggleButton button)
        => this.ApplyState(this.bypassToggle.Active ? PageMode.Bypass : PageMode.Normal);

    /// <summary>
    /// Opens the focused row. A Partner row is wrapped in an OrderRow. While onEntryChosen is set
    /// by SelectPartner, the row goes to that callback instead of TrySelectCustomer. onEntryChosen
    /// is not cleared here.
    /// </summary>
    private void OnOpenRowPressed(CustomDrawButton button)
    {
        if (this.TryCommitKeypadInput())
            return;

        int focused = this.customersList.FocusedRow;

        if (focused < 0 || focused >= this.customersList.Model.Count)
        {
            return;
        }

        var selected = this.customersList.Model[focused];

        var opom = selected as OrderRow ?? new OrderRow(selected as Partner);

        if (this.onEntryChosen != null)
        {
            this.onEntryChosen(opom);
            return;
        }

        this.TrySelectCustomer(opom, true, true, true);
    }
}

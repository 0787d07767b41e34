/*
 * Provides a work-book page for changing item sale prices within one price group. Each grid row
 * holds an item, its current price in the selected group (shown as the old price and cached on the
 * detail) and the new price the user enters. ReInitializeForm loads an existing operation or
 * starts a new one, then builds and binds the grid; empty overrides drop most inherited columns.
 * The price-group combo box, location changes and the cell callbacks all read the operation's
 * PriceGroup, and clearing each detail's OldPrice forces a recompute for the new group. Saving
 * validates, checks the license, may ask for confirmation, commits, offers a protocol preview,
 * then closes or resets the page.
 */
using Gdk;
using Glade;
using Gtk;
using Mono.Addins;
using Mono.Unix;
using Pango;
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;
using Warehouse.Business.Licensing;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Business;
using Location = Warehouse.Business.Entities.Location;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.AdvancedOperations.Business.Documents;

/// <summary>
/// PriceChange is the operation being edited and each PriceChangeDetail is one grid row.
/// </summary>
internal sealed class PriceChangePage : WbpOperationBase<PriceChange, PriceChangeDetail>
{
    /// <summary>
    /// Applied by SalePriceStyleProvider when the new price is above the item's current group
    /// price; the red style below is used when it is lower.
    /// </summary>
    private readonly PangoStyle greenItemStyle = new PangoStyle { Color = Colors.Green };
    private readonly PangoStyle redItemStyle = new PangoStyle { Color = Colors.Red };
    /// <summary>
    /// Created in InitializeSalePriceColumn and retitled in CboPriceGroupChanged; it stays null
    /// until the grid is built, hence the null check there.
    /// </summary>
    private Column saleWithVatPriceColumn;
    [Widget] private Gtk.Alignment algPanel;
    [Widget] private Label lblPriceGroup;
    [Widget] private ComboBox cboPriceGroup;
    /// <summary>
    /// Set while LoadGroups fills the combo box, so a nested LoadGroups call returns without
    /// reloading.
    /// </summary>
    private bool loadingPriceGroups;
    /// <summary>
    /// Reset at the start of every ItemColumnEvaluate call and set only when the evaluated row was
    /// removed as a duplicate.
    /// </summary>
    private bool duplicateItemError;
    /// <summary>
    /// Looked up in the cache on every access and may be null; callers then fall back to location
    /// id 0.
    /// </summary>
    private Location location => Location.Cache.GetById(operation.LocationId);

    /// <summary>
    /// Starts a new operation and places the cursor on the item column.
    /// </summary>
    public PriceChangePage() : this(null) { cursorAtColumn = colItem.Index; }

    public PriceChangePage(long? operationId)
    {
        Initialize(operationId);
    }

    public override string PageDescription
    {
        get { return Translator.GetString("Use this form to modify your item's sale prices."); }
    }

    public override string HelpFile
    {
        get { return "price_change.html"; }
    }

    public override string PageTitle
    {
        get
        {
            // The title is computed once and cached in pageTitle, so later state changes do not
            // alter it. A pending operation takes priority over edit mode.
            if (pageTitle != null) return pageTitle;

            if (operation?.State == OperationState.Pending)
                pageTitle = Translator.GetString("Operation On-Hold");
            else if (editMode && operation != null)
                pageTitle = Translator.GetString("Edit") + " - " + operation.FormattedOperationNumber;
            else
                pageTitle = Translator.GetString("New Price Change");
            return pageTitle;
        }
    }

    private void Initialize(long? operationId)
    {
        // The icon and the Glade panel are loaded first because the price group label and combo
        // box exist only after LoadLocalGlade has bound the widgets.
        var icon = FormHelper.LoadLocalImage("PriceChange");
        evbIcon.Add(icon);
        icon.Show();
        ComponentHelper.LoadLocalGlade(this, "PriceChange", "pnlPriceChange");
        // Moves the panel holding the price group selector into the page's top add-on area.
        algPanel.Reparent(algTopAddonPanel);
        algTopAddonPanel.Show();

        lblPriceGroup.SetText(Translator.GetString("Price Group"));
        cboPriceGroup.Changed += CboPriceGroupChanged;

        LocationVisible = true;
        UserVisible = true;
        DateVisible = true;
        // Runs after the visibility flags are set, so the location, user and date fields it fills
        // are already visible.
        ReInitializeForm(operationId);
        CheckAndShowUnlicensedStatus();
        // The import button appears only when at least one data importer is registered.
        btnImport.Visible = BusinessDomain.DataImporters.Count > 0;
    }

    /// <summary>
    /// LoadGroups runs after operation is assigned because it reads operation.PriceGroup. The grid
    /// is built afterwards so the column headers use that group's name.
    /// </summary>
    protected override void ReInitializeForm(long? o)
    {
        base.ReInitializeForm(o);
        if (o != null)
        {
            operation = PriceChange.GetById(o.Value);
            // An id with no stored operation aborts initialization instead of opening an empty
            // page.
            if (operation == null) throw new OperationNotFoundException();

            SetLocationName(operation.LocationId);
            SetUserName(operation.UserId);
            SetDate(operation.Date);
            SetNote();
            LoadGroups();
            SetOperationTotalAndEditMode();
        }
        else
        {
            operation = new PriceChange();
            // One blank detail gives the grid a first row to edit.
            operation.AddNewDetail();

            operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
            operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

            SetLocationName();
            SetUser(BusinessDomain.LoggedInUser);
            SetDate(BusinessDomain.Today);
            SetNote();
            LoadGroups();
            SetOperationTotalAndNewMode();
        }

        InitializeGrid();
        BindGrid();

        LoadGridsAndPanelsState();
    }

    public override void LoadOperation(Operation o)
    {
        base.LoadOperation(o);

        // Reads the stored price_group property and falls back to 1 when it is absent. The combo
        // box is then reloaded to show the restored group.
        operation.PriceGroup = (PriceGroup)(int)(o.GetIntPropertyValue("price_group") ?? 1);
        LoadGroups();
    }

    /// <summary>
    /// Empty because a price change has no running total to display.
    /// </summary>
    protected override void SetOperationTotal()
    {
    }

    private void LoadGroups()
    {
        if (loadingPriceGroups) return;
        try
        {
            loadingPriceGroups = true;
            // Fills the combo box from every sale price group and selects the operation's current
            // group by its integer key.
            cboPriceGroup.Load(Currency.GetAllSalePriceGroups(), "Key", "Value", (int)operation.PriceGroup);
        }
        finally
        {
            loadingPriceGroups = false;
        }
    }

    /// <summary>
    /// A new location resets the group to the operation's own default. The combo box is reloaded
    /// directly, without the loadingPriceGroups guard.
    /// </summary>
    protected override void OnLocationChanged()
    {
        base.OnLocationChanged();

        operation.PriceGroup = operation.GetPriceGroup();
        cboPriceGroup.Load(Currency.GetAllSalePriceGroups(), "Key", "Value", (int)operation.PriceGroup);
    }

    /// <summary>
    /// Suppresses the quantity column. Quantity input is still clamped by QtyColumnEvaluate.
    /// </summary>
    protected override void InitializeQuantityColumn(ColumnController o)
    {
    }

    /// <summary>
    /// Builds two columns. The "Old" column shows text supplied by SalePriceObjectToString and is
    /// added before the base sale price column. That base column is then retitled "New" and
    /// coloured by SalePriceStyleProvider.
    /// </summary>
    protected override void InitializeSalePriceColumn(ColumnController o)
    {
        var entryText = new CellText(string.Empty) { Alignment = Pango.Alignment.Right };
        entryText.ObjectToStringRequest += SalePriceObjectToString;

        var priceGroupName = Currency.GetPriceGroupName(operation.PriceGroup);

        saleWithVatPriceColumn = new Column(string.Format(Translator.GetString("Old {0}", "PriceGroupName"), priceGroupName), entryText, .1)
                                     {
                                         MinWidth = 70,
                                     };
        o.Add(saleWithVatPriceColumn);

        base.InitializeSalePriceColumn(o);

        colSalePrice.HeaderText = string.Format(Translator.GetString("New {0}", "PriceGroupName"), priceGroupName);
        colSalePrice.ListCell.CellStyleProvider = SalePriceStyleProvider;
    }

    private void SalePriceObjectToString(object o, TextRequestEventArgs e)
    {
        // The item is loaded from the cache only once and stored back on the detail. OldPrice is
        // computed the first time and kept until CboPriceGroupChanged clears it. A personal price
        // uses the current location id; every other group uses 0. When the item is missing, 0 is
        // shown.
        var detail = ((PriceChangeDetail)e.Obj);
        var item = detail.Item ?? (detail.Item = Item.Cache.GetById(detail.ItemId));
        var locationId = operation.PriceGroup == PriceGroup.PersonalPrice ? location?.Id ?? 0 : 0;
        detail.OldPrice = detail.OldPrice ?? item?.GetPriceGroupPrice(operation.PriceGroup, locationId: locationId);
        e.Text = Currency.ToString(detail.OldPrice ?? 0);
    }

    /// <summary>
    /// Compares the rounded current group price with the new PriceOut. For example, a current 10.00
    /// with a new 12.50 is green, a new 8.00 is red, and an equal 10.00 keeps the default style.
    /// Rows whose item cannot be found are left unstyled.
    /// </summary>
    private void SalePriceStyleProvider(object o, CellStyleQueryEventArgs e)
    {
        var detail = e.RowObject as OperationDetail;
        if (detail == null) return;

        var item = detail.Item ?? (detail.Item = Item.Cache.GetById(detail.ItemId));
        if (item == null) return;

        var locationId = operation.PriceGroup == PriceGroup.PersonalPrice ? location?.Id ?? 0 : 0;
        var itemPriceGroup = Currency.Round(item.GetPriceGroupPrice(operation.PriceGroup, locationId: locationId));
        if (itemPriceGroup < detail.PriceOut)
            e.Style = greenItemStyle;
        else if (itemPriceGroup > detail.PriceOut)
            e.Style = redItemStyle;
    }

    /// <summary>
    /// This empty override and the ones below drop the discount, lot, serial number, date, VAT and
    /// total columns, which a price change does not use.
    /// </summary>
    protected override void InitializeDiscountColumn(ColumnController o)
    {
    }

    protected override void InitializeDiscountValueColumn(ColumnController o)
    {
    }

    protected override void InitializeLotNameColumn(ColumnController o)
    {
    }

    protected override void InitializeSerialNumberColumn(ColumnController o)
    {
    }

    protected override void InitializeExpirationDateColumn(ColumnController o)
    {
    }

    protected override void InitializeProductionDateColumn(ColumnController o)
    {
    }

    protected override void InitializeLotLocationColumn(ColumnController o)
    {
    }

    protected override void InitializeVatRateColumn(ColumnController o)
    {
    }

    protected override void InitializeTotalColumn(ColumnController o)
    {
    }

    public override void OnPageAdding()
    {
        // The access check runs before OnPageAddingFinish, so a user without the right gets an
        // exception and the page is never added.
        if (!BusinessDomain.RestrictionTree.HasAccess("PriceChangesAdd"))
            throw new WorkPageAddException(Translator.GetString("You don't have access to add new pricing change operations."));

        OnPageAddingFinish();
    }

    private static void CheckAndShowUnlicensedStatus()
    {
        // Once the flag is set, every later call returns here. The dialog is therefore shown only
        // the first time a non-normal license is found.
        if (LicenseStatusConsumer.GetFeatureFlag23())
            return;

        var license = LicenseStatusConsumer.GetInstance();
        if (license != null && license.Status == LicenseConsumerStatus.Normal)
            return;

        LicenseManager.ShowErrorDialog(Translator.GetString("You are using a non-licenced version of this application."));
        LicenseStatusConsumer.SetFeatureFlag23(true);
    }

    protected override PriceGroup GetOperationPriceGroup()
    {
        return operation.PriceGroup;
    }

    public override bool ItemColumnEvaluate(int index, Item item, bool updatePrice)
    {
        duplicateItemError = false;
        if (item == null)
            return false;

        AutoLogoutTimer.Restart();

        // A variant item is grouped under its parent when the parent is cached; otherwise the item
        // itself is used.
        var itemInGroup = item.ParentId > 0 ? Item.Cache.GetById(item.ParentId) : item;
        itemInGroup = itemInGroup ?? item;
        var detail = operation.Details[index];
        // Records which item the row held before this edit, so re-entering the same item does not
        // trigger the duplicate check.
        var itemInPreviousRow = detail.ItemId >= 0 ? Item.Cache.GetById(detail.ItemId) : null;
        var locationId = operation.PriceGroup == PriceGroup.PersonalPrice ? location?.Id ?? 0 : 0;
        var toReturn = detail.ItemEvaluate(new ItemEvaluateArgs
        {
            Item = item,
            UpdatePrice = updatePrice,
            PriceGroup = GetOperationPriceGroup(),
            LocationId = locationId

        });

        // The duplicate check runs only when evaluation succeeded and the row's item actually
        // changed.
        if (toReturn && (itemInPreviousRow == null || itemInGroup.Id != itemInPreviousRow.Id))
        {
            // Another line of the item, the row just edited left out.
            var duplicateIndex = operation.Details.LastIndexOf(o => o != detail && o.ItemId == detail.ItemId);
            // If another row already has the same ItemId, the edited row is removed, a warning is
            // shown and editing moves to the existing row. For example, entering item 42 in row 3
            // while row 1 holds 42 drops row 3 and focuses row 1. True is returned so the caller
            // treats the edit as handled.
            if (duplicateIndex >= 0)
            {
                operation.RemoveDetail(index, false);
                MessageError.ShowDialog(
                    string.Format(
                        Translator.GetString(
                            "There is already a line for item {0} in this operation or there are lines which are under the same price. You can only modify one line at a time."),
                        itemInGroup.Name),
                    ErrorSeverity.Warning);

                EditGridCell(duplicateIndex, colItem.Index);
                duplicateItemError = true;
                return true;
            }
        }

        return toReturn;
    }

    protected override bool QtyColumnEvaluate(ref int index, double value)
    {
        // Any positive quantity becomes 1, so 5 is stored as 1; zero and negative values pass
        // through unchanged.
        if (value > 0)
            value = 1;
        return base.QtyColumnEvaluate(ref index, value);
    }

    public override void OnOperationSave(bool pValidateOnly)
    {
        // Each check returns early, so nothing is committed unless all of them pass: operation and
        // detail validation, a normal license and BeforeOperationSaved.
        if (OperationValidate() == false)
            return;

        if (OperationDetailsValidate(true) == false)
            return;

        var license = LicenseStatusConsumer.GetInstance();
        if (license == null || license.Status != LicenseConsumerStatus.Normal)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString("You can't use this feature in demo mode."));
            return;
        }

        if (BeforeOperationSaved() == false)
            return;

        // pValidateOnly decides whether the user must confirm first. The wording differs between
        // editing and new operations.
        if (pValidateOnly)
        {
            if (editMode)
            {
                if (TryAskForConfirmation(new MessageOkCancel(Translator.GetString("Save changes to Price Change operation?"), string.Empty, Translator.GetString("Save"))) == false)
                    return;
            }
            else
            {
                if (TryAskForConfirmation(new MessageOkCancel(Translator.GetString("Do you wish to save this Price Change operation?"), string.Empty, Translator.GetString("Save"))) == false)
                    return;
            }
        }

        try
        {
            PrepareOperationForSaving();
            CommitOperation();
        }
        catch (Exception ex)
        {
            // On a failed commit the error is shown, price-rule changes are cleared from the
            // details and the page stays open for correction.
            MessageError.ShowDialog(Translator.GetString("Operation could not be saved."), ErrorSeverity.Major, ex);
            ClearDetailsFromPriceRules();
            return;
        }

        var shouldPreviewPrintDocument = false;
        if (PrinterHelper.IsPrintingAvailable())
        {
            // A remembered answer skips the question: Yes always previews, No never does, and only
            // Undefined asks. Ticking remember stores the answer for later saves.
            var askState = BusinessDomain.AppConfiguration.GetPrintDocument<PriceChangeProtocol>();
            if (askState == AskDialogState.Undefined)
            {
                using (var dialog = new MessageYesNoRemember(Translator.GetString("Do you want to print price change protocol?"), string.Empty, Translator.GetString("Preview")))
                {
                    var response = dialog.Run();
                    if (response == ResponseType.Yes)
                        shouldPreviewPrintDocument = true;

                    if (dialog.RememberChoice)
                        BusinessDomain.AppConfiguration.SetPrintDocument<PriceChangeProtocol>(response == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);
                }
            }
            else if (askState == AskDialogState.Yes)
            {
                shouldPreviewPrintDocument = true;
            }
        }

        if (shouldPreviewPrintDocument)
        {
            try
            {
                // A printing failure is reported but does not stop the save from finishing.
                FormHelper.PrintPreviewObject(new PriceChangeProtocol(operation));
            }
            catch (Exception e)
            {
                MessageError.ShowDialog(Translator.GetString("Document could not be printed."), ErrorSeverity.Major, e);
            }
        }

        OnOperationSaved();
        // After an edit the page closes; after a new operation it resets to a fresh, blank
        // operation.
        if (editMode)
            OnPageClose();
        else
            ReInitializeForm(null);
    }

    protected override bool ValidateLotQuantity(Item item, BindList<PriceChangeDetail> details, int index, bool isEditMode)
    {
        // Returns true every time because a price change does not move stock.
        return true;
    }

    protected override void CommitOperation()
    {
        operation.Commit();
    }

    protected override Message GetAskSaveEditDialog()
    {
        return new MessageOkCancel(Translator.GetString("Save changes to Price Change operation?"), string.Empty, Translator.GetString("Save as"));
    }

    protected override Message GetAskSaveNewDialog()
    {
        return new MessageOkCancel(Translator.GetString("Do you wish to save this Price Change operation?"), string.Empty, Translator.GetString("Save as new"));
    }

    protected override string GetNoValidRowsWarning()
    {
        return Translator.GetString("Operation can't be saved because there are no complete rows in the operation details.");
    }

    protected override string GetInsufficientAvailabilityWarning()
    {
        // An empty warning because availability is not checked for price changes.
        return string.Empty;
    }

    protected override bool ValidatePurchasePrice(Item item, int detailIndex, bool calledWhileSaving)
    {
        // Returns true every time because purchase prices are not edited here.
        return true;
    }

    public override AutoSavePageState GetCurrentState()
    {
        // The class name is stored as a literal string, so renaming the class does not change it.
        return new AutoSavePageState
            {
                ClassName = "PriceChangePage",
                Operation = operation,
                IsReadOnly = isReadOnly,
            };
    }

    private void CboPriceGroupChanged(object o, EventArgs a)
    {
        // If the group changed and any row has an item, the user is asked whether to reprice the
        // lines. On Yes, each detail with a loaded Item gets its OriginalPriceOut from the new
        // group. The group is assigned and old prices cleared even when the user answers No.
        var newPriceGroup = (PriceGroup)cboPriceGroup.GetSelectedValue();
        if (newPriceGroup != operation.PriceGroup)
        {
            if (operation.Details.Any(d => d.ItemId > 0) &&
                Message.ShowQuestionDialog(Translator.GetString("Warning!"),
                    Translator.GetString("If you change the price group active prices in the document lines will be changed. Are you sure?")) == ResponseType.Yes)
            {
                // Applies any pending cell edit first, so the repricing loop does not overwrite a
                // value still being typed.
                CurrentColumnEvaluate();
                // Personal prices are looked up for the current location; all other groups use
                // location id 0.
                var locationId = newPriceGroup == PriceGroup.PersonalPrice ? location?.Id ?? 0 : 0;
                foreach (var detail in operation.Details)
                {
                    var item = detail.Item;
                    if (item != null)
                    {
                        detail.OriginalPriceOut = item.GetPriceGroupPrice(newPriceGroup, locationId: locationId);
                    }
                }
            }
        }
        operation.PriceGroup = newPriceGroup;
        // Clearing OldPrice makes SalePriceObjectToString fetch it again for the new group on the
        // next redraw.
        foreach (var detail in operation.Details)
        {
            detail.OldPrice = null;
        }

        {
            // Both headers take the new group's name; each redraw is queued only when its column
            // exists.
            var priceGroupName = Currency.GetPriceGroupName(newPriceGroup);
            if (saleWithVatPriceColumn != null)
            {
                saleWithVatPriceColumn.HeaderText = string.Format(Translator.GetString("Old {0}", "PriceGroupName"), priceGroupName);
                grid.QueueDrawIdle();
            }

            if (colSalePrice != null)
            {
                colSalePrice.HeaderText = string.Format(Translator.GetString("New {0}", "PriceGroupName"), priceGroupName);
                grid.QueueDrawIdle();
            }
        }
    }
}

/// <summary>
/// Registered through Mono.Addins at the WorkBook extension path. InstanceType tells the startup
/// page base which page class to create.
/// </summary>
[Extension("/Warehouse/Presentation/WorkBook")]
internal sealed class PriceChangeStartupPage : StartupPage
{
    public PriceChangeStartupPage()
        : base(Translator.GetString("Price Change"), "PriceChange")
    {
    }

    protected override Type InstanceType
    {
        get { return typeof(PriceChangePage); }
    }
}

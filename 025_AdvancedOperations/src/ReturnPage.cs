/*
 * Implements the work page for entering or editing a return, built on the priced-operation page
 * base with Return and ReturnDetail. Construction records an optional source sale, and
 * InitializeForm sets up the icon and buttons before calling ReInitializeForm. ReInitializeForm
 * loads an existing return by id, or creates a new one linked to the source sale, and then builds
 * and binds the grid. The column initializers adjust the base grid: they skip purchase price
 * setup, point sale price at another property, and make the lot fields editable. Other overrides
 * supply prompts and warnings, skip lot quantity checks, commit through the operation, and
 * describe the page for auto-save.
 */
using System;
using Newtonsoft.Json;

using Warehouse.Component.ListView;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Component;
using Warehouse.Business;

using Warehouse.Presentation.Dialogs;
using Warehouse.Data.DataBinding;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.AdvancedOperations.Business.Operations;

using Alignment   = Pango.Alignment;
using Cursor      = Gdk.Cursor;
using CursorType  = Gdk.CursorType;

internal sealed class ReturnPage : WbpOperationWithPriceRules<Return, ReturnDetail>
{
    /// <summary>
    /// Sale that a new return is created against. It may be null and is used only when no operation
    /// id is given.
    /// </summary>
    private readonly Sale sourceSale;

    /// <summary>
    /// Opens a new return with no source sale.
    /// </summary>
    public ReturnPage() : this(default(long?), null)
    {
    }

    public ReturnPage(long? operationId, Sale sourceSale = null) : base()
    {
        this.sourceSale = sourceSale;
        InitializeForm(operationId);
        // For a new return, the cursor starts in the item column.
        if (operationId == null)
        {
            this.cursorAtColumn = colItem.Index;
        }
    }

    public override string PageDescription
    {
        get
        {
            return StringResolver.ResolveString(-1290979229);
        }
    }

    public override string HelpFile
    {
        get
        {
            return StringResolver.ResolveString(-1291031543);
        }
    }

    public override string PageTitle
    {
        get
        {
            // The title is computed on first read and kept in pageTitle. A deleted operation, an
            // existing one in edit mode, and any other case each get their own text, the edit case
            // including the formatted operation number.
            if (pageTitle == null)
            {
                if (operation?.OperationState == OperationState.Deleted)
                {
                    pageTitle = Translator.GetString(StringResolver.ResolveString(-1291031525), null);
                }
                else if (editMode && operation != null)
                {
                    pageTitle = String.Format(StringResolver.ResolveString(-1291023339), Translator.GetString(StringResolver.ResolveString(-1291031453), null), operation.FormattedOperationNumber);
                }
                else
                {
                    pageTitle = Translator.GetString(StringResolver.ResolveString(-1290979229), null);
                }
            }
            return pageTitle;
        }
    }

    private void InitializeForm(long? operationId)
    {
        Gtk.Image icon = FormHelper.LoadImage(StringResolver.ResolveString(-1290948267));
        this.evbIcon.Add(icon);
        icon.Show();
        this.PartnerVisible = true;
        this.LocationVisible = true;
        this.UserVisible = true;
        this.DateVisible = true;
        // The discount button appears when either percent or value discounts are enabled.
        if (BusinessDomain.AppConfiguration.EnablePercentDiscounts || BusinessDomain.AppConfiguration.EnableValueDiscounts)
        {
            this.btnAddDiscount.Visible = true;
        }
        this.btnAddRemoveVAT.Visible = true;
        // Import is offered only when at least one data importer is registered.
        this.btnImport.Visible = (BusinessDomain.DataImporters.Count > 0);
        this.ReInitializeForm(operationId);
        ShowLicenseWarning();
    }

    protected override void ReInitializeForm(long? operationId)
    {
        // Base reinitialization runs first, and then operation is assigned here in both branches.
        base.ReInitializeForm(operationId);
        if (operationId != null)
        {
            operation = Return.GetById(operationId.Value);
            // An id that finds no return raises OperationNotFoundException rather than opening an
            // empty page.
            if (operation == null)
            {
                throw new OperationNotFoundException();
            }
            this.SetPartnerName(operation.PartnerId);
            this.SetLocationName(operation.LocationId);
            this.SetUserName(operation.UserId);
            this.SetDate(operation.Date);
            this.SetNote(null);
            this.SetOperationTotalAndEditMode();
        }
        else
        {
            // A new return starts with one empty detail row and is stamped with the logged-in user
            // and the current workstation.
            operation = new Return
            {
                SourceSale = sourceSale,
            };
            operation.AddNewDetail();
            operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
            operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;
            this.SetPartnerName();
            this.SetLocationName();
            this.SetUser(BusinessDomain.LoggedInUser);
            this.SetDate(BusinessDomain.Today);
            this.SetNote(null);
            this.SetOperationTotalAndNewMode();
        }
        // Grid setup, binding and restoring panel state come only after operation has been
        // assigned in either branch.
        this.InitializeGrid();
        this.BindGrid();
        this.LoadGridsAndPanelsState();
    }

    public override void LoadOperation(Operation oper)
    {
        // After base loading, SourceSale is copied onto the page's operation when the given
        // operation is a Return. For other types it stays as it was.
        base.LoadOperation(oper);
        Return returnOperation = (oper as Return);
        if (returnOperation != null)
        {
            operation.SourceSale = returnOperation.SourceSale;
        }
    }

    /// <summary>
    /// Left empty, so the base purchase-price column setup does not run on this page.
    /// </summary>
    protected override void InitializePurchasePriceColumn(ColumnController column)
    {
    }

    protected override void InitializeSalePriceColumn(ColumnController column)
    {
        base.InitializeSalePriceColumn(column);
        // The sale price cell is bound to the property named here instead of the one set by the
        // base setup.
        colSalePrice.ListCell.PropertyName = StringResolver.ResolveString(-1291041673);
    }

    protected override void InitializeLotNameColumn(ColumnController column)
    {
        base.InitializeLotNameColumn(column);
        // Lot, serial number, expiration date, production date and lot location cells are made
        // editable after their base setup.
        colLot.ListCell.IsEditable = true;
    }

    protected override void InitializeSerialNumberColumn(ColumnController column)
    {
        base.InitializeSerialNumberColumn(column);
        colSerialNo.ListCell.IsEditable = true;
    }

    protected override void InitializeExpirationDateColumn(ColumnController column)
    {
        base.InitializeExpirationDateColumn(column);
        colExpirationDate.ListCell.IsEditable = true;
    }

    protected override void InitializeProductionDateColumn(ColumnController column)
    {
        base.InitializeProductionDateColumn(column);
        colProductionDate.ListCell.IsEditable = true;
    }

    protected override void InitializeLotLocationColumn(ColumnController column)
    {
        base.InitializeLotLocationColumn(column);
        colLotLocation.ListCell.IsEditable = true;
    }

    public override void OnPageAdding()
    {
        // Without the access right, the page refuses to open by throwing WorkPageAddException;
        // otherwise the base finishing step runs.
        if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291006550)))
        {
            throw new WorkPageAddException(Translator.GetString(StringResolver.ResolveString(-1291031479), null));
        }
        this.OnPageAddingFinish();
    }

    private static void ShowLicenseWarning()
    {
        // Returns early when feature flag 05 is set or the license is valid. The flag is set right
        // after the dialog is shown, so the warning appears at most once while the flag stays set.
        if (LicenseStatusConsumer.GetFeatureFlag05())
        {
            return;
        }
        LicenseStatusConsumer license = LicenseStatusConsumer.GetInstance();
        if (license != null && license.Status == LicenseConsumerStatus.Valid)
        {
            return;
        }
        LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291031111), null));
        LicenseStatusConsumer.SetFeatureFlag05(true);
    }

    protected override void CommitOperation()
    {
        operation.Commit();
    }

    protected override Message GetAskSaveEditDialog()
    {
        // Both save prompts are OK/Cancel with empty secondary text, differing only in their
        // translated texts.
        return new MessageOkCancel(Translator.GetString(StringResolver.ResolveString(-1291031989), null), string.Empty, Translator.GetString(StringResolver.ResolveString(-1291024109), null), StringResolver.ResolveString(-1290936915));
    }

    protected override Message GetAskSaveNewDialog()
    {
        return new MessageOkCancel(Translator.GetString(StringResolver.ResolveString(-1291031979), null), string.Empty, Translator.GetString(StringResolver.ResolveString(-1291031647), null), StringResolver.ResolveString(-1290936915));
    }

    protected override string GetNoValidRowsWarning()
    {
        return Translator.GetString(StringResolver.ResolveString(-1291031649), null);
    }

    protected override bool ValidateLotQuantity(Item item, BindList<ReturnDetail> details, int row, bool showMessage)
    {
        // Always accepts, so this page does not check lot quantities for return rows.
        return true;
    }

    protected override string GetInsufficientAvailabilityWarning()
    {
        return Translator.GetString(StringResolver.ResolveString(-1291031858), null);
    }

    public override AutoSavePageState GetCurrentState()
    {
        // Auto-save state holds a class name together with the current operation and the read-only
        // flag.
        return new AutoSavePageState
        {
            ClassName = StringResolver.ResolveString(-1291024402),
            Operation = operation,
            IsReadOnly = isReadOnly,
        };
    }
}

/*
 * Builds the credit note work page. The constructor shows the partner, location, user and date
 * fields and the optional discount, VAT and import buttons, then loads an existing credit note by
 * id or starts a new one and wires up the detail grid. Grid column overrides bind the price cells
 * to the RealPurchasePriceVAT and RealSalePriceVAT properties and make the purchase price and lot
 * cells editable, while LoadOperation locks the purchase price again. Saving runs a fixed chain of
 * validation, license check, a payment dialog and a CreditNoteChooser2 dialog before
 * OnOperationSaved. It then closes the page in edit mode or resets it through
 * CreateNewOperation(null).
 */
using System;
using Gtk;
using JetBrains.Annotations;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.AdvancedOperations.Business;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using static System.String;

internal sealed class CreditNotePage : WbpOperationBase<CreditNote, CreditNoteDetail>
{
    /// <summary>
    /// The parameterless form delegates to the id constructor with null, so a blank credit note is
    /// fully built before the grid cursor is placed on the item column.
    /// </summary>
    public CreditNotePage() : this(null)
    {
        cursorAtColumn = colItem.Index;
    }

    public CreditNotePage(int? id)
    {
        var icon = FormHelper.LoadLocalImage("dlgAlt28x28.png");

        evbIcon.Add(icon);
        icon.Show();

        PartnerVisible       = true;
        LocationVisible      = true;
        UserVisible          = true;
        DateVisible          = true;

        // The discount button appears when either percent discounts or value discounts are
        // allowed; it stays hidden only when both are off.
        if (BusinessDomain.AppConfiguration.AllowPercentDiscounts || BusinessDomain.AppConfiguration.AllowValueDiscounts)
        {
            btnAddDiscount.Visible = true;
        }

        btnAddRemoveVAT.Visible = true;
        // Import is offered only when at least one data importer is registered.
        btnImport.Visible       = BusinessDomain.DataImporters.Count > 0;

        CreateNewOperation(id);

        // Runs after the operation exists. A failing license only shows a warning here and does
        // not stop construction.
        CheckLicense();
    }

    public override string PageDescription => "CreditNote Description";

    public override string HelpFile => "CreditNote";

    /// <summary>
    /// The title is computed once and cached in pageTitle, so later reads return the cached text
    /// even if the operation state or edit mode changes. A blocked operation takes precedence over
    /// edit mode, and edit mode also needs a non-null operation. Anything else falls back to the
    /// plain description.
    /// </summary>
    public override string PageTitle
    {
        get
        {
            if (pageTitle != null)
            {
                return pageTitle;
            }

            if (operation is { State: OperationState.Blocked })
            {
                pageTitle = Translator.GetString("CreditNote.OperationWaiting");
            }
            else if (editMode && operation != null)
            {
                pageTitle = Format(Translator.GetString("Edit {0} {1}"),
                                   Translator.GetString("CreditNote Description"),
                                   operation.FormattedOperationNumber);
            }
            else
            {
                pageTitle = Translator.GetString("CreditNote Description");
            }

            return pageTitle;
        }
    }

    #region Common Methods

    /// <summary>
    /// With an id, the stored credit note is loaded and its partner, location, user, date, note and
    /// totals are shown in edit mode; an id with no record throws OperationNotFoundException.
    /// Without an id, a fresh credit note with one empty detail row is stamped with the logged-in
    /// user and current workstation and dated today in new mode. Both paths then set up and bind
    /// the grid and restore saved grid and panel state.
    /// </summary>
    private void CreateNewOperation(int? id)
    {
        if (id != null)
        {
            operation = CreditNote.GetById(id.Value) ?? throw new OperationNotFoundException();

            SetPartnerName(operation.PartnerId);
            SetLocationName(operation.LocationId);
            SetUserName(operation.UserId);
            SetDate(operation.Date);
            SetNote();
            SetOperationTotalAndEditMode();
        }
        else
        {
            operation = new CreditNote();
            operation.AddNewDetail();
            operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
            operation.WorkstationId  = BusinessDomain.CurrentWorkstation.Id;

            SetPartnerName();
            SetLocationName();
            SetUser(BusinessDomain.LoggedInUser);
            SetDate(BusinessDomain.Today);
            SetNote();
            SetOperationTotalAndNewMode();
        }

        InitializeGrid();
        BindGrid();

        LoadGridsAndPanelsState();
    }

    /// <summary>
    /// Runs the base load, then carries ParentOperationId and ParentOperationDate from the given
    /// operation onto the page's operation. It also makes the purchase price cell read-only,
    /// undoing the editable setting from InitializePurchasePriceColumn.
    /// </summary>
    public override void LoadOperation([NotNull] Operation o)
    {
        base.LoadOperation(o);

        operation.SetPropertyValue("ParentOperationId", o.GetIntPropertyValue("ParentOperationId"));
        operation.SetPropertyValue("ParentOperationDate", o.GetDateTimePropertyValue("ParentOperationDate"));

        colPurchasePrice.ListCell.IsEditable = false;
    }

    /// <summary>
    /// Shows the license warning at most once while feature flag 02 stays set. The flag
    /// short-circuits the check and a valid license returns silently; otherwise the error dialog is
    /// shown and the flag is set, so later calls skip it.
    /// </summary>
    private static void CheckLicense()
    {
        if (LicenseStatusConsumer.GetFeatureFlag02())
        {
            return;
        }

        var license = LicenseStatusConsumer.GetInstance();
        if (license != null && license.Status == LicenseConsumerStatus.Valid)
        {
            return;
        }

        LicenseManager.ShowErrorDialog(Translator.GetString("CreditNote.LicenseWarning"));
        LicenseStatusConsumer.SetFeatureFlag02(true);
    }

    #endregion

    #region Grid Methods

    /// <summary>
    /// The purchase price cell is editable for new entries, though LoadOperation switches it off
    /// again for loaded operations.
    /// </summary>
    protected override void InitializePurchasePriceColumn(ColumnController columnController)
    {
        base.InitializePurchasePriceColumn(columnController);

        colPurchasePrice.ListCell.PropertyName = "RealPurchasePriceVAT";
        colPurchasePrice.ListCell.IsEditable   = true;
    }

    protected override void InitializeSalePriceColumn(ColumnController columnController)
    {
        base.InitializeSalePriceColumn(columnController);

        colSalePrice.ListCell.PropertyName = "RealSalePriceVAT";
    }

    /// <summary>
    /// The lot name, serial number, expiration date, production date and lot location cells are all
    /// made editable on top of the base setup.
    /// </summary>
    protected override void InitializeLotNameColumn(ColumnController columnController)
    {
        base.InitializeLotNameColumn(columnController);

        colLot.ListCell.IsEditable = true;
    }

    protected override void InitializeSerialNumberColumn(ColumnController columnController)
    {
        base.InitializeSerialNumberColumn(columnController);

        colSerialNo.ListCell.IsEditable = true;
    }

    protected override void InitializeExpirationDateColumn(ColumnController columnController)
    {
        base.InitializeExpirationDateColumn(columnController);

        colExpirationDate.ListCell.IsEditable = true;
    }

    protected override void InitializeProductionDateColumn(ColumnController columnController)
    {
        base.InitializeProductionDateColumn(columnController);

        colProductionDate.ListCell.IsEditable = true;
    }

    protected override void InitializeLotLocationColumn(ColumnController columnController)
    {
        base.InitializeLotLocationColumn(columnController);

        colLotLocation.ListCell.IsEditable = true;
    }

    #endregion

    #region Overridden Methods

    #region IWbpBase Members

    /// <summary>
    /// Refuses to open the page by throwing WorkPageAddException when the restriction tree denies
    /// CreditNote access; otherwise it completes the base adding step.
    /// </summary>
    public override void OnPageAdding()
    {
        if (BusinessDomain.RestrictionTree.HasAccess(AddInAccess.CreditNote) == false)
        {
            throw new WorkPageAddException(Translator.GetString("You don't have permissions for this operation"));
        }

        OnPageAddingFinish();
    }

    #endregion

    #region WbpOperationBase Members

    /// <summary>
    /// The &amp;&amp; short-circuits, so the base evaluation runs only after CheckPurchasePrice
    /// accepts the text for that row. The sale price override below works the same way.
    /// </summary>
    protected override bool PurchasePriceColumnEvaluate(CellPosition position, string text)
    {
        return CheckPurchasePrice(position.Row, text) &&
               base.PurchasePriceColumnEvaluate(position, text);
    }

    protected override bool SalePriceColumnEvaluate(CellPosition position, string text)
    {
        return CheckSalePrice(position.Row, text) &&
               base.SalePriceColumnEvaluate(position, text);
    }

    /// <summary>
    /// Each early step can end the save by returning: header validation, detail validation with
    /// true passed, a valid license, and BeforeOperationSaved. Cancelling either dialog, or any
    /// exception, clears details from price rules before returning. Only a full pass reaches
    /// OnOperationSaved.
    /// </summary>
    public override void OnOperationSave(bool saveAsNew)
    {
        if (OperationValidate() == false)
        {
            return;
        }

        if (!OperationDetailsValidate(true))
        {
            return;
        }

        var license = LicenseStatusConsumer.GetInstance();
        if (license == null || license.Status != LicenseConsumerStatus.Valid)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString("AdvancedOperations.Error.LicenseNotFound"));
            return;
        }

        if (BeforeOperationSaved() == false)
        {
            return;
        }

        PaymentSettings paymentSettings;

        // The change-returned choice is seeded from the Addin setting and written back only when
        // the payment dialog returns Ok, so a cancel leaves the stored choice untouched.
        using (var editNewPayment =
               new EditNewPayment(operation)
               {
                   ChangeIsReturned = Addin.CreditNoteChangeIsReturned
               })
        {
            if (editNewPayment.Run() != ResponseType.Ok)
            {
                ClearDetailsFromPriceRules();

                return;
            }

            Addin.CreditNoteChangeIsReturned = editNewPayment.ChangeIsReturned;
            paymentSettings = editNewPayment.GetSettings(this);
        }

        try
        {
            // External payments are processed before the operation is prepared and before the
            // CreditNoteChooser2 dialog is shown.
            paymentSettings.ProcessExternalPayments(operation);

            PrepareOperationForSaving();

            using (var editProgressDialog = new CreditNoteChooser2(operation))
            {
                if (editProgressDialog.Run() != ResponseType.Ok)
                {
                    ClearDetailsFromPriceRules(false);

                    return;
                }

                // The payment settings are notified only after that dialog returns Ok, with null
                // as the first argument.
                paymentSettings.OnAfterOperationSaved(null, true);
            }
        }
        catch (Exception exc)
        {
            // Any exception from payment processing, preparation or the dialog is shown as a
            // must-investigate error and ends the save.
            MessageError.ShowDialog(Translator.GetString("SaveExceptionMessage"), ErrorSeverity.MustInvestigate, exc);

            ClearDetailsFromPriceRules(false);

            return;
        }

        OnOperationSaved();

        // Close page or load new operation

        if (editMode)
        {
            // An edited document closes its page. A new one is replaced by a fresh blank credit
            // note so the next entry can start at once.
            OnPageClose();

            return;
        }

        CreateNewOperation(null);
    }

    protected override Message GetAskSaveEditDialog()
    {
        return new MessageOkCancel(Translator.GetString("Are you sure you want to save the changes?"), Empty,
                                   Translator.GetString("SaveChangesToOperation"), "SaveChangesToDocument");
    }

    protected override Message GetAskSaveNewDialog()
    {
        return new MessageOkCancel(Translator.GetString("Are you sure you want to save the new payment document?"), Empty,
                                   Translator.GetString("SaveNewDocument"), "SaveChangesToDocument");
    }

    protected override string GetNoValidRowsWarning()
    {
        return Translator.GetString("CreditNote.AddItemMessage");
    }

    /// <summary>
    /// Every row passes the lot quantity check on this page, whatever the item, row or showWarning
    /// value.
    /// </summary>
    protected override bool ValidateLotQuantity(Item item, BindList<CreditNoteDetail> tempSource, int row, bool showWarning)
    {
        return true;
    }

    #endregion

    #region IAutoSaveStateProvider Members

    /// <summary>
    /// The auto-save snapshot records the page under class name CreditNote, together with the
    /// current operation and read-only flag.
    /// </summary>
    public override AutoSavePageState GetCurrentState()
    {
        return new AutoSavePageState
        {
            ClassName    = "CreditNote",
            Operation    = operation,
            IsReadOnly   = isReadOnly
        };
    }

    #endregion

    #endregion
}

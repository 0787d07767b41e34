/*
 * Work page for creating, editing and saving debit notes, built on the shared operation page base.
 * Construction either loads an existing note by id or starts a new one with one empty detail row,
 * then sets up the grid. Saving runs validation, a license check, a payment dialog and a debit
 * note dialog in turn. After that it either closes the page in edit mode or resets it to a fresh
 * note. The grid shows VAT-inclusive sale prices and has no purchase price column.
 */
using System;
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Item = Warehouse.Business.Entities.Item;
using CRTranslator = Warehouse.AdvancedOperations.Resources.Strings;

internal sealed class DebitNotePage : WbpOperationBase<DebitNote, DebitNoteDetail>
{

    #region Constructors

    public DebitNotePage() :
        this(null)
    {
        // This constructor runs Prepare(null) first, through the chained call, and then places the
        // cursor in the item column of the new note's grid.
        cursorAtColumn = colItem.Index;
    }

    public DebitNotePage(int? o)
    {
        Prepare(o);
    }

    #endregion

    #region Properties

    public override string PageDescription
    {
        get { return CRTranslator.DebitNoteDescription; }
    }

    public override string HelpFile
    {
        get { return CRTranslator.DebitNoteHelpFile; }
    }

    public override string PageTitle
    {
        get
        {
            // The title is computed once and cached. Active operations get the print title,
            // existing notes in edit mode get the edit title with their formatted number, and
            // anything else gets the generic description.
            if (pageTitle == null)
                if (operation?.State == OperationState.Active)
                    pageTitle = Translator.GetString(CRTranslator.Print);
                else if (editMode && operation != null)
                    pageTitle = string.Format(CRTranslator.EditOperation, Translator.GetString(CRTranslator.DebitNote), operation.FormattedOperationNumber);
                else
                    pageTitle = Translator.GetString(CRTranslator.DebitNoteDescription);

            return pageTitle;
        }
    }

    #endregion

    #region Methods

    #region Overriden

    private void Prepare(int? o)
    {
        Image img = FormHelper.LoadLocalImage("image.debit_note.png");
        evbIcon.Add(img);
        img.Show();

        PartnerVisible = true;
        LocationVisible = true;
        UserVisible = true;
        DateVisible = true;

        // The discount button appears when at least one kind of discount, percent or value, is
        // allowed.
        if (BusinessDomain.AppConfiguration.AllowPercentDiscounts || BusinessDomain.AppConfiguration.AllowValueDiscounts)
            btnAddDiscount.Visible = true;

        btnAddRemoveVAT.Visible = true;

        // The import button is shown only when at least one data importer is registered.
        btnImport.Visible = BusinessDomain.DataImporters.Count > 0;

        CreateReceiptOfPrice(o);

        // The license check only reports a problem; it does not stop construction of the page.
        CheckLicense();
    }

    private void CreateReceiptOfPrice(int? o)
    {
        // With an id, the stored note is loaded and the partner, location, user and date are
        // copied from it. A missing note throws OperationNotFoundException to the caller.
        if (o.HasValue)
        {
            operation = DebitNote.GetById((long) o.Value);
            if (operation == null)
                throw new OperationNotFoundException();

            SetPartnerName(operation.PartnerId);
            SetLocationName(operation.LocationId);
            SetUserName(operation.UserId);
            SetDate(operation.Date);

            SetNote();

            SetOperationTotalAndEditMode();
        }
        else
        {
            // Without an id, a blank note is created with one detail row so the grid has a line to
            // type into. It is stamped with the logged-in user and the current workstation.
            operation = new DebitNote();
            operation.AddNewDetail();
            operation.LoggedUserId = BusinessDomain.LoggedInUser.Id;
            operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

            SetPartnerName();
            SetLocationName();
            SetUser(BusinessDomain.LoggedInUser);
            SetDate(BusinessDomain.Today);
            SetNote();

            SetOperationTotalAndNewMode();
        }

        // Grid setup is shared by both branches. It also reruns when a new note is saved, because
        // the page then calls this method with null to reset.
        InitializeGrid();
        BindGrid();
        LoadGridsAndPanelsState();
    }

    public override void LoadOperation(Operation o)
    {
        base.LoadOperation(o);

        // After the base load, the Document number and DocumentDate custom properties are copied
        // from the source operation onto this page's note.
        operation.SetPropertyValue(CRTranslator.Document, o.GetIntPropertyValue(CRTranslator.Document));
        operation.SetPropertyValue(CRTranslator.DocumentDate, o.GetDateTimePropertyValue(CRTranslator.DocumentDate));
    }

    protected override void InitializePurchasePriceColumn(ColumnController o)
    {
        // no purchase price column
    }

    protected override void InitializeSalePriceColumn(ColumnController o)
    {
        base.InitializeSalePriceColumn(o);
        // Binds the price cell to the tax-inclusive sale price and renames the header to match.
        colSalePrice.ListCell.PropertyName = "SellPriceWithTax";
        colSalePrice.HeaderText = Translator.GetString(CRTranslator.SellPriceWithVat);
    }

    public override void OnPageAdding()
    {
        //check if the user has restrictions for this operation
        if (!BusinessDomain.RestrictionTree.HasAccess(CRTranslator.DebitNote))
            throw new WorkPageAddException(Translator.GetString("You don't have access to Debit Note operation"));

        OnPageAddingFinish();
    }

    private static void CheckLicense()
    {
        // The flag is set after the first error dialog, so while it stays set, later checks return
        // at once and the dialog appears at most once.
        if (LicenseStatusConsumer.GetFeatureFlag03())
            return;

        LicenseStatusConsumer manager = LicenseStatusConsumer.GetInstance();
        if (manager?.Status == LicenseConsumerStatus.Correct)
            return;

        LicenseManager.ShowErrorDialog(Translator.GetString("Its license is invalid"));

        LicenseStatusConsumer.SetFeatureFlag03(true);
    }

    public override void OnOperationSave(bool printSlip)
    {
        // Checks run in this order: header, detail rows, license, then the base pre-save hook. Any
        // failure returns without saving.
        if (!OperationValidate(true))
            return;

        if (!OperationDetailsValidate(true))
            return;

        LicenseStatusConsumer manager = LicenseStatusConsumer.GetInstance();
        if (manager?.Status != LicenseConsumerStatus.Correct)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString("No valid license"));
            return;
        }

        if (!BeforeOperationSaved())
            return;

        PaymentSettings settings;
        using (EditNewPayment dialog = new EditNewPayment(operation))
        {
            // The change-returned choice is preloaded from the add-in settings and written back
            // after Ok, so it carries over to the next debit note.
            dialog.ChangeIsReturned = Addin.DebitNoteChangeIsReturned;

            if (dialog.Run() != ResponseType.Ok)
            {
                ClearDetailsFromPriceRules(true);
                return;
            }

            Addin.DebitNoteChangeIsReturned = dialog.ChangeIsReturned;
            settings = dialog.GetSettings(this);
        }

        try
        {
            // A failure here or inside the debit note dialog lands in the catch below. There the
            // error is shown, ClearDetailsFromPriceRules(false) is called and the page stays open.
            settings.ProcessExternalPayments(operation);

            operation.CommitPriceGroup = GetOperationPriceGroup();
            PrepareOperationForSaving();

            using (DebitNoteDialog dialog = new DebitNoteDialog(operation))
            {
                if (dialog.Run() != ResponseType.Ok)
                {
                    ClearDetailsFromPriceRules(true);

                    return;
                }

                // Runs only when the debit note dialog returns Ok.
                settings.OnAfterOperationSaved(null, true);
            }
        }
        catch (Exception ex)
        {
            MessageError.ShowDialog(Translator.GetString(CRTranslator.UnableToProcessLoyaltyOperation), ErrorSeverity.Error, ex);

            ClearDetailsFromPriceRules(false);

            return;
        }

        OnOperationSaved();

        // In edit mode the page closes after saving; in new mode a blank note is loaded for the
        // next entry.
        if (editMode)
            OnPageClose();
        else
            CreateReceiptOfPrice(null);
    }

    protected override void CommitOperation()
    {
        // Commits with the same price group that was assigned to the operation before the debit
        // note dialog.
        operation.CommitChanges(GetOperationPriceGroup());
    }

    protected override Message GetAskSaveEditDialog()
    {
        return new MessageOkCancel(Translator.GetString(CRTranslator.EditDebitNote), string.Empty, Translator.GetString("Save the debit note"), "image.debit_note.png");
    }

    protected override Message GetAskSaveNewDialog()
    {
        return new MessageOkCancel(Translator.GetString(CRTranslator.NewDebitNote), string.Empty, Translator.GetString(CRTranslator.RecordOfPrice), "image.debit_note.png");
    }

    protected override string GetNoValidRowsWarning()
    {
        return Translator.GetString(CRTranslator.DebitNoteNoValidRows);
    }

    protected override string GetInsufficientAvailabilityWarning()
    {
        return Translator.GetString(CRTranslator.DebitNoteInsufficientAvailability);
    }

    /// <summary>
    /// Purchase prices are accepted as they are, which matches the absent purchase price column.
    /// </summary>
    protected override bool ValidatePurchasePrice(Item itemCache, int columnIndex, bool showMessage)
    {
        return true;
    }

    #endregion

    #region IPendingOperationResumable Members

    public override AutoSavePageState GetCurrentState()
    {
        // Snapshot used to resume a pending page; the class name tells which page type to
        // recreate.
        return new AutoSavePageState
        {
            ClassName = "DebitNotePage",
            Operation = operation,
            IsReadOnly = isReadOnly
        };
    }

    #endregion

    #endregion

}

/*
 * Provides the editing page for a consignment return, where the user sets how much of each
 * consigned item goes back. Constructing the page loads an existing return by id or starts a new
 * one, then builds a grid in which only the quantity cell can be edited. Each quantity entered is
 * checked against the remaining consigned quantity, and the whole set is checked again before
 * saving. Saving runs in a fixed order: validation, a license check, optional confirmation,
 * commit, an optional protocol print, and then the page closes.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System;
using System.Linq;

internal sealed class ConsignmentReturnPage : WbpOperationBase<Warehouse.AdvancedOperations.Business.Operations.ConsignmentReturn, ConsignmentReturnDetail>
{
    public ConsignmentReturnPage()
        : this(null)
    {
        // Runs after initForm through the chained constructor, so new pages open with the cursor
        // already in the quantity column.
        cursorAtColumn = colQuantity.Index;
    }

    public ConsignmentReturnPage(long? id)
    {
            initForm(id);
    }

    public override string PageDescription
    {
        get { return "Use this window for creating new or editing existing consignment returns"; }
    }

    public override string HelpFile
    {
        get { return "html/pages/advancedOperations/consignmentReturn.html"; }
    }

    public override string PageTitle
    {
        get
        {
            // The title is built once and cached in pageTitle. A closed consignment takes
            // precedence over edit mode.
            if (pageTitle == null)
            {
                if (operation?.State == ConsignmentState.Closed)
                {
                    pageTitle = Translator.GetString("Closed consignment - return");
                }
                else if (editMode && operation != null)
                {
                    pageTitle = String.Format("{0}: {1}",
                                              Translator.GetString("Consignment return"),
                                              operation.FormattedOperationNumber);
                }
                else
                {
                    pageTitle = Translator.GetString("Use this window for creating new or editing existing consignment returns");
                }
            }

            return pageTitle;
        }
    }

    private void initForm(long? id)
    {
        // add icon
        var image = FormHelper.LoadLocalImage("Consignment.Image.consignmentReturn.png");
        evbIcon.Add(image);
        image.Show();

        PartnerVisible = true;
        LocationVisible = true;
        UserVisible = true;
        DateVisible = true;

        // The import button is shown only when at least one data importer is registered.
        btnImport.Visible = BusinessDomain.DataImporters.Count > 0;

        ReInitializeForm(id);
        // Partner and location are fixed by the consignment being returned, so the user cannot
        // change them here.
        PartnerSensitive = LocationSensitive = false;
        if (partner != null)
            PartnerFocus();

        // Rows come only from the consignment, so the user cannot add new ones from the grid.
        GridNavigator.CanCreateNewRow = () => { return false; };

        // test of license
        CheckLicense();
    }

    protected override void ReInitializeForm(long? id)
    {
        base.ReInitializeForm(id);

        if (id.HasValue)
        {
            // An id that matches no stored return throws rather than leaving the page with a null
            // operation.
            operation = Warehouse.AdvancedOperations.Business.Operations.ConsignmentReturn.GetById(id.Value);
            if (operation == null)
            {
                throw new OperationNotFoundException();
            }
            SetPartnerName(operation.PartnerId);
            SetLocationName(operation.LocationId);
            SetUserName(operation.UserId);
            SetDate(operation.Date);
            SetNote(null);
            SetOperationTotalAndEditMode();

            // Fills the details with the consigned items, so remaining quantities are known before
            // the grid is bound.
            Warehouse.AdvancedOperations.Business.Operations.Consignment.LoadConsignment(operation, editMode);
        }
        else
        {
            operation = new Warehouse.AdvancedOperations.Business.Operations.ConsignmentReturn();
            // A new return starts with one empty detail, so the grid has a row to show before a
            // consignment is loaded.
            operation.AddNewDetail();
            operation.LoggedUserId = Warehouse.Business.BusinessDomain.LoggedInUser.Id;
            operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

            SetPartnerName();
            SetLocationName();
            SetUser(BusinessDomain.LoggedInUser);
            SetDate(BusinessDomain.Today);
            SetNote(null);
            SetOperationTotalAndNewMode();
        }

        // The grid is built and bound only after operation is set, because binding reads its
        // details.
        InitializeGrid();
        BindGrid();
        LoadGridsAndPanelsState();
    }

    private static void CheckLicense()
    {
        // Once this flag is set below, later calls return here and the error dialog is not shown
        // again.
        if (LicenseStatusConsumer.GetFeatureFlag01())
            return;

        if (LicenseStatusConsumer.GetInstance()?.Status == Warehouse.Business.Licensing.LicenseConsumerStatus.Active)
            return;

        LicenseManager.ShowErrorDialog(Translator.GetString("Please activate your license. Please check the product website for further details."));
        LicenseStatusConsumer.SetFeatureFlag01(true);
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();

        // Every column is locked first, then the quantity column is reopened, so it is the only
        // one that can be edited.
        foreach (Column column in grid.ColumnController)
            column.ListCell.IsEditable = false;

        colQuantity.ListCell.IsEditable = true;
    }

    protected override void DateFocusNext()
    {
        // Moving on from the date field lands in the quantity cell of the last row.
        EditGridCell(grid.Model.Count - 1, colQuantity.Index);
    }

    public override void LoadOperation(Operation o)
    {
        base.LoadOperation(o);
        // The cast throws if o is not a consignment, so only consignments can be loaded into this
        // page.
        Warehouse.AdvancedOperations.Business.Operations.Consignment.LoadConsignment(operation, new[] { (Warehouse.AdvancedOperations.Business.Operations.Consignment)o }, editMode);
    }

    protected override void LoadOperationDetails(Operation o)
    {
        base.LoadOperationDetails(o);

        // copy helper properties
        var dets = o.DetailsBase.ToList();
        // Copies are matched by index, so the source must have at least as many details as
        // operation, or the indexer throws.
        for (int i = 0; i < operation.Details.Count; i++)
        {
            var src = dets[i];
            var ret = operation.Details[i];

            ret.LotId = src.LotId;
            ret.Lot = src.Lot;
            ret.SerialNumber = src.SerialNumber;
            ret.ExpirationDate = src.ExpirationDate;
            ret.ProductionDate = src.ProductionDate;
            ret.LotLocation = src.LotLocation;
        }
    }

    protected override void InitializePurchasePriceColumn(ColumnController cc)
    {
        // no prices
    }

    protected override void InitializeQuantityColumn(ColumnController columns)
    {
        var cellQty = new CellTextQuantity("Consignment.Image.consignmentQty.png");
        var column = new Column(Translator.GetString("Return"), cellQty, 0.1) { MinWidth = 70 };
        // Adds the Return column ahead of whatever the base method adds.
        columns.Add(column);
        base.InitializeQuantityColumn(columns);
    }

    protected override bool QtyColumnEvaluate(ref int row, double value)
    {
        var detail = operation.Details[row];
        // The value is stored before the check, so an invalid amount stays on the detail until it
        // is corrected. OperationDetailsValidate rejects it again when the page is saved.
        detail.Quantity = value;

        // validate
        if (value > detail.RemainingConsignedQuantity)
        {
            // While the page is closing, the value is rejected without a dialog.
            if (pageCloseRequested)
                return false;

            MessageError.ShowDialog(Translator.GetString("Returned quantity cannot be larger than remaining consigned quantity!"));

            // keep quantity
            var edited = grid.EditedCellValue;
            // Reopens the same cell and puts back the typed text, so the user can correct it. For
            // example, entering 7 when 5 remain brings back 7 for editing.
            EditGridCell(row, colQuantity.Index);
            grid.EditedCellValue = edited;
            return false;
        }

        LotsEvaluate(operation.Details, detail, false);
        return true;
    }

    protected override bool EditGridField(int row, int column)
    {
        // Rows past the end of the details list can never be edited.
        return row < operation.Details.Count && base.EditGridField(row, column);
    }

    protected override bool OperationDetailsValidate(bool noSpecialValidation, bool zeroConsignmentsIsSpecialCase = false, bool zeroConsignmentsIsSpecialCaseOnConfirmation = false)
    {
        if (base.OperationDetailsValidate(noSpecialValidation, zeroConsignmentsIsSpecialCase, zeroConsignmentsIsSpecialCaseOnConfirmation) == false)
            return false;

        // Over-returned rows fail here without a message, because QtyColumnEvaluate already
        // reported them when they were entered.
        if (operation.Details.Any(x => x.Quantity > x.RemainingConsignedQuantity))
            return false;

        // no quantity
        if (editMode == false && operation.Details.All(x => x.Quantity <= 0))
        {
            OperationDetailValidationWarning(Translator.GetString("Empty quantity cannot be saved"), noSpecialValidation);
            EditGridField(0, colQuantity.Index);
            return false;
        }

        return true;
    }

    public override void OnOperationSave(bool autoPrintProtocol)
    {
        if (!OperationValidate())
            return;

        if (!OperationDetailsValidate(true))
            return;

        // test of license
        if (LicenseStatusConsumer.GetInstance()?.Status != Warehouse.Business.Licensing.LicenseConsumerStatus.Active)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString("Please activate your license. Please check the product website for further details."));
            return;
        }

        if (BeforeOperationSaved() == false)
            return;

        // Ask for confirmation
        if (autoPrintProtocol)
        {
            Message confirmDlg;
            if (editMode)
            {
                confirmDlg = new MessageOkCancel(
                    Translator.GetString("Save changes"),
                    string.Empty,
                    Translator.GetString("Save changes to the consignment operation?"), OK);
            }
            else
            {
                confirmDlg = new MessageOkCancel(
                    Translator.GetString("Save operation"),
                    string.Empty,
                    Translator.GetString("Save the consignment return?"), OK);
            }

            if (!TryAskForConfirmation(confirmDlg))
                return;
        }

        // save operation
        try
        {
            PrepareOperationForSaving();
            CommitOperation();
        }
        catch (Exception ex)
        {
            MessageError.ShowDialog(Translator.GetString("Consignment cannot be saved"), ErrorSeverity.Serious, ex);
            // On failure the page stays open and the details are cleared from price rules before
            // the user tries again.
            ClearDetailsFromPriceRules();
            return;
        }

        bool printProtocol = false;
        // A stored answer of Yes prints without asking, and No skips printing. Only NotSet shows
        // the question, and ticking remember stores the answer for later saves.
        if (Warehouse.Component.Printing.PrinterHelper.IsPrintingAvailable())
        {
            var printDocAnswer = BusinessDomain.AppConfiguration.GetPrintDocument<Warehouse.AdvancedOperations.Business.Documents.ConsignmentReturnProtocol>();
            if (printDocAnswer == AskDialogState.NotSet)
            {
                using (var exitDlg = new MessageYesNoRemember(Translator.GetString("Protocol"),
                                                              string.Empty,
                                                              Translator.GetString("Do you wish to print a protocol?"), OK))
                {
                    var answer = exitDlg.Run();
                    printProtocol = answer == Gtk.ResponseType.Yes;
                    if (exitDlg.RememberChoice)
                    {
                        BusinessDomain.AppConfiguration.SetPrintDocument<Warehouse.AdvancedOperations.Business.Documents.ConsignmentReturnProtocol>(answer == Gtk.ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);
                    }
                }
            }
            else if (printDocAnswer == AskDialogState.Yes)
            {
                printProtocol = true;
            }
        }

        // Printing waits until pending operation work has finished, so the protocol is built from
        // the committed operation.
        if (printProtocol && WaitForPendingOperationCompletion())
        {
            try
            {
                var protocol = new Warehouse.AdvancedOperations.Business.Documents.ConsignmentReturnProtocol(operation);

                FormHelper.PrintPreviewObject(protocol);
            }
            catch (Exception ex)
            {
                MessageError.ShowDialog(Translator.GetString("Cannot load data to print for unknown reason"), ErrorSeverity.Serious, ex);
            }
        }

        // close form
        OnOperationSaved();
        OnPageClose();
    }

    protected override void CommitOperation()
    {
        operation.Commit();
    }

    protected override Message GetAskSaveEditDialog()
    {
        return new MessageOkCancel(
            Translator.GetString("Save changes"),
            string.Empty,
            Translator.GetString("Save changes to the consignment operation?"), OK);
    }

    protected override Message GetAskSaveNewDialog()
    {
        return new MessageOkCancel(
            Translator.GetString("Save operation"),
            string.Empty,
            Translator.GetString("Save the consignment operation?"), OK);
    }

    protected override string GetNoValidRowsWarning()
    {
        return Translator.GetString("There are no rows with positive quantity. Consignment return cannot be saved");
    }

    protected override string GetInsufficientAvailabilityWarning()
    {
        return Translator.GetString("Returned quantity cannot be bigger then remaining disposable consignment!");
    }
}

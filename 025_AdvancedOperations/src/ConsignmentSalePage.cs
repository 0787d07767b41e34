/*
 * Sale page for goods held on consignment: it loads an existing consignment and lets the user
 * change only the quantity of each row. Rows come from the loaded operation, because adding grid
 * rows is turned off and editing stops past the last detail. A quantity above a row's remaining
 * consigned amount is refused while editing and again at validation. Saving also depends on the
 * license consumer status. After a new sale is saved, the page closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Dialogs;

using Warehouse.Business.Operations;
using Warehouse.Business.Licensing;
using CRTranslator = Warehouse.AdvancedOperations.Resources.Strings;

internal sealed class ConsignmentSalePage : WbpSale<ConsignmentSale, ConsignmentSaleDetail>
{
    public ConsignmentSalePage() : this(null) 
    {
        // Runs after the chained constructor, so the cursor starts in the quantity column only for
        // a page opened without an id.
        cursorAtColumn = colQuantity.Index;
    }

    public ConsignmentSalePage(long? o)
        : base(o)
    {
    }

    public override string PageDescription => CRTranslator.CreateNewConsignmentSale;

    public override string HelpFile => PackageInfo.HelpLink("Operations/Commitment_to_sell-Consignment_Sale/Create_new_Sale_on_Consignments");

    public override string PageTitle
    {
        get 
        {
            // The title is worked out on first read and then cached in pageTitle, so later state
            // changes do not update it.
            if (pageTitle == null) 
            {
                if (operation?.State == OperationState.InProgress) 
                {
                    pageTitle = CRTranslator.ContinueWorkOnOperation;
                } 
                else if (editMode && operation != null) 
                {
                    pageTitle = String.Format("{0} {1}", CRTranslator.ConsignmentCardTitle, operation.FormattedOperationNumber);
                }
                else
                {
                    pageTitle = CRTranslator.CreateNewConsignmentSale;
                }
            }

            return pageTitle;
        }
    }

    protected override void InitializeForm(long? o)
    {
        Image image = FormHelper.LoadLocalImage("consignment_sale_16x16.png");
        evbIcon.Add(image);
        image.Show();

        PartnerVisible = true;
        LocationVisible = true;
        UserVisible = true;
        DateVisible = true;

        btnImport.Visible = BusinessDomain.DataImporters.Count > 0;

        ReInitializeForm(o);

        // Set after ReInitializeForm, so partner and location stay read-only once the consignment
        // has been loaded.
        PartnerSensitive = LocationSensitive = false;

        if (partner != null)
        {
            PartnerFocus(true);
        }

        //New rows cannot be added
        this.GridNavigator.CanCreateNewRow = () => false;

        ShowTestConsumerWarning();
    }

    protected override void ReInitializeForm(long? o)
    {
        base.ReInitializeForm(o);

        if (o != null)
        {
            Consignment.LoadConsignment(this.operation, editMode);
        }
    }

    protected override ConsignmentSale GetById(long o)
    {
        return ConsignmentSale.GetConsignmentSaleById(o);
    }

    private static void ShowTestConsumerWarning()
    {
        // The message appears at most once: after it has been shown the flag is set, and later
        // calls return here.
        if (LicenseStatusConsumer.GetFeatureFlag01())
        {
            return;
        }

        if (LicenseStatusConsumer.GetInstance()?.Status == LicenseConsumerStatus.Test)
        {
            return;
        }

        LicenseManager.ShowErrorDialog(CRTranslator.TestWarningMessageText1);

        LicenseStatusConsumer.SetFeatureFlag01(true);
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();

        //All editable columns are not editable
        foreach (Column c in this.grid.ColumnController)
        {
            // Every column is locked first and quantity is unlocked afterwards, so quantity stays
            // editable whatever columns the base added.
            c.ListCell.IsEditable = false;
        }

        this.colQuantity.ListCell.IsEditable = true;
    }

    protected override void DateFocusNext()
    {
        // Moving on from the date field jumps to the quantity cell of the last grid row.
        EditGridCell(grid.Model.Count - 1, colQuantity.Index);
    }

    public override void LoadOperation(Warehouse.Business.Operations.Operation o)
    {
        base.LoadOperation(o);

        var operation = this.operation;
        var consignments = new List<Consignment>();
        consignments.Add((Consignment) o);
        Consignment.LoadConsignment(operation, consignments, editMode);
    }

    protected override void LoadOperationDetails(Warehouse.Business.Operations.Operation o)
    {
        base.LoadOperationDetails(o);

        var details = o.DetailsBase.ToList();

        // Copies lot data row by row by position, so o must have at least as many details as
        // this.operation, in the same order.
        for (int i = 0; i < this.operation.Details.Count; i++)
        {
            var from = details[i];
            var to = this.operation.Details[i];

            to.LotId = from.LotId;
            to.Lot = from.Lot;
            to.SerialNumber = from.SerialNumber;
            to.ExpirationDate = from.ExpirationDate;
            to.ProductionDate = from.ProductionDate;
            to.LotLocation = from.LotLocation;
        }
    }

    /// <summary>
    /// Left empty so that no purchase price column is added to this page.
    /// </summary>
    protected override void InitializePurchasePriceColumn(ColumnController o)
    {
    }

    protected override void InitializeQuantityColumn(ColumnController o)
    {
        var quantityCell = new CellTextQuantity(BusinessDomain.AppConfiguration.QuantityPrecision);
        // Added before the base call, so this Stock column comes ahead of whatever columns the
        // base adds.
        var quantityColumn = new Column(CRTranslator.Stock, quantityCell, 0.10){ MinWidth = 70};
        o.Add(quantityColumn);

        base.InitializeQuantityColumn(o);
    }

    protected override bool QtyColumnEvaluate(ref int index, double value)
    {
        var detail = operation.Details[index];

        //Quantity
        detail.Quantity = value;

        if (value > detail.RemainingConsignedQuantity)
        {
            // While the page is closing, the value is refused without showing a dialog.
            if (this.pageCloseRequested) {
                return false;
            }

            MessageError.ShowDialog(CRTranslator.InsufficientAvailability, ErrorSeverity.Warning);

            //Focus Stay on the same cell
            var val = this.grid.EditedCellValue;
            EditGridCell(index, colQuantity.Index);
            this.grid.EditedCellValue = val;

            return false;
        }

        //Continue with lots
        LotsEvaluate(operation.Details, detail, false);

        return true;
    }

    protected override bool EditGridField(int gridRow, int colIndex)
    {
        // Refuses any row at or past the detail count, matching the ban on new rows.
        return gridRow < this.operation.Details.Count && base.EditGridField(gridRow, colIndex);
    }

    protected override bool OperationDetailsValidate(bool reportErrors, bool validateCustomFields = false, bool rejectAllEmptyDetails = false)
    {
        if (!base.OperationDetailsValidate(reportErrors, validateCustomFields, rejectAllEmptyDetails))
        {
            return false;
        }

        // Refuses silently, with no message, whatever reportErrors says.
        if (operation.Details.Any(o => o.Quantity > o.RemainingConsignedQuantity))
        {
            return false;
        }

        if (!editMode)
        {
            //Make sure that we have something different to 0 into the grid
            if (operation.Details.All(d => d.Quantity <= 0d))
            {
                OperationDetailValidationWarning(CRTranslator.OperationEmpty, reportErrors);
                EditGridField(0, colQuantity.Index); //Focus on the first row...
                return false;
            }
        }

        return true;
    }

    public override void OnOperationSave(bool reprint)
    {
        // Saving goes ahead only when the license consumer status is Test; otherwise a message is
        // shown and nothing is saved.
        if (LicenseStatusConsumer.GetInstance()?.Status != LicenseConsumerStatus.Test)
        {
            LicenseManager.ShowErrorDialog(CRTranslator.TestWarningMessageText2);
            return;
        }

        base.OnOperationSave(reprint);
    }

    protected override void OnOperationSaved(Warehouse.Business.Operations.Operation o = null, long? id = null)
    {
        base.OnOperationSaved(o, id);

        if (!editMode)
        {
            // A new sale closes the page once saved; in edit mode the page stays open.
            OnPageClose();
        }
    }

    protected override Warehouse.Presentation.Dialogs.Message GetAskSaveEditDialog()
    {
        return new MessageOkCancel(
            CRTranslator.WarnSaveEditedConsignment,
            String.Empty,
            CRTranslator.ConfirmSaveEditedConsignment,
            "save_operation_16x16.png");
    }

    protected override Warehouse.Presentation.Dialogs.Message GetAskSaveNewDialog()
    {
        return new MessageOkCancel(
            CRTranslator.WarnSaveNewConsignment,
            String.Empty,
            CRTranslator.ConfirmSaveNewConsignment,
            "save_operation_16x16.png");
    }

    protected override string GetNoValidRowsWarning()
    {
        return CRTranslator.WarnOperationConsignmentHasNoRows;
    }

    protected override string GetInsufficientAvailabilityWarning()
    {
        return CRTranslator.InsufficientAvailability;
    }
}

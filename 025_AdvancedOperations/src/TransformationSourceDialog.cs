/*
 * Lets the user pick one or more existing documents of a chosen operation type as the source for a
 * conversion. A type combo drives the whole dialog. The column, preview and loading overrides all
 * read the combo's current value, and they stay consistent only because its change handler
 * rebuilds the preview, the columns and the list together. GetEntities maps the type to its loader
 * and decides which fields the search matches. Confirming checks the license for multi-selection
 * before handing off to the base dialog, and totals are summed per selected document in the chosen
 * currency.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Object = System.Object;

internal sealed class TransformationSourceDialog : ChooseOperationBase<object>
{
    /// <summary>
    /// Holds the source operation type. Every override below casts its selected value to
    /// OperationType.
    /// </summary>
    private ComboBox GComboFilterOperationType;

    /// <summary>
    /// The base is given OperationType.Unknown because the real type comes from the combo. The
    /// annul button is hidden, in line with the empty AnnulOperation override.
    /// </summary>
    public TransformationSourceDialog()
        : base(DocumentChoiceType.Operation, OperationType.Unknown)
    {
        btnAnnul.Visible = false;
    }

    public override string HelpFile
    {
        get { return "fw_WbpPromotion"; }
    }

    /// <summary>
    /// The key ignores the choice type, so one saved filter state serves every source type.
    /// GetEntities saves under this key after each load.
    /// </summary>
    protected override string GetQueryStateKey(DocumentChoiceType o)
    {
        return typeof(TransformationSourceDialog).FullName;
    }

    protected override Image GetSmallIcon()
    {
        return FormHelper.LoadLocalImage("operation_16x16_transformation");
    }

    protected override Image GetIcon()
    {
        return FormHelper.LoadLocalImage("operation_22x22_transformation");
    }

    protected override void InitializeForm()
    {
        // The combo is created and loaded with the last used source type before the base form is
        // set up, so overrides that read its selected value already find one.
        GComboFilterOperationType = new ComboBox();
        GComboFilterOperationType.Load(Configuration.AllTransformableOperations, "Key", "Value", Configuration.Addin.LastTransformationSourceType);
        GComboFilterOperationType.Changed += HandleGCombFilterOperationTypeChanged;

        base.InitializeForm();

        // The date range widgets are detached and re-attached at table row 2, so the new Type row
        // can sit at row 1 above them.
        tableFilter.Remove(reportFilterDateRange.Label);
        tableFilter.Remove(reportFilterDateRange.EntryWidget);

        tableFilter.Attach(reportFilterDateRange.Label, 0, 1, 2U, 3U, AttachOptions.Fill, AttachOptions.Shrink, 0U, 0U);
        tableFilter.Attach(reportFilterDateRange.EntryWidget, 1, 3U, 2U, 3U, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0U, 0U);

        tableFilter.Attach(new Label(Translator.GetString("Type")), 0U, 1U, 1U, 2U, AttachOptions.Fill, AttachOptions.Fill, 0U, 0U);
        tableFilter.Attach(GComboFilterOperationType, 1U, 3U, 1U, 2U, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0U, 0U);

        tableFilter.ShowAll();

        btnOK.SetChildImage(FormHelper.LoadLocalImage("general_16x16_execute"));
        btnOK.SetChildLabelText(Translator.GetString("Execute conversion"));
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();
        // Multiple selection is enabled here, but btnOK_Clicked accepts more than one selected
        // document only with a valid license.
        grid.AllowMultipleSelect = true;
    }

    /// <summary>
    /// The preview and the columns are rebuilt for the new type before the list is reloaded,
    /// because both depend on the combo value. The choice is then saved, so the next dialog opens
    /// on it.
    /// </summary>
    private void HandleGCombFilterOperationTypeChanged(object sender, EventArgs e)
    {
        UpdatePreviewWidget();
        RefreshGridColumns();
        RefreshEntities();

        Configuration.Addin.LastTransformationSourceType = (OperationType) GComboFilterOperationType.GetSelectedValue();
        grid.GrabFocus();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgChoose.Title = Translator.GetString("Conversion source");
    }

    /// <summary>
    /// The loader is chosen from the combo rather than from operationType. operationType is only
    /// updated after loading succeeds.
    /// </summary>
    protected override void GetEntities()
    {
        var filter = GetFilter();

        var o = (OperationType) GComboFilterOperationType.GetSelectedValue();

        switch (o)
        {
            case OperationType.Purchase:
                entities = new BindingListModel<object>(Purchase.GetAll(filter));
                break;

            case OperationType.Sale:
                // Sales are requested in any document state, not only the default one.
                entities = new BindingListModel<object>(Sale<SaleDetail>.GetAll(filter, OperationType.Sale, OperationDocumentState.Any), true);
                break;

            case OperationType.Waste:
                entities = new BindingListModel<object>(Waste.GetAll(filter));
                break;

            case OperationType.StockTaking:
                entities = new BindingListModel<object>(StockTakingOperation.GetAll(filter));
                break;

            case OperationType.Production:
            // Both production types share one loader, and so do both transfer types.
            case OperationType.ProductionByRecipe:
                entities = new BindingListModel<object>(ComplexProduction.GetAll(filter));
                break;

            case OperationType.TransferBetweenLevels:
            case OperationType.TransferBetweenWarehouses:
                entities = new BindingListModel<object>(Transfer.GetAll(filter));
                break;

            case OperationType.DebitNote:
                entities = new BindingListModel<object>(DebitNote.GetAll(filter));
                break;

            case OperationType.CreditNote:
                entities = new BindingListModel<object>(CreditNote.GetAll(filter));
                break;

            case OperationType.Return:
                entities = new BindingListModel<object>(Return.GetAll(filter));
                break;

            case OperationType.InvoiceIssued:
                // Issued invoices come back as Invoice documents, not Operation objects.
                // LoadOperationAndGetTotal and GetTotalInCurrency therefore handle them on a
                // separate branch.
                entities = new BindingListModel<object>(Warehouse.Business.Documents.Invoice.GetAllIssued(filter, false));
                break;

            case OperationType.ProformaInvoice:
                entities = new BindingListModel<object>(ProformaInvoice.GetAll(filter));
                break;

            case OperationType.SalesOrder:
                entities = new BindingListModel<object>(SalesOrder.GetAll(filter));
                break;

            case OperationType.PurchaseOrder:
                entities = new BindingListModel<object>(PurchaseOrder.GetAll(filter));
                break;  

            case OperationType.PurchaseReturn:
                entities = new BindingListModel<object>(PurchaseReturn.GetAll(filter));
                break; 

            case OperationType.WarrantyCard:
                entities = new BindingListModel<object>(WarrantyCard.GetAll(filter));
                break;

            case OperationType.WriteOff:
                entities = new BindingListModel<object>(WriteOff.GetAll(filter));
                break;

            case OperationType.Offer:
                entities = new BindingListModel<object>(Offer.GetAll(filter));
                break; 

            case OperationType.Promotion:
                // Promotions are loaded by period instead of by the full filter. The filter whose
                // fields include OperationDate supplies the start bound (Values[0]) and the end
                // bound (Values[1]). If no such filter exists, both bounds are null.
                var dateRangeFilter = this.GetFilter().Filters.FirstOrDefault(x => x.FilteredFields.Any(field => field == DataField.OperationDate));
                entities = new BindingListModel<object>(Promotion.GetAll((DateTime?) dateRangeFilter?.Values[0], (DateTime?) dateRangeFilter?.Values[1]));
                break;

            case OperationType.ProductPriceChange:
                entities = new BindingListModel<object>(PriceChange.GetAll(filter));
                break;

            default:
                // Any type without a case throws, including one that appears in
                // AllTransformableOperations but is not handled here.
                throw new ArgumentOutOfRangeException(nameof(o), o, "Unsupported operation type");
        }

        // These groups set the fields the text search matches. Waste, stock taking, transfers and
        // production match on number and date. Partner documents also match on partner, notes on
        // invoice number, issued invoices on invoice number and recipient, and promotions and
        // price changes on number only.
        if ((o == OperationType.Waste) || (o == OperationType.StockTaking) || (o == OperationType.TransferBetweenLevels) || (o == OperationType.TransferBetweenWarehouses) || (o == OperationType.Production) || (o == OperationType.ProductionByRecipe))
        {
            entities.FilterProperties.Add(new string[] {OperationField.Number, OperationField.Date});
        }
        else if ((o == OperationType.Purchase) || (o == OperationType.Sale) || (o == OperationType.WriteOff) || (o == OperationType.PurchaseOrder) || (o == OperationType.Offer) || (o == OperationType.ProformaInvoice) || (o == OperationType.SalesOrder) || (o == OperationType.WarrantyCard) || (o == OperationType.Return) || (o == OperationType.PurchaseReturn))
        {
            entities.FilterProperties.Add(new string[] {OperationField.Number, OperationField.Date, OperationField.Partner});
        }
        else if ((o == OperationType.DebitNote) || (o == OperationType.CreditNote))
        {
            entities.FilterProperties.Add(new string[] {InvoiceField.Number, OperationField.Date, OperationField.Partner});
        }
        else if (o == OperationType.InvoiceIssued)
        {
            entities.FilterProperties.Add(new string[] {InvoiceField.Number, OperationField.Date, InvoiceField.Recipient});
        }
        else if ((o == OperationType.ProductPriceChange) || (o == OperationType.Promotion))
        {
            entities.FilterProperties.Add(new string[] {OperationField.Number});
        }

        // The selection is cleared because the previously selected rows belonged to the list that
        // was just replaced.
        this.operationType = o;
        this.grid.Selection.Clear();
        DocumentQueryState.SetByClass(queryStateKey, filter);
    }

    /// <summary>
    /// Issued invoices show their invoice number, and every other type shows the operation number.
    /// </summary>
    protected override void AddNumberColumn(ColumnController o)
    {
        OperationType selectedValue = (OperationType) GComboFilterOperationType.GetSelectedValue();
        ColumnController columnController = o;
        Column column;

        if (selectedValue != OperationType.InvoiceIssued)
        {
            column = new Column(Translator.GetString("Numbering on device"), new CellTextDocumentNumber(OperationField.Number), 0.1, OperationField.Number);
            column.MinWidth = 90;
        }
        else
        {
            column = new Column(Translator.GetString("Invoice number"), new CellTextDocumentNumber(InvoiceField.Number), 0.1, InvoiceField.Number);
            column.MinWidth = 90;
        }

        columnController.Add(column);
    }

    protected override void AddDateColumn(ColumnController o)
    {
        OperationType selectedValue = (OperationType) GComboFilterOperationType.GetSelectedValue();

        // Promotions replace the single date column with start date, end date and a status column.
        if (selectedValue == OperationType.Promotion)
        {
            o.Add(new Column(Translator.GetString("Start date"), new CellTextDate("Start date"), 0.10, "Start date") {MinWidth = 80});
            o.Add(new Column(Translator.GetString("End date"),   new CellTextDate("End date"), 0.10, "End date")     {MinWidth = 80});
            o.Add(new Column(Translator.GetString("Status"),     new CellTextLazyPromotionStatus(), 0.1)          {MinWidth = 80});
        }
        else
        {
            base.AddDateColumn(o);
        }
    }

    protected override void AddPartnerColumn(ColumnController o)
    {
        OperationType selectedValue = (OperationType) GComboFilterOperationType.GetSelectedValue();

        // Only the types listed here get a partner column, and issued invoices show their
        // recipient instead. Waste, stock taking, production, transfers, promotions and price
        // changes get no party column at all.
        if ((selectedValue == OperationType.Purchase) || (selectedValue == OperationType.Sale) || (selectedValue == OperationType.WriteOff) || (selectedValue == OperationType.Offer) || (selectedValue == OperationType.ProformaInvoice) || (selectedValue == OperationType.SalesOrder) || (selectedValue == OperationType.PurchaseOrder) || (selectedValue == OperationType.DebitNote) || (selectedValue == OperationType.CreditNote) || (selectedValue == OperationType.WarrantyCard) || (selectedValue == OperationType.Return) || (selectedValue == OperationType.PurchaseReturn))
        {
            o.Add(new Column(Translator.GetString("Cont"), OperationField.Partner, 0.2, OperationField.Partner) {MinWidth = 70});
        }
        else if (selectedValue == OperationType.InvoiceIssued)
        {
            o.Add(new Column(Translator.GetString("Cont"), InvoiceField.Recipient, 0.2, InvoiceField.Recipient) {MinWidth = 70});
        }
    }

    protected override void AddLocationColumn(ColumnController o)
    {
        OperationType selectedValue = (OperationType) GComboFilterOperationType.GetSelectedValue();

        // Promotions and price changes have no location column.
        if (selectedValue == OperationType.Promotion)
        {
            return;
        }
        if (selectedValue == OperationType.ProductPriceChange)
        {
            return;
        }
        
        base.AddLocationColumn(o);
    }

    protected override void AddTotalColumn(ColumnController o)
    {
        OperationType selectedValue = (OperationType) GComboFilterOperationType.GetSelectedValue();

        // Promotions and price changes also have no total column.
        if (selectedValue == OperationType.Promotion)
        {
            return;
        }
        if (selectedValue == OperationType.ProductPriceChange)
        {
            return;
        }     

        base.AddTotalColumn(o);
    }

    /// <summary>
    /// The preview pane's visibility is read from, and written to, the addin configuration rather
    /// than kept on the dialog.
    /// </summary>
    protected override bool GetPreviewVisible()
    {
        return Configuration.Addin.ShowTransformationSourcesPreview;
    }

    protected override void SetPreviewVisible(bool o)
    {
        Configuration.Addin.ShowTransformationSourcesPreview = o;
    }

    /// <summary>
    /// Any type without a case returns null. Issued invoices reuse the sale preview.
    /// </summary>
    protected override PreviewOperation GetPreviewWidget()
    {
        OperationType operationType = (OperationType) GComboFilterOperationType.GetSelectedValue();

        switch (operationType)
        {
            case OperationType.Purchase:
                return new PreviewPurchase();

            case OperationType.Sale:
                return new PreviewSale();

            case OperationType.Waste:
                return new WastePreviewOperation();

            case OperationType.StockTaking:
                return new PreviewStockTaking();

            case OperationType.Production:
            case OperationType.ProductionByRecipe:
                return new PreviewProduction();

            case OperationType.TransferBetweenLevels:
            case OperationType.TransferBetweenWarehouses:
                return new PreviewTransfer();

            case OperationType.DebitNote:
                return new DebitNotePreviewOperation();

            case OperationType.CreditNote:
                return new CreditNotePreviewOperation();

            case OperationType.Return:
                return new ReturnPreviewOperation();

            case OperationType.InvoiceIssued:
                return new SalePreviewOperation();

            case OperationType.ProformaInvoice:
                return new ProformaInvoicePreview();

            case OperationType.SalesOrder:
                return new SalesOrderPreview();

            case OperationType.PurchaseOrder:
                return new PurchaseOrderPreview();

            case OperationType.PurchaseReturn:
                return new PurchaseReturnPreview();

            case OperationType.WarrantyCard:
                return new WarrantyCardPreview();

            case OperationType.WriteOff:
                return new WriteOffPreview();

            case OperationType.Offer:
                return new OfferPreview();

            case OperationType.Promotion:
                return new PromotionPreviewOperation();

            case OperationType.ProductPriceChange:
                return new PriceChangePreview();

            default:
                return null;
        }
    }

    /// <summary>
    /// With nothing selected, nothing happens. With more than one document selected and a license
    /// that is missing or not Valid, an error is shown and the conversion stops. Otherwise the
    /// upgrade notice is considered and the base handler runs.
    /// </summary>
    protected override void btnOK_Clicked(object o, EventArgs e)
    {
        if (SelectedItem == null)
        {
            return;
        }

        if (SelectedItems.Length > 1)
        {
            LicenseStatusConsumer license = LicenseStatusConsumer.GetInstance();

            if ((license == null) || (license.Status != LicenseConsumerStatus.Valid))
            {
                LicenseManager.ShowErrorDialog(Translator.GetString("Select a single document to use this feature."));
                return;
            }
        }

        ShowMultiTransformationLicenseUpgradeMessageWhenRequired();
        base.btnOK_Clicked(o, e);
    }

    /// <summary>
    /// The notice is skipped when GetFeatureFlag08 is true or the license is Valid. Otherwise the
    /// message is shown and SetFeatureFlag08(true) is called. The message does not block the
    /// caller, which continues to the base handler afterwards.
    /// </summary>
    private static void ShowMultiTransformationLicenseUpgradeMessageWhenRequired()
    {
        if (LicenseStatusConsumer.GetFeatureFlag08())
        {
            return;
        }

        LicenseStatusConsumer license = LicenseStatusConsumer.GetInstance();

        if ((license != null) && (license.Status == LicenseConsumerStatus.Valid))
        {
            return;
        }

        LicenseManager.ShowErrorDialog(Translator.GetString("To use this feature you need to upgrade your license."));
        LicenseStatusConsumer.SetFeatureFlag08(true);
    }

    protected override void AnnulOperation(object o)
    {}

    /// <summary>
    /// An operation has its details loaded before its base-currency total is read. An invoice's
    /// total comes from the operation returned by GetOperation, and any other object counts as 0.
    /// </summary>
    protected override double LoadOperationAndGetTotal(Object o)
     {
        if (o is Operation operation)
         {
             operation.LoadDetails();
             return operation.TotalPlusVATInBaseCurrency;
         }
        else if (o is Warehouse.Business.Documents.Invoice invoice)
         {
             return invoice.GetOperation().TotalPlusVATInBaseCurrency;
         }
        else
         {
             return 0;
         }
     }

    /// <summary>
    /// The total argument is replaced by a sum over all selected items, each converted into the
    /// given currency. Operations are converted on a Clone, invoices on the operation from
    /// GetOperation, and unknown objects add 0. For example, two documents worth 100 and 50 in that
    /// currency print as 150, using sale-total precision.
    /// </summary>
    protected override string GetTotalInCurrency(double total, Currency currency)
    {
        total = SelectedItems.Sum(
            o =>
            {
                Operation operation = null;
                if (o is Operation op)
                {
                    operation = (Operation) op.Clone();
                }
                else if (o is Warehouse.Business.Documents.Invoice invoice)
                {
                    operation = invoice.GetOperation();
                }

                if (operation == null)
                {
                    return 0d;
                }

                operation.SetLocalization(currency.Id, currency.ExchangeRate, null);
                return operation.TotalPlusVAT;
            });

        return Currency.ToString(total, Currency.GetPrecision(PriceType.SaleTotal), currency);
    }
}

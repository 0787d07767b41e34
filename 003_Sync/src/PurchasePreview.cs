using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Sync.Common.MetroMars;

/// <summary>
/// Provides the functionality for previewing a download process of a given purchase operation
/// </summary>
internal sealed class PurchasePreview : AsyncPreviewOperation<Purchase, PurchaseDetail>
{
    /// <summary>
    /// The operation id is the one whose received invoice is previewed.
    /// </summary>
    public PurchasePreview(long operationId) : base(operationId)
    {
    }

    /// <summary>
    /// Returns the title to show in the UI for the operation to preview
    /// </summary>
    public string GetCaption()
    {
        return Translator.GetString(StringResources.GetString(-1678112118));
    }

    /// <summary>
    /// Intended to do additional operations with the remote updated object
    /// </summary>
    protected override void PreviewBaseForm_ShownHandler(MetroMarsInvoice receivedInvoice)
    {
        // A missing invoice leaves nothing to preview, so the operation is cleared and no details
        // are loaded.
        if (receivedInvoice == null)
        {
            operation = null;
            return;
        }

        // Details are fetched before mapping, since the lines below read them from the returned
        // invoice, not the argument passed in.
        receivedInvoice = LoadInvoiceDetails(receivedInvoice, OperationId, true);

        // DetailsLoaded is set so the preview does not try to load details again from the local
        // store.
        operation = new Purchase
        {
            PartnerName = receivedInvoice.SupplierName,
            Date = receivedInvoice.Date,
            DetailsLoaded = true
        };

        // Decimal invoice amounts are cast to double, so very precise values may round when shown.
        foreach (var invoiceDetail in receivedInvoice.Details)
            operation.Details.Add(new PurchaseDetail
            {
                ItemCode = invoiceDetail.ItemCode,
                ItemName = invoiceDetail.ItemName,
                Quantity = (double)invoiceDetail.Quantity,
                PriceIn = (double)invoiceDetail.UnitPrice,
                VATIn = (double)(invoiceDetail.UnitPrice * invoiceDetail.TaxRate / 100),
                MUnitName = invoiceDetail.MeasureUnit
            });
    }

    /// <summary>
    /// Initializes the column showing the sale price
    /// </summary>
    /// <param name="columnController">Columns collection to get additional columns info</param>
    protected override void InitializeSalePriceColumn(ColumnController columnController) { }
}

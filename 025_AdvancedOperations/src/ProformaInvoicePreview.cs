/*
 * Preview panel for proforma invoices, registered as an add-in extension for operation previews.
 * The constructor loads an empty state with LoadData(null). LoadOperation casts its argument to
 * ProformaInvoice and runs the same steps: fill partner, location, user and totals, then rebuild
 * and bind the grid.
 */
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

[Extension("/Warehouse/Presentation/PreviewOperation")]
sealed class ProformaInvoicePreview : PreviewOperation<ProformaInvoice, ProformaInvoiceDetail>, IAdditionalPreviewOperation
{
    public ProformaInvoicePreview()
    {
        LoadData(null);
    }

    private void LoadData(ProformaInvoice o)
    {
        operation = o;
        SetPartner();
        SetLocation();
        SetUser();
        SetOperationTotalAndEditMode();
        InitializeGrid();
        BindGrid();
    }

    public override void LoadOperation(object o)
    {
        LoadData((ProformaInvoice)o);
    }

    /// <summary>
    /// Left empty, so the preview grid gets no purchase price column.
    /// </summary>
    protected override void InitializePurchasePriceColumn(ColumnController o)
    {
    }

    public OperationType OperationType => OperationType.ProformaInvoice;
}

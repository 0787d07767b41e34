/*
 * Previews a purchase return by filling the shared preview's partner, location, user, totals and
 * grid from one operation.
 */
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;
using Warehouse.AdvancedOperations.Business.Operations;
using Mono.Addins;

/// <summary>
/// The extension path registers this preview with the preview add-in point.
/// </summary>
[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class PurchaseReturnPreview : PreviewOperation<PurchaseReturn, PurchaseReturnDetail>, IAdditionalPreviewOperation
{
    public PurchaseReturnPreview()
    {
        Initialize();
    }

    void Initialize()
    {
        // Starting with null sets up the preview without loading any operation.
        LoadInvoice(null);
    }

    public override void LoadOperation(object o)
    {
        LoadInvoice((PurchaseReturn)o);
    }

    private void LoadInvoice(PurchaseReturn o)
    {
        operation = o;
        SetPartner();
        SetLocation();
        SetUser();
        SetOperationTotalAndEditMode();
        // The grid is set up and bound only after the header fields and totals have been set.
        InitializeGrid();
        BindGrid();
    }

    /// <summary>
    /// Left empty so that no setup is applied to the sale price column.
    /// </summary>
    protected override void InitializeSalePriceColumn(ColumnController o) {}

    public OperationType OperationType => OperationType.PurchaseReturn;
}

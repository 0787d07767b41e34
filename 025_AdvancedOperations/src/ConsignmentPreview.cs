/*
 * Registered as a preview-operation extension, it shows a consignment in the shared preview grid
 * and reports itself as an inventory-income operation. Construction loads an empty view through
 * the same path that LoadOperation uses, and the purchase-price column is left unconfigured.
 */
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class ConsignmentPreview : PreviewOperation<Consignment, ConsignmentDetail>, IAdditionalPreviewOperation
{
    public ConsignmentPreview()
    {
        LoadEmptyOperation();
    }

    private void LoadEmptyOperation()
    {
        LoadConsignment(null);
    }

    public override void LoadOperation(object consignment)
    {
        // The argument is cast directly, so null passes through but any object that is not a
        // Consignment throws InvalidCastException.
        LoadConsignment((Consignment) consignment);
    }

    private void LoadConsignment(Consignment consignment)
    {
        operation = consignment;
        SetPartner();
        SetLocation();
        SetUser();
        SetOperationTotalAndEditMode();
        InitializeGrid();
        this.BindGrid();
    }

    protected override void InitializePurchasePriceColumn(ColumnController column) { }
    public OperationType OperationType { get { return OperationType.InventoryIncome; } }
}

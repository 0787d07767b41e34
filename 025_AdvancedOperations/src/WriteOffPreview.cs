/*
 * Preview panel for write-off operations; it starts empty and is refilled by LoadOperation. Init
 * assigns the operation field before the partner, location, user, total and grid setup calls run.
 * The sale price column appears only for users whose purchase prices are not hidden, and both
 * discount columns are left out.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

[Mono.Addins.Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class WriteOffPreview : PreviewOperation<WriteOff, WriteOffDetail>, IAdditionalPreviewOperation
{
    public WriteOffPreview()
    {
        Init();
    }

    private void Init()
    {
        Init(null);
    }

    public override void LoadOperation(object o)
    {
        Init((WriteOff)o);
    }

    private void Init(WriteOff operation)
    {
        this.operation = operation;
        SetPartner();
        SetLocation();
        SetUser();
        SetOperationTotalAndEditMode();
        InitializeGrid();
        BindGrid();
    }
    
    protected override void InitializeSalePriceColumn(ColumnController experts)
    {
        if (!BusinessDomain.LoggedInUser.HideItemsPurchasePrice)
            base.InitializeSalePriceColumn(experts);
    }

    /// <summary>
    /// The empty override keeps the discount column out of the preview grid.
    /// </summary>
    protected override void InitializeDiscountColumn(ColumnController experts)
    {
    }

    protected override void InitializeDiscountValueColumn(ColumnController experts)
    {
    }
    
    public OperationType OperationType => OperationType.WriteOff;
}

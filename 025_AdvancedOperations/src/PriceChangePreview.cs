/*
 * Previews a price-change operation and is registered as a preview add-in. The constructor builds
 * the preview with a null operation, and LoadOperation rebuilds it for the given one by setting
 * the operation, user, totals and edit mode, then creating and binding the grid.
 */
using Mono.Addins;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class PriceChangePreview : PreviewOperation<PriceChange, PriceChangeDetail>, IAdditionalPreviewOperation
{
    public PriceChangePreview()
    {
        InitializeReference();
    }

    private void InitializeReference()
    {
        InitializeOperation(null);
    }

    public override void LoadOperation(object o)
    {
        // Any object that is not a PriceChange throws on this cast.
        InitializeOperation((PriceChange)o);
    }

    private void InitializeOperation(PriceChange operation)
    {
        this.operation = operation;
        SetUser();
        SetOperationTotalAndEditMode();

        InitializeGrid();

        BindGrid();
    }

    protected override void SetOperationTotal(Operation operation)
    {
        lblBigTotalValue.Hide();
        lblBigTotal.Hide();
    }

    protected override void InitializePurchasePriceColumn(ColumnController columnController)
    {
        //Dont add the purchase price column
    }

    public OperationType OperationType
    {
        get { return OperationType.PriceChangeOperation; }
    }
}

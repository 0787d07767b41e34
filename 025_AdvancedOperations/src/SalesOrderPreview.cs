/*
 * Read-only preview of a sales order, registered as a Mono.Addins PreviewOperation extension. The
 * constructor sets up with no operation. LoadOperation casts its argument and reruns the same
 * setup to refresh the header and grid. The purchase-price column is left out.
 */
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class SalesOrderPreview : PreviewOperation<SalesOrder, SalesOrderDetail>, IAdditionalPreviewOperation
{
	public SalesOrderPreview()
	{
		Initialize();
	}

	private void Initialize()
	{
		Initialize(null);
	}

	public override void LoadOperation(object o)
	{
		// The direct cast throws InvalidCastException for any object that is not a SalesOrder,
		// while null passes through.
		Initialize((SalesOrder)o);
	}

	private void Initialize(SalesOrder o)
	{
		operation = o;

		SetPartner();
		SetLocation();
		SetUser();
		SetOperationTotalAndEditMode();

		InitializeGrid();
		BindGrid();
	}

	protected override void InitializePurchasePriceColumn(ColumnController o)
	{
	}

	public OperationType OperationType => OperationType.SalesOrder;
}

/*
 * Preview pane for purchase orders. It starts empty by loading null, then fills partner, location,
 * user, totals and the grid from whatever order is loaded.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Preview;
using Warehouse.Business;
using Warehouse.Data;


// Поръчка от доставчик
[Mono.Addins.Extension ("/Warehouse/Presentation/PreviewOperation")]
sealed class PurchaseOrderPreview : PreviewOperation<PurchaseOrder, PurchaseOrderDetail>, IAdditionalPreviewOperation {

	public PurchaseOrderPreview () {
		Initialize ();
	}

	private void Initialize () {
		this.LoadOperation (null);
	}

	public override void LoadOperation (object operation) {
		// A non-null argument of any other type makes the cast throw, while null leaves the
		// preview empty.
		this.LoadOperation ((PurchaseOrder) operation);
	}

	private void LoadOperation (PurchaseOrder operation) {
       this.operation = operation;
		SetPartner ();
		SetLocation ();
		SetUser ();
		SetOperationTotalAndEditMode ();
		InitializeGrid ();
		BindGrid ();
	}

	/// <summary>
	/// Left empty so that no sale price column is added to the grid.
	/// </summary>
	protected override void InitializeSalePriceColumn (ColumnController columns) {
    }

	public OperationType OperationType => OperationType.PurchaseOrder;
}

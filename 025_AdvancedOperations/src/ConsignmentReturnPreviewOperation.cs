/*
 * Provides the consignment-return preview for the preview extension point. The constructor runs
 * the shared setup with no operation, and LoadOperation reruns it with the given object, so the
 * partner, location, user, totals, grid and bindings are all rebuilt together.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;
using Mono.Addins;


[Extension("/Warehouse/Presentation/PreviewOperation")]
sealed internal class ConsignmentReturnPreviewOperation : PreviewOperation<ConsignmentReturn, ConsignmentReturnDetail>, IAdditionalPreviewOperation
{
	public ConsignmentReturnPreviewOperation () => OperationPreview ();
	
	void OperationPreview () => OperationPreview (null);

	/// <summary>
	/// The cast throws on any object that is not a ConsignmentReturn. A null value passes through
	/// and leaves the preview empty.
	/// </summary>
	public override void LoadOperation (object o) => OperationPreview ((ConsignmentReturn) o);
	
	void OperationPreview (ConsignmentReturn o)
	{
		operation = o;
		
		SetPartner ();
		SetLocation ();
		SetUser ();
		SetOperationTotalAndEditMode ();
		// Consignment data is loaded only when an operation is present and before the grid is
		// built.
		if (operation != null)
			Consignment.LoadConsignment<ConsignmentReturnDetail> (operation, true);
		InitializeGrid ();
		BindGrid ();
	}

	/// <summary>
	/// Left empty, so no purchase price column is added.
	/// </summary>
	protected override void InitializePurchasePriceColumn (ColumnController o) { }

	/// <summary>
	/// Adds an extra quantity column, with a 0.1 width share and a minimum width of 70, ahead of
	/// the base quantity column.
	/// </summary>
	protected override void InitializeQuantityColumn (ColumnController o)
	{
		var quantity = new CellTextQuantity (StringResolver.GetResource (-1290997589));
		var column = new Column (Translator.GetString (StringResolver.GetResource (-1290997628), null), quantity, .1) { MinWidth = 70 };
		o.Add (column);
		base.InitializeQuantityColumn (o);
	}
	
	public OperationType OperationType => OperationType.ConsignmentReturn;
}

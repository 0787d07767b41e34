/*
 * Shows a read-only preview of the sale behind an invoice as an extra preview operation. The
 * constructor builds an empty preview by passing null through the same path that LoadOperation
 * uses. That path stores the sale, then refreshes partner, location, user, totals and the grid in
 * order and binds the grid.
 */
using Mono.Addins;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

[Extension ("/Warehouse/Presentation/PreviewOperation")]
sealed class SalePreviewOperation : PreviewOperation<Sale, SaleDetail>, IAdditionalPreviewOperation
{
	public SalePreviewOperation ()
	{
		_createEmpty ();
	}

	void _createEmpty ()
	{
		_disableOperation (null);
	}

	public override void LoadOperation (object document)
	{
		// The document must be an Invoice or null; null gives the same empty preview as the
		// constructor, any other type throws an InvalidCastException.
		_disableOperation (((Invoice) document)?.GetOperation<Sale, SaleDetail> ());
	}

	void _disableOperation (Sale operation)
	{
		// Set first, because each of the refresh calls below reads this field.
		this.operation = operation;

		this.SetPartner ();
		this.SetLocation ();
		this.SetUser ();
		this.SetOperationTotalAndEditMode ();
		this.InitializeGrid ();
		BindGrid ();
	}

	/// <summary>
	/// Left empty, so no purchase price column is set up in this preview.
	/// </summary>
	protected override void InitializePurchasePriceColumn (ColumnController columnController)
	{
	}

	public OperationType OperationType {
		get {
			// The type reported for this preview is SaleProduction.
			return OperationType.SaleProduction;
		}
	}
}

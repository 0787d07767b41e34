/*
 * Shows a debit note read-only through the standard preview steps: partner, location, user, total
 * and grid. The constructor loads null to build an empty view, and LoadOperation fills it. The
 * purchase price column is left out.
 */
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

[Extension(Path = "/Warehouse/Presentation/PreviewOperation")]
internal sealed class DebitNotePreviewOperation : PreviewOperation<DebitNote, DebitNoteDetail>, IAdditionalPreviewOperation
{

	public DebitNotePreviewOperation()
	{
		InitializeGlade();
	}

	private void InitializeGlade()
	{
		LoadDocument(null);
	}

	public override void LoadOperation(object o)
	{
		LoadDocument((DebitNote)o);
	}

	private void LoadDocument(DebitNote o)
	{
		operation = o;

		SetPartner();
		SetLocation();
		SetUser();
		SetOperationTotalAndEditMode();
		InitializeGrid();
		BindGrid();
	}

	protected override void InitializePurchasePriceColumn(ColumnController columnController) { }

	public OperationType OperationType => OperationType.DebitNote;

}

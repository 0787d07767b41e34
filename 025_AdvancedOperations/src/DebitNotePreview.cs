/*
 * Previews a debit note as a purchase. The public loader takes the Purchase out of a
 * DebitNoteDocument. The private loader stores it and then refreshes the partner, location, user,
 * totals and grid, in that order.
 */
using System;

using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using DateTime = System.DateTime;
using Warehouse.AdvancedOperations.Business.Operations;

[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class DebitNotePreview 
	:Warehouse.Presentation.Preview.PreviewOperation<Warehouse.Business.Operations.Purchase, Warehouse.Business.Operations.PurchaseDetail>,
    Warehouse.Presentation.Preview.IAdditionalPreviewOperation
{
	public DebitNotePreview()
	{
		// A null literal fits both overloads, so C# picks the more specific Purchase one. The page
		// starts with no operation loaded.
		LoadOperation(null);
	}


    public override void LoadOperation(object document)
	{
		// The cast throws InvalidCastException for any other document type. A null document gives
		// a null operation through the ?. operator.
		LoadOperation(((Warehouse.AdvancedOperations.Business.Documents.DebitNoteDocument)document)?.GetOperation<Warehouse.Business.Operations.Purchase, Warehouse.Business.Operations.PurchaseDetail>());
	}

	private void LoadOperation(Warehouse.Business.Operations.Purchase result)
	{
		this.operation = result;
		this.SetPartner();
		this.SetLocation();
		this.SetUser();
		this.SetOperationTotalAndEditMode();
		this.InitializeGrid();
		this.BindGrid();
	}

	/// <summary>
	/// Left empty, so the preview shows no purchase price column.
	/// </summary>
	protected override void InitializePurchasePriceColumn(Warehouse.Component.ListView.ColumnController cols)
	{
		// leave this as empty
	}

	public Warehouse.Data.OperationType OperationType
	{
		get
		{
			return Warehouse.Data.OperationType.Any;
		}
	}
}

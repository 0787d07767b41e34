/*
 * Previews return operations by filling the inherited preview controls and grid from one
 * operation.
 */
using System;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

using AdvancedReturn = Warehouse.AdvancedOperations.Business.Operations.Return;

using Mono.Addins;

[Extension( "/Warehouse/Presentation/PreviewOperation" )]
internal sealed class ReturnPreviewOperation : PreviewOperation<AdvancedReturn, ReturnDetail>, IAdditionalPreviewOperation
{
	public ReturnPreviewOperation()
	{
		this.InitializeComponents();
	}

	private void InitializeComponents()
	{
		// Loading null at construction sets up the controls and grid before any real operation
		// arrives.
		this.LoadData( null );
	}

	/// <summary>
	/// Any object that is not the aliased Return type makes the cast throw.
	/// </summary>
	public override void LoadOperation( Object o )
	{
		this.LoadData( (AdvancedReturn)o );
	}

	private void LoadData( AdvancedReturn operation )
	{
		// The set-up calls below take no argument, so the field is assigned first for them to see
		// the new operation; the grid is initialized before it is bound.
		this.operation = operation;

		this.SetPartner();
		this.SetLocation();
		this.SetUser();
		this.SetOperationTotalAndEditMode();

		this.InitializeGrid();
		this.BindGrid();
	}

	/// <summary>
	/// The empty override means this preview sets up no purchase price column.
	/// </summary>
	protected override void InitializePurchasePriceColumn( ColumnController columnController )
	{
	}

	public OperationType OperationType => OperationType.Return;
}

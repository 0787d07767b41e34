/*
 * Preview panel for restaurant orders, registered as a preview operation extension. The typed
 * LoadOperation stores the order and loads its details when it is not null. It then fills the
 * partner, location, user and total/edit-mode displays, and initializes and binds the grid. The
 * constructor runs it with null, so the panel starts empty.
 */
using System;

using Gtk;

using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Preview;
using Object = System.Object;

/// <summary>
/// Used to preview a RestaurantOrder
/// </summary>
[Mono.Addins.Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class RestaurantOrderPreview : PreviewOperation<RestaurantOrder, RestaurantOrderDetail>, IAdditionalPreviewOperation
{
	public RestaurantOrderPreview()
	{
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		LoadOperation((RestaurantOrder)null);
	}

	/// <summary>
	/// The cast lets null through but throws InvalidCastException for any other type.
	/// </summary>
	public override void LoadOperation(Object operation)
	{
		LoadOperation((RestaurantOrder)operation);
	}
    
	/// <summary>
	/// Load an operation to the preview.
	/// </summary>
	/// <param name="operation"></param>
	void LoadOperation(RestaurantOrder operation)
	{
		this.operation = operation;
		this.operation?.LoadDetails();
		
		SetPartner();
		SetLocation();
		SetUser();
		SetOperationTotalAndEditMode();

		//Initialize grid
		InitializeGrid();
		BindGrid();
	}
    
	protected override void InitializePurchasePriceColumn(ColumnController column) { }

	public OperationType OperationType => OperationType.RestaurantOrder;
}

/*
 * Shows a preview grid for warranty card operations and registers as an additional preview through
 * Mono.Addins. Loading an operation refreshes the partner, location, user and totals, then
 * rebuilds and rebinds the grid. The constructor loads null so an empty grid exists from the
 * start. Price, discount, serial number and date columns are suppressed by empty overrides. The
 * lot name and lot location columns are repurposed to show PLU/plugged and IMEI values from the
 * line's InLot data.
 */
using Gtk;

using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Preview;
using Warehouse.Data;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.AdvancedOperations.Business.Operations;

using Mono.Addins;

[Extension("/Warehouse/Presentation/PreviewOperation")]
sealed class WarrantyCardPreview : PreviewOperation<WarrantyCard, WarrantyCardDetail>, IAdditionalPreviewOperation
{
	public WarrantyCardPreview()
	{
		Initialize ();
	}
	
	private void Initialize()
	{
		LoadOperation(null);
	}

	public override void LoadOperation (object o)
	{
		// Any object that is not a WarrantyCard makes this cast throw; null passes through and
		// clears the preview.
		LoadOperation((WarrantyCard)o);
	}

	private void LoadOperation(WarrantyCard operation)
	{
		this.operation = operation;

		// Header values are set before the grid is initialized and bound, and binding comes last
		// because it needs the built columns.
		SetPartner();
		SetLocation();
		SetUser();
		SetOperationTotalAndEditMode();
		InitializeGrid();
		BindGrid();
	}

	protected override void InitializePurchasePriceColumn (ColumnController column)
	{
	}

	protected override void InitializeSalePriceColumn (ColumnController column)
	{
	}

	protected override void InitializeDiscountColumn (ColumnController column)
	{
	}

	protected override void InitializeDiscountValueColumn (ColumnController column)
	{
	}

	protected override void InitializeLotNameColumn (ColumnController o)
	{
		InitializePPInLot(o);
	}

	protected override void InitializeDisabledLotNameColumn (ColumnController o)
	{
		InitializePPInLot(o);
	}

	/// <summary>
	/// Both the enabled and disabled lot name hooks land here. It calls the base lot name setup
	/// directly, not the override, so it does not recurse. It then points the column at
	/// InLot.PluPlugged with its own header and grid.
	/// </summary>
	private void InitializePPInLot(ColumnController o)
	{
		base.InitializeLotNameColumn(o);
		colLot.ListCell.PropertyName = "InLot.PluPlugged";
		colLot.HeaderText = Translator.GetString("PLU/Plugged");
		colLot.ParentListView = grid;
	}

	protected override void InitializeSerialNumberColumn (ColumnController column)
	{
	}

	protected override void InitializeExpirationDateColumn (ColumnController column)
	{
	}

	protected override void InitializeManufacturedDateColumn (ColumnController column)
	{
	}

	protected override void InitializeLotLocationColumn (ColumnController o)
	{
		InitializeImeiInLot(o);
	}

	protected override void InitializeDisabledLotLocationColumn (ColumnController o)
	{
		InitializeImeiInLot(o);
	}

	/// <summary>
	/// The same pattern applies to lot location: the base setup runs first, then the column is
	/// bound to InLot.ImeiInLot and relabelled.
	/// </summary>
	private void InitializeImeiInLot(ColumnController o)
	{
		base.InitializeLotLocationColumn(o);
		colLotLocation.ListCell.PropertyName = "InLot.ImeiInLot";
		colLotLocation.HeaderText = Translator.GetString("IMEI in Lot");
		colLotLocation.ParentListView = grid;
	}

	/// <summary>
	/// Reports WarrantyCard as the operation type this preview handles.
	/// </summary>
	public Warehouse.Data.OperationType OperationType
	{
		get {return OperationType.WarrantyCard;}
	}
}

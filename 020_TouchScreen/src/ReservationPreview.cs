/*
 * Preview panel for Reservation operations, registered as a Mono.Addins extension. LoadOperation
 * casts the sender to Reservation, loads its details, then refreshes the partner, location, user,
 * totals and detail grid in that order; the constructor runs this once with no reservation.
 */
using Gtk;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Preview;
using Warehouse.Business.Operations;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Business.Entities;
using Warehouse.Data;

[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class ReservationPreview : PreviewOperation<Reservation, RestaurantOrderDetail>, IAdditionalPreviewOperation
{
	public ReservationPreview()
	{
		this.LoadData();
	}

	private void LoadData()
	{
		this.LoadOperation(null);
	}

	public override void LoadOperation(object sender)
	{
		// A non-null sender that is not a Reservation throws InvalidCastException; null passes
		// through and means no reservation.
		this.LoadOperation((Reservation)sender);
	}

	private void LoadOperation(Reservation operation)
	{
		this.operation = operation;

		this.operation?.LoadDetails(false);

		this.SetPartner();
		this.SetLocation();
		this.SetUser();
		this.SetOperationTotalAndEditMode();
		this.InitializeGrid();
		this.BindGrid();
	}

	/// <summary>
	/// The body is empty and the base implementation is not called, so this preview does nothing to
	/// set up the purchase-price column.
	/// </summary>
	protected override void InitializePurchasePriceColumn(ColumnController controller)
	{ }

	public OperationType OperationType
	{
		get { return OperationType.Reservation; }
	}
}

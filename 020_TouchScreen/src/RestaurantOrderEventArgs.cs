/// <summary>
/// Event data carrying one restaurant order, set at construction and returned unchanged by Order().
/// </summary>
internal sealed class RestaurantOrderEventArgs : System.EventArgs
{
	private readonly Warehouse.Business.Operations.RestaurantOrder order;

	public RestaurantOrderEventArgs(Warehouse.Business.Operations.RestaurantOrder order)
	{
		this.order = order;
	}

	public Warehouse.Business.Operations.RestaurantOrder Order()
	{
		return order;
	}
}

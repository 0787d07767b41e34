namespace Warehouse.Data
{
	/// <summary>
	/// How far an order has come; 0 is an order not placed yet, the planner counts it with
	/// the ordered and partly delivered ones.
	/// </summary>
	public enum OperationStatus
	{
		New,
		Ordered,
		Partial
	}
}

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Where an item's promotion stands against today: none runs, not started yet, running or ended;
	/// NotSet before it is worked out.
	/// </summary>
	public enum PromotionStatus
	{
		NotSet,
		None,
		NotStarted,
		Running,
		Ended
	}
}

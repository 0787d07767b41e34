namespace Warehouse.AdvancedOperations.Business.Planning
{
	/// <summary>
	/// How the purchase planner's day columns are headed and what their cells show: the first three
	/// head them by date or day of the week and show the forecast stock, the last two show the
	/// forecast sold quantity or amount. Configuration.PurchasePlannerDateColumnMode keeps it as an int.
	/// </summary>
	public enum DateColumnMode
	{
		Date,
		DayOfTheWeek,
		DayOfTheWeekWithDate,
		SoldQuantity,
		SoldAmount
	}
}

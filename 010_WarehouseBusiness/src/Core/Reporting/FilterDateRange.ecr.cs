namespace Warehouse.Business.Reporting
{
	public partial class FilterDateRange
	{
		/// <summary>
		/// A range named by its place in the calendar, given as the third value of a date filter whose
		/// bounds are empty; the zero value names none.
		/// </summary>
		public enum DateRanges
		{
			Today = 1,
			LastWeek,
			LastMonth
		}
	}
}

using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// A date range on the business date: the day a sale belongs to once the business day's
	/// start (<see cref="ConfigurationHolder.BusinessDayStartEndTime"/>) is taken off its time.
	/// </summary>
	public class FilterBusinessDateRange : FilterDateRange
	{
		public FilterBusinessDateRange (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}
	}
}

using Warehouse.Business.Reporting;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>Filter on the names of groups: one text box, as the find filter.</summary>
	public class ReportFilterGroupFind : ReportFilterFind
	{
		public ReportFilterGroupFind (FilterGroupFind filter)
			: base (filter)
		{
		}
	}
}

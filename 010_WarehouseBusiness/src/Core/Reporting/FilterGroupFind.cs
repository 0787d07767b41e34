using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows of a group, named by the text searched for, with its subgroups.</summary>
	public class FilterGroupFind : FilterFind
	{
		public FilterGroupFind (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}
	}
}

using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows with a tag whose name holds the text searched for.</summary>
	public class FilterTagsFind : FilterFind
	{
		public FilterTagsFind (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}
	}
}

using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>Makes the queries the reports and the editors' report tabs run.</summary>
	public static partial class ReportProvider
	{
		public static DataQuery CreateDataQuery (params DataFilter [] filters)
		{
			return new DataQuery (filters);
		}
	}
}

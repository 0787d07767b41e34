using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A measure an item is counted in: the names the items give as any of their three measures.
	/// </summary>
	public class MesUnit
	{
		public string Name { get; set; } = string.Empty;

		/// <summary>The measures the items are counted in, each once, by name.</summary>
		public static LazyListModel<MesUnit> GetAll ()
		{
			return new LazyListModel<MesUnit> (() => BusinessDomain.DataAccessProvider.ExecuteList<MesUnit> (
				"SELECT Measure1 AS Name FROM goods WHERE Deleted = 0 UNION SELECT Measure2 FROM goods WHERE Deleted = 0 UNION SELECT Measure3 FROM goods WHERE Deleted = 0 ORDER BY Name"));
		}

		public override string ToString ()
		{
			return Name;
		}
	}
}

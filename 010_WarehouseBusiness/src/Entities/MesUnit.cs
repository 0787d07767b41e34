namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A measuring unit the goods are counted in.
	/// </summary>
	public class MesUnit
	{
		public string Name { get; set; }

		/// <summary>The units the goods use, first or second, each once.</summary>
		public static List<MesUnit> GetAll ()
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<MesUnit> (
				"SELECT Measure1 AS Name FROM goods WHERE Deleted = 0 UNION SELECT Measure2 FROM goods WHERE Deleted = 0 ORDER BY 1");
		}
	}
}

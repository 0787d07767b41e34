namespace Warehouse.Business.Entities
{
	/// <summary>A measuring unit an item is measured in.</summary>
	public class MeasUnit
	{
		public string Name { get; set; } = string.Empty;

		/// <summary>The units the items are measured in, by name.</summary>
		public static List<MeasUnit> GetAll ()
		{
			return BusinessDomain.DataAccessProvider.GetAllMeasUnits<MeasUnit> ();
		}
	}
}

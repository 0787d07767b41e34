using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	public partial class Location
	{
		public static Location GetByName (string name)
		{
			return table.GetFirst ("Name = @name AND Deleted = 0", new DbParam ("name", name));
		}
	}
}

using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	public partial class Location
	{
		/// <summary>
		/// The locations of the group <paramref name="id"/> (all groups with null), only those of
		/// <paramref name="ids"/> when given.
		/// </summary>
		public static IManageableListModel<Location> GetAll (long? id, long [] ids)
		{
			IEnumerable<Location> all = GetAll ();
			if (id.HasValue)
				all = all.Where (location => location.GroupId == id.Value);
			if (ids != null)
				all = all.Where (location => ids.Contains (location.Id));
			return new BindingListModel<Location> (all);
		}
	}
}

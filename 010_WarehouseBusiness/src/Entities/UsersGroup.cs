namespace Warehouse.Business.Entities
{
	/// <summary>A group of users. Only its cache is kept here, emptied when the sync brings changes of its table.</summary>
	public class UsersGroup : ICacheableEntity<UsersGroup>
	{
		public static CacheEntityCollection<UsersGroup> Cache { get; } = new CacheEntityCollection<UsersGroup> ();

		public long Id { get; set; } = -1;
	}
}

namespace Warehouse.Business.Entities
{
	/// <summary>A picture of a user. Only its cache is kept here, emptied when the sync brings changes of its table.</summary>
	public class UserImage : ICacheableEntity<UserImage>
	{
		public static CacheEntityCollection<UserImage> Cache { get; } = new CacheEntityCollection<UserImage> ();

		public long Id { get; set; } = -1;
	}
}

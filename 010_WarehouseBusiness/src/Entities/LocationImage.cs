namespace Warehouse.Business.Entities
{
	/// <summary>A picture of a location. Only its cache is kept here, emptied when the sync brings changes of its table.</summary>
	public class LocationImage : ICacheableEntity<LocationImage>
	{
		public static CacheEntityCollection<LocationImage> Cache { get; } = new CacheEntityCollection<LocationImage> ();

		public long Id { get; set; } = -1;
	}
}

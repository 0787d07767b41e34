namespace Warehouse.Business.Entities
{
	/// <summary>A tag that partners are marked with. Only its cache is kept here, emptied when the sync brings changes of its table.</summary>
	public class PartnersTag : GroupBase, ICacheableEntity<PartnersTag>
	{
		public static CacheEntityCollection<PartnersTag> Cache { get; } = new CacheEntityCollection<PartnersTag> ();

		/// <summary>The ties of partners to their tags; none are kept here, so there is nothing to forget.</summary>
		public static ItemsTagConnections ConnectionCache { get; } = new ItemsTagConnections ();

	}
}

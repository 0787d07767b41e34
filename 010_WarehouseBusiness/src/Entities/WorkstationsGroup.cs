namespace Warehouse.Business.Entities
{
	/// <summary>A group of workstations. Only its cache is kept here, emptied when the sync brings changes of its table.</summary>
	public class WorkstationsGroup : ICacheableEntity<WorkstationsGroup>
	{
		public static CacheEntityCollection<WorkstationsGroup> Cache { get; } = new CacheEntityCollection<WorkstationsGroup> ();

		public long Id { get; set; } = -1;
	}
}

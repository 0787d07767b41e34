namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A picture of an entity (an item, a partner, a location, a user): its full image or its
	/// thumbnail, at a position among the entity's pictures, with a description.
	/// </summary>
	public interface IEntityImage : IIdentifiableEntity
	{
		long EntityId { get; set; }
		int Position { get; set; }
		bool IsThumbnail { get; set; }
		string Description { get; set; }
		/// <summary>The picture format of Data ("png", "jpeg" ...), as Gdk names it.</summary>
		string Format { get; set; }
		byte [] Data { get; set; }
		void CommitChanges ();
	}
}

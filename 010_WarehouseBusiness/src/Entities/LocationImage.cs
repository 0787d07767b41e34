namespace Warehouse.Business.Entities
{
	/// <summary>A picture of a location: its full image or its thumbnail, at a position among the location's pictures.</summary>
	public class LocationImage : EntityImage<LocationImage>
	{
		protected override string TableName => "locationsimages";
		protected override string EntityColumn => "LocationID";

		public long LocationId
		{
			get { return EntityId; }
			set { EntityId = value; }
		}
	}
}

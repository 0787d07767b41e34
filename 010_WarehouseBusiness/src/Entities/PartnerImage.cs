namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A picture of a partner, such as a member's photo: its full image or its thumbnail, at a
	/// position among the partner's pictures. ItemId is the partner's Id.
	/// </summary>
	public class PartnerImage : EntityImage<PartnerImage>
	{
		protected override string TableName => "partnersimages";
		protected override string EntityColumn => "PartnerID";
		protected override string [] OtherColumns => new [] { "Width", "Height" };

		public long ItemId
		{
			get { return EntityId; }
			set { EntityId = value; }
		}

		public long PartnerId
		{
			get { return EntityId; }
			set { EntityId = value; }
		}

		public int Width { get; set; }
		public int Height { get; set; }
	}
}

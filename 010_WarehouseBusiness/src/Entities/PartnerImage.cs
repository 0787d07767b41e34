using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A picture of a partner, such as a member's photo: its full image or its thumbnail, at a
	/// position among the partner's pictures. ItemId is the partner's Id.
	/// </summary>
	public class PartnerImage : ICacheableEntity<PartnerImage>
	{
		private static readonly EntityTable<PartnerImage> table = new EntityTable<PartnerImage> ("partnersimages",
			"PartnerID=ItemId", "Position", "IsThumbnail", "Width", "Height", "Format", "Image=Data");

		public static CacheEntityCollection<PartnerImage> Cache { get; } = new CacheEntityCollection<PartnerImage> ();

		public long Id { get; set; } = -1;
		public long ItemId { get; set; }
		public int Position { get; set; }
		public bool IsThumbnail { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		/// <summary>The content type of the image, such as image/jpeg.</summary>
		public string Format { get; set; }
		public byte [] Data { get; set; }

		public PartnerImage CommitChanges ()
		{
			table.Save (this);
			return this;
		}

		/// <summary>The partner's picture at the position: the full image with <paramref name="detail"/>, else the thumbnail.</summary>
		public static PartnerImage Get (long partnerId, int position, bool detail)
		{
			return table.GetFirst ("PartnerID = @partner AND Position = @position AND IsThumbnail = @thumbnail",
				new DbParam ("partner", partnerId), new DbParam ("position", position), new DbParam ("thumbnail", detail ? 0 : 1));
		}

		public static void Delete (long id)
		{
			table.Delete (id);
		}
	}
}

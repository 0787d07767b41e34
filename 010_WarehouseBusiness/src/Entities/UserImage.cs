namespace Warehouse.Business.Entities
{
	/// <summary>A picture of a user: its full image or its thumbnail, at a position among the user's pictures.</summary>
	public class UserImage : EntityImage<UserImage>
	{
		protected override string TableName => "usersimages";
		protected override string EntityColumn => "UserID";

		public long UserId
		{
			get { return EntityId; }
			set { EntityId = value; }
		}
	}
}

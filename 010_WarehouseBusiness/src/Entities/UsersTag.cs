using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>A tag that users are marked with, such as the kiosk's administrators.</summary>
	public class UsersTag : GroupBase, ICacheableEntity<UsersTag>
	{
		private static readonly EntityTable<UsersTag> table = new EntityTable<UsersTag> ("userstags", "Name");

		public static CacheEntityCollection<UsersTag> Cache { get; } = new CacheEntityCollection<UsersTag> ();

		public static UsersTagConnections ConnectionCache { get; } = new UsersTagConnections ();


		public static UsersTag GetById (long id)
		{
			return table.GetById (id);
		}

		public static List<UsersTag> GetAll ()
		{
			return table.GetAll ();
		}

	}

	/// <summary>The ties of users to their tags.</summary>
	public class UsersTagConnections
	{
		/// <summary>The ties are read from the database each time: there is nothing kept to forget.</summary>
		public void ClearRequest (bool clear)
		{
		}

		public bool CheckIfAssigned (long userId, long tagId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM userstags_users WHERE UserID = @user AND TagID = @tag",
				new DbParam ("user", userId), new DbParam ("tag", tagId)) > 0;
		}
	}
}

using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// One value of the database's configuration, stored under its key for everyone (user -1)
	/// or for one user.
	/// </summary>
	public class ConfigEntry
	{
		public long Id { get; set; } = -1;
		public string Key { get; set; }
		public string Value { get; set; }
		public long UserId { get; set; } = -1;

		/// <summary>The entry of the key for the user, or for everyone when no user is given; null when there is none.</summary>
		public static ConfigEntry GetByName (string key, long? userId = null)
		{
			return BusinessDomain.DataAccessProvider.ExecuteObject<ConfigEntry> (
				"SELECT ID AS Id, `Key` AS `Key`, Value, UserID AS UserId FROM configuration WHERE `Key` = @key AND UserID = @user",
				new DbParam ("key", key), new DbParam ("user", userId ?? -1));
		}

		public static void SaveValue (string key, string value, long? userId = null)
		{
			BusinessDomain.DataAccessProvider.SetConfiguration (key, userId, value);
		}
	}
}

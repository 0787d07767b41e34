using System;
using System.Collections.Generic;
using System.Globalization;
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
		public static ConfigEntry GetByName (string key, long? userId = null, long? workstationId = null)
		{
			return BusinessDomain.DataAccessProvider.ExecuteObject<ConfigEntry> (
				"SELECT ID AS Id, `Key` AS `Key`, Value, UserID AS UserId FROM configuration WHERE `Key` = @key AND UserID = @user",
				new DbParam ("key", key), new DbParam ("user", userId ?? -1));
		}

		public static string GetStringValue (string key, long? userId = null, long? workstationId = null, string defaultValue = null)
		{
			return GetByName (key, userId)?.Value ?? defaultValue;
		}

		/// <summary>The stored value read as a boolean, or the default when there is none or it reads as none.</summary>
		public static bool GetBoolValue (string key, long? userId = null, long? workstationId = null, bool defaultValue = false)
		{
			return bool.TryParse (GetStringValue (key, userId), out bool value) ? value : defaultValue;
		}

		public static int GetIntValue (string key, long? userId = null)
		{
			return int.TryParse (GetStringValue (key, userId), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
		}

		/// <summary>The entries for everyone whose key starts with the prefix.</summary>
		public static List<ConfigEntry> GetAllByPrefix (string prefix)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<ConfigEntry> (
				"SELECT ID AS Id, `Key` AS `Key`, Value, UserID AS UserId FROM configuration WHERE `Key` LIKE @prefix AND UserID = -1",
				new DbParam ("prefix", prefix + "%"));
		}

		/// <summary>
		/// Stores the value (in invariant culture) under the key; true when the stored value changed.
		/// Values are kept per database, so a workstation is not told apart (here or when read).
		/// </summary>
		public static bool SaveValue (string key, object value, long? userId = null, long? workstationId = null)
		{
			string text = Convert.ToString (value, CultureInfo.InvariantCulture);
			if (GetByName (key, userId) is { } entry && entry.Value == text)
				return false;

			BusinessDomain.DataAccessProvider.SetConfiguration (key, userId, text);
			System.Threading.Interlocked.Increment (ref version);
			return true;
		}

		/// <summary>Stores the entry's value under its key and user.</summary>
		public void CommitChanges ()
		{
			SaveValue (Key, Value, UserId < 0 ? (long?) null : UserId);
		}

		public static void Delete (string key, long? userId = null)
		{
			BusinessDomain.DataAccessProvider.ExecuteNonQuery ("DELETE FROM configuration WHERE `Key` = @key AND UserID = @user",
				new DbParam ("key", key), new DbParam ("user", userId ?? -1));
		}

		/// <summary>
		/// Called after values were saved. The entries are read from the database each time, so no
		/// cached collection is left to refresh.
		/// </summary>
		public static void ExecutePendingLazySetCollectionHasChanged ()
		{
		}

		/// <summary>Called when another site's changes to the configuration arrived; as above, nothing is cached, but the holders of settings read from it are told (CacheRefreshChecker).</summary>
		public static void SetCollectionHasChanged ()
		{
			System.Threading.Interlocked.Increment (ref version);
		}

		private static long version;

		/// <summary>Grows each time a value is saved or the sync brings values; what CacheRefreshChecker compares.</summary>
		internal static long Version => System.Threading.Interlocked.Read (ref version);
	}
}

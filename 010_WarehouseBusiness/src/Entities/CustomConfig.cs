using Warehouse.Data;
using System.Text;
using Newtonsoft.Json;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A block of settings a part keeps in the database, found by category, profile, key and
	/// sub-key, for everyone or for one user; Data holds it in the text Format names.
	/// </summary>
	public partial class CustomConfig : IIdentifiableEntity
	{
		private static readonly EntityTable<CustomConfig> table = new EntityTable<CustomConfig> ("customconfig",
			"Category", "Profile", "ConfigKey=Key", "SubKey", "Format", "Data", "UserID=UserId", "WorkstationID=WorkstationId");

		public long Id { get; set; } = -1;
		public string Category { get; set; } = string.Empty;
		public string Profile { get; set; } = string.Empty;
		public string Key { get; set; } = string.Empty;
		public string SubKey { get; set; } = string.Empty;
		public string Format { get; set; } = string.Empty;
		public byte [] Data { get; set; }
		/// <summary>The user the settings are for, or null for everyone.</summary>
		public long? UserId { get; set; }

		public CustomConfig CommitChanges ()
		{
			table.Save (this);
			return this;
		}

		/// <summary>
		/// The settings of the category; a null profile, key or sub-key matches any. Every call
		/// reads the database, so <paramref name="reload"/> never has a cache to skip.
		/// </summary>
		public static List<CustomConfig> Get (string category, string profile = null, string key = null, string subKey = null, long? userId = null, bool reload = false)
		{
			var parameters = new List<DbParam> { new DbParam ("category", category) };
			string where = "Category = @category";
			foreach (var filter in new [] { ("Profile", profile), ("ConfigKey", key), ("SubKey", subKey) })
				if (filter.Item2 != null) {
					where += $" AND {filter.Item1} = @{filter.Item1}";
					parameters.Add (new DbParam (filter.Item1, filter.Item2));
				}
			if (userId != null) {
				where += " AND UserID = @user";
				parameters.Add (new DbParam ("user", userId));
			}
			return table.GetAll (where, parameters.ToArray ());
		}

		/// <summary>The entities stored under the category and profile (and key and user, where given), in the order they were stored.</summary>
		public static T [] Get<T> (string category, string profile, string key = null, long? userId = null) where T : XmlEntityBase<T>, new ()
		{
			return Get (category, profile, key, null, userId).Where (c => c.Data != null)
				.Select (c => XmlEntityBase<T>.FromXml (System.Xml.Linq.XElement.Parse (System.Text.Encoding.UTF8.GetString (c.Data))))
				.ToArray ();
		}

		/// <summary>
		/// Stores the entities under the category, profile and key in place of the ones stored
		/// there; the null places of the list store nothing.
		/// </summary>
		public static void CommitChanges<T> (IEnumerable<T> entities, string category, string profile, string key = null, long? userId = null) where T : XmlEntityBase<T>, new ()
		{
			using (var transaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
				Delete (category, profile, key ?? string.Empty, string.Empty);
				foreach (T entity in entities.Where (e => e != null))
					new CustomConfig {
						Category = category, Profile = profile, Key = key ?? string.Empty, Format = "xml", UserId = userId,
						Data = System.Text.Encoding.UTF8.GetBytes (entity.ToXml ().ToString ())
					}.CommitChanges ();
				transaction.Complete ();
			}
		}

		public static void Delete (long id)
		{
			table.Delete (id);
		}

		/// <summary>Deletes the settings that Get finds with the same filters.</summary>
		public static void Delete (string category, string profile, string key = null, string subKey = null)
		{
			foreach (CustomConfig config in Get (category, profile, key, subKey))
				Delete (config.Id);
		}

		/// <summary>The profiles that hold settings of the category.</summary>
		public static string [] GetAllProfiles (string category)
		{
			return Get (category).Select (c => c.Profile).Distinct ().ToArray ();
		}

		/// <summary>
		/// Asks the program's other stations to read the category again; they read the database
		/// on every Get, so the next one already sees the change.
		/// </summary>
		public static void EnqueueRefreshRequest (string category)
		{
		}

		/// <summary>The workstation the settings are for, or null for every workstation.</summary>
		public long? WorkstationId { get; set; }

		private static readonly HashSet<string> changedCategories = new HashSet<string> ();

		/// <summary>Marks the category as changed, so that the holders of its cached settings read it again.</summary>
		/// <summary>Marks every category as changed (a sync wrote the table).</summary>
		public static void SetCollectionHasChanged ()
		{
			foreach (string category in BusinessDomain.DataAccessProvider.ExecuteList<string> ("SELECT DISTINCT Category FROM customconfig"))
				SetCollectionHasChanged (category);
		}

		public static void SetCollectionHasChanged (string category)
		{
			lock (changedCategories)
				changedCategories.Add (category);
		}

		/// <summary>Whether the category changed since the last check; the check clears the mark.</summary>
		public static bool CheckCollectionChanged (string category)
		{
			lock (changedCategories)
				return changedCategories.Remove (category);
		}

		/// <summary>The settings of the category for the user and workstation where given (null matches any).</summary>
		public static List<CustomConfig> Get (string category, string profile, string key, string subKey, long? userId, long? workstationId, bool reload)
		{
			return Get (category, profile, key, subKey, userId, reload).Where (c => workstationId == null || c.WorkstationId == workstationId).ToList ();
		}

		/// <summary>
		/// The stored settings found by these values, or new ones holding them, not stored yet; the
		/// database is read each time, so <paramref name="reload"/> has no cache to skip.
		/// </summary>
		public static CustomConfig GetOrNew (string category, string profile, string key, string subKey, long? userId, long? workstationId, string format, bool reload = true)
		{
			return Get (category, profile, key, subKey, userId, workstationId, true).FirstOrDefault () ?? new CustomConfig {
				Category = category, Profile = profile, Key = key, SubKey = subKey, UserId = userId, WorkstationId = workstationId, Format = format
			};
		}

		/// <summary>The data read as an XML document.</summary>
		public System.Xml.Linq.XDocument GetXmlData ()
		{
			return System.Xml.Linq.XDocument.Parse (System.Text.Encoding.UTF8.GetString (Data));
		}

		/// <summary>The data as text.</summary>
		public string GetStringData ()
		{
			return Data == null ? null : Encoding.UTF8.GetString (Data);
		}

		public void SetStringData (string value)
		{
			Data = Encoding.UTF8.GetBytes (value);
		}

		/// <summary>Keeps the value as JSON text; true when that changed the data.</summary>
		public bool SetJsonData (object value)
		{
			byte [] data = System.Text.Encoding.UTF8.GetBytes (Newtonsoft.Json.JsonConvert.SerializeObject (value));
			if (Data != null && Data.SequenceEqual (data))
				return false;

			Data = data;
			return true;
		}

		/// <summary>The JSON the record holds, read as a <typeparamref name="T"/>; the default when it holds nothing.</summary>
		public T GetJsonData<T> ()
		{
			return Data == null ? default (T) : JsonConvert.DeserializeObject<T> (Encoding.UTF8.GetString (Data));
		}
	}
}

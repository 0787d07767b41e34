using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// An entity kept as XML: the properties marked with [DbColumn("Name")] are written as
	/// elements of that name. The entities of a class live in the class's file (EntitiesFile),
	/// or, when the class names a DatabaseCategory, in the database: one customconfig row an
	/// entity, written as JSON, under the category, the profile and, for a class kept per user,
	/// the logged-in user (for one kept per workstation, this computer's workstation). That cache
	/// holds them until it expires or the profile, the user or the workstation changes; while
	/// nothing is stored the class's default entities stand.
	/// </summary>
	public abstract partial class XmlEntityBase<T> : IIdentifiableEntity where T : XmlEntityBase<T>, new ()
	{
		protected long id = -1;
		protected bool isDirty;

		public long Id { get => id; set => id = value; }

		/// <summary>The class's file; a class kept only in CustomConfig has none.</summary>
		protected virtual string EntitiesFile => throw new NotSupportedException ();

		protected virtual T [] EntityCache
		{
			get => throw new NotSupportedException ();
			set => throw new NotSupportedException ();
		}

		protected virtual Mutex FileLock => throw new NotSupportedException ();

		/// <summary>With a lazy commit the file is written by CommitTimer a moment later.</summary>
		protected virtual bool LazyCommit => false;

		protected virtual System.Timers.Timer CommitTimer { get; set; }

		private static IEnumerable<KeyValuePair<string, PropertyInfo>> Columns =>
			typeof (T).GetProperties (BindingFlags.Public | BindingFlags.Instance)
				.Select (p => new KeyValuePair<string, PropertyInfo> (p.GetCustomAttribute<DbColumnAttribute> ()?.FieldName, p))
				.Where (c => c.Key != null && c.Value.CanWrite);

		/// <summary>Saves the entity in the class's file, or in the database when the class names a DatabaseCategory; a new one gets the next Id.</summary>
		public virtual T CommitChanges ()
		{
			if (DatabaseCategory != null)
				return CommitToDatabase ();
			FileLock.WaitOne ();
			try {
				List<T> all = LoadAll ().ToList ();
				if (id < 0)
					id = all.Select (e => e.id).DefaultIfEmpty (0).Max () + 1;
				all.RemoveAll (e => e.id == id);
				all.Add ((T) this);
				isDirty = false;
				EntityCache = all.ToArray ();
				if (LazyCommit) {
					CommitTimer ??= new System.Timers.Timer (1000) { AutoReset = false };
					CommitTimer.Elapsed -= OnCommitTimer;
					CommitTimer.Elapsed += OnCommitTimer;
					CommitTimer.Start ();
				} else
					WriteFile (all);
			} finally {
				FileLock.ReleaseMutex ();
			}
			return (T) this;
		}

		private void OnCommitTimer (object sender, System.Timers.ElapsedEventArgs e)
		{
			FileLock.WaitOne ();
			try {
				WriteFile (EntityCache);
			} finally {
				FileLock.ReleaseMutex ();
			}
		}

		/// <summary>The entities whose columns hold the given values.</summary>
		public IEnumerable<T> GetEntities (Dictionary<string, object> filter)
		{
			var columns = Columns.ToDictionary (c => c.Key, c => c.Value);
			return LoadAll ().Where (e => filter.All (f => Equals (columns [f.Key].GetValue (e), f.Value))).ToList ();
		}

		public T GetSingleEntity (Dictionary<string, object> filter)
		{
			return GetEntities (filter).FirstOrDefault ();
		}

		public void DeleteEntity (long entityId)
		{
			if (DatabaseCategory != null) {
				DeleteFromDatabase (entityId);
				return;
			}
			FileLock.WaitOne ();
			try {
				List<T> all = LoadAll ().Where (e => e.id != entityId).ToList ();
				EntityCache = all.ToArray ();
				WriteFile (all);
			} finally {
				FileLock.ReleaseMutex ();
			}
		}

		private IEnumerable<T> LoadAll ()
		{
			if (EntityCache == null)
				EntityCache = DatabaseCategory != null ? LoadFromDatabase () : GetAllObjectsFromXml ();
			return EntityCache;
		}

		/// <summary>The entities of the class's file.</summary>
		protected virtual T [] GetAllObjectsFromXml ()
		{
			return File.Exists (EntitiesFile) ? XDocument.Load (EntitiesFile).Root.Elements ().Select (FromXml).ToArray () : new T [0];
		}

		/// <summary>The entities of the cache that are written to the database.</summary>
		protected virtual T [] PrepareToDatabase (T [] entities) => entities;

		/// <summary>The entities read from the database, as the cache keeps them.</summary>
		protected virtual T [] PrepareFromDatabase (T [] entities) => entities;

		private void WriteFile (IEnumerable<T> entities)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (EntitiesFile));
			new XDocument (new XElement ("Entities", entities.Select (e => e.ToXml ()))).Save (EntitiesFile);
		}

		protected virtual T [] DefaultEntities => new T [0];

		protected virtual object WriteLock => throw new NotSupportedException ();

		/// <summary>With a lazy commit, the entities are written by this a moment after the last change.</summary>
		protected virtual DebounceHelper CommitDebouncer { get => null; set { } }

		/// <summary>The customconfig category of the entities; null keeps them in EntitiesFile.</summary>
		protected virtual string DatabaseCategory => null;

		/// <summary>The name the entities of a class are known by within their category.</summary>
		protected virtual string DatabaseKey => null;

		[JsonIgnore]
		public virtual string DatabaseProfile { get => string.Empty; set { } }

		/// <summary>The profile the cache was read for.</summary>
		protected virtual string LastDatabaseProfile { get => string.Empty; set { } }

		protected virtual bool UserSpecific => false;

		/// <summary>The user the cache was read for.</summary>
		protected virtual long? LastDatabaseUserId { get => null; set { } }

		private long? DatabaseUserId => UserSpecific ? BusinessDomain.LoggedUser?.Id : null;

		/// <summary>A class kept per workstation is read again when the workstation changes.</summary>
		protected virtual bool WorkstationSpecific => false;

		/// <summary>The workstation the cache was read for.</summary>
		protected virtual long? LastDatabaseWorkstationId { get => null; set { } }

		private long? DatabaseWorkstationId => WorkstationSpecific && BusinessDomain.IsDatabaseConnected ? BusinessDomain.CurrentWorkstation.Id : (long?) null;

		/// <summary>The cache, or null when it must be read again: it expired, or was read for another profile or user.</summary>
		protected T [] GetEntityCache (T [] cache, DateTime? nextRefresh)
		{
			if (nextRefresh < DateTime.Now || LastDatabaseProfile != DatabaseProfile || LastDatabaseUserId != DatabaseUserId ||
				LastDatabaseWorkstationId != DatabaseWorkstationId)
				return null;
			return cache;
		}

		/// <summary>When a cache set now expires.</summary>
		protected DateTime GetNextCacheRefresh (int milliseconds = 100000)
		{
			return DateTime.Now.AddMilliseconds (milliseconds);
		}

		/// <summary>All the entities; with <paramref name="clone"/> copies, so that a change reaches the cache only through CommitChanges.</summary>
		protected IEnumerable<T> GetAllEntities (bool clone = true)
		{
			T [] all = LoadAll ().ToArray ();
			return clone ? all.Select (e => (T) e.Clone ()).ToArray () : all;
		}

		/// <summary>Makes <paramref name="profile"/> the profile in use, holding a copy of the entities of the one in use now.</summary>
		protected void CreateNewProfile (string profile)
		{
			T [] current = GetAllEntities (true).ToArray ();
			FlushCache ();
			DatabaseProfile = profile;
			lock (WriteLock) {
				EntityCache = current;
				LastDatabaseProfile = profile;
				LastDatabaseUserId = DatabaseUserId;
				LastDatabaseWorkstationId = DatabaseWorkstationId;
				WriteDatabase ();
			}
		}

		/// <summary>Deletes the entities stored under <paramref name="profile"/>; the cache is read again.</summary>
		protected void DeleteExistingProfile (string profile)
		{
			FlushCache ();
			CustomConfig.Delete (DatabaseCategory, profile);
		}

		/// <summary>Writes a commit that still waits, and drops the cache, so the entities are read again.</summary>
		protected void FlushCache ()
		{
			CommitDebouncer?.ExecuteIfDebouncing ();
			EntityCache = null;
		}

		private T [] LoadFromDatabase ()
		{
			long? userId = DatabaseUserId;
			T [] stored = CustomConfig.Get (DatabaseCategory, DatabaseProfile, userId: userId).Where (c => c.Data != null && c.WorkstationId == DatabaseWorkstationId)
				.Select (c => JsonConvert.DeserializeObject<T> (Encoding.UTF8.GetString (c.Data), EntityJson.Settings)).ToArray ();
			stored = PrepareFromDatabase (stored);
			foreach (T entity in stored)
				entity.IsDirty = false;
			LastDatabaseProfile = DatabaseProfile;
			LastDatabaseUserId = userId;
			LastDatabaseWorkstationId = DatabaseWorkstationId;
			return stored.Length > 0 ? stored : DefaultEntities.Select (e => (T) e.Clone ()).ToArray ();
		}

		private T CommitToDatabase ()
		{
			lock (WriteLock) {
				List<T> all = LoadAll ().ToList ();
				if (id < 0)
					id = all.Select (e => e.id).DefaultIfEmpty (0).Max () + 1;
				IsDirty = false;
				// the cache keeps a copy, so that later changes of this entity wait for its next commit
				var stored = (T) Clone ();
				int index = all.FindIndex (e => e.id == id);
				if (index < 0)
					all.Add (stored);
				else
					all [index] = stored;
				EntityCache = all.ToArray ();
				SaveToDatabase ();
			}
			return (T) this;
		}

		private void DeleteFromDatabase (long entityId)
		{
			lock (WriteLock) {
				EntityCache = LoadAll ().Where (e => e.id != entityId).ToArray ();
				SaveToDatabase ();
			}
		}

		/// <summary>Stores the entities in place of all those stored before (a layout read from a file).</summary>
		public void SaveToDatabase (IEnumerable<T> entities)
		{
			lock (WriteLock) {
				EntityCache = entities.ToArray ();
				SaveToDatabase ();
			}
		}

		private void SaveToDatabase ()
		{
			if (!LazyCommit) {
				WriteDatabase ();
				return;
			}
			if (CommitDebouncer == null) {
				CommitDebouncer = new DebounceHelper (WriteDatabase, 1000);
				// a commit that still waits, or is being written, is done in the database it was made in before the program leaves it
				BusinessDomain.ChangingDatabase += (sender, e) => {
					lock (WriteLock)
						CommitDebouncer.ExecuteIfDebouncing ();
				};
			}
			CommitDebouncer.Signal ();
		}

		/// <summary>Stores the cached entities in place of those stored for the profile and user they were read for.</summary>
		private void WriteDatabase ()
		{
			lock (WriteLock) {
				T [] entities = EntityCache;
				if (entities == null)
					return;
				entities = PrepareToDatabase (entities);
				using (var transaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
					foreach (CustomConfig row in CustomConfig.Get (DatabaseCategory, LastDatabaseProfile, userId: LastDatabaseUserId).Where (c => c.WorkstationId == LastDatabaseWorkstationId))
						CustomConfig.Delete (row.Id);
					foreach (T entity in entities)
						new CustomConfig {
							Category = DatabaseCategory, Profile = LastDatabaseProfile, Key = entity.id.ToString (CultureInfo.InvariantCulture),
							Format = "json", UserId = LastDatabaseUserId, WorkstationId = LastDatabaseWorkstationId,
							Data = Encoding.UTF8.GetBytes (JsonConvert.SerializeObject (entity, EntityJson.Settings))
						}.CommitChanges ();
					transaction.Complete ();
				}
			}
		}

		public XElement ToXml ()
		{
			return new XElement ("Entity", new XAttribute ("Id", id),
				Columns.Select (c => ToElement (c.Key, c.Value.GetValue (this))));
		}

		public static T FromXml (XElement element)
		{
			var entity = new T { id = (long?) element.Attribute ("Id") ?? -1 };
			foreach (var column in Columns) {
				XElement value = element.Element (column.Key);
				if (value != null)
					column.Value.SetValue (entity, FromElement (value, column.Value.PropertyType));
			}
			entity.isDirty = false;
			return entity;
		}

		private static XElement ToElement (string name, object value)
		{
			switch (value) {
			case null:
				return new XElement (name, new XAttribute ("Null", true));
			case IDictionary dictionary:
				return new XElement (name, dictionary.Keys.Cast<object> ().Select (k =>
					new XElement ("Item", new XAttribute ("Key", ToText (k)), ToText (dictionary [k]))));
			case IEnumerable list when !(value is string):
				return new XElement (name, list.Cast<object> ().Select (v => new XElement ("Item", ToText (v))));
			default:
				return new XElement (name, ToText (value));
			}
		}

		private static object FromElement (XElement element, Type type)
		{
			if ((bool?) element.Attribute ("Null") == true)
				return null;
			if (typeof (IDictionary).IsAssignableFrom (type)) {
				var dictionary = (IDictionary) Activator.CreateInstance (type);
				Type [] types = type.GetGenericArguments ();
				foreach (XElement item in element.Elements ("Item"))
					dictionary [FromText ((string) item.Attribute ("Key"), types [0])] = FromText (item.Value, types [1]);
				return dictionary;
			}
			if (type != typeof (string) && typeof (IList).IsAssignableFrom (type)) {
				var list = (IList) Activator.CreateInstance (type);
				Type itemType = type.GetGenericArguments () [0];
				foreach (XElement item in element.Elements ("Item"))
					list.Add (FromText (item.Value, itemType));
				return list;
			}
			return FromText (element.Value, type);
		}

		private static string ToText (object value) => Convert.ToString (value, CultureInfo.InvariantCulture);

		private static object FromText (string text, Type type)
		{
			Type plain = Nullable.GetUnderlyingType (type) ?? type;
			if (plain == typeof (string))
				return text;
			if (plain.IsEnum)
				return Enum.Parse (plain, text);
			if (plain == typeof (DateTime))
				return DateTime.Parse (text, CultureInfo.InvariantCulture);
			if (plain == typeof (ColorSetting))
				return ColorSetting.Parse (text);
			return Convert.ChangeType (text, plain, CultureInfo.InvariantCulture);
		}

		/// <summary>True when a value changed since the entity was loaded or last committed.</summary>
		[Newtonsoft.Json.JsonIgnore]
		public virtual bool IsDirty { get => isDirty; set => isDirty = value; }

		/// <summary>Raised after a setter changed a value.</summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>A setter calls this after it changed a value; the entity is then dirty.</summary>
		protected void OnPropertyChanged (string propertyName)
		{
			isDirty = true;
			PropertyChanged?.Invoke (this, new System.ComponentModel.PropertyChangedEventArgs (propertyName));
		}

		/// <summary>Two entities are the same when they are one object or carry one Id; a derived class compares its own values too.</summary>
		public virtual bool Equals (T x, T y)
		{
			if (ReferenceEquals (x, y))
				return true;
			return x != null && y != null && x.id == y.id;
		}

		public virtual object Clone ()
		{
			return MemberwiseClone ();
		}
	}

	/// <summary>
	/// How the entities are written as JSON: a member declared as a base class carries its type
	/// ($type), a value in an object member (a filter's values, a report's arguments) keeps its
	/// enum type, and a class made only from a params array (a query, a filter) starts empty and
	/// is filled from its properties.
	/// </summary>
	internal static class EntityJson
	{
		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.Auto,
			ContractResolver = new Resolver ()
		};

		private sealed class Resolver : DefaultContractResolver
		{
			protected override JsonObjectContract CreateObjectContract (Type objectType)
			{
				JsonObjectContract contract = base.CreateObjectContract (objectType);
				ConstructorInfo paramsOnly = objectType.GetConstructors ().FirstOrDefault (c => c.GetParameters ().Length == 1 &&
					c.GetParameters () [0].IsDefined (typeof (ParamArrayAttribute), false));
				if (contract.DefaultCreator == null && paramsOnly != null) {
					Type itemType = paramsOnly.GetParameters () [0].ParameterType.GetElementType ();
					contract.DefaultCreator = () => paramsOnly.Invoke (new object [] { Array.CreateInstance (itemType, 0) });
				}
				return contract;
			}

			protected override JsonProperty CreateProperty (MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty (member, memberSerialization);
				if (property.PropertyType == typeof (object) || property.PropertyType == typeof (object []))
					property.Converter = new TypedValueConverter ();
				return property;
			}
		}

		private sealed class TypedValueConverter : JsonConverter
		{
			public override bool CanConvert (Type objectType) => true;

			public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
			{
				switch (value) {
				case Enum enumValue:
					new JObject { ["$enum"] = enumValue.GetType ().AssemblyQualifiedName, ["value"] = enumValue.ToString () }.WriteTo (writer);
					break;
				case object [] items:
					writer.WriteStartArray ();
					foreach (object item in items)
						WriteJson (writer, item, serializer);
					writer.WriteEndArray ();
					break;
				default:
					serializer.Serialize (writer, value, typeof (object));
					break;
				}
			}

			public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return Read (JToken.Load (reader), serializer);
			}

			private static object Read (JToken token, JsonSerializer serializer)
			{
				switch (token) {
				case JObject typed when typed ["$enum"] != null:
					return Enum.Parse (Type.GetType ((string) typed ["$enum"], true), (string) typed ["value"]);
				case JArray items:
					return items.Select (item => Read (item, serializer)).ToArray ();
				case JValue value:
					return value.Value;
				default:
					return token.ToObject<object> (serializer);
				}
			}
		}
	}

	/// <summary>The column names of an XmlEntityBase; each entity's own fields class adds its names.</summary>
	public class XmlEntityFields
	{
	}
}

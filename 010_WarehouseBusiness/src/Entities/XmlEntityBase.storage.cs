using System.Globalization;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A class that names a DatabaseCategory keeps its entities in the database instead of its
	/// file: one customconfig row an entity, written as JSON, under the category, the profile and,
	/// for a class kept per user, the logged-in user. The cache holds them until it expires or the
	/// profile or the user changes; while nothing is stored the class's default entities stand.
	/// </summary>
	public abstract partial class XmlEntityBase<T>
	{
		protected virtual T [] DefaultEntities => new T [0];

		protected virtual object WriteLock => throw new NotSupportedException ();

		/// <summary>With a lazy commit, the entities are written by this a moment after the last change.</summary>
		protected virtual DebounceHelper CommitDebouncer { get => null; set { } }

		/// <summary>The customconfig category of the entities; null keeps them in EntitiesFile.</summary>
		protected virtual string DatabaseCategory => null;

		[JsonIgnore]
		public virtual string DatabaseProfile { get => string.Empty; set { } }

		/// <summary>The profile the cache was read for.</summary>
		protected virtual string LastDatabaseProfile { get => string.Empty; set { } }

		protected virtual bool UserSpecific => false;

		/// <summary>The user the cache was read for.</summary>
		protected virtual long? LastDatabaseUserId { get => null; set { } }

		private long? DatabaseUserId => UserSpecific ? BusinessDomain.LoggedUser?.Id : null;

		/// <summary>The cache, or null when it must be read again: it expired, or was read for another profile or user.</summary>
		protected T [] GetEntityCache (T [] cache, DateTime? nextRefresh)
		{
			if (nextRefresh < DateTime.Now || LastDatabaseProfile != DatabaseProfile || LastDatabaseUserId != DatabaseUserId)
				return null;
			return cache;
		}

		/// <summary>When a cache set now expires.</summary>
		protected DateTime GetNextCacheRefresh (int milliseconds)
		{
			return DateTime.Now.AddMilliseconds (milliseconds);
		}

		/// <summary>All the entities; with <paramref name="clone"/> copies, so that a change reaches the cache only through CommitChanges.</summary>
		protected IEnumerable<T> GetAllEntities (bool clone)
		{
			T [] all = LoadAll ().ToArray ();
			return clone ? all.Select (e => (T) e.Clone ()).ToArray () : all;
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
			T [] stored = CustomConfig.Get (DatabaseCategory, DatabaseProfile, userId: userId).Where (c => c.Data != null)
				.Select (c => JsonConvert.DeserializeObject<T> (Encoding.UTF8.GetString (c.Data), EntityJson.Settings)).ToArray ();
			foreach (T entity in stored)
				entity.IsDirty = false;
			LastDatabaseProfile = DatabaseProfile;
			LastDatabaseUserId = userId;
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

		private void SaveToDatabase ()
		{
			if (!LazyCommit) {
				WriteDatabase ();
				return;
			}
			CommitDebouncer ??= new DebounceHelper (WriteDatabase, 1000);
			CommitDebouncer.Signal ();
		}

		/// <summary>Stores the cached entities in place of those stored for the profile and user they were read for.</summary>
		private void WriteDatabase ()
		{
			lock (WriteLock) {
				T [] entities = EntityCache;
				if (entities == null)
					return;
				using (var transaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
					foreach (CustomConfig row in CustomConfig.Get (DatabaseCategory, LastDatabaseProfile, userId: LastDatabaseUserId))
						CustomConfig.Delete (row.Id);
					foreach (T entity in entities)
						new CustomConfig {
							Category = DatabaseCategory, Profile = LastDatabaseProfile, Key = entity.id.ToString (CultureInfo.InvariantCulture),
							Format = "json", UserId = LastDatabaseUserId,
							Data = Encoding.UTF8.GetBytes (JsonConvert.SerializeObject (entity, EntityJson.Settings))
						}.CommitChanges ();
					transaction.Complete ();
				}
			}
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
}

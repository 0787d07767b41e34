using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// An entity kept as XML: the properties marked with [DbColumn("Name")] are written as
	/// elements of that name. The entities of a class live in the class's file (EntitiesFile),
	/// or in a CustomConfig row when the class stores itself there.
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

		/// <summary>Saves the entity in the class's file; a new one gets the next Id.</summary>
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
				EntityCache = DatabaseCategory != null ? LoadFromDatabase () : File.Exists (EntitiesFile) ?
					XDocument.Load (EntitiesFile).Root.Elements ().Select (FromXml).ToArray () : new T [0];
			return EntityCache;
		}

		private void WriteFile (IEnumerable<T> entities)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (EntitiesFile));
			new XDocument (new XElement ("Entities", entities.Select (e => e.ToXml ()))).Save (EntitiesFile);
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
	}
}

using System.Reflection;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Reads and writes the entities of one class in their table of the connected database. Each
	/// column is read into, and written from, the property it is paired with; the ID column is the
	/// entity's Id, which is negative until the entity is first saved.
	/// </summary>
	internal sealed class EntityTable<T> where T : class, IIdentifiableEntity
	{
		private readonly string table;
		private readonly KeyValuePair<string, PropertyInfo> [] columns;
		private readonly string select;

		/// <param name="columns">Pairs "Column=Property", or "Name" where both are the same.</param>
		public EntityTable (string table, params string [] columns)
		{
			this.table = table;
			this.columns = columns.Select (c => c.Split ('='))
				.Select (c => new KeyValuePair<string, PropertyInfo> (c [0], typeof (T).GetProperty (c [c.Length - 1])))
				.ToArray ();
			select = "ID AS Id, " + string.Join (", ", this.columns.Select (c => c.Key + " AS `" + c.Value.Name + "`"));
		}

		private static DataProvider Provider => BusinessDomain.DataAccessProvider;

		/// <summary>
		/// Raised with each value read from (or written to) a column whose property names a data
		/// field (the class's name and the property's, such as PartnerEmail); a handler may change
		/// the value (the GDPR field encryption).
		/// </summary>
		public static event EventHandler<DbFieldEventArgs> PropertyDeserialized, PropertySerialized;

		private object Raise (EventHandler<DbFieldEventArgs> handler, PropertyInfo property, object value)
		{
			if (handler == null || !Enum.TryParse (typeof (T).Name + property.Name, out DataField field))
				return value;
			var args = new DbFieldEventArgs (field, value);
			handler (null, args);
			return args.Value;
		}

		private List<T> Deserialized (List<T> entities)
		{
			if (PropertyDeserialized == null)
				return entities;
			foreach (T entity in entities)
				foreach (PropertyInfo property in columns.Select (c => c.Value))
					property.SetValue (entity, Raise (PropertyDeserialized, property, property.GetValue (entity)));
			return entities;
		}

		public T GetById (long id)
		{
			return GetFirst ("ID = @id", new DbParam ("id", id));
		}

		public T GetFirst (string where, params DbParam [] parameters)
		{
			return Deserialized (Provider.ExecuteList<T> ($"SELECT {select} FROM {table} WHERE {where} ORDER BY ID", parameters)).FirstOrDefault ();
		}

		public List<T> GetAll (string where = null, params DbParam [] parameters)
		{
			return Deserialized (Provider.ExecuteList<T> ($"SELECT {select} FROM {table}{(where == null ? string.Empty : " WHERE " + where)} ORDER BY ID", parameters));
		}

		/// <summary>
		/// Inserts a new entity and gives it its Id, or updates a saved one.
		/// </summary>
		public void Save (T entity)
		{
			if (entity.Id < 0)
				Insert (entity, false);
			else
				Provider.ExecuteNonQuery ($"UPDATE {table} SET {string.Join (", ", columns.Select ((c, i) => c.Key + " = @p" + i))} WHERE ID = @id",
					Values (entity).Concat (new [] { new DbParam ("id", entity.Id) }).ToArray ());
		}

		/// <summary>
		/// Inserts the entity; with <paramref name="keepId"/> it is stored under the Id it has,
		/// else it gets the next one.
		/// </summary>
		public void Insert (T entity, bool keepId)
		{
			DbParam [] values = Values (entity);
			string names = string.Join (", ", columns.Select (c => c.Key));
			string parameters = string.Join (", ", values.Select (v => "@" + v.ParameterName));
			if (keepId) {
				Provider.ExecuteNonQuery ($"INSERT INTO {table} (ID, {names}) VALUES (@id, {parameters})",
					values.Concat (new [] { new DbParam ("id", entity.Id) }).ToArray ());
				return;
			}

			using (var transaction = new DbTransaction (Provider)) {
				Provider.ExecuteNonQuery ($"INSERT INTO {table} ({names}) VALUES ({parameters})", values);
				typeof (T).GetProperty ("Id").SetValue (entity, Provider.GetLastAutoId ());
				transaction.Complete ();
			}
		}

		private DbParam [] Values (T entity)
		{
			return columns.Select ((c, i) => new DbParam ("p" + i, Raise (PropertySerialized, c.Value, c.Value.GetValue (entity)))).ToArray ();
		}

		public void Delete (long id)
		{
			Provider.ExecuteNonQuery ($"DELETE FROM {table} WHERE ID = @id", new DbParam ("id", id));
		}
	}
}

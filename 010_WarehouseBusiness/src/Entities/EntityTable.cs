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

		public T GetById (long id)
		{
			return GetFirst ("ID = @id", new DbParam ("id", id));
		}

		public T GetFirst (string where, params DbParam [] parameters)
		{
			return Provider.ExecuteObject<T> ($"SELECT {select} FROM {table} WHERE {where} ORDER BY ID", parameters);
		}

		public List<T> GetAll (string where = null, params DbParam [] parameters)
		{
			return Provider.ExecuteList<T> ($"SELECT {select} FROM {table}{(where == null ? string.Empty : " WHERE " + where)} ORDER BY ID", parameters);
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
			return columns.Select ((c, i) => new DbParam ("p" + i, c.Value.GetValue (entity))).ToArray ();
		}

		public void Delete (long id)
		{
			Provider.ExecuteNonQuery ($"DELETE FROM {table} WHERE ID = @id", new DbParam ("id", id));
		}
	}
}

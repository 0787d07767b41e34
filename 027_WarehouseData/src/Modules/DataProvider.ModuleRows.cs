using System.Reflection;
using Warehouse.Data.Model;

namespace Warehouse.Data;

public abstract partial class DataProvider
{
    /// <summary>
    /// One table of a module, read into and written from the properties of the module's rows. The
    /// ID column is the row's Id, which stays zero or negative until the row is first saved.
    /// </summary>
    private sealed class ModuleRowTable
    {
        private readonly string table;
        private readonly KeyValuePair<string, string>[] columns;

        /// <param name="columns">Pairs "Column=Property", or "Name" where both are the same.</param>
        public ModuleRowTable(string table, params string[] columns)
        {
            this.table = table;
            this.columns = columns.Select(c => c.Split('=')).Select(c => new KeyValuePair<string, string>(c[0], c[c.Length - 1])).ToArray();
            Columns = "ID AS Id, " + string.Join(", ", this.columns.Select(c => c.Key + " AS `" + c.Value + "`"));
        }

        /// <summary>The select list, each column named as its property.</summary>
        public string Columns { get; }

        public string Select(string where = null, string orderBy = "ID") =>
            $"SELECT {Columns} FROM {table}{(where == null ? string.Empty : " WHERE " + where)} ORDER BY {orderBy}";

        /// <summary>Updates a saved row, or inserts a new row (or one no longer stored) and gives it its Id.</summary>
        public void Save(DataProvider provider, object row, bool alwaysInsert = false)
        {
            Type type = row.GetType();
            DbParam[] values = columns.Select((c, i) => new DbParam("p" + i, type.GetProperty(c.Value).GetValue(row))).ToArray();
            PropertyInfo idProperty = type.GetProperty("Id");
            long id = Convert.ToInt64(idProperty.GetValue(row));
            if (id > 0 && !alwaysInsert && provider.ExecuteNonQuery(
                    $"UPDATE {table} SET {string.Join(", ", columns.Select((c, i) => c.Key + " = @p" + i))} WHERE ID = @id",
                    values.Concat(new[] { new DbParam("id", id) }).ToArray()) > 0)
                return;

            using var transaction = new DbTransaction(provider);
            provider.ExecuteNonQuery($"INSERT INTO {table} ({string.Join(", ", columns.Select(c => c.Key))}) VALUES ({string.Join(", ", values.Select(v => "@" + v.ParameterName))})", values);
            idProperty.SetValue(row, Convert.ChangeType(provider.GetLastAutoId(), idProperty.PropertyType));
            transaction.Complete();
        }

        public void Delete(DataProvider provider, long id) =>
            provider.ExecuteNonQuery($"DELETE FROM {table} WHERE ID = @id", new DbParam("id", id));
    }

    /// <summary>Restricted when the SQL counts any row that uses the record, else Allowed.</summary>
    private DeletePermission RestrictedWhenUsed(string countSql, long id) =>
        ExecuteScalar<long>(countSql, new DbParam("id", id)) > 0 ? DeletePermission.Restricted : DeletePermission.Allowed;

    private LazyListModel<T> LazyList<T>(string sql, params DbParam[] parameters) => new(() => ExecuteList<T>(sql, parameters));
}

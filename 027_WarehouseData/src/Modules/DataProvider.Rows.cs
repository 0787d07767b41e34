using System.Collections.Concurrent;
using System.Data;
using System.Reflection;

namespace Warehouse.Data;

/// <summary>
/// Rows of the modules' tables, read and written through the [DbColumn] fields of their classes:
/// each column is named after its field, and the property Id is the table's ID.
/// </summary>
public abstract partial class DataProvider
{
    private static readonly ConcurrentDictionary<Type, KeyValuePair<string, PropertyInfo>[]> rowColumns = new();

    /// <summary>The writable properties of a row class with the column each is bound to.</summary>
    private static KeyValuePair<string, PropertyInfo>[] GetRowColumns(Type type) =>
        rowColumns.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
            .SelectMany(p => p.GetCustomAttributes<DbColumnAttribute>().Where(a => !a.ReadOnly).Take(1)
                .Select(a => new KeyValuePair<string, PropertyInfo>(a.FieldName ?? a.DbField.ToString(), p)))
            .ToArray());

    /// <summary>The names of the table's columns.</summary>
    protected ISet<string> GetTableColumns(string table)
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using IDataReader reader = ExecuteReader($"SELECT * FROM {table} WHERE 1 = 0");
        for (int i = 0; i < reader.FieldCount; i++)
            names.Add(reader.GetName(i));
        return names;
    }

    /// <summary>
    /// Inserts the row and gives it its id when its Id is not positive, or updates the saved row;
    /// properties whose column the table lacks are left out.
    /// </summary>
    protected void SaveRow(string table, object row)
    {
        KeyValuePair<string, PropertyInfo>[] columns = GetRowColumns(row.GetType());
        PropertyInfo idProperty = row.GetType().GetProperty("Id") ?? row.GetType().GetProperty("ID");
        ISet<string> existing = GetTableColumns(table);
        var values = columns.Where(c => c.Value != idProperty && !c.Key.Equals("Id", StringComparison.OrdinalIgnoreCase) && existing.Contains(c.Key)).ToList();
        DbParam[] parameters = values.Select((c, i) => new DbParam("p" + i, c.Value.GetValue(row))).ToArray();

        long id = Convert.ToInt64(idProperty.GetValue(row));
        if (id > 0) {
            ExecuteNonQuery($"UPDATE {table} SET {string.Join(", ", values.Select((c, i) => "`" + c.Key + "` = @p" + i))} WHERE ID = @id",
                parameters.Append(new DbParam("id", id)).ToArray());
            return;
        }

        using var transaction = new DbTransaction(this);
        ExecuteNonQuery($"INSERT INTO {table} ({string.Join(", ", values.Select(c => "`" + c.Key + "`"))}) VALUES ({string.Join(", ", parameters.Select(p => "@" + p.ParameterName))})",
            parameters);
        idProperty.SetValue(row, ConvertValue(GetLastAutoId(), idProperty.PropertyType));
        transaction.Complete();
    }

    /// <summary>The rows of the table that match the condition (all of them with none), as T.</summary>
    protected List<T> SelectRows<T>(string table, string where = null, params DbParam[] parameters) =>
        ExecuteList<T>($"SELECT * FROM {table}{(string.IsNullOrEmpty(where) ? string.Empty : " WHERE " + where)} ORDER BY ID", parameters);
}

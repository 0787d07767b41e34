using System.Collections.Concurrent;
using System.Reflection;
using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// Reads and writes entities whose properties carry [DbColumn]: each such property is the column
/// of its own name in the entity's table, and the property Id is the table's ID.
/// </summary>
public abstract partial class DataProvider
{
    private sealed class EntityColumn
    {
        public PropertyInfo Property;
        public string Column;
        /// <summary>The name the column is selected under: the property's field, which the row mapper matches.</summary>
        public string Alias;
        public DbColumnAttribute Attribute;

        /// <summary>The entity's value as it is written.</summary>
        public object ValueOf(object entity) => DataHelper.OnSettingValueToDb(Attribute, Property.GetValue(entity));
    }

    private static readonly ConcurrentDictionary<Type, EntityColumn[]> entityColumns = new();

    /// <summary>
    /// The [DbColumn] properties of the type; a property bound to the same field as one before it
    /// is selected under its own name, so each keeps its value.
    /// </summary>
    private static EntityColumn[] ColumnsOf(Type type) => entityColumns.GetOrAdd(type, t => {
        var aliases = new HashSet<string>();
        return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => new { Property = p, Attribute = p.GetCustomAttributes<DbColumnAttribute>().FirstOrDefault() })
            .Where(c => c.Attribute != null && c.Property.CanRead && c.Property.CanWrite)
            .Select(c => {
                string field = c.Attribute.FieldName ?? c.Attribute.DbField.ToString();
                return new EntityColumn {
                    Property = c.Property,
                    Column = c.Property.Name == "Id" ? "ID" : c.Property.Name,
                    Alias = aliases.Add(field) ? field : c.Property.Name,
                    Attribute = c.Attribute
                };
            }).ToArray();
    });

    private static string EntitySelect(Type type, string table) =>
        "SELECT " + string.Join(", ", ColumnsOf(type).Select(c => $"`{c.Column}` AS `{c.Alias}`")) + " FROM " + table;

    /// <summary>The entities of the table, read when the list is first used.</summary>
    protected LazyListModel<T> GetEntities<T>(string table, string where = null, string orderBy = "ID", params DbParam[] parameters)
    {
        string sql = EntitySelect(typeof(T), table) + (where == null ? string.Empty : " WHERE " + where) + " ORDER BY " + orderBy;
        return new LazyListModel<T>(() => ExecuteList<T>(sql, parameters));
    }

    protected T GetEntity<T>(string table, string where, params DbParam[] parameters) =>
        ExecuteObject<T>(EntitySelect(typeof(T), table) + " WHERE " + where + " ORDER BY ID", parameters);

    protected T GetEntityById<T>(string table, long id) => GetEntity<T>(table, "ID = @id", new DbParam("id", id));

    /// <summary>Inserts the entity and gives it the new Id.</summary>
    protected long InsertEntity(string table, object entity)
    {
        EntityColumn[] columns = ColumnsOf(entity.GetType()).Where(c => c.Column != "ID").ToArray();
        DbParam[] values = columns.Select((c, i) => new DbParam("p" + i, c.ValueOf(entity))).ToArray();
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery($"INSERT INTO {table} ({string.Join(", ", columns.Select(c => "`" + c.Column + "`"))}) VALUES ({string.Join(", ", values.Select(v => "@" + v.ParameterName))})", values);
        long id = GetLastAutoId();
        PropertyInfo key = entity.GetType().GetProperty("Id");
        key?.SetValue(entity, ConvertValue(id, key.PropertyType));
        transaction.Complete();
        return id;
    }

    /// <summary>
    /// Inserts an entity that has no Id yet, updates one that has; with <paramref name="insertMissing"/>
    /// an Id that no row has yet is inserted as it is.
    /// </summary>
    protected void SaveEntity(string table, object entity, bool insertMissing = false)
    {
        long id = Convert.ToInt64(entity.GetType().GetProperty("Id").GetValue(entity));
        if (id <= 0) {
            InsertEntity(table, entity);
            return;
        }

        EntityColumn[] columns = ColumnsOf(entity.GetType()).Where(c => c.Column != "ID").ToArray();
        DbParam[] values = columns.Select((c, i) => new DbParam("p" + i, c.ValueOf(entity))).Append(new DbParam("id", id)).ToArray();
        if (ExecuteNonQuery($"UPDATE {table} SET {string.Join(", ", columns.Select((c, i) => $"`{c.Column}` = @p{i}"))} WHERE ID = @id", values) == 0 && insertMissing)
            ExecuteNonQuery($"INSERT INTO {table} (ID, {string.Join(", ", columns.Select(c => "`" + c.Column + "`"))}) VALUES (@id, {string.Join(", ", columns.Select((c, i) => "@p" + i))})", values);
    }

    protected void DeleteEntity(string table, long id) => ExecuteNonQuery($"DELETE FROM {table} WHERE ID = @id", new DbParam("id", id));

    /// <summary>InUse while a row of another table refers to the entity ("table.Column"), otherwise Allowed.</summary>
    protected DeletePermission DeletePermissionByReferences(long id, params string[] references) =>
        references.Any(reference => {
            string[] parts = reference.Split('.');
            return ExecuteScalar<long>($"SELECT COUNT(*) FROM {parts[0]} WHERE `{parts[1]}` = @id", new DbParam("id", id)) > 0;
        }) ? DeletePermission.InUse : DeletePermission.Allowed;
}

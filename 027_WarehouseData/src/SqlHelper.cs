using System.Reflection;

namespace Warehouse.Data;

/// <summary>
/// Reads the field values of the objects a statement is about (their [DbColumn] properties) and
/// gives the provider's SQL for the current date and time. The base spells them for MySQL.
/// </summary>
public class SqlHelper
{
    private readonly List<object> objects = new();

    public SqlHelper(FieldTranslationCollection fTrans)
    {
        FieldsTable = fTrans;
    }

    public FieldTranslationCollection FieldsTable { get; }

    public virtual string CurrentDateTimeFunction => "NOW()";

    public virtual string CurrentDateFunction => "CURDATE()";

    /// <summary>The SQL a changed row's update time is set to.</summary>
    public string CurrentUpdateDateTimeValue => CurrentDateTimeFunction;

    public string CurrentDateValue => CurrentDateFunction;

    /// <summary>Adds an object whose fields the helper reads; an earlier object's field comes first.</summary>
    public void AddObject(object obj)
    {
        if (obj != null)
            objects.Add(obj);
    }

    /// <summary>Makes the object the only one the helper reads.</summary>
    public void ChangeObject(object obj)
    {
        objects.Clear();
        AddObject(obj);
    }

    /// <summary>The value of the field in the first object that has it, or null.</summary>
    public object GetObjectValue(DbField field)
    {
        foreach (object obj in objects)
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (property.CanRead && property.GetCustomAttributes<DbColumnAttribute>().Any(a => a.FieldName == null && a.DbField == field.StrongField))
                    return property.GetValue(obj);
        return null;
    }

    /// <summary>The objects' fields as parameters, each named after its field's alias.</summary>
    public DbParam[] Parameters =>
        objects.SelectMany(obj => obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead)
                .SelectMany(p => p.GetCustomAttributes<DbColumnAttribute>().Where(a => a.FieldName == null)
                    .Select(a => new DbParam(FieldsTable.GetFieldAlias(a.DbField), p.GetValue(obj)))))
            .GroupBy(p => p.ParameterName).Select(g => g.First()).ToArray();
}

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

    /// <summary>The objects' fields as parameters, each named after its field's alias, then the parameters added.</summary>
    public DbParam[] Parameters => Fields().Select(f => new DbParam(FieldsTable.GetFieldAlias(f.Key), f.Value)).Concat(added).ToArray();

    private readonly List<DbParam> added = new();

    /// <summary>Adds parameters of values that no object holds (such as a row's columns).</summary>
    public void AddParameters(params DbParam[] parameters) => added.AddRange(parameters);

    /// <summary>The objects' fields with their values, each field once (from the first object that has it).</summary>
    private List<KeyValuePair<DataField, object>> Fields(params DataField[] excluded) =>
        objects.SelectMany(obj => obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead)
                .SelectMany(p => p.GetCustomAttributes<DbColumnAttribute>().Where(a => a.FieldName == null)
                    .Select(a => new KeyValuePair<DataField, object>(a.DbField, p.GetValue(obj)))))
            .GroupBy(f => f.Key).Select(g => g.First()).Where(f => !excluded.Contains(f.Key)).ToList();

    /// <summary>The parameters of the fields that are not excluded.</summary>
    public List<DbParam> GetParameters(params DataField[] excluded) =>
        Fields(excluded).Select(f => new DbParam(FieldsTable.GetFieldAlias(f.Key), f.Value)).ToList();

    /// <summary>The column names of the fields that are not excluded, comma separated.</summary>
    public string GetColumns(params DataField[] excluded) =>
        string.Join(", ", Fields(excluded).Select(f => FieldsTable.GetFieldName(f.Key)));

    /// <summary>"column = @alias" for each field that is not excluded, comma separated, for an UPDATE.</summary>
    public string GetSetStatement(params DataField[] excluded) =>
        string.Join(", ", Fields(excluded).Select(f => FieldsTable.GetFieldName(f.Key) + " = @" + FieldsTable.GetFieldAlias(f.Key)));

    /// <summary>Whether a field that is not excluded differs from the stored row (its values by column alias).</summary>
    public bool CheckForChanges(Dictionary<string, object> stored, params DataField[] excluded) =>
        Fields(excluded).Any(f => !stored.TryGetValue(FieldsTable.GetFieldAlias(f.Key), out object value) ||
            !Equals(value is DBNull ? null : value, f.Value) && !(value is IConvertible && f.Value is IConvertible && Convert.ToString(value) == Convert.ToString(f.Value)));
    /// <summary>Whether the VAT-inclusive names of the price columns are used; the fields table has no other names for them.</summary>
    public bool UseAltNames { get; set; }

    /// <summary>The aggregation a field has of its own; no column of the fields table is aggregated.</summary>
    public AggregationType GetAggregationType(DbField field) => AggregationType.None;

    /// <summary>The field's column under the aggregation, with the field's alias when asked and when it differs from that expression.</summary>
    public string GetSelect(DbField field, AggregationType aggregation, bool withAlias)
    {
        string expression = GetSelect(FieldsTable.GetFieldName(field), aggregation);
        string alias = FieldsTable.GetFieldAlias(field);
        return expression + (withAlias && alias != expression ? " AS " + alias : string.Empty);
    }

    /// <summary>The expression under the aggregation's function; a plain or grouped column stays as it is.</summary>
    public string GetSelect(string expression, AggregationType aggregation) => aggregation switch {
        AggregationType.Min => "MIN(" + expression + ")",
        AggregationType.Max => "MAX(" + expression + ")",
        AggregationType.Average => "AVG(" + expression + ")",
        AggregationType.Sum => "SUM(" + expression + ")",
        AggregationType.Count => "COUNT(" + expression + ")",
        _ => expression
    };
}

namespace Warehouse.Data;

/// <summary>
/// Names an entity that a menu action or a printer works on: the table it comes from and the
/// values of the fields that identify it.
/// </summary>
public class SourceItemId : Dictionary<DbField, object>
{
    public DbTable Table { get; }

    public SourceItemId(DbTable table, RowReader row = null)
    {
        Table = table;
    }

    public bool TryGetValue(DataField field, out object value) => TryGetValue((DbField) field, out value);

    /// <summary>The value of the first of the fields that the item holds, or null.</summary>
    public object GetValue(params DataField[] fields)
    {
        foreach (DataField field in fields)
            if (TryGetValue(field, out object value))
                return value;
        return null;
    }

    /// <summary>The first of the fields' values that the item holds, as a number, or null.</summary>
    public long? GetLongValue(params DataField[] fields)
    {
        object value = GetValue(fields);
        return value == null || value == DBNull.Value ? null : Convert.ToInt64(value);
    }

    /// <summary>The first of the fields' values that the item holds, as a number with a fraction, or null.</summary>
    public double? GetDoubleValue(params DataField[] fields)
    {
        object value = GetValue(fields);
        return value == null || value == DBNull.Value ? null : Convert.ToDouble(value);
    }

    /// <summary>The first of the fields' values that the item holds, as a date and time, or null.</summary>
    public DateTime? GetDateTimeValue(params DataField[] fields)
    {
        object value = GetValue(fields);
        return value == null || value == DBNull.Value ? null : Convert.ToDateTime(value);
    }
}

/// <summary>Reads the entity of a result row; a SourceItemId may be made from one.</summary>
public delegate object RowReader(System.Data.IDataRecord record);

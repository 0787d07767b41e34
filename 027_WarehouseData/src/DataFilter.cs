namespace Warehouse.Data;

/// <summary>
/// One condition of a query: the fields it looks at, how it compares them and its values.
/// A filter that is not valid is left out of the query.
/// </summary>
public class DataFilter
{
    public DataFilterLogic Logic { get; set; }
    public DbField[] FilteredFields { get; set; }
    public object[] Values { get; set; } = new object[0];
    public bool IsValid { get; set; }
    /// <summary>A custom filter's kind ("custom") and name, which the report that reads it knows it by.</summary>
    public string Type { get; set; }
    public string Id { get; set; }
    /// <summary>Whether the filtered fields show as columns of the result.</summary>
    public bool ShowColumns { get; set; } = true;

    public DataFilter(params DbField[] fields)
    {
        FilteredFields = fields ?? new DbField[0];
    }

    public DataFilter(DataFilterLogic logic, params DbField[] fields) : this(fields)
    {
        Logic = logic;
    }

    /// <summary>Gives the filter its values (the bounds of an interval), which makes it valid.</summary>
    public DataFilter SetValues(params object[] values)
    {
        Values = values ?? new object[0];
        IsValid = true;
        return this;
    }

    /// <summary>A copy of the filter with its own arrays of fields and values.</summary>
    public virtual object Clone()
    {
        var clone = (DataFilter) MemberwiseClone();
        clone.FilteredFields = (DbField[]) FilteredFields?.Clone();
        clone.Values = (object[]) Values?.Clone();
        return clone;
    }
}

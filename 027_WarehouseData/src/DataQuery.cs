namespace Warehouse.Data;

/// <summary>
/// A report query: its filters, the table and id fields its rows come from, the order and how
/// many rows it returns.
/// </summary>
public class DataQuery
{
    public List<DataFilter> Filters { get; } = new();
    public DbTable? Table { get; set; }
    public DbField[] IdFields { get; set; } = new DbField[0];
    public DbField OrderBy { get; set; }
    public SortDirection OrderDirection { get; set; }
    /// <summary>Most rows returned; null for all.</summary>
    public int? RowsLimit { get; set; }
    /// <summary>Indexes of the columns whose values are translated.</summary>
    public List<int> TranslatedColumns { get; } = new();
    public HashSet<int> HiddenColumns { get; } = new();

    public DataQuery(params DataFilter[] filters)
    {
        if (filters != null)
            Filters.AddRange(filters.Where(f => f != null));
    }

    /// <summary>Names the table and the fields that identify a row.</summary>
    public void SetId(DbTable table, params DbField[] idFields)
    {
        Table = table;
        IdFields = idFields;
    }

    public DataQuery Clone()
    {
        var clone = new DataQuery(Filters.ToArray()) { Table = Table, IdFields = IdFields, OrderBy = OrderBy, OrderDirection = OrderDirection, RowsLimit = RowsLimit };
        clone.TranslatedColumns.AddRange(TranslatedColumns);
        clone.HiddenColumns.UnionWith(HiddenColumns);
        return clone;
    }
}

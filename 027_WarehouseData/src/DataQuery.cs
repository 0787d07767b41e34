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
    /// <summary>Whether the prices the query reads include VAT.</summary>
    public bool VatIsIncluded { get; set; }
    /// <summary>The decimal places money is rounded to.</summary>
    public int CurrencyPrecision { get; set; }
    public bool RoundPrices { get; set; }
    /// <summary>The values that fields have in every row of the result (for edits made through it).</summary>
    public Dictionary<DbField, object> Constants { get; } = new();

    public DataQuery(params DataFilter[] filters)
    {
        if (filters != null)
            Filters.AddRange(filters.Where(f => f != null));
    }

    /// <summary>Names the table and the fields that identify a row.</summary>
    public DataQuery SetId(DbTable table, params DbField[] idFields)
    {
        Table = table;
        IdFields = idFields;
        return this;
    }

    public DataQuery SetId(DbTable table, DataField[] idFields) => SetId(table, idFields.Select(f => (DbField) f).ToArray());

    public DataQuery SetHiddenColumns(params int[] columns)
    {
        HiddenColumns.UnionWith(columns);
        return this;
    }

    public DataQuery SetConstant(DbField field, object value)
    {
        Constants[field] = value;
        return this;
    }

    public DataQuery Clone()
    {
        var clone = new DataQuery(Filters.ToArray()) { Table = Table, IdFields = IdFields, OrderBy = OrderBy, OrderDirection = OrderDirection, RowsLimit = RowsLimit };
        clone.TranslatedColumns.AddRange(TranslatedColumns);
        clone.HiddenColumns.UnionWith(HiddenColumns);
        return clone;
    }
}

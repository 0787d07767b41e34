namespace Warehouse.Data.Model;

/// <summary>
/// Rows worked out in code rather than read by one query, under the names of their columns;
/// fetched when first read.
/// </summary>
public class ArrayTableModel : LazyTableModel
{
    public ArrayTableModel(Func<List<LazyTableDataRow>> fetch, List<string> columnNames) : base(fetch)
    {
        ColumnNames = columnNames;
    }

    public List<string> ColumnNames { get; }
}

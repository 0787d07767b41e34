using System.ComponentModel;

namespace Warehouse.Data.Model;

/// <summary>
/// One row of a table result; its values in column order.
/// </summary>
public class LazyTableDataRow
{
    private readonly object[] values;

    public LazyTableDataRow(object[] values)
    {
        this.values = values;
    }

    public object this[int index] { get => values[index]; set => values[index] = value; }
    public int Length => values.Length;
    public object[] ToArray() => (object[]) values.Clone();
}

/// <summary>
/// The rows of a query's result as the views and reports read them.
/// </summary>
public interface ITableListModel : IList<LazyTableDataRow>, IDisposable
{
    event ListChangedEventHandler ListChanged;
    void Start();
    void Restart();
}

/// <summary>
/// Rows of a query, fetched when first read.
/// </summary>
public class LazyTableModel : LazyListModel<LazyTableDataRow>, ITableListModel
{
    public LazyTableModel(Func<IEnumerable<LazyTableDataRow>> fetch) : base(fetch) { }
}

using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Data;

namespace Warehouse.Data.Model;

/// <summary>A list that can be ordered by one of its items' properties.</summary>
public interface ISortable
{
    void Sort(string property, SortDirection direction);
}

/// <summary>A list that shows only the items matching a filter text.</summary>
public interface IFilterable
{
    /// <summary>The properties the filter text is looked for in, one group per entry.</summary>
    FilterProperties FilterProperties { get; }
    string Filter { get; }
    void SetFilter(string filter);
}

/// <summary>Groups of property names a filter looks in.</summary>
public class FilterProperties : List<string[]>
{
    /// <summary>Adds one group of properties: an item matches a word found in any of them.</summary>
    public new void Add(params string[] properties) => base.Add(properties);
}

/// <summary>A list of entities that can be filtered and sorted, and tells its views of changes.</summary>
public interface IManageableListModel<T> : IListModel<T>, ISortable, IFilterable
{
}

/// <summary>
/// A filtered and sorted view of a list of items. Created over a list with <c>bindToSource</c>,
/// it adds to and removes from that list; otherwise it keeps a copy of the items.
/// </summary>
public partial class BindingListModel<T> : IManageableListModel<T>, IList
{
    private readonly IList<T> source;
    private List<T> view;
    private string sortProperty;
    private SortDirection sortDirection;

    public event ListChangedEventHandler ListChanged;

    public BindingListModel(IEnumerable<T> items) : this(items, false)
    {
    }

    public BindingListModel(IEnumerable<T> items, bool bindToSource)
    {
        source = bindToSource && items is IList<T> list ? list : new List<T>(items ?? Enumerable.Empty<T>());
        if (source is IBindingList binding)
            binding.ListChanged += (sender, args) => Refresh();
        Refresh();
    }

    private Func<T, T> adjustment;

    /// <summary>Gives the item a row shows in place of the item itself; an item it gives null for is not shown.</summary>
    public Func<T, T> Adjustment
    {
        get => adjustment;
        set { adjustment = value; Refresh(); }
    }

    public FilterProperties FilterProperties { get; } = new FilterProperties();
    public string Filter { get; private set; } = string.Empty;

    /// <summary>
    /// Decides whether an item matches the filter's words in a group of properties, in place of
    /// the default: every word found in one of the properties' values.
    /// </summary>
    public Func<T, string[], string[], bool> CustomFilterMatch { get; set; }

    /// <summary>Shows only the items that match every word of the text in one of the property groups (all items for an empty text).</summary>
    public void SetFilter(string filter)
    {
        Filter = filter ?? string.Empty;
        Refresh();
    }

    public void Sort(string property, SortDirection direction)
    {
        sortProperty = property;
        sortDirection = direction;
        Refresh();
    }

    private bool Matches(T item, string[] words)
    {
        IEnumerable<string[]> groups = FilterProperties.Count > 0 ? FilterProperties : new[] { new string[0] };
        return groups.Any(properties => CustomFilterMatch?.Invoke(item, words, properties) ??
            words.All(word => (properties.Length == 0 ? new[] { item?.ToString() } : properties.Select(p => Value(item, p)?.ToString()))
                .Any(value => value != null && value.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0)));
    }

    private static object Value(T item, string property) =>
        item == null ? null : item.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(item);

    private void Refresh()
    {
        string[] words = Filter.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        IEnumerable<T> items = words.Length == 0 ? source : source.Where(item => Matches(item, words));
        if (adjustment != null)
            items = items.Where(item => adjustment(item) != null);
        if (!string.IsNullOrEmpty(sortProperty) && sortDirection != SortDirection.None)
            items = sortDirection == SortDirection.Ascending
                ? items.OrderBy(item => Value(item, sortProperty), Comparer<object>.Default)
                : items.OrderByDescending(item => Value(item, sortProperty), Comparer<object>.Default);
        view = items.ToList();
        ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    public T this[int index]
    {
        get => Adjustment == null ? view[index] : Adjustment(view[index]);
        set => source[source.IndexOf(view[index])] = value;
    }

    public int Count => view.Count;
    public bool IsReadOnly => source.IsReadOnly;
    public void Add(T item) { source.Add(item); Refresh(); }
    public void Insert(int index, T item) { source.Insert(index < view.Count ? source.IndexOf(view[index]) : source.Count, item); Refresh(); }
    public bool Remove(T item) { bool removed = source.Remove(item); Refresh(); return removed; }
    public void RemoveAt(int index) => Remove(view[index]);
    public void Clear() { source.Clear(); Refresh(); }
    public int IndexOf(T item) => view.IndexOf(item);
    public bool Contains(T item) => view.Contains(item);
    public void CopyTo(T[] array, int arrayIndex) => view.CopyTo(array, arrayIndex);
    public IEnumerator<T> GetEnumerator() => view.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    object IList.this[int index] { get => this[index]; set => this[index] = (T) value; }
    bool IList.IsFixedSize => false;
    bool ICollection.IsSynchronized => false;
    object ICollection.SyncRoot => this;
    int IList.Add(object value) { Add((T) value); return IndexOf((T) value); }
    bool IList.Contains(object value) => value is T item && Contains(item);
    int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;
    void IList.Insert(int index, object value) => Insert(index, (T) value);
    void IList.Remove(object value) { if (value is T item) Remove(item); }
    void ICollection.CopyTo(Array array, int index) => ((ICollection) view).CopyTo(array, index);

    /// <summary>
    /// The shown items as a table with a column for each public property of the items; with
    /// <paramref name="stringValues"/> each value as its text.
    /// </summary>
    public DataTable ToDataTable(bool stringValues)
    {
        PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
        var table = new DataTable(typeof(T).Name);
        foreach (PropertyInfo property in properties)
            table.Columns.Add(property.Name, stringValues ? typeof(string) : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
        foreach (T item in view)
            table.Rows.Add(properties.Select(p => p.GetValue(item)).Select(v => stringValues ? Convert.ToString(v) : v ?? DBNull.Value).ToArray());
        return table;
    }

    public object this[int index, string property] => Value(view[index], property);
}

/// <summary>
/// A list model of pairs (such as KeyValuePair): a row shows the pair's value as its Name and
/// stands for the pair's key, which the indexer of a row and a field gives back.
/// </summary>
public class BindingListModel : BindingListModel<BindingListModel.Pair>
{
    public class Pair
    {
        public object Key { get; set; }
        public object Value { get; set; }
        public string Name => Convert.ToString(Value);
    }

    public BindingListModel(IEnumerable pairs)
        : base(pairs.Cast<object>().Select(p => new Pair { Key = p.GetType().GetProperty("Key")?.GetValue(p) ?? p, Value = p.GetType().GetProperty("Value")?.GetValue(p) ?? p }))
    {
    }

    /// <summary>What the row stands for (its pair's key), read by the field that names it.</summary>
    public object this[int index, int field] => this[index].Key;
}

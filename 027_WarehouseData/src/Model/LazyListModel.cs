using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace Warehouse.Data.Model;

/// <summary>
/// A list whose rows are fetched when it is first read (or started), and fetched again on a
/// restart; it tells its listeners with ListChanged.
/// </summary>
public partial class LazyListModel<T> : IManageableListModel<T>, IDisposable
{
    private readonly Func<IEnumerable<T>> fetch;
    private List<T> rows;

    public event ListChangedEventHandler ListChanged;

    public LazyListModel(Func<IEnumerable<T>> fetch)
    {
        this.fetch = fetch;
    }

    public LazyListModel(IEnumerable<T> rows)
    {
        List<T> all = rows.ToList();
        this.rows = all;
        fetch = () => all;
    }

    protected List<T> Rows
    {
        get
        {
            if (rows == null)
                Start();
            return rows;
        }
    }

    /// <summary>Fetches the rows unless they are already here.</summary>
    public void Start()
    {
        if (rows != null)
            return;
        rows = (fetch?.Invoke() ?? Enumerable.Empty<T>()).ToList();
        OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    /// <summary>Fetches the rows again.</summary>
    public void Restart()
    {
        rows = null;
        Start();
    }

    public FilterProperties FilterProperties { get; } = new FilterProperties();
    public string Filter { get; private set; } = string.Empty;

    /// <summary>Reads the rows again and keeps those that have every word of the text in one of the property groups.</summary>
    public void SetFilter(string filter)
    {
        Filter = filter ?? string.Empty;
        string[] words = Filter.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        IEnumerable<string[]> groups = FilterProperties.Count > 0 ? FilterProperties : new[] { new string[0] };
        rows = (fetch?.Invoke() ?? Enumerable.Empty<T>()).Where(item => groups.Any(properties => words.All(word =>
            (properties.Length == 0 ? new[] { item?.ToString() } : properties.Select(p => Value(item, p)?.ToString()))
                .Any(value => value != null && value.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0)))).ToList();
        OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    public void Sort(string property, SortDirection direction)
    {
        if (direction == SortDirection.None)
            return;
        List<T> sorted = direction == SortDirection.Ascending
            ? Rows.OrderBy(item => Value(item, property), Comparer<object>.Default).ToList()
            : Rows.OrderByDescending(item => Value(item, property), Comparer<object>.Default).ToList();
        rows = sorted;
        OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    private static object Value(T item, string property) =>
        item == null ? null : item.GetType().GetProperty(property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase)?.GetValue(item);

    protected void OnListChanged(ListChangedEventArgs args) => ListChanged?.Invoke(this, args);

    public T this[int index]
    {
        get => Adjustment == null ? Rows[index] : Adjustment(Rows[index]);
        set
        {
            Rows[index] = value;
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }
    }

    public Func<T, T> Adjustment { get; set; }

    public int Count => Rows.Count;
    public bool IsReadOnly => false;

    public void Add(T item)
    {
        Rows.Add(item);
        OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, Rows.Count - 1));
    }

    public void Insert(int index, T item)
    {
        Rows.Insert(index, item);
        OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
    }

    public bool Remove(T item)
    {
        int index = Rows.IndexOf(item);
        if (index < 0)
            return false;
        RemoveAt(index);
        return true;
    }

    public void RemoveAt(int index)
    {
        Rows.RemoveAt(index);
        OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
    }

    public void Clear()
    {
        Rows.Clear();
        OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    /// <summary>The rows that match, in their order.</summary>
    public T[] FindAll(Predicate<T> match) => Rows.FindAll(match).ToArray();

    public int IndexOf(T item) => Rows.IndexOf(item);
    public bool Contains(T item) => Rows.Contains(item);
    public void CopyTo(T[] array, int arrayIndex) => Rows.CopyTo(array, arrayIndex);
    public IEnumerator<T> GetEnumerator() => Rows.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    object IList.this[int index] { get => this[index]; set => this[index] = (T) value; }
    bool IList.IsFixedSize => false;
    bool ICollection.IsSynchronized => false;
    object ICollection.SyncRoot => this;
    int IList.Add(object value) { Add((T) value); return Count - 1; }
    bool IList.Contains(object value) => value is T item && Contains(item);
    int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;
    void IList.Insert(int index, object value) => Insert(index, (T) value);
    void IList.Remove(object value) { if (value is T item) Remove(item); }
    void ICollection.CopyTo(Array array, int index) => ((ICollection) Rows).CopyTo(array, index);

    public virtual void Dispose()
    {
        ListChanged = null;
    }

    /// <summary>A filtered and sorted view over the list's rows, as the list dialogs hold their entities.</summary>
    public static implicit operator BindingListModel<T>(LazyListModel<T> model) =>
        model == null ? null : new BindingListModel<T>(model, true);

    public object this[int index, string property]
    {
        get
        {
            T item = this[index];
            return item?.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance)?.GetValue(item);
        }
    }
}

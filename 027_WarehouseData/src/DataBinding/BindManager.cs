using System.Collections;
using System.ComponentModel;
using System.Data;

namespace Warehouse.Data.DataBinding;

/// <summary>
/// The rows and columns of a grid's data source: a list of objects (their public properties are
/// the columns), a DataTable, or a DataSet's table named by the data member. Values are read
/// from and written to the source; a source that tells of its changes passes them on.
/// </summary>
public class BindManager
{
    public BindManager(object dataSource, string dataMember)
    {
        object source = dataSource is DataSet set ? (string.IsNullOrEmpty(dataMember) ? set.Tables[0] : set.Tables[dataMember]) : dataSource;
        IList list = source as IList ?? (source as IListSource)?.GetList() ?? new ArrayList();
        PropertyDescriptorCollection properties = list is ITypedList typed
            ? typed.GetItemProperties(null)
            : TypeDescriptor.GetProperties(list.Count > 0 ? list[0].GetType() : ItemType(list));
        Columns = new BindColumnCollection(properties);
        Rows = new BindRowCollection(list, properties);
        if (list is IBindingList binding)
            binding.ListChanged += (sender, args) => ListChanged?.Invoke(this, args);
    }

    public event ListChangedEventHandler ListChanged;

    public BindColumnCollection Columns { get; }
    public BindRowCollection Rows { get; }

    private static Type ItemType(IList list) =>
        list.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?.GetGenericArguments()[0] ?? typeof(object);
}

public class BindColumn
{
    public string Name { get; internal set; }
    public int Index { get; internal set; }
}

public class BindColumnCollection : List<BindColumn>
{
    internal BindColumnCollection(PropertyDescriptorCollection properties)
    {
        for (int i = 0; i < properties.Count; i++)
            Add(new BindColumn { Name = properties[i].Name, Index = i });
    }

    public BindColumn this[string name] => Find(column => column.Name == name);
}

public class BindRow
{
    private readonly object item;
    private readonly PropertyDescriptorCollection properties;

    internal BindRow(object item, PropertyDescriptorCollection properties)
    {
        this.item = item;
        this.properties = properties;
    }

    public object this[int column]
    {
        get => properties[column].GetValue(item);
        set => properties[column].SetValue(item, value);
    }

    public object[] ToArray() => Enumerable.Range(0, properties.Count).Select(i => this[i]).ToArray();
}

public class BindRowCollection
{
    private readonly IList list;
    private readonly PropertyDescriptorCollection properties;

    internal BindRowCollection(IList list, PropertyDescriptorCollection properties)
    {
        this.list = list;
        this.properties = properties;
    }

    public int Count => list.Count;

    public BindRow this[int row] => new BindRow(list[row], properties);
}

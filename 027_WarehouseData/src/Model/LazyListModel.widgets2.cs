using System.Reflection;

namespace Warehouse.Data.Model;

public partial class LazyListModel<T>
{
    public object this[int index, string property]
    {
        get
        {
            T item = this[index];
            return item?.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance)?.GetValue(item);
        }
    }
}

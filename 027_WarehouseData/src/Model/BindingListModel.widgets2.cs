namespace Warehouse.Data.Model;

public partial class BindingListModel<T>
{
    public object this[int index, string property] => Value(view[index], property);
}

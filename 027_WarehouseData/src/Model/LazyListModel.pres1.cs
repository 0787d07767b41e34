namespace Warehouse.Data.Model;

public partial class LazyListModel<T>
{
    /// <summary>A filtered and sorted view over the list's rows, as the list dialogs hold their entities.</summary>
    public static implicit operator BindingListModel<T>(LazyListModel<T> model) =>
        model == null ? null : new BindingListModel<T>(model, true);
}

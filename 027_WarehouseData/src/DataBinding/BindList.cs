using System.ComponentModel;

namespace Warehouse.Data.DataBinding;

/// <summary>
/// A list that tells its views of every change (ListChanged), such as the payments or the
/// details of a document shown in a grid.
/// </summary>
public class BindList<T> : BindingList<T>
{
    public BindList()
    {
    }

    public BindList(IEnumerable<T> items)
    {
        AddRange(items);
    }

    /// <summary>Adds the items, telling the views once at the end.</summary>
    public void AddRange(IEnumerable<T> items)
    {
        bool raise = RaiseListChangedEvents;
        RaiseListChangedEvents = false;
        try {
            foreach (T item in items)
                Add(item);
        } finally {
            RaiseListChangedEvents = raise;
        }
        ResetBindings();
    }

    /// <summary>The index of the item, or -1 when it is none of the list's.</summary>
    public int IndexOf(object item) => item is T value ? base.IndexOf(value) : -1;

    /// <summary>Takes the item out, telling the views which item it was (CustomListChangedEventArgs.DeletedObject).</summary>
    protected override void RemoveItem(int index)
    {
        T item = this[index];
        bool raise = RaiseListChangedEvents;
        RaiseListChangedEvents = false;
        try {
            base.RemoveItem(index);
        } finally {
            RaiseListChangedEvents = raise;
        }
        if (raise)
            OnListChanged(new CustomListChangedEventArgs(ListChangedType.ItemDeleted, index, item));
    }
}

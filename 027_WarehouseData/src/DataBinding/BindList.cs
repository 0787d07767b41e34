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
}

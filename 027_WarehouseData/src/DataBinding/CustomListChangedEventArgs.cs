using System.ComponentModel;

namespace Warehouse.Data.DataBinding;

/// <summary>A change of a BindList; for a deleted item it carries the item taken out.</summary>
public class CustomListChangedEventArgs : ListChangedEventArgs
{
    public CustomListChangedEventArgs(ListChangedType listChangedType, int newIndex, object deletedObject)
        : base(listChangedType, newIndex)
    {
        DeletedObject = deletedObject;
    }

    /// <summary>A change of the item at the index, with no item taken out.</summary>
    public CustomListChangedEventArgs(ListChangedType listChangedType, int newIndex)
        : this(listChangedType, newIndex, null)
    {
    }

    public object DeletedObject { get; }
}

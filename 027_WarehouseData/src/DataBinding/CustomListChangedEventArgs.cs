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

    public object DeletedObject { get; }
}

using System.Collections;
using System.ComponentModel;

namespace Warehouse.Data.Model;

/// <summary>A list that a list view shows, and that tells the view when it changes.</summary>
public interface IListModel : IList
{
    event ListChangedEventHandler ListChanged;
}

public partial interface IListModel<T> : IList<T>, IListModel
{
    /// <summary>The items shown (one name for IList's and IList&lt;T&gt;'s).</summary>
    new int Count { get; }

    new T this[int index] { get; set; }

    /// <summary>The value of the named property of the item at the index.</summary>
    object this[int index, string property] { get; }

    /// <summary>Applied to each item as it is read; null reads the items as they are.</summary>
    Func<T, T> Adjustment { get; set; }
}

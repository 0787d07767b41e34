namespace Warehouse.Data.Model;

public partial interface IListModel<T>
{
    /// <summary>The items shown (one name for IList's and IList&lt;T&gt;'s).</summary>
    new int Count { get; }

    new T this[int index] { get; set; }

    /// <summary>The value of the named property of the item at the index.</summary>
    object this[int index, string property] { get; }
}

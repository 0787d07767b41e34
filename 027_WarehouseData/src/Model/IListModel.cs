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
}

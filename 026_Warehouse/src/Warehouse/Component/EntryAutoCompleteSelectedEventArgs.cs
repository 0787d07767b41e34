using System;

namespace Warehouse.Component
{
	/// <summary>
	/// The suggestion that the user picked from an auto-complete list.
	/// </summary>
	public class EntryAutoCompleteSelectedEventArgs<T> : EventArgs
	{
		public T SelectedEntity { get; set; }
	}
}

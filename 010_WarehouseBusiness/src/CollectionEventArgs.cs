using System;
using System.Collections.Generic;

namespace Warehouse.Business
{
	/// <summary>
	/// Hands a collection that is being loaded to its handlers, which may add to it or take from it.
	/// </summary>
	public class CollectionEventArgs<T> : EventArgs
	{
		public IList<T> Collection { get; }

		public CollectionEventArgs (IList<T> collection)
		{
			Collection = collection;
		}
	}
}

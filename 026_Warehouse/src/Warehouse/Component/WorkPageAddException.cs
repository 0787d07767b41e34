using System;

namespace Warehouse.Component
{
	/// <summary>
	/// Thrown by a page's OnPageAdding to refuse being added to the work book; the message says why.
	/// </summary>
	public class WorkPageAddException : Exception
	{
		public WorkPageAddException (string message)
			: base (message)
		{
		}
	}
}

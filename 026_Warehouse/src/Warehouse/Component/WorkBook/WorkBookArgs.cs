using System;

namespace Warehouse.Component.WorkBook
{
	/// <summary>
	/// Asks a page whether it may close; a handler sets <see cref="Canceled"/> to keep it open.
	/// </summary>
	public class WorkBookPageCloseArgs : EventArgs
	{
		public bool Canceled { get; set; }
	}

	public class PageAddedArgs : EventArgs
	{
		public WorkBookPage Page { get; }

		public PageAddedArgs (WorkBookPage page)
		{
			Page = page;
		}
	}

	public class CurrentPageChangedArgs : EventArgs
	{
		public WorkBookPage Page { get; }
		public WorkBookPage PreviousPage { get; }

		public CurrentPageChangedArgs (WorkBookPage page, WorkBookPage previousPage)
		{
			Page = page;
			PreviousPage = previousPage;
		}
	}
}

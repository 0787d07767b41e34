using System;

namespace Warehouse.Sync.Common
{
	/// <summary>The failure a sync worker reports to its owner.</summary>
	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs (Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
	}
}

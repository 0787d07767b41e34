namespace Warehouse.Data.ThreadPool
{
	/// <summary>How a job ended: the exception it threw, or null.</summary>
	public class WorkFinishedEventArgs : EventArgs
	{
		public WorkFinishedEventArgs (Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
	}
}

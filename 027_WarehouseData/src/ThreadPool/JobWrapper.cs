using System.Threading;

namespace Warehouse.Data.ThreadPool
{
	/// <summary>One job of a CustomThreadPool: its callback, its state, and its end.</summary>
	public class JobWrapper
	{
		private readonly Action<object> callback;
		private readonly object state;
		private readonly ManualResetEvent finished = new ManualResetEvent (false);

		public JobWrapper (Action<object> callback, object state)
		{
			this.callback = callback;
			this.state = state;
		}

		public event EventHandler<WorkFinishedEventArgs> Finished;

		public bool IsFinished { get; private set; }

		internal Thread Thread { get; set; }

		public void WaitFinished ()
		{
			finished.WaitOne ();
		}

		internal void Run ()
		{
			if (IsFinished)
				return;

			Exception error = null;
			try {
				callback (state);
			} catch (ThreadAbortException ex) {
				error = ex;
				Thread.ResetAbort ();
			} catch (Exception ex) {
				error = ex;
			}

			End (error);
		}

		/// <summary>Marks the job ended; one still in the queue is then not run.</summary>
		internal void End (Exception error)
		{
			IsFinished = true;
			finished.Set ();
			Finished?.Invoke (this, new WorkFinishedEventArgs (error));
		}
	}
}

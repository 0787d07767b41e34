using System.Collections.Generic;
using System.Threading;

namespace Warehouse.Data.ThreadPool
{
	/// <summary>
	/// A named pool of worker threads running queued jobs in order: a job waits for an idle
	/// worker, a new worker starts when none is idle, and a worker idle for MaxWorkerSleepTime
	/// milliseconds ends while more than MinWorkers are left.
	/// </summary>
	public class CustomThreadPool : IDisposable
	{
		private readonly string name;
		private readonly bool background;
		private readonly Queue<JobWrapper> jobs = new Queue<JobWrapper> ();
		private int workers;
		private int idle;
		private bool disposed;

		public CustomThreadPool (string name, bool background)
		{
			this.name = name;
			this.background = background;
		}

		public int MinWorkers { get; set; }

		public int MaxWorkerSleepTime { get; set; } = Timeout.Infinite;

		public void EnqueueJob (JobWrapper job)
		{
			lock (jobs) {
				if (disposed)
					throw new ApplicationException ("The thread pool is disposed.");

				jobs.Enqueue (job);
				if (idle > 0) {
					Monitor.Pulse (jobs);
					return;
				}

				workers++;
			}

			new Thread (Work) { Name = name, IsBackground = background }.Start ();
		}

		/// <summary>Takes a job out of the queue, or aborts the thread that runs it.</summary>
		public void AbortJob (JobWrapper job)
		{
			lock (jobs) {
				if (jobs.Contains (job)) {
					job.End (null);
					return;
				}
			}

			job.Thread?.Abort ();
		}

		private void Work ()
		{
			while (true) {
				JobWrapper job;
				lock (jobs) {
					while (jobs.Count == 0) {
						if (disposed) {
							workers--;
							return;
						}

						idle++;
						bool signalled = Monitor.Wait (jobs, MaxWorkerSleepTime);
						idle--;
						if (!signalled && jobs.Count == 0 && workers > MinWorkers) {
							workers--;
							return;
						}
					}

					job = jobs.Dequeue ();
				}

				job.Thread = Thread.CurrentThread;
				job.Run ();
				job.Thread = null;
			}
		}

		public void Dispose ()
		{
			lock (jobs) {
				disposed = true;
				Monitor.PulseAll (jobs);
			}
		}
	}
}

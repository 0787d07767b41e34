/*
 * Learns an item's weight in the background from weights recorded on its operations. Callers queue
 * item ids with EnqueueItem and then wake the worker thread with NotifyWorker, because queuing
 * alone does not wake it. On each wake the thread drains the lock-guarded queue. It saves a new
 * weight property only when the newest samples agree within the configured tolerance and the item
 * has no weight yet. Dispose sets the flag, wakes the thread and joins it, so the loop exits at
 * its next wake without processing anything still queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

internal sealed class AutoLearnWeightWorker : IDisposable
{
	/// <summary>
	/// Auto-reset, so one Set releases one WaitOne. Several NotifyWorker calls before the thread
	/// wakes are handled as one pass that drains everything queued.
	/// </summary>
	private readonly AutoResetEvent signal = new AutoResetEvent(false);
	private readonly Queue<long> queue = new Queue<long>();

	private readonly KioskSettings configuration;
	private readonly Thread workerThread;
	private bool disposed;

	public AutoLearnWeightWorker(KioskSettings configuration)
	{
		this.configuration = configuration;
		disposed = false;
		workerThread = new Thread(ProcessQueue);
		workerThread.Start();
	}

	public void EnqueueItem(long itemId)
	{
		// When auto-learning is off, ids are dropped here and never reach the queue.
		if (!configuration.AutoLearnWeight)
		{
			return;
		}

		lock (queue)
		{
			queue.Enqueue(itemId);
		}
	}

	public void NotifyWorker()
	{
		signal.Set();
	}

	private void ProcessQueue()
	{
		while (true)
		{
			signal.WaitOne();

			// Checked right after waking so Dispose can end the thread. The flag is set before the
			// signal that wakes it.
			if (disposed)
			{
				break;
			}

			while (true)
			{
				long operationId;
				// The lock covers only the dequeue, so other threads can keep enqueuing while an
				// item is looked up and saved.
				lock (queue)
				{
					if (queue.Count == 0)
					{
						break;
					}

					operationId = queue.Dequeue();
				}

				Item it = Item.Cache.GetById(operationId);
				if (it == null)
				{
					continue;
				}

				// Gathers numeric values of the property kind given by StringDecoder.Decode for
				// this id, newest first by timestamp.
				List<double> weights = OperationProperty.GetAll(null, null, null, StringDecoder.Decode(-56694580), new[] { operationId }).Where(p => p.NumberValue.HasValue).OrderByDescending(p => p.Timestamp).Select(p => p.NumberValue.Value).ToList();
				if (weights.Count == 0)
				{
					continue;
				}

				// With AutoLearnWeightSamples = 3 and only two recorded weights, the item is
				// skipped until more samples exist.
				if (weights.Count < configuration.AutoLearnWeightSamples)
				{
					continue;
				}

				// Example: newest weights [1.02, 1.00, 0.98, 5.0] with 3 samples give an average
				// of 1.00. The fourth value is ignored. Each of the three is then compared with
				// that average using the configured tolerance.
				double avgWeight = weights.Take(configuration.AutoLearnWeightSamples).Average();
				if (weights.Take(configuration.AutoLearnWeightSamples).Any(w => !Number.IsSimilarTo(avgWeight, w, configuration.AutoLearnWeightTolerance)))
				{
					string errorMessage = string.Format(Translator.GetString(StringDecoder.Decode(-56694489)), it.Name, configuration.AutoLearnWeightSamples);
					ApplicationLogEntry.AddNew(errorMessage);
					continue;
				}

				// An existing weight property is never overwritten; only items without one get a
				// learned weight.
				if (ItemProperty.GetAll(operationId, ItemWeightProperty.StaticTypeId).Count > 0)
				{
					continue;
				}

				ItemWeightProperty newItemWeight = new ItemWeightProperty(){TypeId = ItemWeightProperty.StaticTypeId, Weight = avgWeight, Tolerance = configuration.AutoLearnWeightTolerance, ItemId = operationId};
				newItemWeight.CommitChanges();
				string successMessage = string.Format(Translator.GetString(StringDecoder.Decode(-56694459)), it.Name, avgWeight, configuration.AutoLearnWeightSamples);
				ApplicationLogEntry.AddNew(successMessage);
			}
		}
	}

	public void Dispose()
	{
		disposed = true;
		signal.Set();
		workerThread.Join();
	}
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.RsGe
{
	/// <summary>
	/// The background driver of RS.GE waybills: sends, resends, confirms and cancels the requested waybills,
	/// while retrying everything with a growing pause in between.
	/// </summary>
	public static class RsGeService
	{
		/// <summary>
		/// The service's type of a waybill without transportation - such a waybill is closed right
		/// after it is activated when the config asks for it.
		/// </summary>
		private const int WaybillTypeWithoutTransport = 3;

		/// <summary>
		/// One permit, so only one run of this process works at a time; other stations are kept out
		/// by the row locks instead.
		/// </summary>
		private static readonly SemaphoreSlim running = new SemaphoreSlim(1, 1);

		public static bool IsRunning
		{
			get { return running.CurrentCount == 0; }
		}

		/// <summary>
		/// Raised for every committed document that is not an edit of a known one.
		/// </summary>
		public static event Action<OperationCommittedEventArgs, RsGeConfig> NewDocumentCommitted;

		/// <summary>
		/// Called for every committed operation, all the synchronization points are in here.
		/// </summary>
		public static void OnOperationCommitted(object sender, OperationCommittedEventArgs args)
		{
			// only waybills and transfers are represented on RS.GE, the other documents are local ones
			if (args.OperationType != OperationType.PackingSlip && args.OperationType != OperationType.Transfer)
				return;

			RsGeConfig config = RsGeConfig.Current;

			if (!config.HasCredentials()) return;

			RsGeWaybill row = RsGeWaybill.Get(args.OperationType, args.Id);

			if (args.Annulled)
			{
				RequestCancel(row);
				return;
			}

			// Registered means the service holds a waybill for the row, as a draft, active or
			// closed.
			bool registered = row != null
				&& (row.State == RsGeState.Saved || row.State == RsGeState.Active || row.State == RsGeState.Closed);

			// a waybill that is already registered is being edited - that waybill is annulled and a new one is created for it
			if (row != null && !args.IsNew)
			{
				// An edit of a row that never reached the service needs no resend - its pending
				// send picks up the edited document.
				if (registered)
					RsGeWaybill.Request(args.OperationType, args.Id, args.Operation.LocationId, RsGeAction.Resend);

				return;
			}

			// a new document took the number of an older one - the older one's waybill is cancelled or dropped
			if (row != null)
			{
				// The details belong to the older document, so they are dropped before the new one
				// can inherit them.
				RsGeWaybillDetails.Delete(args.OperationType, args.Id);

				if (registered)
					RsGeWaybill.Request(args.OperationType, args.Id, args.Operation.LocationId, RsGeAction.Cancel);
				else if (row.Action == RsGeAction.Nothing || row.Action == RsGeAction.Send)
					row.Delete();
			}

			NewDocumentCommitted?.Invoke(args, config);
		}

		/// <summary>
		/// Cancels a registered document on RS.GE - drafts that were never used as waybills are cleared locally.
		/// </summary>
		public static void RequestCancel(RsGeWaybill row)
		{
			// Already cancelled with nothing pending - a second request would only reset the
			// attempts.
			if (row == null || (row.State == RsGeState.Cancelled && row.Action == RsGeAction.Nothing))
				return;

			// drafts that were deleted before they were used as waybills
			if ((row.State == RsGeState.None || row.State == RsGeState.Cancelled) && row.WaybillId <= 0)
			{
				row.Delete();
				RsGeWaybillDetails.Delete(row.OperationType, row.Acct);
				return;
			}

			RsGeWaybill.Request(row.OperationType, row.Acct, row.LocationId, RsGeAction.Cancel);
		}

		/// <summary>
		/// Asks to send a document - a failed request is reset, an active or closed waybill is left alone.
		/// </summary>
		public static void RequestSend(OperationType operationType, long acct, long locationId)
		{
			RsGeWaybill row = RsGeWaybill.Get(operationType, acct);

			RsGeAction action = RsGeAction.Send;

			// A failed row is requested again with its own action, so a failed cancel is not
			// turned into a send.
			if (row != null && row.Failed)
				action = row.Action; // a resend/cancellation that failed too many times has to be reset by the user
			else if (row != null && (row.State == RsGeState.Active || row.State == RsGeState.Closed))
				return; // an active or closed waybill is not sent again

			RsGeWaybill.Request(operationType, acct, locationId, action);
		}

		public class RunResult
		{
			public List<string> Errors { get; } = new List<string>();
			public int Sent { get; set; }
			public int Cancelled { get; set; }
		}

		/// <summary>
		/// Processes all the waybills that got due - one run at a time, rows that are used by another station are left out.
		/// </summary>
		public static async Task<RunResult> ProcessDueAsync(CancellationToken cancel = default)
		{
			// A zero timeout returns at once instead of waiting, so overlapping timer ticks simply
			// skip a run; null tells the caller nothing ran.
			if (!await running.WaitAsync(0, cancel)) return null; // another run is still in progress

			try
			{
				RsGeConfig config = RsGeConfig.Current;

				if (!config.HasCredentials()) return null;

				RunResult result = new RunResult();
				List<RsGeWaybill> due = RsGeWaybill.GetDue(DateTime.Now);

				if (due.Count == 0) return result;

				RsGeClient client = config.CreateClient();

				foreach (RsGeWaybill row in due)
				{
					cancel.ThrowIfCancellationRequested();

					// The due list can be stale by the time a row's turn comes; the lock is taken
					// in the database so only one station works on it.
					if (!row.TryLock(DateTime.Now)) continue; // another station took it over

					// The row is read again once it is locked, so a request made after the list
					// was read is the one processed.
					RsGeWaybill current = RsGeWaybill.Get(row.OperationType, row.Acct);
					if (current == null) continue; // the row was removed meanwhile

					await ProcessAsync(current, config, client, result, cancel);
				}

				return result;
			}
			finally
			{
				running.Release();
			}
		}

		/// <summary>
		/// Processes a single row - a failure schedules the next attempt.
		/// </summary>
		private static async Task ProcessAsync(RsGeWaybill row, RsGeConfig config, RsGeClient client, RunResult result, CancellationToken cancel)
		{
			string document = WaybillBuilder.DocumentName(row.OperationType, row.Acct);

			try
			{
				// the number of the seller company is needed by every call of the service - it is resolved once and cached
				if (config.SellerUnId <= 0)
				{
					var info = await client.CheckServiceUserAsync(cancel);
					config.SellerUnId = info.Item1;
					config.CommitChanges();
				}

				switch (row.Action)
				{
					case RsGeAction.Confirm:
						await client.ConfirmWaybillAsync(row.WaybillId, cancel);
						row.State = RsGeState.Closed;
						row.Action = RsGeAction.Nothing;
						ApplicationLogEntry.AddNew(string.Format(Translator.GetString("RS.GE waybill {0} of {1} confirmed"), row.WaybillNumber, document));
						break;

					case RsGeAction.Cancel:
						await CancelAsync(row, client, cancel);
						row.Action = RsGeAction.Nothing;
						result.Cancelled++;
						ApplicationLogEntry.AddNew(string.Format(Translator.GetString("RS.GE waybill {0} of {1} cancelled"), row.WaybillNumber, document));
						break;

					case RsGeAction.Resend:
						// the old waybill is annulled first, then a new one is sent
						await CancelAsync(row, client, cancel);
						row.Action = RsGeAction.Send;
						row.Save(true);
						await SendAsync(row, config, client, cancel);
						row.Action = RsGeAction.Nothing;
						result.Sent++;
						ApplicationLogEntry.AddNew(string.Format(Translator.GetString("RS.GE waybill {0} of {1} sent again after an edit"), row.WaybillNumber, document));
						break;

					default:
						await SendAsync(row, config, client, cancel);
						row.Action = RsGeAction.Nothing;
						result.Sent++;
						ApplicationLogEntry.AddNew(row.State == RsGeState.Saved
							? string.Format(Translator.GetString("RS.GE waybill of {0} saved as a draft"), document)
							: string.Format(Translator.GetString("RS.GE waybill {0} of {1} sent"), row.WaybillNumber, document));
						break;
				}

				// Success clears the backoff, so the next request of this row starts from one
				// minute again.
				row.Attempts = 0;
				row.NextAttempt = null;
				row.LastError = string.Empty;
				row.Save();
			}
			catch (OperationCanceledException) when (cancel.IsCancellationRequested)
			{
				// The state reached so far is stored and the lock released, so the next run does
				// not repeat a finished call.
				row.Save();
				throw;
			}
			catch (Exception ex)
			{
				// Service errors are expected and recorded on the row only; anything else is
				// logged as well.
				if (ex is not RsGeException)
					ErrorHandling.LogException(ex, ErrorSeverity.Error);

				row.Attempts++;
				row.LastError = ex.Message;
				// The pause doubles per attempt and is capped at an hour: 1, 2, 4, 8, 16, 32, then
				// 60 minutes from the seventh attempt on.
				row.NextAttempt = DateTime.Now.AddMinutes(Math.Min(60d, Math.Pow(2d, Math.Max(0, row.Attempts - 1))));
				row.Save();

				// Only a row that has run out of attempts is reported; earlier failures wait
				// silently for their retry.
				if (row.Failed)
					result.Errors.Add(document + ": " + ex.Message);
			}
		}

		/// <summary>
		/// Sends a waybill to RS.GE - a draft also gets activated, unless the document was saved as a draft.
		/// </summary>
		private static async Task SendAsync(RsGeWaybill row, RsGeConfig config, RsGeClient client, CancellationToken cancel)
		{
			// an active or closed waybill is not sent again
			if (row.State == RsGeState.Active || row.State == RsGeState.Closed)
				return;

			// a cancelled waybill is created anew
			if (row.State == RsGeState.Cancelled || row.State == RsGeState.None)
			{
				// A cancelled waybill cannot be reused, so its id and number are cleared and a new
				// waybill is saved.
				row.WaybillId = 0;
				row.WaybillNumber = string.Empty;
				row.State = RsGeState.None;
			}

			RsGeWaybillDetails details = RsGeWaybillDetails.Load(row.OperationType, row.Acct);

			if (row.WaybillId <= 0)
			{
				Operation document = WaybillBuilder.LoadOperation(row) ?? throw new RsGeException(0, Translator.GetString("The document no longer exists."));

				// the tax number is required for selling documents
				string tin = details != null ? details.ToTin : Partner.GetById(document.PartnerId)?.Bulstat;

				if (document.OperationType == OperationType.PackingSlip && !WaybillBuilder.IsValidTin(tin))
					throw new RsGeException(0, Translator.GetString("The customer has no valid Georgian tax number (9 or 11 digits)."));

				row.WaybillId = await client.SaveWaybillAsync(WaybillBuilder.Build(document, row, config), cancel);
				row.State = RsGeState.Saved;
				row.SaveWaybillId(); // stored at once, so a retry does not save the waybill again
			}

			// saved as a draft - sent later, or left as it is
			if (details != null && !details.Activate)
				return;

			row.WaybillNumber = await client.SendWaybillAsync(row.WaybillId, cancel);
			row.State = RsGeState.Active;

			// With no stored details, the type follows the document type and the config.
			int waybillType = details?.WaybillType ?? WaybillBuilder.GetWaybillType(row.OperationType, config);

			// a waybill without transportation is done, it does not have to be confirmed later
			if (config.CloseWithoutTransport && waybillType == WaybillTypeWithoutTransport)
			{
				await client.CloseWaybillAsync(row.WaybillId, cancel);
				row.State = RsGeState.Closed;
			}
		}

		/// <summary>
		/// Cancels the waybill - a saved draft is just deleted from the service, it never had a waybill number.
		/// </summary>
		private static async Task CancelAsync(RsGeWaybill row, RsGeClient client, CancellationToken cancel)
		{
			switch (row.State)
			{
				case RsGeState.Saved:
					await client.DeleteWaybillAsync(row.WaybillId, cancel);
					break;

				case RsGeState.Active:
				case RsGeState.Closed:
					await client.CancelWaybillAsync(row.WaybillId, cancel);
					break;
			}

			// A row with no waybill on the service yet also ends as Cancelled, so a following send
			// creates one.
			row.State = RsGeState.Cancelled;
		}
	}
}

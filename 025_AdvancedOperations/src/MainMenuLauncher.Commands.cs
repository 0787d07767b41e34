/*
 * Runs the advanced-operations menu commands and opens their pages. The recalculation command
 * loads sales, wastes, write-offs, debit notes, transfers and complex productions on a worker
 * thread and filters them by location. It can annul duplicated productions, then replays automatic
 * production over all loaded operations in date order under a shifted clock. The owner tools and
 * database copy are gated by permission, licence and re-login checks, and a full copy is followed
 * by a database rename and a restart. Each page handler adds a new page instance to the main form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Document = Warehouse.Business.Documents.Document;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.AdvancedOperations.Business.Operations;

internal sealed partial class AdvancedOperationsMainMenuLauncher : IMenuLauncher
{
	#region Commands

	void RunAutomaticProductions (object o, EventArgs args)
	{
		bool isDraft;

		// Automatic productions are only recalculated while negative availability is allowed, so
		// the command stops with a warning otherwise.
		if (!BusinessDomain.AppConfiguration.AllowNegativeAvailability) {
			MessageError.ShowDialog (
				string.Format (Translator.GetString
					("This extension is not available when the {0} configuration flag is disabled"), 
					Translator.GetString ("Allow negative availability")), ErrorSeverity.Warning);
			return;
		}
		// This command checks the primary licence status, unlike the other commands, which use
		// GetSecondaryStatus.
		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance ();
		if (consumer == null || consumer.Status != LicenseConsumerStatus.Ok) {
			LicenseManager.ShowErrorDialog
				(Translator.GetString ("AdvancedOperations.Feature.Warning.InactiveLicense"));
			return;
		}
		
		HashSet<long> Locations;
		DataFilter filter;
		// The filter, location ids and annul flag are copied out before the dialog is disposed,
		// and the worker thread reads them later. Any response other than Ok leaves without
		// touching data.
		using (RecalculateAutomaticProductionsDialog dlg = new RecalculateAutomaticProductionsDialog ()) {
			if ((int)dlg.Run () != (int)ResponseType.Ok) {
				return;
			}
			filter = dlg.GetDataFilter ();
			Locations = new HashSet<long> (dlg.GetSelectedLocationIds ());
			isDraft = dlg.IsAnnulOldProductionsChecked ();
		}

		BusinessDomain.FeedbackProvider.TrackEvent ("ADVOPS_RECALCULATEQAAACTION", "OPERATION_TRIGGERED");

		// The progress window's Response handler sets this flag. The worker and both processing
		// loops poll it and stop early, and the final message depends on it.
		bool cancelled = false;
		MessageProgress pw = new MessageProgress (Translator.GetString ("Recalculate Quantity and Availability"), 
			Translator.GetString ("Please wait…"));
		using (pw) {
			pw.CustomProgressText = true;
			pw.Response += delegate {
				cancelled = true;
			};
			pw.Show ();
			ComponentHelper.ProcessUIEvents ();
			
			DataProvider dp = BusinessDomain.DataAccessProvider;
			// The provider's timeout is raised for the long queries and restored in the finally
			// block, even after an error or a cancel.
			int commandTimeout = dp.CommandTimeout;
			try {
				dp.CommandTimeout = 100000;
				
				List<Operation> operations = null;
				Exception loadError = null;
				using (ManualResetEvent queryDone = new ManualResetEvent (false)) {
					// The queries run off the UI thread. Any exception is logged and stored in
					// loadError instead of escaping the thread, and the event is always set in
					// finally so the waiting loop below ends.
					DataHelper.FireAndForget (() => {
						try
						{
							operations = Sale<SaleDetail>.GetAll(new DataQuery(filter), OperationType.All, OperationDocumentState.All).Cast<Operation>().ToList();
							
							// Cancellation is checked between each query, so a cancel skips the
							// remaining loads. The loops below then break on their first check.
							if(cancelled)
							{
								return;
							}

							operations.AddRange(Waste.GetAll(new DataQuery(filter)));

							if(cancelled)
							{
								return;
							}

							operations.AddRange(WriteOff.GetAll(new DataQuery(filter)));

							if(cancelled)
							{
								return;
							}

							operations.AddRange(DebitNote.GetAll(new DataQuery(filter)));

							if(cancelled)
							{
								return;
							}

							operations.AddRange(Transfer.GetAll(new DataQuery(filter)));

							if(cancelled)
							{
								return;
							}

							operations.AddRange(ComplexProduction.GetAll(new DataQuery(filter)));

							if(cancelled)
							{
								return;
							}

							HashSet<long> usableLocations = BusinessDomain.GetAllLocationsWithOperationsAccess();

							// An empty access set puts no restriction on locations. Otherwise
							// operations at locations without operations access are dropped.
							if(usableLocations.Count > 0)
							{
								operations.RemoveAll(op => !usableLocations.Contains(op.LocationId));
							}

							// An empty selection means all locations. Transfers match on their
							// source location and every other operation on its LocationId.
							if(Locations.Count > 0)
							{
								operations.RemoveAll(op => !Locations.Contains(op is Transfer ? (op as Transfer).SourceLocationId : op.LocationId));
							}

							// Details are loaded up front so the later processing works on
							// complete operations.
							foreach(Operation op in operations)
							{
								op.LoadDetails();
								if(cancelled)
								{
									break;
								}
							}
						}
						catch (Exception ex)
						{
							ErrorHandling.LogException(ex);
							loadError = ex;
						}
						finally
						{
							queryDone.Set();
						}
					});

					// Waits in 100 ms slices and pulses the progress bar each time, so the window
					// keeps moving while the worker runs.
					while (!queryDone.WaitOne (100)) {
						pw.PulseCallback ();
					}

					// Rethrowing on this thread sends a load failure to the outer catch, which
					// reports it in an error dialog.
					if (loadError != null)
						throw loadError;

					// When the annul option was checked, every complex production whose first
					// material detail carries HasDuplicate is annulled. It is also removed from
					// the list so it is not replayed below.
					if(isDraft)
					{
						pw.Message = Translator.GetString("Processing draft SALE operations to delete duplicate draft operations");
						DateTime start = DateTime.Now;
						DateTime lastRefresh = DateTime.MinValue;
						int count = 0;
						List<ComplexProduction> productions = operations.OfType<ComplexProduction>().ToList();
						int total = productions.Count;
						foreach(ComplexProduction production in productions)
						{
							if(cancelled)
							{
								break;
							}
							if(production.DetailsMat[0].Options.HasFlag(OperationOption.HasDuplicate))
							{
								production.Annul();
								operations.Remove(production);

								// Progress is redrawn at most every 200 ms. The first pass always
								// redraws because lastRefresh starts at DateTime.MinValue.
								if (lastRefresh.AddMilliseconds (200) <= DateTime.Now) {
									pw.ProgressText = String.Format (Translator.GetString ("Processed {0} out of {1}"), 
										count + 1, total);
									if (count > 50) {// do not show arrival time until at least a number of operations are already processed
										pw.ProgressText += Environment.NewLine + Translator.ToFriendlyTimeLeftString (start, count, total) +
											StringResolver.ResolveString (-1290957967);
									}
									pw.Progress = (count+1) * 100d / total;
									ComponentHelper.ProcessUIEvents ();
									lastRefresh = DateTime.Now;
								}
								count++;
							}
						}
					}

					// Instead of sorting after the operation itself, we sort after the
					// creation dates of the operations because of the complexproductions
					// which bring a delay to complex productions while the sales and
					// other operations do not, although the complex production has been
					// triggered by the sale and the creation date of the complex
					// production logically should be later than the creation of the
					// sale. By sorting like this we make sure that sales and other
					// operations which can be triggered by sales and complexproductions
					// are processed before the complexproductions.
					
					Dictionary<Operation, DateTime> DetailsSortBy =
						operations.ToDictionary (op => op, op => op.CreatedAt);

					pw.Message = Translator.GetString ("Recalculating prices and availabilities…");
					DateTime start2 = DateTime.Now;
					DateTime lastRefresh2 = DateTime.MinValue;
					int count2 = 0;
					// Operations are ordered by document date and then by creation time. For two
					// operations on the same date created at 09:00:10 and 09:00:03, the 09:00:03
					// one is processed first.
					foreach(Operation op in operations.OrderBy(op => op.Date).ThenBy(op => DetailsSortBy[op]))
					{
						long locationId = op.LocationId;

						if(cancelled)
						{
							break;
						}

						// During AutomaticProduction, code that reads the current time through
						// DateTimeContext sees one second before the operation's creation. A
						// CreatedAt of 10:00:05 gives 10:00:04.
						DateTime time = DetailsSortBy [op].AddSeconds (-1);
						using (DateTimeContext dtc = new DateTimeContext { GetTimeNow = () => time })
						{
							op.AutomaticProduction(new AutoProductionContext(locationId){ GetItemAvailability = detail =>
									{
										// Each availability request first zeroes the detail's
										// OriginalQuantity.
										detail.OriginalQuantity = 0;
										
										// A detail without a creation time (DateTime.MinValue) is
										// measured at the shifted operation time instead.
										DateTime detailTime = detail.CreatedAt;
										if(detailTime == DateTime.MinValue)
										{
											detailTime = time;
										}
										
										return Item.GetAvailabilityAtDateTime(detail.ItemId, locationId, detailTime, null, null, detail.DetailId);
									},
									PriceInRecalculate = false});
						}
						
						// Same throttled redraw as above. With 1000 operations and count2 at 49,
						// the text reads "Processed 50 out of 1000" and Progress is 5. The
						// time-left estimate appears only once count2 exceeds 50. An empty list
						// never enters the loop, so the division cannot see a zero count.
						if (lastRefresh2.AddMilliseconds (200) <= DateTime.Now) {
							pw.ProgressText = String.Format (Translator.GetString ("Processed {0} out of {1}"), 
								count2 + 1, operations.Count);
							if (count2 > 50) {// do not show arrival time until at least a number of operations are already processed
								pw.ProgressText += Environment.NewLine + Translator.ToFriendlyTimeLeftString (start2, count2, operations.Count) +
									StringResolver.ResolveString (-1290957967);
							}
							pw.Progress = (count2+1) * 100d / operations.Count;
							ComponentHelper.ProcessUIEvents ();
							lastRefresh2 = DateTime.Now;
						}
						count2++;
					}
				}
			} catch (Exception ex) {
				// Any load, annul or recalculation error ends the command here. The return skips
				// the cancel and success messages, but the finally block still restores the
				// timeout.
				MessageError.ShowDialog (Translator.GetString ("There was an exception during the recalculation"),
					ErrorSeverity.Error, ex);
				return;
			} finally {
				dp.CommandTimeout = commandTimeout;
			}
		}
		// A cancel replaces the success message with a warning. Annulments and recalculations done
		// before the cancel are not undone.
		if (cancelled) {
			MessageError.ShowDialog (Translator.GetString ("Operation cancelled by user"), 
				ErrorSeverity.Warning);
			return;
		}
		MessageError.ShowDialog (Translator.GetString ("Recalculation done " +
			"without any unexpected error, but please always keep " +
			"that in mind for future backups, that the machine's " +
			"current (date and) time is the factor that affects the " +
			"result the most."), ErrorSeverity.Information);
	}
	
	void OpenOwnerPanel (object o, EventArgs args)
	{
		// Only owners may open the management dialog, and a valid secondary licence status and a
		// successful re-login are also required, in that order.
		if (!BusinessDomain.LoggedInUser.UserLevel.IsOwner) {
			MessageError.ShowDialog (Translator.GetString
				("You do not have permission to use this function"), ErrorSeverity.Warning);
			return;
		}
		
		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance ();
		if(consumer == null || consumer.GetSecondaryStatus () != LicenseConsumerStatus.Ok)
		{
			LicenseManager.ShowErrorDialog (Translator.GetString 
				("AdvancedOperations.Feature.Warning.InactiveLicense"));
			return;
		}

		using (UserLoginBase confirm = UserLoginBase.Create (UserLoginBase.LoginAction.ApplicationExit)) {
			if ((int)confirm.Run () != (int)ResponseType.Ok)
				return;
		}
		using (ManagementDialog dlg = new ManagementDialog ()) {
			dlg.Run();
		}
	}

	void RunDatabaseMigration (object o, EventArgs args)
	{
		if (!BusinessDomain.LoggedInUser.UserLevel.IsOwner) {
			MessageError.ShowDialog (Translator.GetString
				("You do not have permission to use this function"), ErrorSeverity.Warning);
			return;
		}

		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance ();
		if(consumer == null || consumer.GetSecondaryStatus () != LicenseConsumerStatus.Ok)
		{
			LicenseManager.ShowErrorDialog (Translator.GetString 
				("AdvancedOperations.Feature.Warning.InactiveLicense"));
			return;
		}

		// All open pages must close first. If the user keeps any open, CloseAllPages returns false
		// and nothing is copied.
		if (!PresentationDomain.MainForm.CloseAllPages(Translator.GetString(
			"This is required for the restore operation to unlock the database file"))) {
			return;
		}
		
		DatabaseCopyDialog copyDialog;
		SyncOptions options;
		
		bool succeeded;
		
		using (UserLoginBase confirm = UserLoginBase.Create (UserLoginBase.LoginAction.ApplicationExit)) {
			if ((int)confirm.Run () != (int)ResponseType.Ok)
				return;
		}

		// The copy settings are read before the dialog is disposed in finally. Cancelling the
		// dialog leaves before any copying starts.
		copyDialog = new DatabaseCopyDialog ();
		try {
			if ((int)copyDialog.Run () != (int)ResponseType.Ok) {
				return;
			}
			options = copyDialog.GetCopySettings ();
		} finally {
			if(copyDialog != null)
				copyDialog.Dispose ();
		}
		
		BusinessDomain.FeedbackProvider.TrackEvent ("ADVOPS_RECALCULATEQAAACTION", "OPERATION_TRIGGERED");

		DatabaseCloner cloner = new DatabaseCloner (options);
		using (DoubleProgressDialog progress = new DoubleProgressDialog (
			Translator.GetString (StringResolver.ResolveString (-1290999171)),
			StringResolver.ResolveString (-1290958473),
			Translator.GetString (StringResolver.ResolveString (-1290999228)), null)) {
			progress.Show ();
			// The copy reports overall and per-step progress to the double progress dialog and
			// calls ProcessUIEvents so the window stays responsive. Its boolean result decides
			// whether the command continues.
			succeeded = cloner.RunCopyInBackground (progress.SetOverallProgress, progress.SetStepProgress,
				ComponentHelper.ProcessUIEvents);
		}

		if (!succeeded) {
			MessageError.ShowDialog (Translator.GetString 
				("Error occuring during processing backup files"), ErrorSeverity.Warning);
			return;
		}
		// A copy that is not a full sync ends with an informational message, and the databases are
		// not renamed.
		if (!options.GetIsFullSync ()) {
			MessageError.ShowDialog (Translator.GetString 
				(StringResolver.ResolveString (-1290999213)), ErrorSeverity.Information);
			return;
		}

		// When the source provider uses a server, the user must confirm with OK before the rename.
		// Cancel stops here, leaving the copied data in place.
		if (options.GetSourceProvider ().UsesServer
			&& (int)MessageError.ShowDialog (Translator
				.GetString ("Imported data to the server, but there could " +
				"still remain running instances of Warehouse " +
				"Management. Please make sure those are closed for " +
				"reliability sake. The program will now upgrade the " +
				"database to the current version "
			), ErrorSeverity.Information, null, MessageButtons.OKCancel)
				!= (int)ResponseType.Ok) {
			return;
		}

		using (MessageProgress pw = new MessageProgress (Translator.GetString (StringResolver.ResolveString (-1290998943)), 
			Translator.GetString (StringResolver.ResolveString (-1290998966)))) {
			pw.Show ();
			// The rename reports a fraction and a message, and both are forwarded to the progress
			// window.
			succeeded = cloner.RenameDatabases ((fraction, msg) => {
				pw.Message = msg;
				pw.ProgressCallback (fraction);
			});
		}

		if (succeeded) {
			MessageError.ShowDialog (Translator.GetString (
				"Data successfully restored. The program will now restart."), 
				ErrorSeverity.Information);
			// A restart is queued only after a successful rename.
			PresentationDomain.QueueRestart ();
			return;
		}

		MessageError.ShowDialog (Translator.GetString 
			("Data conversion did not succeed."), ErrorSeverity.Warning);
	}

	void CompareSelectedItems (object o, EventArgs args)
	{
		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance ();
		if(consumer == null || consumer.GetSecondaryStatus () != LicenseConsumerStatus.Ok)
		{
			LicenseManager.ShowErrorDialog (Translator.GetString 
				("AdvancedOperations.Feature.Warning.InactiveLicense"));
			return;
		}

		if(!PresentationDomain.MainForm.CloseAllPages(Translator.GetString(
			"This is required for the bulk editing operation to close all items")))
		{
			return;
		}
		
		Item[] SelectedItems;
		// The chooser dialog supplies the pair of items. Its first entry is used as the source and
		// its second as the destination of the comparison.
		using (PairChooseEditDialog dlg = new PairChooseEditDialog ()) {
			if ((int)dlg.Run () != (int)ResponseType.Ok) {
				return;
			}
			SelectedItems = dlg.SelectedItems;
		}
		Item src = SelectedItems [0], dest = SelectedItems [1];
		
		using (ItemComparisonDialog d = new ItemComparisonDialog (src, dest)) {
			d.Run ();
		}
	}

	void OpenReport (object o, EventArgs args)
	{
		// The menu sender itself is passed to CreateReport.
		PresentationDomain.CreateReport (o);
	}

	#endregion Commands

	#region Pages

	/// <summary>
	/// Each page handler creates a new page object on every call and adds it to mainForm with the
	/// same false argument.
	/// </summary>
	void OpenPageOne (object o, EventArgs args)
	{
		mainForm.AddNewPage(new OperationEditPage(), false);
	}

	void OpenPageTwo (object o, EventArgs args)
	{
		mainForm.AddNewPage(new DebitNotePage(), false);
	}

	void OpenPageThree (object o, EventArgs args)
	{
		mainForm.AddNewPage(new CreditNotePage(), false);
	}

	void OpenPageFour (object o, EventArgs args)
	{
		mainForm.AddNewPage(new CashbookForm(), false);
	}

	void OpenPageFive (object o, EventArgs args)
	{
		mainForm.AddNewPage(new ConsignmentPage(), false);
	}

	void OpenPageSix (object o, EventArgs args)
	{
		mainForm.AddNewPage(new PageSix(), false);
	}

	void OpenPageSeven (object o, EventArgs args)
	{
		mainForm.AddNewPage(new SalesOrderPage(), false);
	}

	void OpenPageEight (object o, EventArgs args)
	{
		mainForm.AddNewPage(new PromotionPage(), false);
	}

	void OpenPageNine (object o, EventArgs args)
	{
		mainForm.AddNewPage(new PriceChangePage(), false);
	}

	void OpenPageTen (object o, EventArgs args)
	{
		mainForm.AddNewPage(new PurchasePlannerPage(), false);
	}

	void ShowDialogAndRefresh (object o, EventArgs args)
	{
		using (CrmActivityTypeChooser chooser = new CrmActivityTypeChooser ()) {
			chooser.Run ();
		}
		// The activity menu is rebuilt after the chooser closes, whatever its response, so it
		// reflects any changes made in the chooser.
		RebuildActivityMenu ();
	}

	void OpenPageEleven (object o, EventArgs args)
	{
		mainForm.AddNewPage(new BookingOperationPage(), false);
	}

	void OpenPageTwelve (object o, EventArgs args)
	{
		mainForm.AddNewPage(new BookingPage(), false);
	}

	void OpenPageThirteen (object o, EventArgs args)
	{
		mainForm.AddNewPage(new BookingSheetPage(), false);
	}

	void OpenPageFourteen (object o, EventArgs args)
	{
		mainForm.AddNewPage(new PageFourteen(), false);
	}

	#endregion Pages
}

/*
 * Menu handlers that open a chooser or setup dialog, then either print the chosen operations or
 * run a long pass that recalculates stored data. Each print handler runs its chooser modally. Only
 * on OK does it pass four things to FormHelper.PrintSelectedOperations: the chooser, a factory
 * that builds one document per operation, a translated title and an optional factory for a
 * multi-document dialog. A finally block disposes the chooser whatever the outcome.
 * RecalculateCosts and UpdateItemAvailability follow one sequence: license check, user selection,
 * a start log entry, work reported through a MessageProgress dialog that pumps UI events, a
 * closing log entry, then a cancel warning or a success message.
 */
using Gtk;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Document = Warehouse.Business.Documents.Document;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Item = Warehouse.Business.Entities.Item;

internal sealed partial class AdvancedOperationsMainMenuLauncher : IMenuLauncher
{
	/// <summary>
	/// Builds one WriteOffReceipt per chosen write-off. The multi-document dialog factory is
	/// created on first use and kept in a static DelegateCache field, so later clicks reuse the
	/// same delegate instead of allocating a new one.
	/// </summary>
	private void PrintWriteOffReceipts(object o, EventArgs args)
	{
		WriteOffChooser chooser = new WriteOffChooser(DocumentChoiceType.Print);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				FormHelper.PrintSelectedOperations<WriteOff>(chooser, (WriteOff operation) => new WriteOffReceipt(operation), Translator.GetString(StringResolver.ResolveString(-1290999934), null), ((AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper10 == null) ? (AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper10 = new Func<Document[], DialogBase>(AdvancedOperationsMainMenuLauncher.DelegateCache.Instance.CreateDocumentListDialog)) : AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper10));
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	/// <summary>
	/// Follows the write-off flow, but here the multi-document dialog comes from an inline
	/// anonymous method that builds PrintMultipleProformaInvoices. That delegate is created on
	/// every call rather than taken from DelegateCache.
	/// </summary>
	private void PrintProformaInvoices(object o, EventArgs args)
	{
		ProformaInvoiceChooser chooser = new ProformaInvoiceChooser(DocumentChoiceType.Print);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				FormHelper.PrintSelectedOperations<ProformaInvoice>(chooser, (ProformaInvoice operation) => new ProformaInvoiceReceipt(operation), Translator.GetString(StringResolver.ResolveString(-1291000050), null), delegate(Document[] documents)
				{
					return new PrintMultipleProformaInvoices(documents);
				});
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	private void PrintPurchaseOrders(object o, EventArgs args)
	{
		// Returns before any dialog appears when CheckPurchasePricesDisabled reports true, so
		// purchase orders are not offered for printing in that state.
		if (PresentationDomain.CheckPurchasePricesDisabled())
		{
			return;
		}
		PurchaseOrderChooseDialog chooser = new PurchaseOrderChooseDialog(DocumentChoiceType.Print);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				FormHelper.PrintSelectedOperations<PurchaseOrder>(chooser, ((AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper21 == null) ? (AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper21 = new Func<PurchaseOrder, DocumentBase>(AdvancedOperationsMainMenuLauncher.DelegateCache.Instance.CreatePurchaseOrderReceipt)) : AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper21), Translator.GetString(StringResolver.ResolveString(-1291000605), null), (Document[] documents) => new PurchaseOrderReceiptsPrintDialog(documents));
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	private void PrintConsignments(object o, EventArgs args)
	{
		ConsignmentChooser chooser = new ConsignmentChooser(DocumentChoiceType.Print, false);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				// Each chosen consignment becomes a ConsignmentProtocol. The dialog factory for
				// several documents is cached in DelegateCache after its first use.
				FormHelper.PrintSelectedOperations<Consignment>(chooser, (Consignment operation) => new ConsignmentProtocol(operation), Translator.GetString(StringResolver.ResolveString(-1291000800), null), ((AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper24 == null) ? (AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper24 = new Func<Document[], DialogBase>(AdvancedOperationsMainMenuLauncher.DelegateCache.Instance.CreateTertiaryDialog)) : AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper24));
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	private void PrintConsignmentReturns(object o, EventArgs args)
	{
		ConsignmentReturnChooser chooser = new ConsignmentReturnChooser(DocumentChoiceType.Print);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				// Each consignment return becomes a ConsignmentReturnProtocol. Its multi-document
				// dialog factory is cached in the same way.
				FormHelper.PrintSelectedOperations<ConsignmentReturn>(chooser, (ConsignmentReturn operation) => new ConsignmentReturnProtocol(operation), Translator.GetString(StringResolver.ResolveString(-1291000414), null), ((AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper28 == null) ? (AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper28 = new Func<Document[], DialogBase>(AdvancedOperationsMainMenuLauncher.DelegateCache.Instance.CreateQuaternaryDialog)) : AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper28));
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	private void PrintWarrantyCards(object o, EventArgs args)
	{
		WarrantyCardChooseDialog chooser = new WarrantyCardChooseDialog(DocumentChoiceType.Print);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				// Both the per-card document factory and the title follow the shared print flow.
				// Only the multi-document dialog is built inline, as
				// PrintMultipleWarrantyCardsDialog.
				FormHelper.PrintSelectedOperations<WarrantyCard>(chooser, ((AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper29 == null) ? (AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper29 = new Func<WarrantyCard, DocumentBase>(AdvancedOperationsMainMenuLauncher.DelegateCache.Instance.CreateWarrantyCardDocument)) : AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper29), Translator.GetString(StringResolver.ResolveString(-1291000332), null), (Document[] documents) => new PrintMultipleWarrantyCardsDialog(documents));
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	private void PrintPromotions(object o, EventArgs args)
	{
		PromotionChooser chooser = new PromotionChooser(DocumentChoiceType.Print, null, null);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				FormHelper.PrintSelectedOperations<Promotion>(chooser, ((AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper31 == null) ? (AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper31 = new Func<Promotion, DocumentBase>(AdvancedOperationsMainMenuLauncher.DelegateCache.Instance.CreatePromotionReceipt)) : AdvancedOperationsMainMenuLauncher.DelegateCache.Mapper31), Translator.GetString(StringResolver.ResolveString(-1291000520), null), (Document[] documents) => new PromotionReceiptsPrintDialog(documents));
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	private void PrintBookingConfirmations(object o, EventArgs args)
	{
		BookingChoice chooser = new BookingChoice(DocumentChoiceType.Print, null, null, null);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				// BookingProfile.GetCurrent() is called inside the lambda, so the location name is
				// read again for every booking printed. Null is passed as the multi-document
				// dialog factory.
				FormHelper.PrintSelectedOperations<Booking>(chooser, (Booking operation) => new BookingConfirmation(BookingConfiguration.Addin.CombineDetailsWhenPrintingConfirmation, operation, BookingProfile.GetCurrent().LocationSingleName), Translator.GetString(StringResolver.ResolveString(-1290987706), null), null);
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	private void PrintBookingConfirmationsForProfile(object o, EventArgs args)
	{
		// The current profile is read once, before the chooser opens, into a context object whose
		// BuildBookingBill method becomes the per-booking factory. Bills therefore use the profile
		// read here, not one read at print time.
		AdvancedOperationsMainMenuLauncher.BookingBillContext context = new AdvancedOperationsMainMenuLauncher.BookingBillContext();
		context.BookingProfile = BookingProfile.GetCurrent();
		BookingChoice chooser = new BookingChoice(DocumentChoiceType.Print, null, null, null);
		try
		{
			if (((DialogBase)chooser).Run() == ResponseType.Ok)
			{
				FormHelper.PrintSelectedOperations<Booking>(chooser, new Func<Booking, DocumentBase>(context.BuildBookingBill), Translator.GetString(StringResolver.ResolveString(-1290987569), null), null);
			}
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
	}
	private void PrintCreditNotes(object o, EventArgs args)
	{
		CreditNoteChooser chooser = new CreditNoteChooser(DocumentChoiceType.Print);
		// Declared outside the try so the selection is still available after the chooser is
		// disposed in finally.
		IList<CreditNote> selectedItems;
		try
		{
			if (((DialogBase)chooser).Run() != ResponseType.Ok)
			{
				return;
			}
			selectedItems = chooser.SelectedItems;
		}
		finally
		{
			if (chooser != null)
			{
				((IDisposable)chooser).Dispose();
			}
		}
		// One selection opens CreditNoteChooser2 with the first note whose document loads by id.
		// An empty selection matches neither branch, so no dialog is shown.
		if (selectedItems.Count == 1)
		{
			CreditNoteChooser2 dialog = new CreditNoteChooser2((from note in selectedItems
			select CreditNoteDocument.GetById(((Operation)note).Id) into document
			where document != null
			select document).First<CreditNoteDocument>());
			try
			{
				dialog.Run();
				return;
			}
			finally
			{
				if (dialog != null)
				{
					((IDisposable)dialog).Dispose();
				}
			}
		}
		if (selectedItems.Count > 1)
		{
			// Several selections go to one combined print dialog. Notes whose document lookup
			// returns null are dropped, so the array can be shorter than the selection.
			PrintMultipleCreditNotesDialog printDialog = new PrintMultipleCreditNotesDialog((from note in selectedItems
			select CreditNoteDocument.GetById(((Operation)note).Id) into document
			where document != null
			select document).ToArray<CreditNoteDocument>());
			try
			{
				((DialogBase)printDialog).Run();
			}
			finally
			{
				if (printDialog != null)
				{
					((IDisposable)printDialog).Dispose();
				}
			}
		}
	}
	/// <summary>
	/// Runs AccessControlManagerSetupDialog modally and disposes it. Nothing is read back from the
	/// dialog.
	/// </summary>
	private static void ShowBatchReport(object o, EventArgs args)
	{
		AccessControlManagerSetupDialog dialog = new AccessControlManagerSetupDialog();
		try
		{
			dialog.Run();
		}
		finally
		{
			if (dialog != null)
			{
				((IDisposable)dialog).Dispose();
			}
		}
	}
	internal static void CloseAllPagesThenRun(object o, EventArgs args)
	{
		// CloseAllPages receives a translated prompt. If it returns false, the profiles dialog is
		// not opened and the method ends.
		if (!PresentationDomain.MainForm.CloseAllPages(Translator.GetString(StringResolver.ResolveString(-1291001164), null)))
		{
			return;
		}
		BookingProfilesDialog dialog = new BookingProfilesDialog(BookingProfilesDialog.DialogStartMode.Normal);
		try
		{
			dialog.Run();
		}
		finally
		{
			if (dialog != null)
			{
				((IDisposable)dialog).Dispose();
			}
		}
	}
	private static void ShowSimpleReport(object o, EventArgs args)
	{
		// Runs HotelLinkSetupDialog modally and disposes it, with no result used afterwards.
		HotelLinkSetupDialog dialog = new HotelLinkSetupDialog();
		try
		{
			dialog.Run();
		}
		finally
		{
			if (dialog != null)
			{
				((IDisposable)dialog).Dispose();
			}
		}
	}
	/// <summary>
	/// Checks lots and license, collects a date range, locations and item groups, then runs the
	/// cost recalculation off the UI thread while this thread keeps the progress dialog alive.
	/// After the job, the recalculation end date may move the start of a saved document-list
	/// filter.
	/// </summary>
	private void RecalculateCosts(object o, EventArgs args)
	{
		AdvancedOperationsMainMenuLauncher.FilterState filterState = new AdvancedOperationsMainMenuLauncher.FilterState();
		// Recalculation is refused when lot management is on. This check comes before the license
		// check, so a setup that uses lots sees this warning even without a valid license.
		if (BusinessDomain.AppConfiguration.ItemsManagementUseLots)
		{
			MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291001130), null), ErrorSeverity.Warning, null, MessageButtons.OK);
			return;
		}
		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance();
		// A missing consumer and any status other than Valid are treated alike.
		if (consumer == null || consumer.Status != LicenseConsumerStatus.Valid)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291001253), null));
			return;
		}
		DataFilter dataFilter;
		bool noItemsFound;
		// The using block disposes the dialog before any work starts, so every value needed later
		// is copied out inside it.
		using (RecalculatePurchasePricesDialog dialog = new RecalculatePurchasePricesDialog())
		{
			if (dialog.Run() != ResponseType.Ok)
			{
				return;
			}
			dataFilter = dialog.GetDataFilter();
			filterState.LocationIds = new HashSet<long>(dialog.GetSelectedLocationIds());
			// Each selected group id is expanded into item ids through the cached
			// GetItemIdsForPartner delegate. The HashSet drops an item reached through more than
			// one id.
			filterState.ItemIds = new HashSet<long>(dialog.GetSelectedItemGroupIds().SelectMany(((AdvancedOperationsMainMenuLauncher.DelegateCache.Provider2 == null) ? (AdvancedOperationsMainMenuLauncher.DelegateCache.Provider2 = new Func<long, IEnumerable<long>>(AdvancedOperationsMainMenuLauncher.DelegateCache.Instance.GetItemIdsForPartner)) : AdvancedOperationsMainMenuLauncher.DelegateCache.Provider2)));
			// Tells "no group chosen", which means no item restriction, apart from "groups chosen
			// but no items in them". For example, two groups selected with zero item ids gives
			// true, and the job is not started.
			noItemsFound = dialog.GetSelectedItemGroupIds().Length > 0 && filterState.ItemIds.Count == 0;
		}
		if (noItemsFound)
		{
			MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291000891), null), ErrorSeverity.Warning, null, MessageButtons.OK);
			return;
		}
		BusinessDomain.FeedbackProvider.TrackEvent(StringResolver.ResolveString(-1290948116), StringResolver.ResolveString(-1291000983), null);
		// Values[0] and Values[1] are cast to nullable dates, so an unset bound stays null and is
		// left out of the logged range.
		filterState.FromDate = (DateTime?)dataFilter.Values[0];
		filterState.ToDate = (DateTime?)dataFilter.Values[1];
		// Holds only the bounds that are set. With both set, the log text gets two formatted dates
		// joined by the resolved separator; with neither set, it gets an empty string.
		List<string> list = new List<string>();
		if (filterState.FromDate != null)
		{
			list.Add(BusinessDomain.GetFormattedDate(filterState.FromDate.Value));
		}
		if (filterState.ToDate != null)
		{
			list.Add(BusinessDomain.GetFormattedDate(filterState.ToDate.Value));
		}
		ApplicationLogEntry.AddNewWithWorkstation(string.Format(Translator.GetString(StringResolver.ResolveString(-1291001012), null), string.Join(StringResolver.ResolveString(-1290944155), list)), null);
		// Closed starts unsignaled. It is handed to the calculator and read again after the job
		// ends to choose between the cancel warning and the success message.
		filterState.Closed = new ManualResetEvent(false);
		AdvancedOperationsMainMenuLauncher.ProgressReporter reporter = new AdvancedOperationsMainMenuLauncher.ProgressReporter();
		reporter.Filter = filterState;
		reporter.Dialog = new MessageProgress(Translator.GetString(StringResolver.ResolveString(-1291001666), null), Translator.GetString(StringResolver.ResolveString(-1290967868), null), null, false);
		DateTime? endDate;
		try
		{
			AdvancedOperationsMainMenuLauncher.RecalculationJob job = new AdvancedOperationsMainMenuLauncher.RecalculationJob();
			job.Progress = reporter;
			job.Progress.Dialog.CustomProgressText = true;
			// Routes the progress dialog's Response to OnClosed on the same filter state that owns
			// Closed.
			job.Progress.Dialog.Response += new ResponseHandler(job.Progress.Filter.OnClosed);
			job.Progress.Dialog.DisableStopWhenPressed = true;
			job.Progress.Dialog.Show();
			// Only locations the user has operation access to are given to the job for matching.
			job.LocationFilter = BusinessDomain.GetAllLocationsWithOperationsAccess();
			job.Finished = new ManualResetEvent(false);
			// The calculator receives the Closed event, the reporter's message and progress
			// callbacks, and job.MatchesFilter. That predicate decides which operation detail
			// summaries take part.
			job.Calculator = new CostReCalculator(job.Progress.Filter.Closed, new Action<string>(job.Progress.SetMessage), new Action<double, string>(job.Progress.SetProgress), new Predicate<OperationDetailSummary>(job.MatchesFilter));
			// The job runs off the UI thread. This thread checks Finished every 200 ms and pumps
			// pending UI events in between, so the progress dialog stays responsive until the job
			// signals completion.
			DataHelper.FireAndForget(new System.Action(job.Recalculate));
			while (!job.Finished.WaitOne(200))
			{
				ComponentHelper.ProcessUIEvents();
			}
			// EndDate is read only after Finished is signaled, and it is checked for null below.
			endDate = job.Calculator.EndDate;
		}
		finally
		{
			if (reporter.Dialog != null)
			{
				((IDisposable)reporter.Dialog).Dispose();
			}
		}
		ApplicationLogEntry.AddNewWithWorkstation(string.Format(Translator.GetString(StringResolver.ResolveString(-1291001721), null), string.Join(StringResolver.ResolveString(-1290944155), list)), null);
		DataQuery dataQuery = default(DataQuery);
		DataFilter documentFilter;
		// Looks up the saved query state for a document list class and considers only its first
		// filter. A missing state or an empty filter list leaves documentFilter null.
		if (DocumentQueryState.TryGetByClass(StringResolver.ResolveString(-1290963851), out dataQuery))
		{
			documentFilter = ((dataQuery.Filters.Count > 0) ? dataQuery.Filters[0] : null);
		}
		else
		{
			documentFilter = null;
		}
		if (endDate != null)
		{
			// Rewrites the filter only when it has at least three values, no upper bound, and a
			// third value that converts to 0. Its start then becomes the end date with the time
			// dropped: an EndDate at 14:30 sets the start to midnight of that day.
			if (documentFilter != null && documentFilter.Values != null && documentFilter.Values.Length > 2 && documentFilter.Values[1] == null && Convert.ToInt32(documentFilter.Values[2]) == 0)
			{
				documentFilter.Values[0] = endDate.Value.Date;
				documentFilter.Values[1] = null;
			}
		}
		// WaitOne(0) tests the event without blocking. A signaled Closed gives the cancel warning
		// instead of the success message.
		if (filterState.Closed.WaitOne(0))
		{
			MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291001614), null), ErrorSeverity.Warning, null, MessageButtons.OK);
			return;
		}
		MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291001821), null), ErrorSeverity.Information, null, MessageButtons.OK);
	}
	/// <summary>
	/// Rewrites the stored availability of every item at the chosen locations. With lots, each
	/// current lot gets a row and stale rows are deleted; otherwise each item gets a single
	/// quantity and cost. Work is reported in a cancellable progress dialog.
	/// </summary>
	private void UpdateItemAvailability(object o, EventArgs args)
	{
		AdvancedOperationsMainMenuLauncher.AvailabilityUpdateState state = new AdvancedOperationsMainMenuLauncher.AvailabilityUpdateState();
		LicenseStatusConsumer consumer = LicenseStatusConsumer.GetInstance();
		if (consumer == null || consumer.Status != LicenseConsumerStatus.Valid)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291001833), null));
			return;
		}
		Message message = new Message(Translator.GetString(StringResolver.ResolveString(-1291001466), null), null, Translator.GetString(StringResolver.ResolveString(-1291001366), null), StringResolver.ResolveString(-1290936915));
		ResponseType responseType;
		try
		{
			// Yes means all locations and OK means the user picks locations. Cancel, or any other
			// response such as closing the message, returns without work.
			message.Buttons = MessageButtons.OK | MessageButtons.Cancel | MessageButtons.Yes;
			message.SetButtonText(MessageButtons.Yes, Translator.GetString(StringResolver.ResolveString(-1290998105), null));
			message.SetButtonText(MessageButtons.OK, Translator.GetString(StringResolver.ResolveString(-1290998137), null));
			responseType = message.Run();
			if (responseType != ResponseType.Yes && responseType != ResponseType.Ok)
			{
				return;
			}
		}
		finally
		{
			if (message != null)
			{
				((IDisposable)message).Dispose();
			}
		}
		List<Location> list;
		if (responseType == ResponseType.Ok)
		{
			ChooseEditLocation chooseEditLocation = new ChooseEditLocation(true, null, null);
			try
			{
				if (chooseEditLocation.Run() != ResponseType.Ok)
				{
					return;
				}
				list = chooseEditLocation.SelectedItems.ToList<Location>();
			}
			finally
			{
				if (chooseEditLocation != null)
				{
					((IDisposable)chooseEditLocation).Dispose();
				}
			}
		}
		else
		{
			// The Yes path loads every location through Location.GetAll.
			list = Location.GetAll(null, null, true).ToList<Location>();
		}
		BusinessDomain.FeedbackProvider.TrackEvent(StringResolver.ResolveString(-1290948116), StringResolver.ResolveString(-1290998038), null);
		// The log names the location when exactly one is in the list and uses a generic translated
		// text otherwise. The list is counted before the access filter below, so this entry can
		// differ from the closing one.
		ApplicationLogEntry.AddNewWithWorkstation(string.Format(Translator.GetString(StringResolver.ResolveString(-1290998069), null), (list.Count == 1) ? list[0].Name : Translator.GetString(StringResolver.ResolveString(-1290998214), null)), null);
		state.Cancelled = false;
		// These configuration values are read once and then used for every item and location in
		// the loop.
		bool itemsManagementUseLots = BusinessDomain.AppConfiguration.ItemsManagementUseLots;
		int quantityPrecision = BusinessDomain.AppConfiguration.QuantityPrecision;
		int purchaseCurrencyPrecision = BusinessDomain.AppConfiguration.PurchaseCurrencyPrecision;
		MessageProgress messageProgress = new MessageProgress(Translator.GetString(StringResolver.ResolveString(-1291001466), null), Translator.GetString(StringResolver.ResolveString(-1290998266), null), null, false);
		try
		{
			messageProgress.CustomProgressText = true;
			messageProgress.Response += new ResponseHandler(state.OnResponse);
			messageProgress.Show();
			// Pumps events once so the dialog is drawn before the long database work begins.
			Warehouse.Component.ComponentHelper.ProcessUIEvents();
			DataProvider dataAccessProvider = BusinessDomain.DataAccessProvider;
			int commandTimeout = dataAccessProvider.CommandTimeout;
			try
			{
				AdvancedOperationsMainMenuLauncher.LocationFilter2 locationFilter = new AdvancedOperationsMainMenuLauncher.LocationFilter2();
				// The provider's command timeout is raised for the scan and restored in the inner
				// finally, even on error or early exit.
				dataAccessProvider.CommandTimeout = 100000;
				// Items are loaded once and reused for every location.
				IManageableListModel<Item> all = new BindingListModel<Item>(Item.GetAll(null, null, false, true, false, 0, 0));
				locationFilter.LocationIdSet = BusinessDomain.GetAllLocationsWithOperationsAccess();
				// An empty access set leaves the location list unfiltered. A non-empty one keeps
				// only locations whose id is in it.
				if (locationFilter.LocationIdSet.Count > 0)
				{
					list = list.Where(new Func<Location, bool>(locationFilter.IsInLocationSet)).ToList<Location>();
				}
				int processed = 0;
				// Counted after access filtering: 400 items across 3 locations gives 1200 steps.
				// With zero items or locations the loops do nothing, so no division by this total
				// happens.
				int total = ((IListModel)all).Count * list.Count;
				DateTime now = DateTime.Now;
				// Starting at MinValue makes the first item always refresh the progress display.
				DateTime minValue = DateTime.MinValue;
				foreach (Location location in list)
				{
					messageProgress.Message = string.Format(Translator.GetString(StringResolver.ResolveString(-1290998165), null), location.Name);
					foreach (Item item in all)
					{
						// A cancel leaves the inner loop, and the check after it leaves the outer
						// loop, so no further location is started.
						if (state.Cancelled)
						{
							break;
						}
						if (itemsManagementUseLots)
						{
							// Collects the ids of current availability rows for this item and
							// location from Value8. Each lot written below removes its returned
							// id, and whatever remains is deleted, so rows matching no current lot
							// disappear.
							HashSet<long> hashSet = new HashSet<long>(from availability in ((IEnumerable<ObjectsContainer<long, long, double, double, double, long, string, long>>)DataProviderExtender.GetStoreAvailability(new long?(location.Id), new long?(item.Id), null, null, null, null, new long[0]))
							select (long)availability.Value8);
							foreach (ObjectsContainer<double, double, long, string> objectsContainer in Item.GetLotsAvailabilityAtDate(item.Id, location.Id, DateTime.MaxValue))
							{
								long availabilityId = DataProviderExtender.SetItemLotAvailability(item.Id, location.Id, (double)objectsContainer.Value1, (double)objectsContainer.Value2, objectsContainer.Value4, objectsContainer.Value3, quantityPrecision, purchaseCurrencyPrecision);
								// Only positive returned ids are matched against the existing
								// rows.
								if (availabilityId > 0L)
								{
									hashSet.Remove(availabilityId);
								}
							}
							if (hashSet.Count > 0)
							{
								DataProviderExtender.DeleteItemAvailability(hashSet.ToArray<long>());
							}
						}
						else
						{
							double available;
							// Non-inventory items are written with zero quantity. Other items get
							// their availability at DateTime.MaxValue, so operations of every date
							// count.
							if (item.IsNonInventory)
							{
								available = 0.0;
							}
							else
							{
								available = Item.GetAvailabilityAtDateTime(item.Id, location.Id, DateTime.MaxValue, null, null, null);
							}
							double quantity = available;
							DataProviderExtender.SetItemAvailability(item.Id, location.Id, quantity, item.Cost, quantityPrecision);
						}
						processed++;
						// Refreshes the display at most once per 200 ms, running only when that
						// long has passed since the last refresh.
						if (!(minValue.AddMilliseconds(200.0) > DateTime.Now))
						{
							messageProgress.ProgressText = string.Format(Translator.GetString(StringResolver.ResolveString(-1290967256), null), processed, total);
							// A time-left estimate is appended only after more than 50 items. It
							// is based on the start time now and the processed and total counts.
							if (processed > 50)
							{
								messageProgress.ProgressText = messageProgress.ProgressText + StringResolver.ResolveString(-1290976311) + Translator.ToFriendlyTimeLeftString(now, processed, total) + StringResolver.ResolveString(-1290957967);
							}
							// Percent complete: 300 of 1200 gives 25.
							messageProgress.Progress = (double)processed * 100.0 / (double)total;
							Warehouse.Component.ComponentHelper.ProcessUIEvents();
							minValue = DateTime.Now;
						}
					}
					if (state.Cancelled)
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// On error the message is shown and the method returns, so the closing log entry
				// and final message are skipped. The finally blocks still restore the timeout and
				// dispose the dialog.
				MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290998159), null), ErrorSeverity.Error, ex, MessageButtons.OK);
				return;
			}
			finally
			{
				dataAccessProvider.CommandTimeout = commandTimeout;
			}
		}
		finally
		{
			if (messageProgress != null)
			{
				((IDisposable)messageProgress).Dispose();
			}
		}
		// Written after both normal completion and cancellation, using the access-filtered list.
		ApplicationLogEntry.AddNewWithWorkstation(string.Format(Translator.GetString(StringResolver.ResolveString(-1290997829), null), (list.Count == 1) ? list[0].Name : Translator.GetString(StringResolver.ResolveString(-1290998214), null)), null);
		if (state.Cancelled)
		{
			MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291001614), null), ErrorSeverity.Warning, null, MessageButtons.OK);
			return;
		}
		MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291001821), null), ErrorSeverity.Information, null, MessageButtons.OK);
	}
}

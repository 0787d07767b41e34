using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Mono.Addins;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Search;

internal abstract partial class HotelLinkPaymentProcessor : PaymentProcessorBase
{
	public abstract HotelLinkType GetLinkType();

	protected abstract HotelReservationSearchType[] GetSearchTypes();

	protected abstract CustomerRecord[] SearchReservations(string search, HotelReservationSearchType searchType);

	protected abstract bool ConfirmTransaction(Payment payment, string reservationId, string folioId);

	public virtual bool SupportsRefund()
	{
		return false;
	}

	public virtual string GetRefundUrl()
	{
		return null;
	}

	public virtual bool RequiresCardData()
	{
		return false;
	}

	public virtual string GetCardTerminalId()
	{
		return null;
	}

	public virtual bool IsPrepaymentSupported()
	{
		return false;
	}

	public virtual string GetDocumentVatNumberProperty()
	{
		return null;
	}

	public virtual bool IsVoidAllowed()
	{
		return false;
	}

	public virtual string GetVoidReason()
	{
		return null;
	}

	public virtual string GetMerchantId()
	{
		return null;
	}

	public virtual string GetApiKey()
	{
		return null;
	}

	public virtual string GetCurrencyCode()
	{
		return null;
	}

	public override PaymentProcessorResult ProcessPayment(Payment o)
	{
		// Only a new (unsaved) positive cash payment with a nonzero quantity on a sale, and of a
		// type listed in the hotel link settings, is routed to a hotel reservation; anything else
		// is left for other processors.
		if (o == null || o.Id > 0 || o.Mode != PaymentMode.Cash || o.Sign <= 0 || o.Quantity.IsZero() || o.OperationType != OperationType.Sale || HotelLinkConfiguration.Addin.PaymentTypeIds.All(i => i != o.TypeId))
		{
			return PaymentProcessorResult.Ignore;
		}

		// If the current provider is already active, this payment is ignored rather than starting
		// a second reservation search.
		if (PaymentProcessorProvider.GetCurrent().IsActive())
		{
			return PaymentProcessorResult.Ignore;
		}

		// A null result means the user cancelled or found no reservation, which cancels the
		// payment below.
		var hotelReservation = PaymentProcessorProvider.GetCurrent().CreateReservationSources(o, GetSearchTypes(), SearchReservations);
		if (hotelReservation != null)
		{
			var operation = o.ParentOperation;
			if (operation != null)
			{
				// The reservation details are stored on the parent operation's sync columns so
				// they persist with the sale.
				operation.SetPropertyValue(Operation.SYNC_ID_COLUMN_NAME, hotelReservation.GetDescription(), true);
				operation.SetPropertyValue(Operation.SYNC_CUSTOM_DATA_COLUMN_NAME, hotelReservation.GetFullName(), true);
				operation.SetPropertyValue(Operation.SYNC_FOLIO_COLUMN_NAME, hotelReservation.GetEmail(), true);
				operation.SetPropertyValue(Operation.SYNC_EXTRA_ID_COLUMN_NAME, hotelReservation.GetPhone(), true);
			}

			// The number read back in PaymentCommitted; the number is formatted with the invariant
			// culture so parsing does not depend on the locale.
			o.TransactionNumber = $"{HOTEL_LINK_PREFIX}{hotelReservation.GetCode()}{HOTEL_LINK_SEPARATOR}{hotelReservation.GetNumber().ToString(CultureInfo.InvariantCulture)}";

			BusinessDomain.FeedbackProvider.TrackEvent(DEVICE_CATEGORY, "paid.with.card", null);

			return PaymentProcessorResult.Ok;
		}

		BusinessDomain.FeedbackProvider.TrackEvent(DEVICE_CATEGORY, "payment.cancelled", null);

		return PaymentProcessorResult.Cancel;
	}

	// Print a receipt for customers (NOT for the fiscal printer) after paying.
	public override PaymentProcessorResult PaymentCommitted(Payment o)
	{
		// Validations.
		if (o == null || o.Id <= 0 || o.Mode != PaymentMode.Cash || o.TransactionNumber == null)
		{
			return PaymentProcessorResult.Ignore;
		}

		// Payments not created by this processor lack the prefix and are left to others.
		if (!o.TransactionNumber.StartsWith(HOTEL_LINK_PREFIX))
		{
			return PaymentProcessorResult.Ignore;
		}

		// The transaction number has the form prefix + code + separator + number, written in
		// ProcessPayment; the text after the prefix is split on '|', so this only parses if the
		// separator is that character.
		var int1 = o.TransactionNumber.Substring(HOTEL_LINK_PREFIX.Length).Split('|');

		// Fewer than two parts means the stored number does not carry both a reservation and a
		// folio part, so the payment is refused rather than confirmed against a partial
		// reservation.
		if (int1.Length < 2)
		{
			return PaymentProcessorResult.Cancel; // invalid reservation
		}

		// When confirmation with the hotel fails, the commit is cancelled and no receipt is
		// printed.
		if (!ConfirmTransaction(o, int1[0], int1.Length > 1 ? int1[1] : string.Empty))
		{
			return PaymentProcessorResult.Cancel;
		}

		BusinessDomain.FeedbackProvider.TrackEvent(DEVICE_CATEGORY, "reserved", null);

		//If allowed - will print the receipt for hotel on the each sale
		if (BusinessDomain.AppConfiguration.CustomerOrdersPrinterEnabled && HotelLinkConfiguration.Addin.ReceiptCopies > 0)
		{
			// A clone is printed so the title change for the customer receipt does not touch the
			// committed sale.
			var sale = (Sale)o.ParentOperation.Clone();
			sale.SetPropertyValue(Operation.TITLE_COLUMN_NAME, HOTEL_PAYMENT_MARK + Translator.GetString(39131) + HOTEL_PAYMENT_MARK, true);
			var options = new FinalizeOperationOptions
			{
				CustomerOrderSale = sale,
				CustomerOrderTitle = ReceiptTitleType.CustomerOrder,
				Action = FinalizeAction.TransferToHotel,
				NoLock = true,
			};

			// If preparation fails, the commit is cancelled before any copy is queued.
			if (!BusinessDomain.WorkflowManager.PrepareTransferToHotelReceipt(options))
			{
				return PaymentProcessorResult.Cancel;
			}
			// Printing runs off the calling thread so the commit returns at once; the one-second
			// pause lets the committing flow finish before the printer is taken.
			DataHelper.FireAndForget(() => {
				System.Threading.Thread.Sleep(1000);

				// Every copy is printed while holding the device manager's finalize lock, so no
				// other finalize can run between copies; the finally block always releases it,
				// even when a copy throws.
				BusinessDomain.DeviceManager.FinalizeOperationLock.WaitOne();
				try
				{
					// ReceiptCopies is read again on each pass, so a setting change while printing
					// alters the count.
					for (var i = 0; i < HotelLinkConfiguration.Addin.ReceiptCopies; i++)
					{
						BusinessDomain.DeviceManager.TryReceiptPrinterCommand(ex =>
						{
							BusinessDomain.DeviceManager.FinalizeOperation(options);
						}, false, true, MessageButtons.All);
						BusinessDomain.FeedbackProvider.TrackEvent(DEVICE_CATEGORY, "customer.receipt.printed", null);
					}
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex);
				}
				finally
				{
					BusinessDomain.DeviceManager.FinalizeOperationLock.Release();
				}
			});
		}
		return PaymentProcessorResult.Ok;
	}

	public virtual Dictionary<string, string> GetExtraParameters()
	{
		return null;
	}

	public virtual Dictionary<string, string> GetResponseFields()
	{
		return null;
	}

	public virtual Dictionary<string, string> GetErrorMappings()
	{
		return null;
	}

	public virtual AccountingCategoryItemMap FindAccountingCategory(out CustomConfig customConfig)
	{
		customConfig = null;
		return null;
	}

	public virtual string GetCustomConfigOtherProperties()
	{
		return null;
	}

	public virtual bool ConfirmReceiptPrint(bool commit)
	{
		return true;
	}
}

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class ProductionProtocolPrinter : IOperationPrinter
{
	public OperationType SupportedType => OperationType.ComplexProduction;

	/// <summary>
	/// The same two checks are repeated in PrintOperations, because printing can be requested
	/// without asking this method first.
	/// </summary>
	public bool CanPrintOperation(SourceItemId o) =>
		!PresentationDomain.CheckPurchasePricesDisabled() &&
		BusinessDomain.RestrictionTree.HasAccess("/advanced-operations/craftsmen-production-protocol");

	public bool PrintOperations(IEnumerable<long> o)
	{
		if (PresentationDomain.CheckPurchasePricesDisabled())
		{
			return false;
		}

		if (!BusinessDomain.RestrictionTree.HasAccess("/advanced-operations/craftsmen-production-protocol"))
		{
			return false;
		}

		return EntityPrinter.PrintOperations<ComplexProduction>(o, ComplexProduction.GetById, p => new ProductionProtocol(p), Translator.GetString(39286), d => new PrintMultipleProductionProtocols(d));
	}
}

internal sealed class PromotionChooser : ChooseOperation<Promotion>
{
	private DateTime? start;
	private DateTime? end;

	public PromotionChooser(DocumentChoiceType mode, DateTime? startDate = null, DateTime? endDate = null) : base(mode, OperationType.Promotion)
	{
		start = startDate;
		end = endDate;
	}

	public override string HelpFile => $"reference/{SupportedType}/{Mode}".ToLower();

	public override string EditPermissionKey => "/edit/promotion";

	protected override string GetQueryStateKey(DocumentChoiceType type)
	{
		return string.Format("choosepromotion{0}", type);
	}

	protected override Gtk.Image GetSmallIcon() => FormHelper.LoadLocalImage("Promotion24");

	protected override Gtk.Image GetIcon() => FormHelper.LoadLocalImage("Promotion");

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgChoose.Title = Translator.GetString(44619);
	}

	protected override void GetEntities()
	{
		// Dates given to the constructor seed the date filter once; the handler is detached while
		// setting it so this does not trigger a reload, and the fields are cleared so later
		// reloads keep the user's own range.
		if (start.HasValue || end.HasValue)
		{
			reportFilterDateRange.FilterChanged -= OnReportFilterDateRangeOnFilterChanged;
			reportFilterDateRange.SetDataFilter(new DataFilter
			{
				Values = new object[] { start, end, DateRanges.Custom }
			});
			reportFilterDateRange.FilterChanged += OnReportFilterDateRangeOnFilterChanged;
			start = null;
			end = null;
		}

		// With no document date filter both bounds are null and all promotions are loaded.
		var filter = GetFilter().Filters.FirstOrDefault(f => f.FilteredFields.Any(field => field == Operation.DOCUMENT_DATE_COLUMN_NAME));

		// Values[0] and Values[1] are taken as start and end, matching the order set above.
		entities = Promotion.GetAll((DateTime?) filter?.Values[0], (DateTime?) filter?.Values[1]);

		base.GetEntities();
	}

	protected override string[] GetFilterProperties()
	{
		return new[] { Operation.NUMBER_COLUMN_NAME };
	}

	protected override void AddDateColumn(ColumnController controller)
	{
		controller.Add(new Column(Translator.GetString(Operation.VALID_AFTER), new CellTextDate(Operation.VALID_AFTER), 0.1, Operation.VALID_AFTER) { MinWidth = 80 });
		controller.Add(new Column(Translator.GetString(Operation.VALID_UNTIL), new CellTextDate(Operation.VALID_UNTIL), 0.1, Operation.VALID_UNTIL) { MinWidth = 80 });
		controller.Add(new Column(Translator.GetString(44618), new CellTextLazyPromotionStatus(), 0.1) { MinWidth = 80 });
	}

	/// <summary>
	/// Promotions have no partner, location or total, so these columns are left out.
	/// </summary>
	protected override void AddPartnerColumn(ColumnController controller)
	{
	}

	protected override void AddLocationColumn(ColumnController controller)
	{
	}

	protected override void AddTotalColumn(ColumnController controller)
	{
	}

	protected override string GetAnnulTitle() => Translator.GetString(44623);

	protected override string GetAnnulQuestion() => Translator.GetString(44624);

	protected override string GetAnnulMultipleTitle() => Translator.GetString(44617);

	protected override string GetAnnulMultipleQuestion(int count) => string.Format(Translator.GetString(44616), count);

	protected override bool GetPreviewVisible() => Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowPromotionPreview;

	protected override void SetPreviewVisible(bool value)
	{
		Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowPromotionPreview = value;
	}

	protected override PreviewOperation GetPreviewWidget()
	{
		return new PromotionPreviewOperation();
	}
}

internal sealed class PrintMultipleProformaInvoices : PrintMultipleDocuments
{
	public PrintMultipleProformaInvoices(params Document[] documents) : base(documents)
	{
	}

	protected override Gtk.Image GetDialogIcon() => FormHelper.LoadLocalImage("Proforma24");

	protected override void SetDialogTitle() => DialogControl.Title = Translator.GetString(40430);

	protected override long GetDefaultCurrencyId() => Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleProformaInvoicesDefaultCurrencyId;

	protected override void SetDefaultCurrencyId(long value) => Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleProformaInvoicesDefaultCurrencyId = value;

	protected override string GetDefaultLocaleId() => Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleProformaInvoicesDefaultLocaleId;

	protected override void SetDefaultLocaleId(string value) => Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleProformaInvoicesDefaultLocaleId = value;

	protected override string GetErrorWhileGeneratingMessage() => Translator.GetString(40442);
}

internal sealed class CreditNoteSearchProvider : SearchProviderBase
{
	public override SearchResult[] Search(string term, int maxLimit)
	{
		if (!CanDoSearchForTerm(term))
		{
			return Array.Empty<SearchResult>();
		}

		// Rows are limited before the term filter is applied, so fewer than maxLimit matches can
		// come back when older credit notes match.
		var query = ReportProvider.CreateDataQuery(Array.Empty<DataFilter>());

		query.RowsLimit = maxLimit;

		var list = CreditNote.GetAll(query);
		list.FilterProperties.Add(Operation.NUMBER_COLUMN_NAME, Operation.RELATED_NUMBER_COLUMN_NAME);
		list.SetFilter(term);
		// Newest numbers come first.
		list.Sort(Operation.NUMBER_COLUMN_NAME, SortDirection.Descending);

		return list.Select(entry =>
		{
			// The entry is copied into a local so each action and description keeps its own credit
			// note.
			var entity = entry;
			return new SearchResult(Translator.GetString(31854) + " - " + entity.NumberString + " - " + BusinessDomain.GetFormattedDate(entity.Date))
				.SetAction(Translator.GetString(2), () =>
				{
					// The document is loaded again by id when chosen, so the dialog shows current
					// data rather than the listed row.
					using var document = new CreditNoteChooser2(Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument.GetById(entity.Id));
					document.Run();
				})
				.SetDescription(() => new[]
					{
						Translator.GetString(33473), Currency.ToString(entity.TotalPlusVATInBaseCurrency, entity.TotalsPriceType),
						Translator.GetString(31849), entity.NumberString,
						Translator.GetString(22080), BusinessDomain.GetFormattedDate(entity.Date),
						Translator.GetString(34563), Partner.Cache.GetById(entity.PartnerId)?.Name,
						Translator.GetString(18618), entity.Location
					});
		}).ToArray();
	}
}

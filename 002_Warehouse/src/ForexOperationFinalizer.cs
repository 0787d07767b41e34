/*
 * Records a currency exchange as a warehouse Sale or Purchase, prints a bureau receipt for it,
 * opens the cash drawer and queues an XML export. ProcessTransaction picks the path from the
 * transaction type. The sale path finalizes through the cash desk workflow and reads its fiscal
 * fields from the sale's Signature. The purchase path commits directly and builds its own
 * signature from the shared daily counters. Both paths then print, optionally print a second copy,
 * open the drawer when settled, and store a pending export record for the uploader.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Hardware.Obrarix.Tanzania;
using Warehouse.Server.Helpers;
using Warehouse.Server.TZBureauDeChange;

/// <summary>
/// Creates and finalizes bureau de change sale and purchase operations, prints the bureau
/// receipt (and an optional additional copy) to the cash receipt printer, opens the cash
/// drawer and queues the XML record for upload.
/// </summary>
internal sealed class ForexOperationFinalizer
{
	private readonly string bureauLicenseNumber;
	/// <summary>
	/// Loaded once in the constructor and shared by every receipt report and counter update; the
	/// counter and persistence helpers allow it to be null.
	/// </summary>
	private readonly RegistrationResponse registration;
	/// <summary>
	/// Set only on failure and never cleared, so read it only right after ProcessTransaction
	/// returns false.
	/// </summary>
	private string lastError;

	public ForexOperationFinalizer(string bureauLicenseNumber)
	{
		this.bureauLicenseNumber = bureauLicenseNumber;
		registration = RegistrationResponse.Load();
	}

	public string GetLastError()
	{
		return lastError;
	}

	private void SetLastError(string error)
	{
		lastError = error;
	}

	/// <summary>
	/// Returns false with GetLastError set when creation fails or any exception escapes either
	/// path. Once the operation is finalized or committed, print and export failures are only
	/// logged, so the result stays true.
	/// </summary>
	public bool ProcessTransaction(ForexTransaction request)
	{
		try
		{
			// Every type other than Selling, Buying included, takes the purchase path.
			if(request.GetTransactionType() == ForexTransactionType.Selling)
				return PrintSale(request);
			else
				return PrintPurchase(request);
		}
		catch(Exception ex)
		{
			ErrorHandling.LogException(ex, severity: ErrorSeverity.Warning);
			SetLastError(ex.Message);
			return false;
		}
	}

	#region Sale

	private bool PrintSale(ForexTransaction request)
	{
		Warehouse.Business.Operations.Sale sale = CreateSaleOperation(request);
		if(sale == null)
		{
			BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.Category.Print, "tz_receipt", "operation_creation_failed");
			SetLastError("Operation creation failed (location / data issue).");
			return false;
		}

		// With no beneficiary no partner is resolved, and the sale keeps the placeholder partner 1
		// set in CreateSaleOperation.
		var partner = ResolveAndAttachSalePartner(request.GetParty());
		if(partner != null)
			sale.PartnerId = partner.Id;
		var finalPaymentType = ConvertPaymentType(request.GetParty().GetPaymentType());

		// A single payment of the party's payment type covers the whole sale total.
		var finalPayment = new Payment {
			Quantity = sale.Total,
			TypeId = (int)finalPaymentType,
			Type = {
				BaseType = finalPaymentType
			}
		};

		var options = new FinalizeOperationOptions {
			SilentMode = true,
			CashReceiptSale = sale,
			Sale = sale,
			FinalPayments = new BindList<Payment> { finalPayment },
			Action = FinalizeAction.PrintReceiptFromCashDesk
		};

		// On a missing VAT code error the daily Z report runs and finalization is retried once. If
		// the Z report fails, it throws and the retry is skipped. If the retry fails, that
		// exception is not caught here and reaches ProcessTransaction.
		try
		{
			BusinessDomain.DeviceManager.FinalizeOperation(options);
		}
		catch(HardwareErrorException hex) when(hex.Error?.CheckError(TzErrorState.MissingVatCode) == true)
		{
			ErrorHandling.LogApplicationLogAndError("Missing VAT configuration detected. Performing daily Z Report and retrying print...");
			TryDailyZReport();
			BusinessDomain.DeviceManager.FinalizeOperation(options);
		}

		BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.Category.Print, "tz_receipt", "finalized_success");

		// Signature is only filled in when finalization has produced one. Its fiscal numbers are
		// then reused by the printed bureau document and the XML export.
		if(sale.Signature != null)
		{
			sale.Signature.ReceiptKind = "SALE";
			sale.Signature.CustomerCountry = request.GetParty().GetBankName();
			sale.Signature.SourceOrPurpose = request.GetParty().GetBankAddress();
			sale.Signature.Instrument = request.GetParty().GetSwiftCode();
			sale.Signature.DocumentNumber = request.GetReference();
			sale.Signature.BureauLicenseNumber = bureauLicenseNumber;
		}

		ErrorHandling.LogApplicationLogAndError("[OnlineWebRequest] SALE receipt submitted via cash desk workflow. Op#: " + sale.FormattedOperationNumber);

		// When the request is flagged cancelled, a second copy is printed with the duplicate flag
		// set.
		PrintSaleBureauDocument(sale, request, false);
		if(request.GetIsCancelled())
			PrintSaleBureauDocument(sale, request, true);

		if(request.GetIsSettled())
		{
			BusinessDomain.DeviceManager.OpenCashDrawer(new FinalizeOperationOptions {
				SilentMode = true
			});
		}

		// The sale's signature is passed, so the export uses its fiscal time, receipt id and Z
		// report id.
		PersistXmlRecord(sale.Id, OperationType.Sale, request, sale.Signature);

		return true;
	}

	/// <summary>
	/// Returns null only when the location check reports an error. A warning alone keeps the sale
	/// and marks its state Warning.
	/// </summary>
	private Warehouse.Business.Operations.Sale CreateSaleOperation(ForexTransaction request)
	{
		// Partner, location and user default to id 1. The user falls back to 1 when nobody is
		// logged in.
		var sale = new Warehouse.Business.Operations.Sale {
			PartnerId = 1,
			LocationId = 1,
			UserId = BusinessDomain.LoggedInUser?.Id ?? 1,
			Date = DateTime.Now
		};

		string error, warning;
		if(!BusinessDomain.CanUseLocationInOperation(sale, sale.LocationId, out error, out warning))
		{
			if(!string.IsNullOrEmpty(error))
			{
				ErrorHandling.LogApplicationLogAndError("[OnlineWebRequest] Location not usable: " + error, ErrorSeverity.Warning);
				SetLastError(error);
				return null;
			}

			if(!string.IsNullOrEmpty(warning))
			{
				sale.SetState(OperationState.Warning);
			}
		}

		sale.Note = BuildSaleNote(request);

		// Each leg becomes one detail on the per-currency fallback item. For example, a leg of 100
		// USD at rate 2500 gives item FX-USD, quantity 100, PriceOut 2500. Legs with no item are
		// skipped, so the sale can end up with fewer details than legs.
		foreach(var detail in request.GetLegs())
		{
			var item = GetOrCreateFallbackItem(detail.GetCurrency());
			if(item == null)
			{
				ErrorHandling.LogApplicationLogAndError("Cannot create fallback item for currency " + detail.GetCurrency(), ErrorSeverity.Warning);
				continue;
			}

			var d = sale.AddNewDetail();
			d.ItemEvaluate(new ItemEvaluateArgs {
				Item = item
			});
			d.Quantity = detail.GetAmount();
			d.PriceOut = detail.GetRate();
			d.VatGroup = GetZeroVatGroup();
		}

		return sale;
	}

	/// <summary>
	/// Exceptions are logged and swallowed, so a failed print does not fail the transaction.
	/// Nothing prints when the receipt printer lacks form object support.
	/// </summary>
	private void PrintSaleBureauDocument(Warehouse.Business.Operations.Sale sale, ForexTransaction request, bool isAdditionalCopy)
	{
		try
		{
			var sig = sale.Signature;
			var doc = new TanzaniaReceiptReport(registration);
			doc.SetCompanyReceipt(false);
			doc.SetDuplicateFlag(isAdditionalCopy);
			doc.BureauLicenseNumber = bureauLicenseNumber;
			doc.CustomerName = request.GetParty().GetReference();
			doc.CustomerId = request.GetParty().GetBeneficiary();
			doc.CustomerIdType = MapIdType(request.GetParty().GetDocumentType());
			doc.CustomerCountry = request.GetParty().GetBankName();
			// Without a signature, the receipt number falls back to the sale id, the Z and daily
			// ids to zero, and the time to now.
			doc.ReceiptNumber = sig?.ReceiptId ?? sale.Id;
			doc.ZReportId = sig?.ZReportId ?? 0;
			doc.DailyReceiptId = sig?.DailyReceiptId ?? 0L;
			doc.FiscalDateTimeValue = sig?.FiscalDateTime ?? DateTime.Now;
			doc.DocumentNumber = request.GetReference();
			// The printed total is the sum of the legs' base values, not the sale total computed
			// by the operation.
			doc.Total = request.GetLegs().Sum(d => d.GetBaseValue());
			doc.Source = request.GetParty().GetBankAddress();
			doc.Instrument = request.GetParty().GetSwiftCode();
			doc.ReceiptVerificationCode = sig?.ReceiptVerificationCode;
			doc.ReceiptVerificationQRCode = sig?.ReceiptVerificationQRCode;

			foreach(var det in request.GetLegs())
			{
				doc.Items.Add(new FormCurrencyLine {
					Currency = det.GetCurrency(),
					Amount = det.GetAmount(),
					ExchangeRate = det.GetRate(),
					TotalTZS = det.GetBaseValue(),
					VatCode = "D"
				});
			}

			BusinessDomain.DeviceManager.TryReceiptPrinterCommand(_ => {
				var dm = BusinessDomain.DeviceManager;
				if(dm.CashReceiptPrinterDriver != null && dm.CashReceiptPrinterDriver.SupportedCommands.Contains(DeviceCommands.PrintFormObject))
				{
					dm.CashReceiptPrinterDriver.TryPrintFormObject(doc);
				}
			}, interactive: false, subscribe: true, showButtons: MessageButtons.OkCancelWarning);
		}
		catch(Exception ex)
		{
			ErrorHandling.LogException(ex, severity: ErrorSeverity.Warning);
		}
	}

	#endregion

	#region Purchase

	/// <summary>
	/// The purchase is committed directly, without cash desk finalization or a payment. Its
	/// signature is built here from the daily counters and stored on the operation as JSON.
	/// </summary>
	private bool PrintPurchase(ForexTransaction request)
	{
		Warehouse.Business.Operations.Purchase purchase = CreatePurchaseOperation(request);
		if(purchase == null)
		{
			BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.Category.Print, StringResolver.Lookup(-1335691929), "operation_creation_failed");
			SetLastError(StringResolver.Lookup(-1335692013));
			return false;
		}

		var partner = ResolveAndAttachSalePartner(request.GetParty());
		if(partner != null)
			purchase.PartnerId = partner.Id;

		purchase.Commit();

		BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.Category.Print, StringResolver.Lookup(-1335691929), "finalized_success");

		// Starts the daily purchase numbering at this purchase when no start is recorded yet.
		var counters = GetAndResetDailyCounter(purchase);

		// The daily id counts from the recorded start. With start 120 and purchase id 125 it is
		// 125 - 120 + 1 = 6. With no counters or a zero start it is the purchase id itself.
		long dailyContiguousId = counters != null && counters.DailyPurchaseCounterStart > 0
			? (purchase.Id - counters.DailyPurchaseCounterStart) + 1L
			: purchase.Id;

		var sig = new SaleSignature {
			ReceiptKind = "PURCHASE",
			ReceiptId = purchase.Id,
			ZReportId = counters?.CurrentZReportNumber ?? 0,
			DailyReceiptId = dailyContiguousId,
			FiscalDateTime = DateTime.Now,
			CustomerName = request.GetParty().GetReference(),
			CustomerId = request.GetParty().GetBeneficiary(),
			CustomerIdType = MapIdType(request.GetParty().GetDocumentType()),
			CustomerCountry = request.GetParty().GetBankName(),
			SourceOrPurpose = request.GetParty().GetBankAddress(),
			Instrument = request.GetParty().GetSwiftCode(),
			DocumentNumber = request.GetReference(),
			BureauLicenseNumber = bureauLicenseNumber
		};

		purchase.SetPropertyValue(Warehouse.Business.Entities.Partner.PropertyKeys.BureauDocumentSignature, JsonConvert.SerializeObject(sig), save: true);

		ErrorHandling.LogApplicationLogAndError("[OnlineWebRequest] PURCHASE operation committed. Op#: " + purchase.FormattedOperationNumber);

		PrintPurchaseBureauDocument(purchase, request, sig, false);
		if(request.GetIsCancelled())
			PrintPurchaseBureauDocument(purchase, request, sig, true);

		if(request.GetIsSettled())
		{
			BusinessDomain.DeviceManager.OpenCashDrawer(new FinalizeOperationOptions {
				SilentMode = true
			});
		}

		// Null is passed, so the export reloads the counters and uses the operation id and current
		// time instead of this signature.
		PersistXmlRecord(purchase.Id, OperationType.Purchase, request, null);

		return true;
	}

	/// <summary>
	/// Mirrors CreateSaleOperation, but sets PriceIn instead of PriceOut on each detail.
	/// </summary>
	private Warehouse.Business.Operations.Purchase CreatePurchaseOperation(ForexTransaction request)
	{
		var purchase = new Warehouse.Business.Operations.Purchase {
			PartnerId = 1,
			LocationId = 1,
			UserId = BusinessDomain.LoggedInUser?.Id ?? 1,
			Date = DateTime.Now
		};

		string error, warning;
		if(!BusinessDomain.CanUseLocationInOperation(purchase, purchase.LocationId, out error, out warning))
		{
			if(!string.IsNullOrEmpty(error))
			{
				ErrorHandling.LogApplicationLogAndError("[OnlineWebRequest/Purchase] Location not usable: " + error, ErrorSeverity.Warning);
				SetLastError(error);
				return null;
			}

			if(!string.IsNullOrEmpty(warning))
			{
				purchase.SetState(OperationState.Warning);
			}
		}

		purchase.Note = BuildSaleNote(request);

		foreach(var detail in request.GetLegs())
		{
			var item = GetOrCreateFallbackItem(detail.GetCurrency());
			if(item == null)
			{
				ErrorHandling.LogApplicationLogAndError("Cannot create fallback item for currency " + detail.GetCurrency(), ErrorSeverity.Warning);
				continue;
			}

			var d = purchase.AddNewDetail();
			d.ItemEvaluate(new ItemEvaluateArgs {
				Item = item
			});
			d.Quantity = detail.GetAmount();
			d.PriceIn = detail.GetRate();
			d.VatGroup = GetZeroVatGroup();
		}

		return purchase;
	}

	private void PrintPurchaseBureauDocument(Warehouse.Business.Operations.Purchase purchase, ForexTransaction request, SaleSignature sig, bool isAdditionalCopy)
	{
		try
		{
			var doc = new TanzaniaReceiptReport(registration);
			// Purchase receipts set the company receipt flag. Sale receipts clear it and also
			// carry the verification code and QR code, which are omitted here.
			doc.SetCompanyReceipt(true);
			doc.SetDuplicateFlag(isAdditionalCopy);
			doc.BureauLicenseNumber = bureauLicenseNumber;
			doc.CustomerName = request.GetParty().GetReference();
			doc.CustomerId = request.GetParty().GetBeneficiary();
			doc.CustomerIdType = MapIdType(request.GetParty().GetDocumentType());
			doc.CustomerCountry = request.GetParty().GetBankName();
			doc.ReceiptNumber = sig?.ReceiptId ?? purchase.Id;
			doc.ZReportId = sig?.ZReportId ?? 0;
			doc.DailyReceiptId = sig?.DailyReceiptId ?? 0L;
			doc.FiscalDateTimeValue = sig?.FiscalDateTime ?? DateTime.Now;
			doc.DocumentNumber = request.GetReference();
			doc.Total = request.GetLegs().Sum(d => d.GetBaseValue());
			doc.Source = request.GetParty().GetBankAddress();
			doc.Instrument = request.GetParty().GetSwiftCode();

			foreach(var det in request.GetLegs())
			{
				doc.Items.Add(new FormCurrencyLine {
					Currency = det.GetCurrency(),
					Amount = det.GetAmount(),
					ExchangeRate = det.GetRate(),
					TotalTZS = det.GetBaseValue(),
					VatCode = "D"
				});
			}

			BusinessDomain.DeviceManager.TryReceiptPrinterCommand(_ => {
				var dm = BusinessDomain.DeviceManager;
				if(dm.CashReceiptPrinterDriver != null && dm.CashReceiptPrinterDriver.SupportedCommands.Contains(DeviceCommands.PrintFormObject))
				{
					dm.CashReceiptPrinterDriver.TryPrintFormObject(doc);
				}
			}, interactive: false, subscribe: true, showButtons: MessageButtons.OkCancelWarning);
		}
		catch(Exception ex)
		{
			ErrorHandling.LogException(ex, severity: ErrorSeverity.Warning);
		}
	}

	#endregion

	#region Shared helpers

	/// <summary>
	/// Failures are logged and swallowed. A missing file name skips the export without affecting
	/// the operation.
	/// </summary>
	private void PersistXmlRecord(long operationNumber, OperationType operationType, ForexTransaction request, SaleSignature sig)
	{
		try
		{
			string serial = registration?.Serial ?? "UNKNOWN";

			var now = DateTime.Now;
			DateTime dateTime;
			long receiptId;
			long zReportId;
			// Only the sale path supplies a signature. Otherwise the current counters give the Z
			// report id and the operation number serves as the receipt id.
			if(sig != null)
			{
				dateTime = sig.FiscalDateTime;
				receiptId = sig.ReceiptId;
				zReportId = sig.ZReportId;
			}
			else
			{
				var counters = Warehouse.Hardware.Obrarix.Tanzania.Counters.Load();
				dateTime = now;
				receiptId = operationNumber;
				zReportId = counters.CurrentZReportNumber;
			}

			// The XML is built from the fiscal time, but the file name below uses the current
			// time.
			string xmlContent = ReceiptXmlBuilder.WriteReceiptXml(dateTime, receiptId, request, bureauLicenseNumber, serial, zReportId, request.GetReference());

			var fileName = BuildXmlFileName(bureauLicenseNumber, serial, now);
			if(fileName == null)
			{
				ErrorHandling.LogApplicationLogAndError("[OnlineWebRequest] Could not find unique 1-minute XML filename. Persisting skipped.", ErrorSeverity.Warning);
				return;
			}

			// Stored as a pending operation property with a retry count of zero. The woken
			// uploader then picks it up from there.
			var payload = new PendingSubmission {
				XmlContent = xmlContent,
				FileName = fileName,
				RetryCount = 0
			};

			new OperationProperty {
				OperationType = operationType,
				OperationNumber = operationNumber,
				Key = "tz_forex_export",
				StringValue = JsonConvert.SerializeObject(payload),
				Status = OperationProperty.StatusType.Pending
			}.CommitChanges();

			FtpUploadQueue.WakeUploader();

			ErrorHandling.LogApplicationLogAndError("Forex export queued for IRMS retry. File: " + fileName);
		}
		catch(Exception ex)
		{
			ErrorHandling.LogException(ex, severity: ErrorSeverity.Warning);
		}
	}

	/// <summary>
	/// Tries the reference minute and then each later minute, up to 1440 candidates. For example,
	/// if the 14:05 name is already recorded under the export key, 14:06 is tried next. Returns
	/// null when every candidate is taken.
	/// </summary>
	private static string BuildXmlFileName(string bureauNumber, string serial, DateTime referenceTime)
	{
		const int maxAttempts = 1440; // 24 hours in minutes

		for(int i = 0; i < maxAttempts; i++)
		{
			// The minute stamp and the time part both come from the same candidate, so seconds
			// stay those of the reference time.
			var candidate = referenceTime.AddMinutes(i);
			var fileName = string.Format("BDC_{0}_{1}_{2:yyyyMMddHHmm}.{3:yyyy-M-d h-m-ss}.xml", bureauNumber, serial, candidate, candidate);
			
			var existing = OperationProperty.GetAll(
				operationType: null,
				operationNumber: null,
				id: null,
				key: "tz_forex_export",
				operationNumbers: null,
				stringValueExact: fileName
			);

			if(existing.Count == 0)
				return fileName;
		}

		return null;
	}

	/// <summary>
	/// Runs the daily Z report on the sales data controller if there is one, or else on the cash
	/// receipt printer. If the command does not succeed, or no device takes the daily Z report, it
	/// throws, so the retry in PrintSale never runs and the error reaches ProcessTransaction.
	/// </summary>
	private void TryDailyZReport()
	{
		bool closed = false;
		bool result = BusinessDomain.DeviceManager.TryReceiptPrinterCommand((response) => {
			var dm = BusinessDomain.DeviceManager;
			// The sales data controller is used only if it implements the controller interface.
			// Otherwise the cast gives null and the cash receipt printer is used.
			var ctrl = dm.SalesDataControllerDriver as ICashReceiptPrinterController ?? dm.CashReceiptPrinterDriver;

			string cashier;
			System.Collections.Generic.Dictionary<FiscalPrinterTaxGroup, double> vatTotals;

			if(ctrl != null && ctrl.SupportedCommands.Contains(DeviceCommands.CashReceiptPrinterDailyZReport))
			{
				ctrl.DailyZReport(true, out cashier, out vatTotals);
				closed = true;
			}
		}, true, true, MessageButtons.OkCancelWarning);

		if(!result || !closed)
		{
			BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.Category.Print, StringResolver.Lookup(-1335719823), "operation_creation_failed");
			throw new HardwareErrorException(new ErrorState(TzErrorState.ZReportWarningOrError, HardwareErrorSeverity.Error), null);
		}

		BusinessDomain.FeedbackProvider.TrackEvent(FeedbackProvider.Category.Print, StringResolver.Lookup(-1335719823), "finalized_success");
		// After a successful Z report the purchase start is cleared, so the next purchase begins a
		// new daily sequence at 1.
		ResetDailyPurchaseCounter();
	}

	/// <summary>
	/// Does nothing without a registration. The shared lock keeps this from interleaving with
	/// GetAndResetDailyCounter.
	/// </summary>
	private void ResetDailyPurchaseCounter()
	{
		if(registration == null)
			return;

		lock(Warehouse.Hardware.Obrarix.Tanzania.Counters.SyncRoot)
		{
			var counters = Warehouse.Hardware.Obrarix.Tanzania.Counters.Load(registration);
			counters.DailyPurchaseCounterStart = 0;
			counters.CommitChanges(registration);
		}
	}

	/// <summary>
	/// Returns the counters unchanged when they are missing, already have a start, or there is no
	/// registration. Otherwise it records this purchase's id as the start and saves it. For
	/// example, start 0 and purchase id 500 become start 500, giving daily id 1.
	/// </summary>
	private Warehouse.Hardware.Obrarix.Tanzania.Counters GetAndResetDailyCounter(Warehouse.Business.Operations.Purchase purchase)
	{
		lock(Warehouse.Hardware.Obrarix.Tanzania.Counters.SyncRoot)
		{
			var counters = Warehouse.Hardware.Obrarix.Tanzania.Counters.Load(registration);
			if(counters == null || counters.DailyPurchaseCounterStart != 0 || registration == null)
				return counters;

			counters.DailyPurchaseCounterStart = purchase.Id;
			counters.CommitChanges(registration);
			return counters;
		}
	}

	/// <summary>
	/// Null gives an empty string, and any unlisted document type gives "Other".
	/// </summary>
	private static string MapIdType(PartnerDocumentProperty.DocumentType? v)
	{
		if(!v.HasValue)
			return string.Empty;

		switch(v.Value)
		{
			case PartnerDocumentProperty.DocumentType.Passport:
				return "Passport";
			case PartnerDocumentProperty.DocumentType.DriverLicense:
				return "DrivingLicense";
			case PartnerDocumentProperty.DocumentType.IdentityCard:
				return "NationalId";
			case PartnerDocumentProperty.DocumentType.ResidentPermit:
				return "Residencepermit";
			default:
				return "Other";
		}
	}

	private string BuildSaleNote(ForexTransaction request)
	{
		var typeLabel = request.GetTransactionType() == ForexTransactionType.Buying ? "BUY" : "SELL";
		return string.Format("BRIROLIX BDC | {0} | Customer: {1}, ID: {2} ({3})",
			typeLabel,
			request.GetParty().GetReference(),
			request.GetParty().GetDocumentType(),
			request.GetParty().GetBeneficiary());
	}

	/// <summary>
	/// Looks up the item by code "FX-" plus the currency and creates it on a cache miss. The new
	/// item is non-inventory, in group 1 with unit "pcs", and is committed before being returned.
	/// </summary>
	private Warehouse.Business.Entities.Item GetOrCreateFallbackItem(string currency)
	{
		var code = "FX-" + currency;
		var item = Warehouse.Business.Entities.Item.Cache.GetByCode(code, OperationType.None);
		if(item != null)
			return item;

		item = new Warehouse.Business.Entities.Item {
			Code = code,
			Name = currency,
			GroupId = 1,
			MUnit = "pcs",
			IsNonInventory = true
		};
		item.CommitChanges();
		ErrorHandling.LogApplicationLogAndError("[OnlineWebRequest] Created fallback Item '" + code);
		return item;
	}

	/// <summary>
	/// Prefers the VAT group with code "D", matching the code printed on each currency line, and
	/// falls back to the default group.
	/// </summary>
	private VATGroup GetZeroVatGroup()
	{
		return VATGroup.Cache.GetByCode("D", OperationType.None)
			?? VATGroup.Cache.GetById(VATGroup.DefaultVATGroupId);
	}

	/// <summary>
	/// Used by both paths despite the name. The party reference is passed as the name and the
	/// beneficiary as the document number for a strict find-or-create.
	/// </summary>
	private static Warehouse.Business.Entities.Partner ResolveAndAttachSalePartner(ForexPaymentDetails party)
	{
		if(party == null || string.IsNullOrWhiteSpace(party.GetBeneficiary()))
			return null;

		var idType = PartnerMatchingHelper.DocTypeToIdType(party.GetDocumentType());
		
		return PartnerMatchingHelper.FindOrCreateStrictMatch(
			party.GetReference(),
			null,
			idType,
			party.GetBeneficiary()
		);
	}

	/// <summary>
	/// Checks and traveler checks both map to bank transfer, Other maps to coupon, and any unlisted
	/// value falls back to cash.
	/// </summary>
	private static BasePaymentType ConvertPaymentType(ForexPaymentType type)
	{
		switch(type)
		{
			case ForexPaymentType.Cash:
				return BasePaymentType.Cash;
			case ForexPaymentType.Card:
				return BasePaymentType.Card;
			case ForexPaymentType.Check:
			case ForexPaymentType.TravelerCheck:
				return BasePaymentType.BankTransfer;
			case ForexPaymentType.Other:
				return BasePaymentType.Coupon;
			default:
				return BasePaymentType.Cash;
		}
	}

	#endregion
}

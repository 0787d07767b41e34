/*
 * Simulates a cash receipt printer. It builds receipt data objects in memory and sends them, as
 * loaded forms, to an injected device session. Opening a fiscal or non-fiscal receipt creates the
 * shared _currentPrintData and clears the VAT breakdown. Item, text, signature and payment calls
 * then add to that receipt. The close call stamps the date, sorts the VAT breakdown into the
 * receipt, prints through the session and drops the receipt. Most calls that need an open receipt
 * raise CommandInvalid through the session's error state when none is open. The last fiscal
 * receipt is saved as JSON so that a duplicate can be printed from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Business.Documenting;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Receipts;

/// <summary>
/// TConnectorLegacy is the connector type handed to the base driver. TConnectorPacket types the
/// device session, and the session does all of the printing and status work.
/// </summary>
abstract class CashReceiptPrinterDriver3<TConnectorLegacy, TConnectorPacket> : Warehouse.Hardware.Drivers.CashReceiptPrinterBase<TConnectorLegacy>, IStatusProvider, ILicenseConsumer
		where TConnectorLegacy : DeviceConnector, new()
		where TConnectorPacket : DeviceConnector, new() {
	readonly IDeviceSession<TConnectorPacket> _packetVersion;

	readonly string _discountPrefix;
	readonly string _valuePrefix;

	string _receiptLabel;
	readonly string _customerOrderPrefixString;
	readonly string _wholesaleOrderPrefixString;

	#region Reservation Consumer
	License _license;
	#endregion

	protected Operation	CurrentOperation;

	CashReceiptBase _currentPrintData;

	readonly Dictionary<long, double> _currentBreakdown = new Dictionary<long, double>();

	HashSet<DeviceCommands> _supportedCommands;

	internal CashReceiptPrinterDriver3(IDeviceSession<TConnectorPacket> packetVersion) {
		// The session is required because every print, feed and error report goes through it, so a
		// null is rejected at once.
		_packetVersion = packetVersion ?? throw new ArgumentNullException(nameof(packetVersion));

		_discountPrefix = Translator.GetString("Discount");
		_valuePrefix = Translator.GetString("Value");

		_customerOrderPrefixString = Translator.GetString("CustomOE");
		_wholesaleOrderPrefixString = Translator.GetString("WholesaleOE");

		// Both line widths start at 40 characters. PrintSignature derives its wrap width from the
		// fiscal one.
		nonFiscalTextCharsPerLine = fiscalTextCharsPerLine = 40;
	}

	public override FiscalPrinterTaxGroup DefaultTaxGroup => default;

	public CashReceiptBase GetDocumentInProgress() => _currentPrintData;

	#region Overrides
	public override HashSet<DeviceCommands> SupportedCommands {
		get {
			// The set is built on the first read and the same instance is returned afterwards, so
			// a caller that changes it changes it for later readers too.
			return _supportedCommands ??= new HashSet<DeviceCommands> {
					DeviceCommands.FpOpenFiscal,
					DeviceCommands.FpAddItem,
					DeviceCommands.FpOpenFiscalUSNReturn,
					DeviceCommands.FpPayment,
					DeviceCommands.FpCloseFiscal,
					DeviceCommands.FpPrintTextFiscal,
					DeviceCommands.FpPrintSignature,
					DeviceCommands.FpOpenNonFiscal,
					DeviceCommands.FpPrintReceiptTitle,
					DeviceCommands.FpPrintText,
					DeviceCommands.FpPrintKeyValue,
					DeviceCommands.FpAddItemNonFiscal,
					DeviceCommands.FpAddModifiedItem,
					DeviceCommands.FpCloseNonFiscal,
					DeviceCommands.FpPrintDuplicate,
					DeviceCommands.FpPaperFeed,
					DeviceCommands.FpPaperCut,
					DeviceCommands.FpPrintFormObject,
					DeviceCommands.FpDailyXReport,
					DeviceCommands.FpDailyZReport
				};
		}
	}

	public IStatusCodes GetStatus() {
		// Status codes come straight from the device session, so the driver keeps no status of its
		// own.
		return _packetVersion;
	}

	internal IDeviceSession<TConnectorPacket> GetDeviceSession() {
		return _packetVersion;
	}

	public override void Initialize() {
		// The license lookup runs first, so Status is current by the time the consumer is
		// registered.
		Reinit();

		BusinessDomain.RegisterLicenseConsumer(this);
		// OpenFiscal copies this label onto each new receipt, so a fiscal receipt opened before
		// Initialize gets a null label.
		_receiptLabel = DeviceManagerBase.GetReceiptTitleString(ReceiptTitleType.CashReceipt, this);
	}

	public override void Connect(ConnectParametersCollection connectParameters) {
		// The device session is connected before initialization; the session's connector is the
		// device's, so the driver's own stays unused.
		_packetVersion.Connect(connectParameters);

		// Connect always ends in a full Initialize, which reloads the license and the receipt
		// title.
		Initialize();
	}

	public override void Disconnect() {
		_packetVersion.Disconnect();
	}

	/// <summary>Name of the receipt printer.</summary>
	public virtual string Name => "CashReceiptPrinterSimulator";

	/// <summary>Description of the receipt printer.</summary>
	public virtual string Description => Translator.GetString("Cash receipt printer simulator");

	// ILicenseConsumer members:
	/// <summary>License consumer type.</summary>
	public string LicenseType => Translator.GetString("Software license");

	public LicenseConsumerStatus Status => _license == null ? LicenseConsumerStatus.Invalid : LicenseConsumerStatus.Valid;
	#endregion

	public void Reinit() {
		// A null result means no active license was found. Status then reports Invalid and AddItem
		// applies the demo limits.
		_license = new LicenseManager ().FindActiveLicense (false);
	}

	public override void SetOperation(Operation operation) {
		CurrentOperation = operation;
	}

	public override void OpenNonFiscal(bool drawerOpen) {
		// A kitchen receipt had a form of its own, in no part; it takes the plain non-fiscal form.
		_currentPrintData = new CashReceiptForm();

		// The breakdown is shared between receipts and keyed by VAT group id, so it must be
		// emptied whenever a new receipt opens.
		_currentBreakdown.Clear();
	}

	public override void PrintTitleNonFiscal(string receiptName) {
		// There is no null check here, so this must follow OpenNonFiscal or an open fiscal call.
		_currentPrintData.ReceiptLabel	= receiptName;
	}

	public override void PrintTextNonFiscal(string text) {
		if(_currentPrintData == null) {
			_packetVersion.LastErrorState.SetError(DeviceErrors.CommandInvalid);
			throw new HardwareErrorException(_packetVersion.LastErrorState);
		}
		// Blank lines and the duplicate marker are silently dropped rather than stored as text.
		if(string.IsNullOrWhiteSpace(text) || text == DevicePrintDuplicateMarker.PrintDuplicateMarker)
			return;

		_currentPrintData.FreeText.Add(text);
	}

	public override void PrintKeyValueNonFiscal(string key, string value, string diamond) {
		if(_currentPrintData == null) {
			_packetVersion.LastErrorState.SetError(DeviceErrors.CommandInvalid);
			throw new HardwareErrorException(_packetVersion.LastErrorState);
		}
		if(key == null || value == null)
			return;
		// A key equal to the duplicate marker is stored as a marker/marker pair, and its value is
		// discarded. A null key or value adds nothing.
		_currentPrintData.FreeKeyValueText.Add(key == DevicePrintDuplicateMarker.PrintDuplicateMarker ? new(DevicePrintDuplicateMarker.PrintDuplicateMarker, DevicePrintDuplicateMarker.PrintDuplicateMarker) : new(key, value));
	}
	public override void AddItemNonFiscal(long itemId, string itemCode, string itemName, long tagId, double quantity, string measureUnit, double price, double tax, double discount, FiscalPrinterTaxGroup taxGroup, string promotionLabel, string[] modification) {
		// Items are refused once any payment has been recorded, so all items must come before
		// Payment.
		if(_currentPrintData == null || _currentPrintData.Payments.Count > 0) {
			_packetVersion.LastErrorState.SetError(DeviceErrors.CommandInvalid);
			throw new HardwareErrorException(_packetVersion.LastErrorState);
		}

		// Price and quantity are rounded first, so the detail line, totals and VAT all use the
		// same rounded figures.
		price = Currency.Round(price);
		quantity = Quantity.Round(quantity);

		ReceiptDetail receiptDetail = GetNewReceiptDetail();
		receiptDetail.ItemCode = itemCode;
		receiptDetail.ItemName = itemName;
		receiptDetail.MUnit = measureUnit;
		receiptDetail.Quantity = quantity;
		// These literal strings are placed in the detail as-is for the form to show.
		receiptDetail.Multiply = "BREAKDOWN MULTIPLY";
		receiptDetail.Price = price;
		receiptDetail.Equal = "BREAKDOWN EQUAL";
		receiptDetail.Total = price * quantity;
		receiptDetail.Discount = discount;
		receiptDetail.Modifiers.AddRange(modification);

		double itemTotalDiscount;
		// No discount value is computed when the price is zero or negative. The amount has the
		// discount's sign and is added to the total. For example, price 4.00, discount -10,
		// quantity 2 gives -0.80.
		if(!Number.IsZero(discount) && price > 0) {
			itemTotalDiscount = Currency.Round(Currency.Round(price) * discount / 100 * quantity);
			receiptDetail.DiscountValueLabel = discount > 0
				? $"{Percent.ToString(discount)} {_wholesaleOrderPrefixString} {Currency.ToString(itemTotalDiscount)}"
				: $"{Percent.ToString(-discount)} {_customerOrderPrefixString} {Currency.ToString(itemTotalDiscount)}";
		}
		else {
			itemTotalDiscount = 0;
		}

		_currentPrintData.Details.Add(receiptDetail);
		// OriginalTotal accumulates the undiscounted line amounts. Total accumulates the amounts
		// with the discount value added.
		_currentPrintData.OriginalTotal = Currency.Round(_currentPrintData.OriginalTotal + price * quantity);
		_currentPrintData.Total = Currency.Round(_currentPrintData.Total + price * quantity + itemTotalDiscount);
		// VAT is extracted from a VAT-inclusive amount. With 7.20 at tax 20, 7.20 * 20 / 120 =
		// 1.20. The sum is not rounded here.
		_currentPrintData.TotalVat += (price * quantity + itemTotalDiscount) * tax / (100 + tax);

		var vatCode = VATGroup.GetVATCode(taxGroup);
		// An unknown VAT code falls back to the default VAT group, so every line lands in some
		// group of the breakdown.
		var vatGroup = VATGroup.Cache.GetByCode(vatCode) ?? VATGroup.Cache.GetById(VATGroup.DefaultVATGroupId);
		var lineTotals = price * quantity + itemTotalDiscount;
		vatGroup.AccumulateBreakdown(lineTotals, true, _currentBreakdown);
	}

	public override void AddModifiedItemNonFiscal(long itemId, string itemCode, string itemName, long tagId, double oldQuantity, double newQuantity, string measureUnit, double price, double tax, double discount, FiscalPrinterTaxGroup taxGroup, string oldPromoLabel, string newPromoLabel, string[] oldModification, string[] modification) {
		oldQuantity = Quantity.Round(oldQuantity);
		newQuantity = Quantity.Round(newQuantity);

		ReceiptDetail receiptDetail = new ReceiptDetail {
			ItemCode = itemCode,
			ItemName = itemName
		};
		// Quantity fields are filled only when the quantity actually changed; otherwise the detail
		// carries just code, name and modifiers.
		if(!Number.IsEqualTo(newQuantity, oldQuantity)) {
			receiptDetail.OldQuantity = oldQuantity;
			receiptDetail.Quantity = newQuantity;
			receiptDetail.MUnit = measureUnit;
		}
		// The old and new labels are set when the quantity changed or either modifier list is
		// non-empty. Both arrays must be non-null here.
		if(!Number.IsEqualTo(newQuantity, oldQuantity) || oldModification.Length != 0 || modification.Length != 0) {
			receiptDetail.OldModLabel = _valuePrefix;
			receiptDetail.NewModLabel = _discountPrefix;
		}
		receiptDetail.OldModifiers.AddRange(oldModification);
		receiptDetail.Modifiers.AddRange(modification);

		_currentPrintData.ModifiedDetails.Add(receiptDetail);
	}

	public override void CloseNonFiscal() {
		if(_currentPrintData == null) {
			_packetVersion.LastErrorState.SetError(DeviceErrors.CommandInvalid);
			throw new HardwareErrorException(_packetVersion.LastErrorState);
		}

		// The close time, not the open time, becomes the document date.
		_currentPrintData.DocumentDate = BusinessDomain.Now;

		_currentPrintData.VatBreakdown.Clear();
		// Each accumulated entry is turned into a VAT group via the cache by its id and then
		// sorted by group code, replacing any earlier breakdown on the receipt.
		_currentPrintData.VatBreakdown.AddRange(_currentBreakdown
			.Select(kvp => new KeyValuePair<VATGroup, double>(VATGroup.Cache.GetById(kvp.Key), kvp.Value))
			.OrderBy(vg => vg.Key.Code));

		var form = ComponentHelper.LoadForm(_currentPrintData);
		_packetVersion.PrintDocument(form);
		// Clearing the receipt after printing makes any later text or item call fail with
		// CommandInvalid until a new receipt is opened.
		_currentPrintData = null;
	}



	protected virtual CashReceiptBase CreateCashReceipt() {
		// The receipt data type depends on the localization code: LV has its own; EE's, in no
		// part, and any other code take the default receipt.
		if(BusinessDomain.WorkflowManager.LocalizationCode == "LV") {
			return new ReceiptForm();
		}
		else if(BusinessDomain.WorkflowManager.LocalizationCode == "EE") {
			return new DefaultCashReceipt();
		}
		return new DefaultCashReceipt();
	}

	private ReceiptDetail GetNewReceiptDetail() {
		// LV receipts had their own detail line type, of another version; they take the plain one.
		if(BusinessDomain.WorkflowManager.LocalizationCode == "LV") {
			return new ReceiptDetail();
		}
		return new ReceiptDetail();
	}

	public override void OpenFiscal() {
		// A new receipt replaces any unfinished one without printing it.
		_currentPrintData = CreateCashReceipt();
		_currentPrintData.ReceiptLabel = _receiptLabel;

		_currentBreakdown.Clear();
	}

	public override void OpenFiscalUSNReturn(string invoiceId, string eici, DateTime date, string macNumber) {
		_currentPrintData = CreateCashReceipt();
		// A customer credit document gets the credit-note title. Every other case, including no
		// operation set, gets the return-receipt title.
		_currentPrintData.ReceiptLabel = CurrentOperation?.OperationType == OperationType.CustomerCreditDocument
			? Translator.GetString("Credit note title")
			: Translator.GetString("Return receipt title");
		_currentBreakdown.Clear();
	}

	public override void AddItem(string itemCode, string itemName, double quantity, string measureUnit, double price, double tax, double discount, FiscalPrinterTaxGroup taxGroup, long sharingItemTagId = 0) {
		// The same guard as the non-fiscal path applies: there must be an open receipt and no
		// payments yet.
		if(_currentPrintData == null || _currentPrintData.Payments.Count > 0) {
			_packetVersion.LastErrorState.SetError(DeviceErrors.CommandInvalid);
			throw new HardwareErrorException(_packetVersion.LastErrorState);
		}
		// Without a license, a sixth item, a price of 10 or more, or a quantity of 3 or more is
		// rejected before anything is added.
		if(_license is null) {
			if(_currentPrintData.Details.Count >= 5)
				throw new HardwareErrorException(new ErrorState("Demo version is limited to 5 items per receipt", HardwareErrorSeverity.Error));
			if(price >= 10)
				throw new HardwareErrorException(new ErrorState("Demo version is limited to max quantity 10", HardwareErrorSeverity.Error));
			if(quantity >= 3)
				throw new HardwareErrorException(new ErrorState("Demo version is limited to max price 3", HardwareErrorSeverity.Error));
		}

		price = Currency.Round(price);
		quantity = Quantity.Round(quantity);

		string vatCode = VATGroup.GetVATCode(taxGroup);
		VATGroup? vatGroup = VATGroup.Cache.GetByCode(vatCode) ?? VATGroup.Cache.GetById(VATGroup.DefaultVATGroupId);
		var receiptDetail = GetNewReceiptDetail();
		receiptDetail.ItemCode = itemCode;
		receiptDetail.ItemName = itemName;
		receiptDetail.MUnit = measureUnit;
		receiptDetail.Quantity = quantity;
		receiptDetail.Price = price;
		receiptDetail.Total = (price * quantity);
		receiptDetail.Discount = discount;
		receiptDetail.VATGroupCode = vatGroup.Code;

		double itemTotalDiscount;
		// Unlike the non-fiscal path, a discount is applied here whatever the sign of the price.
		if(Number.IsZero(discount)) {
			itemTotalDiscount = 0;
		}
		else {
			itemTotalDiscount = Currency.Round(price * discount / 100 * quantity);
			receiptDetail.DiscountValueLabel = discount > 0 ? $"{Percent.ToString(discount)} {_wholesaleOrderPrefixString} {Currency.ToString(itemTotalDiscount)}"
				: $"{Percent.ToString(-discount)} {_customerOrderPrefixString} {Currency.ToString(itemTotalDiscount)}";
		}

		_currentPrintData.Details.Add(receiptDetail);
		_currentPrintData.OriginalTotal = Currency.Round(_currentPrintData.OriginalTotal + price * quantity);
		_currentPrintData.Total = Currency.Round(_currentPrintData.Total + price * quantity + itemTotalDiscount);
		_currentPrintData.TotalVat += (price * quantity + itemTotalDiscount) * tax / (100 + tax);
		var lineTotals = price * quantity + itemTotalDiscount;
		// The same line amount used for Total feeds the VAT breakdown, so the breakdown sums match
		// Total.
		vatGroup.AccumulateBreakdown(lineTotals, true, _currentBreakdown);
	}

	public override void Payment(double amount, BasePaymentType paymentType, long paymentTypeId = 0) {
		if(_currentPrintData == null) {
			_packetVersion.LastErrorState.SetError(DeviceErrors.CommandInvalid);
			throw new HardwareErrorException(_packetVersion.LastErrorState);
		}

		// Payments are only recorded. Nothing here checks them against the receipt total or
		// computes change.
		amount = Currency.Round(amount);

		// Each payment carries a new payment type built from the given id and base type, with id 0
		// when none is passed.
		_currentPrintData.Payments.Add(new(new() { Id = paymentTypeId, BaseType = paymentType }, amount));
	}

	public override void CloseFiscal(out string slipNumber) {
		if(_currentPrintData == null) {
			_packetVersion.LastErrorState.SetError(DeviceErrors.CommandInvalid);
			throw new HardwareErrorException(_packetVersion.LastErrorState);
		}

		_currentPrintData.DocumentDate = BusinessDomain.Now;
		// Every simulated receipt gets document number 1, and the slip number returned below is
		// null.
		_currentPrintData.DocumentNumberValue = 1;

		_currentPrintData.VatBreakdown.Clear();
		_currentPrintData.VatBreakdown.AddRange(_currentBreakdown
			.Select(kvp => new KeyValuePair<VATGroup, double>(VATGroup.Cache.GetById(kvp.Key), kvp.Value))
			.OrderBy(vg => vg.Key.Code));

		// The form XML is loaded once here and passed on to LoadForm.
		XElement xRoot = ComponentHelper.GetFormXmlRoot(_currentPrintData, out CustomFormProvider customFormProvider);

		// The form is printed before the receipt is saved, so a failed save still leaves a printed
		// receipt.
		var form = ComponentHelper.LoadForm(_currentPrintData, xRoot, customFormProvider);
		_packetVersion.PrintDocument(form);
		
		try {
			// The whole receipt is serialized as JSON to the path from GetSettingsBackupPath,
			// overwriting the previous one. PrintDuplicate reads it back from there.
			System.IO.File.WriteAllText(WarehouseConfigBackupPathsProvider.GetSettingsBackupPath(), Newtonsoft.Json.JsonConvert.SerializeObject(_currentPrintData));
		}
		catch(Exception ex) {
			// A failed save is only logged. The receipt still counts as closed, but a later
			// duplicate shows the older saved receipt or nothing.
			ErrorHandling.LogException(ex);
		}

		_currentPrintData = null;
		slipNumber = null;
	}

	public override void PrintTextFiscal(string text, DriverBase.TextAlign textAlign) {
		if(_currentPrintData == null) {
			_packetVersion.LastErrorState.SetError(DeviceErrors.CommandInvalid);
			throw new HardwareErrorException(_packetVersion.LastErrorState);
		}
		if(string.IsNullOrWhiteSpace(text) || text == DevicePrintDuplicateMarker.PrintDuplicateMarker)
			return;
		_currentPrintData.FreeText.Add(text);
	}

	public override void PrintDuplicate() {
		// With no saved file the call does nothing and raises no error.
		if(System.IO.File.Exists(WarehouseConfigBackupPathsProvider.GetSettingsBackupPath())) {
			try {
				var json = System.IO.File.ReadAllText(WarehouseConfigBackupPathsProvider.GetSettingsBackupPath());
				// The saved JSON is always read back as a DefaultCashReceipt, whichever receipt
				// type was created at OpenFiscal. It also replaces any receipt in progress.
				_currentPrintData = Newtonsoft.Json.JsonConvert.DeserializeObject<DefaultCashReceipt>(json);
				var form = ComponentHelper.LoadForm(_currentPrintData);
				_packetVersion.PrintDocument(form);
				_currentPrintData = null;
			}
			catch(Exception ex) {
				ErrorHandling.LogException(ex);
				// Any read, parse, form or print failure is logged and then rethrown as a hardware
				// error, with the original exception kept as its inner exception.
				throw new HardwareErrorException(new ErrorState("Can not load receipt file", HardwareErrorSeverity.Error), ex);
			}
		}
	}

	public override void PaperFeed(int formsCount) {
		// A count of zero or less feeds nothing, and each count is one feed call on the session.
		for(int i = 0; i < formsCount; ++i) {
			_packetVersion.PaperFeed();
		}
	}
	public override void PaperCut() {
	}

	public void PrintSignature(OperationSignature operationSignatureToPrint) {
		// The width is rounded down to a multiple of 7: for 40, 40 / 7 = 5 and 5 * 7 = 35
		// characters per wrapped line.
		int charsPerLine = FiscalTextCharsPerLine / 7 * 7;

		if(!string.IsNullOrWhiteSpace(operationSignatureToPrint.InternalInfo)) {
			// Each non-blank info block gets a translated heading line and then its wrapped lines,
			// added to the footer in that order.
			_currentPrintData.FooterDetails.Add(Translator.GetString("Internal info"));
			foreach(var line in operationSignatureToPrint.InternalInfo.WrapLines(charsPerLine)) {
				_currentPrintData.FooterDetails.Add(line);
			}
		}
		if(!string.IsNullOrWhiteSpace(operationSignatureToPrint.ReceiptInfo)) {
			_currentPrintData.FooterDetails.Add(Translator.GetString("Additional info"));
			foreach(var line in operationSignatureToPrint.ReceiptInfo.WrapLines(charsPerLine)) {
				_currentPrintData.FooterDetails.Add(line);
			}
		}

		// Numeric ids are formatted with the invariant culture, so they read the same under any UI
		// culture.
		_currentPrintData.ReceiptId = operationSignatureToPrint.ReceiptId.ToString(System.Globalization.CultureInfo.InvariantCulture);
		_currentPrintData.DailyReceiptId = operationSignatureToPrint.DailyReceiptId.ToString(System.Globalization.CultureInfo.InvariantCulture);
		_currentPrintData.ZReportId = operationSignatureToPrint.ZReportId.ToString(System.Globalization.CultureInfo.InvariantCulture);
		_currentPrintData.DeviceId = operationSignatureToPrint.DeviceId;
		_currentPrintData.CompanyNumber = operationSignatureToPrint.CompanyNumber;
		_currentPrintData.CompanyName = operationSignatureToPrint.CompanyName;
		_currentPrintData.CompanyAddress = operationSignatureToPrint.CompanyAddress;
		_currentPrintData.FiscalDateTimeValue = operationSignatureToPrint.FiscalDateTime;
		_currentPrintData.FiscalNumber = operationSignatureToPrint.FiscalNumber;
		_currentPrintData.LotteryNumber = operationSignatureToPrint.LotteryNumber;
		// The prize flag is turned into translated text instead of being stored as a boolean.
		_currentPrintData.WonPrize = operationSignatureToPrint.WonPrize ? Translator.GetString("Prize won") : Translator.GetString("Prize not won");
		_currentPrintData.FiscalTotalValue = operationSignatureToPrint.FiscalTotal;
		_currentPrintData.FiscalChangeValue = operationSignatureToPrint.FiscalChange;
		_currentPrintData.CustomerName = operationSignatureToPrint.CustomerName;
		_currentPrintData.CustomerIdType = operationSignatureToPrint.CustomerIdType;
		_currentPrintData.CustomerId = operationSignatureToPrint.CustomerId;
		_currentPrintData.CustomerTelephone = operationSignatureToPrint.CustomerTelephone;
		_currentPrintData.CustomerTaxNumber = operationSignatureToPrint.CustomerTaxNumber;
		_currentPrintData.ReceiptVerificationCode = operationSignatureToPrint.ReceiptVerificationCode;
		_currentPrintData.ReceiptVerificationQRCode = operationSignatureToPrint.ReceiptVerificationQRCode;
	}

	public override void DailyXReport(bool addPayments, out string fiscalId, out Dictionary<FiscalPrinterTaxGroup, double> taxGroupSales) {
		// The X report uses the same printer as the Z report, passing false where the Z report
		// passes true. Both return an empty fiscal id and an empty sales dictionary.
		ZReportPrinter.PrintZReport(this, Translator.GetString("X-report title"), false);
		fiscalId = string.Empty;
		taxGroupSales = new Dictionary<FiscalPrinterTaxGroup, double>();
	}

	public override void DailyZReport(bool addPayments, out string fiscalId, out Dictionary<FiscalPrinterTaxGroup, double> taxGroupSales) {
		ZReportPrinter.PrintZReport(this, Translator.GetString("Z-report title"), true);
		fiscalId = string.Empty;
		taxGroupSales = new Dictionary<FiscalPrinterTaxGroup, double>();
	}

	public override bool TryPrintFormObject(DocumentBase document) {
		var form = ComponentHelper.LoadForm(document);
		_packetVersion.PrintDocument(form);
		// The form is printed at once and true is returned whenever no exception escapes.
		return true;
	}

	public override void SetOrderCode(long orderCode) {
		// This needs an open receipt; the code is stored as invariant-culture text.
		_currentPrintData.OrderCode = orderCode.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	#region IDisposable Members
	public override void Dispose() {
		// The driver is unregistered as a license consumer before the base class releases its
		// resources.
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}
	#endregion
}

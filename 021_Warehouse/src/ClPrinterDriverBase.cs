/*
 * Drives a fiscal receipt printer over a framed byte protocol. Each public operation builds a
 * tab-separated text argument and passes it, with a one-byte command code, to SendMessage. Replies
 * come back through UnpackMessage, which splits them into argument bytes and status bytes, and
 * ParseStatus turns the status into lastErrorState entries. AddItem and Payment keep a running
 * Balance for the open receipt, and OpenFiscal resets it together with the per-receipt line
 * counter. Without an active license, CheckItemLimits caps receipt lines, unit price and quantity.
 * Initialize loads the license and registers the driver as a license consumer, and Dispose
 * unregisters it.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Hardware.Drivers;

/// <summary>
/// T is the connector type; it must derive from DeviceConnector and have a parameterless
/// constructor. itemCountInReceipt counts the lines CheckItemLimits has accepted since the last
/// OpenFiscal. A null currentLicense is what marks the driver as unlicensed.
/// </summary>
internal abstract class ClPrinterDriverBase<T>: ICLPrinter<T>, ILicenseConsumer
	where T: DeviceConnector, new()
{
	#region Protected fields

	private HashSet<DeviceCommands> cachedSupportedCommands;
	protected License currentLicense;
	protected int itemCountInReceipt;
	#endregion
	/// <summary>
	/// Returns the commands supported by this driver
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get {
			// The set is built once, on first read, from the base set minus the commands listed
			// here. Later calls return the same cached instance, so any change a caller makes to
			// the returned set is seen by every later caller.
			if (cachedSupportedCommands == null) {
				cachedSupportedCommands = new HashSet<DeviceCommands> (base.SupportedCommands);
				cachedSupportedCommands.Remove (DeviceCommands.DailyXReport);
				cachedSupportedCommands.Remove (DeviceCommands.EODReport);
				cachedSupportedCommands.Remove (DeviceCommands.PeriodReport1);
				cachedSupportedCommands.Remove (DeviceCommands.PeriodReport2);
				cachedSupportedCommands.Remove (DeviceCommands.DailyFiscPriceDeclarationReport);
				cachedSupportedCommands.Remove (DeviceCommands.ElectronicJournalReport);
				cachedSupportedCommands.Remove (DeviceCommands.ReceiptCopy);
				cachedSupportedCommands.Remove (DeviceCommands.PrintCopy);
				cachedSupportedCommands.Remove (DeviceCommands.LastReceiptDuplicate);
				cachedSupportedCommands.Remove (DeviceCommands.PrintFooter);
				cachedSupportedCommands.Remove (DeviceCommands.PrintBarCode);
				cachedSupportedCommands.Remove (DeviceCommands.PrintLogo);
				cachedSupportedCommands.Remove (DeviceCommands.PrintSignature);
				cachedSupportedCommands.Remove (DeviceCommands.SetHeaderText);
				cachedSupportedCommands.Remove (DeviceCommands.SetFooterText);
				cachedSupportedCommands.Remove (DeviceCommands.SetReceiptHeaderNumber);
				cachedSupportedCommands.Remove (DeviceCommands.SetOperator);
				cachedSupportedCommands.Remove (DeviceCommands.TaxRatesChanged);
				cachedSupportedCommands.Remove (DeviceCommands.OpenCashDrawer);
				cachedSupportedCommands.Remove (DeviceCommands.FiscalReceiptTotal);
				cachedSupportedCommands.Remove (DeviceCommands.SubtotalDiscount);
				cachedSupportedCommands.Remove (DeviceCommands.PrintSubtotal);
				cachedSupportedCommands.Remove (DeviceCommands.ReceiptCancel);
				cachedSupportedCommands.Remove (DeviceCommands.KitchenPrintReport);
				cachedSupportedCommands.Remove (DeviceCommands.KitchenPrintOrder);
				cachedSupportedCommands.Remove (DeviceCommands.AbortKitchenOrder);
			}
			return cachedSupportedCommands;
		}
	}
	/// <summary>
	/// Set the fiscal printer clock
	/// </summary>
	public override void SetDateTime(DateTime dateTime)
	{
		// The clock is sent as text in the "dd-MM-yy HH:mm:ss" pattern with a two-digit year, the
		// same pattern GetDateTime parses back.
		SendMessage(0x3D, DeviceCommands.SetDateTime, defaultEnc.GetBytes(dateTime.ToString("dd-MM-yy HH:mm:ss")));
	}
	/// <summary>
	/// Print the following fiscal printer nonfiscal text
	/// </summary>
	public override void PrintTextNonFiscal(string text)
	{
		// The text is left-aligned to the non-fiscal line width first. If that yields nothing, it
		// is replaced by a fixed decoded string so the wrap loop still has text to send.
		text = DriverBase.GetAlignedString(text, nonFiscalTextCharsPerLine, DriverBase.TextAlign.Left);
		if (string.IsNullOrEmpty(text)) {
			text = StringDecoder.GetString(442648947);
		}
		// Each wrapped line goes out as its own 0x2A command with a fixed decoded suffix appended,
		// so a text that wraps to three lines makes three SendMessage calls.
		foreach (string line in Str.WrapLines(text, nonFiscalTextCharsPerLine, 100, true, null)) {
			SendMessage(0x2A, DeviceCommands.PrintNonFiscalText, GetTextBytes(line + StringDecoder.GetString(442647129), null));
		}
	}
	/// <summary>
	/// Open a fiscal receipt
	/// </summary>
	public override void OpenFiscal()
	{
		// Balance and the line counter are reset before the open command is sent, so a new receipt
		// starts from zero whatever the previous receipt left.
		Balance = 0;
		itemCountInReceipt = 0;
		// The argument is "000", then operatorPassword, then a fixed decoded suffix.
		SendMessage(0x30, DeviceCommands.OpenFiscal, defaultEnc.GetBytes("000" + operatorPassword + StringDecoder.GetString(442655293)));
	}
	/// <summary>
	/// Add a sale to an open fiscal receipt
	/// </summary>
	public override void AddItem(string barcode, string name, double quantity, string quantityType, double price, double sum, double discount, FiscalPrinterTaxGroup taxGroup, long fiscalProgramarProductId = 0)
	{
		// Limits are checked against the caller's unit price and quantity, before any discount is
		// folded in below. If a check throws, the line counter is left unchanged.
		CheckItemLimits (quantity, price);
		// When Number.GetNumberOfSignificantDigits reports more than 2 for the discount, the
		// discount is folded into a single-unit line. The price becomes the line total plus the
		// rounded percentage of it, quantity becomes 1 and discount becomes 0. Example: price 4,
		// quantity 2 and discount 12.5 give 8 + 1 = 9.00 at quantity 1.
		if (Number.GetNumberOfSignificantDigits (discount) > 2) {
			price *= quantity;
			price += Currency.Round (price * discount / 100, PriceType.Sale);
			discount = 0;
			quantity = 1;
		}

		//Name
		name = Str.FilterControlCharacters(name);
		// Control characters are removed and the name is trimmed to itemNameCharsPerLine before
		// the tab-separated fields are appended.
		name = Str.Trim(name, itemNameCharsPerLine, false);
		var stringBuilder = new StringBuilder (name);
		//Tax indicator
		stringBuilder.Append ('\t');
		stringBuilder.Append (TaxGroupToString(taxGroup));
		//Price
		NumberFormatInfo numberFormat = new NumberFormatInfo() { NumberDecimalSeparator = priceDecimalSeparator, NumberGroupSeparator = string.Empty };
		// Price is rounded to cents and capped at maxItemPrice. It has no lower bound, so a
		// negative price is sent as is.
		price = Math.Round(price, 2, MidpointRounding.AwayFromZero);
		price = Math.Min(price, maxItemPrice);
		stringBuilder.Append ('\t');
		stringBuilder.Append (price.ToString ("F2", numberFormat));
		//Quantity
		quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
		// Quantity, already rounded to three decimals, is held between 0 and maxItemQuantity. It
		// is printed with quantityDecimalSeparator, and the shared format object is switched back
		// to priceDecimalSeparator before the discount is written.
		quantity = Math.Min(quantity, maxItemQuantity);
		quantity = Math.Max (quantity, 0);
		numberFormat.NumberDecimalSeparator = quantityDecimalSeparator;
		stringBuilder.Append ('\t');
		stringBuilder.Append (quantity.ToString ("F3", numberFormat));
		//Discount/markup
		discount = Math.Round (discount, 2, MidpointRounding.AwayFromZero);
		// Discount is limited to ±99.99. A non-zero value is written as a two-character sign
		// prefix ("  " for positive, " -" for negative) plus its absolute value, so -7.5 becomes "
		// -7.50". A zero discount writes six spaces instead.
		discount = Math.Min (discount, 99.99);
		discount = Math.Max (discount, -99.99);
		if (!Number.IsZero (discount)) {
			numberFormat.NumberDecimalSeparator = priceDecimalSeparator;
			stringBuilder.Append ((discount > 0) ? "  " : " -");
			stringBuilder.Append (Math.Abs (discount).ToString ("F2", numberFormat));
		} else {
			stringBuilder.Append ("      ");
		}
		stringBuilder.Append("       ");
		// Balance is updated with the same rounded and clamped quantity, price and discount that
		// are printed, not with the caller's raw values.
		ClPrinterDriverBase<T>.IncrementBalance(quantity, price, discount, ref this.balance);
		SendMessage(0x31, DeviceCommands.AddItem, GetTextBytes(stringBuilder.ToString(), null));
	}

	protected virtual void CheckItemLimits (double quantity, double price) {
		// Only unlicensed drivers are limited. A sixth line in one receipt, a unit price of 10.00
		// or more, or a quantity of 3 or more throws a fatal hardware error, checked in that
		// order. Example: an unlicensed fifth line at price 9.99 and quantity 2.999 passes, and
		// any further line throws.
		if (currentLicense == null) { //Not registered
			if (itemCountInReceipt >= 5) {
				throw new HardwareErrorException (
					new ErrorState (
						"The limit of the number of receipt lines for a fiscal receipt has been reached",
						HardwareErrorSeverity.Fatal
					)
				);
			} else if (price >= 10.00) {
				throw new HardwareErrorException (
					new ErrorState (
						"Item price is more than the allowed limit",
						HardwareErrorSeverity.Fatal
					)
				);
			} else if (quantity >= 3) {
				throw new HardwareErrorException (
					new ErrorState (
						"Item count is more than the allowed limit",
						HardwareErrorSeverity.Fatal
					)
				);
			}
		}
		// The line is counted for licensed and unlicensed drivers alike, and only after every
		// check has passed.
		itemCountInReceipt++;
	}

	protected override string TaxGroupToString(FiscalPrinterTaxGroup taxGroup)
	{
		// Tax groups map to single Cyrillic letters sent in the item line. Any group not listed
		// falls back to the same letter as A.
		switch (taxGroup)
		{
			case FiscalPrinterTaxGroup.B:
				return "В";
			case FiscalPrinterTaxGroup.A:
				return "А";
			case FiscalPrinterTaxGroup.C:
				return "Г";
			case FiscalPrinterTaxGroup.D:
				return "Д";
			default:
				return "А";
		}
	}
	/// <summary>
	/// Handle the special fiscal data for a payment type
	/// </summary>
	public override void Payment(double amount, BasePaymentType paymentType, long fiscalProgramarPaymentMethodId = 0)
	{
		// The payment argument is the payment letter, a tab, the amount with two decimals and
		// priceDecimalSeparator, and a trailing tab.
		StringBuilder sb = new StringBuilder();
		sb.Append(PaymentTypeToString(paymentType));
		NumberFormatInfo nfi = new NumberFormatInfo() { NumberDecimalSeparator = priceDecimalSeparator, NumberGroupSeparator = string.Empty };
		sb.Append('\t');
		sb.Append(amount.ToString ("F2", nfi));
		sb.Append('\t');
		SendMessage(0x35, DeviceCommands.Payment, defaultEnc.GetBytes(sb.ToString()));
		// Balance drops by the unrounded amount, and only after the send returns, so a send that
		// throws leaves Balance unchanged.
		Balance -= amount;
	}

	protected override string PaymentTypeToString(BasePaymentType paymentType)
	{
		// Several payment types share a letter: CanceledReceipt with GiftCheck, Card with Check,
		// and Credit with every unlisted type.
		switch (paymentType)
		{
			case BasePaymentType.CanceledReceipt:
			case BasePaymentType.GiftCheck:
				return "Г";
			case BasePaymentType.Credit:
				return "А";
			case BasePaymentType.Card:
				return "В";
			case BasePaymentType.Barter:
				return "Д";
			case BasePaymentType.Check:
				return "В";
			default:
				return "А";
		}
	}
	/// <summary>
	/// Cancels the currently open fiscal receipt, if one is open
	/// </summary>
	/// <param name="handled">Sets this to true to notify the device manager that the event was canceled</param>
	public override void CancelFiscalOperation(out bool handled)
	{
		SendMessage(0x3C, DeviceCommands.AbortFiscalReceipt);
		// handled is set to true once the abort command has been sent, whether or not a receipt
		// was open.
		handled = true;
	}
	/// <summary>
	/// Print the following fiscal printer text
	/// </summary>
	public override void PrintTextFiscal(string text, DriverBase.TextAlign textAlign)
	{
		// Works like PrintTextNonFiscal but uses the caller's alignment, fiscalTextCharsPerLine
		// and command 0x36.
		text = DriverBase.GetAlignedString(text, fiscalTextCharsPerLine, textAlign);
		if (string.IsNullOrEmpty(text)) {
			text = StringDecoder.GetString(442648947);
		}
		foreach (string line in Str.WrapLines(text, fiscalTextCharsPerLine, 100, true, null)) {
			SendMessage(0x36, DeviceCommands.PrintFiscalText, GetTextBytes(line + StringDecoder.GetString(442647129), null));
		}
	}
	/// <summary>
	/// Get the printer status
	/// </summary>
	public override void GetStatus()
	{
		SendMessage(0x4A, DeviceCommands.Status, new byte[] { });
	}
	/// <summary>
	/// Feed paper in fiscal printer
	/// </summary>
	public override void PaperFeed(int lines)
	{
		// The line count is clamped to 1..99 and sent as invariant digits plus a tab, so 0 sends
		// "1\t" and 150 sends "99\t".
		lines = Math.Min(lines, 99);
		lines = Math.Max(lines, 1);
		SendMessage(0x2C, DeviceCommands.FeedPaper, defaultEnc.GetBytes(lines.ToString(CultureInfo.InvariantCulture) + "\t"));
	}

	/// <summary>
	/// Cut the paper in the fiscal receipt printer.
	/// </summary>
	public override void PaperCut()
	{
		SendMessage(0x2E, DeviceCommands.CutPaper);
	}
	/// <summary>
	/// Gets the status of our open fiscal receipt.
	/// </summary>
	public override void GetFiscalReceiptStatus(bool includePayments, out bool opened, out int itemsCount, out double totalAmount, out double totalPayments)
	{
		// The "00" argument is added only when includePayments is set. The reply fields are then
		// read from receivedArguments, which UnpackMessage fills from the printer's answer.
		SendMessage(0x4C, DeviceCommands.FiscalReceiptTotal, includePayments ? defaultEnc.GetBytes("00") : new byte[]{ });
		string[] receiveData = defaultEnc.GetString(receivedArguments).Split('\t');
		// At least three tab-separated fields (open flag, item count, total) are required;
		// otherwise a fatal communication error is thrown.
		if (receiveData.Length < 3) {
			throw new HardwareErrorException(new ErrorState("A communication error", HardwareErrorSeverity.Fatal));
		}
		// The receipt counts as open only when the first field is exactly the Cyrillic letter А.
		opened = receiveData[0] == "А";
		itemsCount = int.Parse(receiveData[1]);
		NumberFormatInfo nfi = new NumberFormatInfo();
		nfi.NumberDecimalSeparator = ".";
		nfi.NumberGroupSeparator = string.Empty;
		// Amounts arrive as whole numbers of hundredths, with '.' as the separator, so "1250"
		// becomes 12.50. The item count is parsed with the current culture and throws on
		// non-numeric text.
		totalAmount = double.Parse(receiveData[2], nfi) / 100;
		// The payment total is read only when it was requested and a fourth field exists;
		// otherwise it is 0.
		if (includePayments && receiveData.Length > 3)
			totalPayments = double.Parse(receiveData[3], nfi) / 100;
		else
			totalPayments = 0;
	}
	/// <summary>
	/// Get date and time from fiscal printer
	/// </summary>
	public override void GetDateTime(out DateTime dateTime)
	{
		SendMessage(0x3E, DeviceCommands.GetDateTime);
		// Empty fields are dropped before indexing, and the date is taken from the second
		// remaining field.
		string[] receivedData = defaultEnc.GetString(receivedArguments).Split(new char[] {'\t'}, StringSplitOptions.RemoveEmptyEntries);
		if (receivedData.Length < 2) {
			throw new HardwareErrorException(new ErrorState("Invalid parameter", HardwareErrorSeverity.Fatal) { DeviceCommand = DeviceCommands.GetDateTime });
		}
		// The second field must hold at least 17 characters or Substring throws. The TryParseExact
		// result is not checked, so text that does not match the pattern leaves dateTime as
		// DateTime.MinValue.
		DateTime.TryParseExact(receivedData[1].Substring(0, 17), "dd-MM-yy HH:mm:ss", null, DateTimeStyles.None, out dateTime);
	}
	/// <summary>
	/// Prints a detailed periodic report for a range of fiscal numbers.
	/// </summary>
	/// <param name="fromNumber">The number of the first report</param>
	/// <param name="toNumber">The number of the last report</param>
	public override void DetailFMReportByNumbers(int fromNumber, int toNumber)
	{
		PrintFMReportByNumbers("D", DeviceCommands.FiscalMemoryReportByBlocks, fromNumber, toNumber);
	}

	public override void ShortFMReportByNumbers(int fromNumber, int toNumber)
	{
		PrintFMReportByNumbers("S", DeviceCommands.FiscalMemoryShortReportByBlocks, fromNumber, toNumber);
	}

	private void PrintFMReportByNumbers(string type, DeviceCommands command, int fromNumber, int toNumber)
	{
		// Both numbers are raised to at least 1 and put in ascending order, so (5, 2) asks for 2
		// to 5 and (0, -3) asks for 1 to 1. The argument is the report type letter, the lower
		// number and the higher number, separated by tabs.
		fromNumber = Math.Max(fromNumber, 1);
		toNumber = Math.Max(toNumber, 1);
		int from = Math.Min(toNumber, fromNumber);
		int to = Math.Max(toNumber, fromNumber);
		NumberFormatInfo nfi = new NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = string.Empty };
		SendMessage(0x5F, command,
			defaultEnc.GetBytes(string.Format("{0}\t{1}\t{2}",
				type,
				from.ToString(nfi),
				to.ToString(nfi)
			))
		);
	}
	/// <summary>
	/// Prints a periodic report in detail for a range of dates.
	/// </summary>
	/// <param name="from">From date.</param>
	/// <param name="to">To date.</param>
	public override void DetailFMReportByDates(DateTime from, DateTime to)
	{
		// Dates are sent as dd-MM-yy in the order given. Unlike the by-number reports, they are
		// neither swapped nor checked.
		SendMessage(0x5E, DeviceCommands.FiscalMemoryDetailReportByDates,
			defaultEnc.GetBytes(string.Format("D\t{0:dd-MM-yy}\t{1:dd-MM-yy}", from, to)));
	}
	/// <summary>
	/// Prints a periodic report in abbreviated form for a range of dates.
	/// </summary>
	/// <param name="from">From date.</param>
	/// <param name="to">To date.</param>
	public override void ShortFMReportByDates(DateTime from, DateTime to)
	{
		// Uses the same argument layout as the detailed report, with type letter S in place of D.
		SendMessage(0x5E, DeviceCommands.FiscalMemoryShortReportByDates,
			defaultEnc.GetBytes(string.Format("S\t{0:dd-MM-yy}\t{1:dd-MM-yy}", from, to)));
	}
	/// <summary>
	/// Affects the amount of cash in the drawer
	/// </summary>
	public override void RegisterCash(double amount)
	{
		// The amount is clamped to ±9999999.99. Positive amounts use the letter А and zero or
		// negative ones use В, followed by the absolute value with a comma separator. Example:
		// -150.5 sends "В\t150,50\t".
		amount = Math.Min(9999999.99, amount);
		amount = Math.Max(-9999999.99, amount);
		StringBuilder sb = new StringBuilder();
		sb.Append((amount > 0) ? "А" : "В");
		sb.Append('\t');
		NumberFormatInfo nfi = new NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = string.Empty };
		sb.Append(Math.Abs(amount).ToString("F2", nfi));
		sb.Append('\t');
		SendMessage(0x46, DeviceCommands.CashInOut, defaultEnc.GetBytes(sb.ToString()));
	}
	/// <summary>
	/// Packs a message to be sent towards the printer
	/// </summary>
	protected override byte[] PackMessage(byte command, byte[] arguments)
	{
		//0                   start of frame
		//1 2 3 4             length of frame
		//5                   frame sequence number
		//6 7                 0
		//8 9                 command
		//then                arguments
		//0x05                end of data
		//4 bytes             control sum
		//0x03                end of frame
		var result = new List<byte>();
		// A null arguments array is treated as empty.
		int argsLen = (arguments != null) ? arguments.Length : 0;
		result.Add(0x01);
		// The length field is the argument count plus 42, written as four hex nibbles each offset
		// by 0x30, so nibble values above 9 become ':' to '?'. Example: 5 argument bytes give 47 =
		// 0x002F, sent as 0x30 0x30 0x32 0x3F.
		int frameSize = argsLen + 10 + 32;
		result.Add((byte)(((frameSize >> 12) & 0x0F) + 0x30));
		result.Add((byte)(((frameSize >> 8) & 0x0F) + 0x30));
		result.Add((byte)(((frameSize >> 4) & 0x0F) + 0x30));
		result.Add((byte)((frameSize & 0x0F) + 0x30));
		// The sequence number is cast to one byte, so only its low eight bits are sent.
		result.Add((byte)frameSeqNumber);
		result.Add(0x30);
		result.Add(0x30);
		// After two fixed 0x30 bytes, the command byte is split into two nibbles, each offset by
		// 0x30. UnpackMessage reads these four bytes back as one 16-bit value.
		result.Add((byte)(((command >> 4) & 0x0F) + 0x30));
		result.Add((byte)((command & 0x0F) + 0x30));
		if (arguments != null) {
			result.AddRange(arguments);
		}
		result.Add(0x05);
		// The checksum sums every byte after the 0x01 start marker, up to and including the 0x05
		// end-of-data marker. Only its low 16 bits are sent, as four 0x30-offset nibbles, followed
		// by 0x03.
		int controlSum = 0;
		for (int i = 1; i < result.Count; ++i) {
			controlSum += result[i];
		}
		result.Add((byte)(((controlSum >> 12) & 0x0F) + 0x30));
		result.Add((byte)(((controlSum >> 8) & 0x0F) + 0x30));
		result.Add((byte)(((controlSum >> 4) & 0x0F) + 0x30));
		result.Add((byte)((controlSum & 0x0F) + 0x30));
		result.Add(0x03);
		return result.ToArray();
	}
	/// <summary>
	/// Unpacks a message received from the printer
	/// Handles errors
	/// </summary>
	protected override void UnpackMessage(byte[] message)
	{
		if (message == null) {
			throw new ArgumentNullException("message");
		}
		// A reply must have at least 10 bytes and start with 0x01; otherwise InvalidDataException
		// is thrown before any state is touched.
		if (message.Length < 10) {
			throw new InvalidDataException();
		}
		if (message[0] != 1) {
			throw new InvalidDataException();
		}
		// Bytes 6 to 9 are four 0x30-offset nibbles that form the command, mirroring PackMessage.
		// Example: 0x30 0x30 0x34 0x3C decodes to 0x4C.
		int command = message[6] -0x30 << 12;
		command += (message[7] -0x30 << 8);
		command += (message[8] -0x30 << 4);
		command += (message[9] -0x30);
		receivedCommand = command;
		var arguments = new List<byte>();
		var argStatus = new List<byte>();
		int i;
		bool statusFound = false;
		// From byte 10 up to the first 0x05, or the end of the message, bytes before the first
		// 0x04 are argument data and bytes after it are status. That first 0x04 goes into neither
		// list, while any later 0x04 counts as status.
		for (i = 10; i < message.Length; i++) {
			if (message[i] == 0x05) {
				break;
			}
			if (message[i] == 0x04 && !statusFound) {
				statusFound = true;
			} else if (statusFound) {
				argStatus.Add(message[i]);
			} else {
				arguments.Add(message[i]);
			}
		}
		// receivedArguments is replaced on every reply, so a reader such as GetFiscalReceiptStatus
		// has to use it right after its own SendMessage call.
		receivedArguments = arguments.ToArray();
		ParseStatus(argStatus.ToArray());
		((DeviceConnector)Connector).LogTextData(string.Format("Got Command {0} ({1}) with arguments [{2}], mid [{3}], error state [{4}].",
			command,
			receivedCommand,
			BitConverter.ToString(receivedArguments),
			defaultEnc.GetString(receivedArguments),
			lastErrorState));
	}
	/// <summary>
	/// Parses the status bytes to handle errors
	/// </summary>
	protected override void ParseStatus(byte[] status)
	{
		// The previous state is cleared first, so lastErrorState reflects only the latest reply.
		lastErrorState.Clear();

		// Anything other than exactly eight status bytes, including a reply with no 0x04
		// separator, records only a communication warning and skips all flag checks.
		if (status == null || status.Length != 8) {
			lastErrorState.SetWarning("A communication error");
			return;
		}
		// Each set bit adds its own message with its own severity (error or information), so one
		// reply can record several entries. Status bytes 3 and 7 are not examined.
		byte statusByte = status [0];
		if ((statusByte & 0x01) != 0) {
			lastErrorState.SetError ("Fiscal printer is in fiscal report mode");
		} if ((statusByte & 0x02) != 0) {
			lastErrorState.SetError ("Error in registers");
		} if ((statusByte & 0x10) != 0) {
			lastErrorState.SetError ("Overflow of a daily turnover register");
		} if ((statusByte & 0x20) != 0) {
			lastErrorState.SetError ("A communication error");
		} if ((statusByte & 0x40) == 0) {
			lastErrorState.SetError ("Reserved");
		}
		statusByte = status [1];
		if ((statusByte & 0x01) != 0) {
			lastErrorState.SetError ("Printer failure");
		} if ((statusByte & 0x02) != 0) {
			lastErrorState.SetError ("Cover is open");
		}
		statusByte = status [2];
		if ((statusByte & 0x01) != 0) {
			lastErrorState.SetInformation ("Not enough paper");
		} if ((statusByte & 0x02) == 0) {
			lastErrorState.SetInformation ("Fiscal memory records are used up");
		} if ((statusByte & 0x04) != 0) {
			lastErrorState.SetInformation ("A command is forbidden in the printer mode");
		} if ((statusByte & 0x08) != 0) {
			lastErrorState.SetInformation ("Printing is stopped");
		} if ((statusByte & 0x10) != 0) {
			lastErrorState.SetInformation ("Inspection mode");
		} if ((statusByte & 0x20) != 0) {
			lastErrorState.SetInformation ("A reporting mode is needed");
		}
		statusByte = status [4];
		if ((statusByte & 0x01) != 0) {
			lastErrorState.SetError ("Fiscal memory day end");
		} if ((statusByte & 0x02) != 0) {
			lastErrorState.SetInformation ("A limit on the number of fiscal check records");
		} if ((statusByte & 0x04) != 0) {
			lastErrorState.SetInformation ("End of a day report");
		} if ((statusByte & 0x08) != 0) {
			lastErrorState.SetInformation ("End of fiscal memory records");
		} if ((statusByte & 0x10) != 0) {
			lastErrorState.SetError ("Opened a fiscal check");
		} if ((statusByte & 0x20) != 0) {
			lastErrorState.SetError("Some of the opened a fiscal check");
		}
		statusByte = status [5];
		if ((statusByte & 0x02) != 0) {
			lastErrorState.SetInformation ("A no cash sale");
		} if ((statusByte & 0x08) != 0) {
			lastErrorState.SetInformation ("Fiscal memory is damaged");
		}
		statusByte = status [6];
		// Bit 0x80 of byte 6 always produces one of two information entries, so a reply with eight
		// status bytes never leaves lastErrorState empty.
		if ((statusByte & 0x80) != 0) {
			lastErrorState.SetInformation ("Cutoff was mode");
		} else {
			lastErrorState.SetInformation ("Cutoff is no mode");
		}
	}
	#region ILicenseConsumer members

	public string Name { get { return "FP_100"; } }

	public string Description { get { return Translator.GetString("Fiscal Printer"); } }


	public string LicenseType { get { return Translator.GetString ("License type", StringDecoder.GetString (442649209)); } }

	public LicenseConsumerStatus Status {
		get {
			// Status is Valid exactly when Reinit found an active license. This is the same null
			// check that lifts the item limits in CheckItemLimits.
			return currentLicense == null ? LicenseConsumerStatus.Invalid : LicenseConsumerStatus.Valid;
		}
	}

	#endregion

	public virtual void Reinit ()
	{
		// Reloads the active license, so calling this after a license change also switches the
		// unlicensed item limits on or off.
		currentLicense = new LicenseManager ().FindActiveLicense (false);
	}

	public override void Initialize()
	{
		// The license is loaded before the driver registers as a license consumer, so Status
		// already reflects it at registration.
		base.Initialize();
		Reinit ();
		BusinessDomain.RegisterLicenseConsumer(this);
	}
	public override void Dispose()
	{
		// Unregisters as a license consumer before the base class disposes, the reverse of the
		// order in Initialize.
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}
}

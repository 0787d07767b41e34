/*
 * Drives a fiscal printer over a DeviceConnector: each public operation formats its fields as
 * fixed-width digit text, and SendCommand frames the bytes with ConstructOutMessage, sends them
 * under syncRoot, reads the reply with InMessage and keeps its payload in responseData through
 * ProcessMessage. Receipt calls follow an order: OpenFiscal resets the item counter, each AddItem
 * validates and sends one item, Payment only queues amounts, and CloseFiscal sends the queued
 * payments as close commands. LoadPasswordParameter must set commandPrefix before the first send.
 * Without an active license, ValidateItem limits items per receipt, price and quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;

internal abstract partial class FiscalPrinterBase<T>
	: CashReceiptPrinterBase<T>, ILicenseConsumer
	where T : DeviceConnector, new()
{
	#region Constructors

	public FiscalPrinterBase()
	{
		// With a short ReadTimeout each byte read in InMessage fails fast; every failure sleeps
		// ReceiveRetryWait and uses one of the 50 retries, so a silent printer costs roughly 50 ×
		// 50 ms of sleeping before InMessage stops.
		this.Connector.ReadTimeout = 1;
		this.Connector.WriteTimeout = 10000;
		this.Connector.MaxReceiveRetries = 50;
		this.Connector.ReceiveRetryWait = 50;

		// Default line widths; subclasses may overwrite them after Initialize, and SendFiscalText
		// pads every text line to nonFiscalTextCharsPerLine.
		nonFiscalTextCharsPerLine = 31;
		fiscalTextCharsPerLine = 32;
	}

	#endregion

	#region Supported commands

	HashSet<DeviceCommands> _supportedCommands;
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Built lazily once; GetStatus is not in this set, so on a NAK InMessage skips the
			// status query unless a subclass's set adds it.
			if (_supportedCommands == null)
			{
				_supportedCommands = new HashSet<DeviceCommands>();
				_supportedCommands.Add(DeviceCommands.ReceiptFiscalOpen);
				_supportedCommands.Add(DeviceCommands.ReceiptItemAdd);
				_supportedCommands.Add(DeviceCommands.ReceiptFiscalClose);
				_supportedCommands.Add(DeviceCommands.ReceiptSubtotal);
				_supportedCommands.Add(DeviceCommands.ReceiptPaymentTypeUsage);

				_supportedCommands.Add(DeviceCommands.XReport);
				_supportedCommands.Add(DeviceCommands.ZReport);
				_supportedCommands.Add(DeviceCommands.PaperFeed);

				_supportedCommands.Add(DeviceCommands.DisplayLineSet);
				_supportedCommands.Add(DeviceCommands.DisplayTemplateLineSet);
				_supportedCommands.Add(DeviceCommands.DisplayTemplateNumberSet);
				_supportedCommands.Add(DeviceCommands.DisplayTemplateExecute);

				_supportedCommands.Add(DeviceCommands.DeviceDateTimeSet);
				_supportedCommands.Add(DeviceCommands.ReceiptVATSet);
				_supportedCommands.Add(DeviceCommands.GetDateTime);
			}
			return _supportedCommands;
		}
	}

	#endregion

	#region Hardware specific code

	/// <summary>
	/// Command prefix for driver communication
	/// </summary>
	string commandPrefix;

	/// <summary>
	/// last ACK received from driver
	/// </summary>
	byte[] lastACK;

	protected byte[] responseData;

	protected void LoadPasswordParameter(ConnectParametersCollection connectParameters)
	{
		// Must run before the first SendCommand: ConstructOutMessage writes commandPrefix into
		// every frame, and Encoding.GetBytes throws on a null string.
		commandPrefix = (string)connectParameters[ConnectParameters.DeviceCommandPrefix];
	}

	public override void SetDateTime(DateTime dateTime)
	{
		// Sends twelve digits, two each for year, month, day, hour, minute and second.
		SendCommand(PrinterCommand.FiscalDeviceDateTimeSet, DeviceCommands.DeviceDateTimeSet,
			defaultEnc.GetBytes(dateTime.ToString("yyMMddHHmmss"))
			);
	}

	public override void SetVATRates(double? rateA, double? rateB, double? rateC,
		double? rateD, double? rateE, double? rateF)
	{
		// Only rates A, B and C contribute; each non-null one adds four digits of hundredths, e.g.
		// 20 → 2000 and 9.5 → 0950, so a null rate shifts the later rates left in the payload.
		StringBuilder sb = new StringBuilder();

		if (rateA != null)
			sb.Append(((double)(((double)rateA) * 100)).ToString("0000"));
		if (rateB != null)
			sb.Append(((double)(((double)rateB) * 100)).ToString("0000"));
		if (rateC != null)
			sb.Append(((double)(((double)rateC) * 100)).ToString("0000"));

		SendCommand(PrinterCommand.FiscalReceiptVATSet, DeviceCommands.ReceiptVATSet,
			defaultEnc.GetBytes(sb.ToString())
			);
	}

	#endregion

	#region ICashReceiptPrinter implementation

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		// The connector is opened only when closed, but Initialize runs on every Connect;
		// IOException or UnauthorizedAccessException from either step becomes the
		// LibConnectCOMError hardware error, and base.Connect runs only after both succeed.
		try
		{
			if (!this.Connector.IsConnected)
			{
				this.Connector.Connect();
			}

			this.Initialize();
		}
		catch (System.IO.IOException ex)
		{
			throw new HardwareErrorException(
				new ErrorState("LibConnectCOMError",
				Warehouse.Business.Devices.HardwareErrorSeverity.Error), ex);
		}
		catch (System.UnauthorizedAccessException uaEx)
		{
			throw new HardwareErrorException(
				new ErrorState("LibConnectCOMError",
				Warehouse.Business.Devices.HardwareErrorSeverity.Error), uaEx);
		}

		// Finally
		base.Connect(connectParameters);
	}

	public override void Disconnect()
	{
		if (this.Connector != null && this.Connector.IsConnected)
		{
			this.Connector.Disconnect();
		}
	}

	public override void OpenNonFiscal(bool reciptHeader)
	{
	}

	public override void PrintTextNonFiscal(string text)
	{
		// Non-fiscal text goes out through the same receipt text command as fiscal text.
		SendFiscalText(text);
	}

	public override void CloseNonFiscal()
	{
		// Non-fiscal printing ends with a zero cash payment sent through the receipt close
		// command.
		PrintPayment(0.00, PaymentType2.Cash);
	}

	public override void OpenFiscal()
	{
		// Resets the counter ValidateItem uses for the unlicensed five-item cap; nothing is sent
		// to the printer.
		itemCount = 0;
	}

	public override void AddItem(string id, string Name,
		double quantity, string measureUnit, double price, double discountSum,
		double discountPercent, FiscalPrinterTaxGroup taxGroup, long knownValue = 0)
	{
		// Items under 0.01 in price or quantity are skipped without a command and without counting
		// toward itemCount.
		if (price < .01 || quantity < .01)
			return;

		// Runs before any formatting, so the license limits apply to the raw price and quantity,
		// before the discount adjustment and rounding.
		ValidateItem(quantity, price);

		// VAT-à
		int article;
		// Tax groups A, C and D map to digits 1, 3 and 4; B and any other group fall to 2.
		switch (taxGroup)
		{
			case FiscalPrinterTaxGroup.TaxA:
				article = 1;
				break;
			case FiscalPrinterTaxGroup.TaxC:
				article = 3;
				break;
			case FiscalPrinterTaxGroup.TaxD:
				article = 4;
				break;
			default:
				article = 2;
				break;
		}

		// An empty name becomes the literal StringEmpty; longer names are cut to 20 characters and
		// every name is padded back to 20 in the command.
		if (String.IsNullOrEmpty(Name))
			Name = "StringEmpty";
		else if (Name.Length > 20)
			Name = Name.Substring(0, 20);

		// úîìåñòòàíå íà OTS çà îòñòúïêà
		if (discountPercent > 0)
			price += price * discountPercent / 100;

		// çàîêðúãëÿíå ïî òðè çíàêà ñëåä äåñåòè÷íàòà òî÷êà
		price = Math.Round(price * 100, MidpointRounding.AwayFromZero);
		// Price is now in hundredths, rounded half away from zero, after a positive
		// discountPercent has raised it: 10.00 with 10 gives 11.00, then 1100. The cap keeps it
		// within seven digits.
		if (price > 9999999)
			price = 9999999;
		// Quantity in thousandths with the same seven-digit cap, e.g. 1.5 → 1500 → 0001500.
		quantity = Math.Round(quantity * 1000, MidpointRounding.AwayFromZero);
		if (quantity > 9999999)
			quantity = 9999999;

		// Fields: seven quantity digits, the id's digits passed through Str.PadOrTrimLeft with
		// width 8 and '0', the 20-character name, seven price digits, '1', the tax digit, '1' and
		// '0'; 46 characters when the id part is eight wide.
		StringBuilder command = new StringBuilder();

		command.Append(((int)quantity).ToString("D7"));
		command.Append(Str.PadOrTrimLeft(Str.Filter(id, Char.IsDigit), 8, '0'));
		command.Append(Name.PadRight(20));
		command.Append(((int)price).ToString("D7"));
		command.Append('1');
		command.Append(article.ToString("D1"));
		command.Append('1');
		command.Append('0');

		SendCommand(PrinterCommand.FiscalReceiptItemAdd, DeviceCommands.ReceiptItemAdd,
			GetTextBytes(command.ToString(), null)
		);
	}

	protected readonly List<ObjectsContainer<PaymentType2, double>> payments = new List<ObjectsContainer<PaymentType2, double>>();

	public override void Payment(double payment, BasePaymentType paymentType, long knowValue = 0)
	{
		// Nothing is sent here: the amount is queued with its mapped type until CloseFiscal. Check
		// and Coupons keep their kind; every other type is sent as Cash.
		PaymentType2 vptValue;
		switch (paymentType)
		{
			case BasePaymentType.Check:
				vptValue = PaymentType2.Check;
				break;
			case BasePaymentType.Coupons:
				vptValue = PaymentType2.Coupon;
				break;
			default:
				vptValue = PaymentType2.Cash;
				break;
		}
		payments.Add(new ObjectsContainer<PaymentType2, double>(vptValue, payment));
	}

	protected void PrintPayment(double payment, PaymentType2 paymentType)
	{
		// Only cash carries an amount: negative and non-cash amounts become 0, and a zero amount
		// sends the type digit alone, e.g. cash 12.50 → '0' + 0000001250, a check → '1'.
		if (payment < 0)
			payment = 0;
		if (paymentType != PaymentType2.Cash)
			payment = 0;
		payment = Math.Round(payment * 100, MidpointRounding.AwayFromZero);

		List<byte> data = new List<byte>();

		// The type digit is '0' plus the enum value, so values above 9 give the characters after
		// '9', e.g. FreeTender6 (10) gives ':'.
		data.Add((byte)((ushort)paymentType + 48));
		if (payment > 0)
			data.AddRange(defaultEnc.GetBytes(((int)payment).ToString("D10")));

		SendCommand(PrinterCommand.FiscalReceiptClose, DeviceCommands.ReceiptFiscalClose,
			data.ToArray());
	}

	public override void CloseFiscal(out string docNumber)
	{
		// Each queued payment becomes its own close command in queue order; with none queued a
		// zero cash close is sent.
		if (payments.Count > 0)
		{
			foreach (var entry in payments)
			{
				PrintPayment(entry.Value2, entry.Value1);
			}
		}
		else
		{
			PrintPayment(0.00, PaymentType2.Cash);
		}
		// Reached only after every send succeeded; if a send throws, the queue keeps its entries
		// for the next CloseFiscal.
		payments.Clear();
		// Die Number of Docs is not known at this Point of Time
		docNumber = null;
	}

	public override void PrintTextFiscal(string text, DriverBase.TextAlign alignment)
	{
		// Aligned to fiscalTextCharsPerLine here, then aligned left and padded again to
		// nonFiscalTextCharsPerLine by SendFiscalText.
		text = DriverBase.GetAlignedString(text, fiscalTextCharsPerLine, alignment);
		SendFiscalText(text);
	}

	public void SetTaxRate(TaxRateSlot dispMode)
	{
		SetTaxRate(dispMode, 0);
	}

	public void SetTaxRate(TaxRateSlot dispMode, double displayTime)
	{
		// None, a negative or a zero time sends only the mode digit; otherwise the time is rounded
		// to three decimals and sent as seven digits of thousandths, e.g. B with 1.5 → '2' +
		// 0001500.
		if (dispMode == TaxRateSlot.None || displayTime < 0)
			displayTime = 0;
		else
			displayTime = Math.Round(displayTime, 3, MidpointRounding.AwayFromZero);

		List<byte> data = new List<byte>();
		data.Add((byte)((ushort)dispMode + 48));
		if (dispMode != TaxRateSlot.None && displayTime != 0)
			data.AddRange(defaultEnc.GetBytes(((int)(displayTime * 1000)).ToString("D7")));

		// default(DeviceCommands) ends up in lastErrorState.DeviceCommand and in the log line.
		SendCommand(PrinterCommand.TaxRateSet, default(DeviceCommands),
			data.ToArray());
	}

	public void SetItemDiscount(double fone)
	{
		// Clamped to ±99.99, then sent as a sign digit ('0' for zero or positive, '1' for
		// negative) and four digits of hundredths, e.g. -12.5 → '1' + 1250.
		fone = Math.Min(fone, 99.99);
		fone = Math.Max(fone, -99.99);

		fone = Math.Round(fone * 100, MidpointRounding.AwayFromZero);

		var data = new List<byte>();
		if (fone >= 0)
			data.Add((byte)'0');
		else
		{
			data.Add((byte)'1');
			fone = -fone;
		}
		data.AddRange(defaultEnc.GetBytes(fone.ToString("0000")));

		SendCommand(PrinterCommand.ItemDiscountSet, default(DeviceCommands),
			data.ToArray());
	}

	public void CancelDocument()
	{
		// Empty payload: the frame carries only prefix, command code, length and checksum.
		SendCommand(PrinterCommand.DocumentCancel, DeviceCommands.ReceiptFiscalCancel,
			new byte[0]);
	}

	protected virtual void SendFiscalText(string text)
	{
		// Every text line is aligned left and padded to at least nonFiscalTextCharsPerLine before
		// it is encoded.
		text = DriverBase.GetAlignedString(text, nonFiscalTextCharsPerLine, DriverBase.TextAlign.Left);
		text = text.PadRight(nonFiscalTextCharsPerLine);

		SendCommand(PrinterCommand.FiscalReceiptTextAdd, DeviceCommands.ReceiptTextAdd,
			GetTextBytes(text, null));
	}

	public void PrintOperatorLine(string line1)
	{
		// ReceiptInfoSet payloads start with '0' and a selector digit, 1 to 4 across the four
		// Print methods; this line is cut to 35 characters but not padded.
		if (string.IsNullOrEmpty(line1))
			line1 = "StringEmpty";
		else if (line1.Length > 35)
			line1 = line1.Substring(0, 35);

		List<byte> data = new List<byte>();
		data.Add((byte)'0');
		data.Add((byte)'1');
		data.AddRange(GetTextBytes(line1, null));

		SendCommand(PrinterCommand.ReceiptInfoSet, default(DeviceCommands),
			data.ToArray());
	}

	public void PrintClientLine(string line1)
	{
		if (string.IsNullOrEmpty(line1))
			line1 = "StringEmpty";
		else if (line1.Length > 35)
			line1 = line1.Substring(0, 35);

		List<byte> data = new List<byte>();
		data.Add((byte)'0');
		data.Add((byte)'2');
		data.AddRange(GetTextBytes(line1, null));

		SendCommand(PrinterCommand.ReceiptInfoSet, default(DeviceCommands),
			data.ToArray());
	}

	public void PrintCustomerInfo(string line1, string line2)
	{
		// Two fixed fields of 13 and 12 characters, each cut and padded, follow the selector '3'.
		if (string.IsNullOrEmpty(line1))
			line1 = "StringEmpty";
		else if (line1.Length > 13)
			line1 = line1.Substring(0, 13);

		if (string.IsNullOrEmpty(line2))
			line2 = "StringEmpty";
		else if (line2.Length > 12)
			line2 = line2.Substring(0, 12);

		List<byte> data = new List<byte>();
		data.Add((byte)'0');
		data.Add((byte)'3');
		data.AddRange(GetTextBytes(line1.PadRight(13), null));
		data.AddRange(GetTextBytes(line2.PadRight(12), null));

		SendCommand(PrinterCommand.ReceiptInfoSet, default(DeviceCommands),
			data.ToArray());
	}

	public void PrintInvoiceLine(string line1)
	{
		if (string.IsNullOrEmpty(line1))
			line1 = "StringEmpty";
		else if (line1.Length > 35)
			line1 = line1.Substring(0, 35);

		List<byte> data = new List<byte>();
		data.Add((byte)'0');
		data.Add((byte)'4');
		data.AddRange(GetTextBytes(line1, null));

		SendCommand(PrinterCommand.ReceiptInfoSet, default(DeviceCommands),
			data.ToArray());
	}

	public override void RegisterCash(double amount)
	{
		// Layout: sign digit (1 for a negative amount), '0', then twelve digits of hundredths,
		// e.g. -25.50 → 1, 0, 000000002550.
		StringBuilder sb = new StringBuilder();
		sb.Append((amount < 0) ? 1 : 0);
		sb.Append('0');

		amount = Math.Round(amount * 100, MidpointRounding.AwayFromZero);
		amount = Math.Min(amount, 999999999999);
		amount = Math.Abs(amount);

		// A new NumberFormatInfo keeps the digits independent of the current culture.
		System.Globalization.NumberFormatInfo numberFormat =
			new System.Globalization.NumberFormatInfo();
		numberFormat.NumberGroupSeparator = String.Empty;
		sb.Append(amount.ToString("F0", numberFormat).PadLeft(12, '0'));

		SendCommand(PrinterCommand.SumInCash, DeviceCommands.RegisterSales,
			GetTextBytes(sb.ToString(), null));
	}

	public override void PaperFeed(int linesCount)
	{
		// Clamped to 1..99 lines, each fed by a separate 'L' command, so 0 or less still feeds one
		// line.
		linesCount = Math.Max(linesCount, 1);
		linesCount = Math.Min(linesCount, 99);

		for (int i = 0; i < linesCount; i++)
		{
			SendCommand(PrinterCommand.PaperFeed, DeviceCommands.PaperFeed,
				defaultEnc.GetBytes("L"));
		}
	}

	public override void GetDateTime(out DateTime dateTime)
	{
		SendCommand(PrinterCommand.GetDateTime, DeviceCommands.GetDateTime, new byte[0]);

		// responseData is the payload of the last reply frame, parsed as yyMMddHHmmss; a payload
		// that does not parse gives today's date at midnight. If this command returned no frame,
		// responseData still holds the previous payload.
		if (!DateTime.TryParseExact(defaultEnc.GetString(responseData), "yyMMddHHmmss", null,
			System.Globalization.DateTimeStyles.None, out dateTime)) // 131204112416
		{
			dateTime = DateTime.Today;
		}
	}

	public override void GetStatus()
	{
		SendCommand(PrinterCommand.GetStatus, DeviceCommands.GetStatus, new byte[0]);
	}

	public override void DailyXReport(bool zeroReport, out string zNumber, out Dictionary<FiscalPrinterTaxGroup, double> sales)
	{
		// X and Z reports share code 0x51 and differ in the data digit, 2 here and 0 for Z;
		// neither returns a number or sales, so the outputs are empty.
		SendCommand(PrinterCommand.XReport, DeviceCommands.XReport,
			defaultEnc.GetBytes("2"));

		zNumber = string.Empty;
		sales = new Dictionary<FiscalPrinterTaxGroup, double>();
	}

	public override void DailyZReport(bool dateZ, out string zNumber, out Dictionary<FiscalPrinterTaxGroup, double> sales)
	{
		SendCommand(PrinterCommand.ZReport, DeviceCommands.ZReport,
			defaultEnc.GetBytes("0"));

		zNumber = string.Empty;
		sales = new Dictionary<FiscalPrinterTaxGroup, double>();
	}

	public override void DailyEJReport(bool dateReceiptDaily, out string eJZNumber, out Dictionary<FiscalPrinterTaxGroup, double> eJSales)
	{
		SendCommand(PrinterCommand.DailyEJReport, DeviceCommands.DailyEJReport,
			new byte[] { }
			);

		eJZNumber = string.Empty;
		eJSales = new Dictionary<FiscalPrinterTaxGroup, double>();
	}

	public override void DetailFMReportByNumbers(int startZRept, int endZRept)
	{
		// Numbers are clamped to 0..9999 and swapped if reversed; the leading digit picks detailed
		// (0) or short (1), e.g. 120 and 15 → 0 + 0015 + 0120.
		startZRept = Math.Min(startZRept, 9999);
		startZRept = Math.Max(startZRept, 0);
		endZRept = Math.Min(endZRept, 9999);
		endZRept = Math.Max(endZRept, 0);

		int start = Math.Min(endZRept, startZRept);
		int end = Math.Max(endZRept, startZRept);

		StringBuilder dataToSend = new StringBuilder("0");
		dataToSend.Append(start.ToString("D4"));
		dataToSend.Append(end.ToString("D4"));

		SendCommand(PrinterCommand.FiscalMemoryReportByNumbers, DeviceCommands.DetailFMReportByNumbers,
			defaultEnc.GetBytes(dataToSend.ToString()));
	}

	public override void ShortFMReportByNumbers(int startZRept, int endZRept)
	{
		// Same as the detailed report except for the leading '1'.
		startZRept = Math.Min(startZRept, 9999);
		startZRept = Math.Max(startZRept, 0);
		endZRept = Math.Min(endZRept, 9999);
		endZRept = Math.Max(endZRept, 0);

		int start = Math.Min(endZRept, startZRept);
		int end = Math.Max(endZRept, startZRept);

		StringBuilder dataToSend = new StringBuilder("1");
		dataToSend.Append(start.ToString("D4"));
		dataToSend.Append(end.ToString("D4"));

		SendCommand(PrinterCommand.FiscalMemoryReportByNumbers, DeviceCommands.ShortFMReportByNumbers,
			defaultEnc.GetBytes(dataToSend.ToString()));
	}

	public override void DetailFMReportByDates(DateTime dateStart, DateTime dateEnd)
	{
		// '0' for detailed, then start and end as yyMMdd; unlike the number reports, the dates are
		// not reordered.
		StringBuilder dataToSend = new StringBuilder("0");
		dataToSend.Append(dateStart.ToString("yyMMdd"));
		dataToSend.Append(dateEnd.ToString("yyMMdd"));

		SendCommand(PrinterCommand.FiscalMemoryReportByDates, DeviceCommands.DetailFMReportByDates,
			defaultEnc.GetBytes(dataToSend.ToString()));
	}

	public override void ShortFMReportByDates(DateTime dateStart, DateTime dateEnd)
	{
		StringBuilder dataToSend = new StringBuilder("1");
		dataToSend.Append(dateStart.ToString("yyMMdd"));
		dataToSend.Append(dateEnd.ToString("yyMMdd"));

		SendCommand(PrinterCommand.FiscalMemoryReportByDates, DeviceCommands.ShortFMReportByDates,
			defaultEnc.GetBytes(dataToSend.ToString()));
	}

	#endregion

	#region Communication

	private byte[] ConstructOutMessage(byte cmdID, IEnumerable<byte> message)
	{
		// Frame: STX (0x02), the ASCII prefix, the command byte written as decimal digits (0x43 →
		// "67"), the payload, two length characters, two checksum characters, ETX (0x03); a cmdID
		// of 0 adds no code.
		var enc = System.Text.Encoding.ASCII;
		List<byte> result = new List<byte>();
		result.Add(0x02);
		result.AddRange(enc.GetBytes(commandPrefix));
		if (cmdID != 0)
			result.AddRange(enc.GetBytes(cmdID.ToString()));
		result.AddRange(message);

		// Şšñ÷èñëÿâà íà äúëæèíàòà íà ñúîáùåíèåòî
		int mesLen = result.Count + 5;
		// mesLen counts the finished frame: the bytes so far plus 2 length, 2 checksum and 1 ETX.
		// Only its low byte is sent, as two nibbles each offset by '0', so nibbles 10 to 15 become
		// ':' to '?'; e.g. 26 (0x1A) → '1', ':'.
		result.Add((byte)(((mesLen >> 4) & 0x0F) + '0'));
		result.Add((byte)((mesLen & 0x0F) + '0'));

		// Şšñ÷èñëÿâàíå íà êîíòðîëíàòà ñóìà
		int sum = 0;
		// The checksum sums every byte from STX through the length characters, modulo 256, and is
		// written in the same nibble form.
		for (int i = 0; i < result.Count; i++)
			sum += result[i];
		sum %= 256;

		result.Add((byte)(((sum >> 4) & 0x0F) + '0'));
		result.Add((byte)((sum & 0x0F) + '0'));

		result.Add(0x03);
		return result.ToArray();
	}

	protected void SendCommand(PrinterCommand cmdID, DeviceCommands devCmd, byte[] message)
	{
		SendCommand((byte)cmdID, devCmd, message);
	}

	protected virtual void SendCommand(byte cmdID, DeviceCommands devCmd, byte[] message)
	{
		try
		{
			// Built once and resent unchanged on every retry.
			byte[] outMessage = ConstructOutMessage(cmdID, message);

			// syncRoot serializes whole request and reply exchanges; C# lock is reentrant, so the
			// GetStatus call InMessage can make on a NAK sends from the same thread without
			// blocking.
			lock (syncRoot)
			{
				// Only CommandNotAcknowledgedException, raised when InMessage read nothing, leads
				// to another pass after SendRetryWait; any other exception leaves the loop.
				for (int sendRetriesCount = 0; sendRetriesCount < this.Connector.MaxSendRetries; sendRetriesCount++)
				{
					if (!this.Connector.IsConnected)
					{
						// A dropped connection raises an offline error, so the caller knows the
						// command was not sent.
						throw new HardwareErrorException(new ErrorState(ERR_IS_OFFLINE, HardwareErrorSeverity.Fatal));
					}

					try
					{
						this.Connector.SendMessage(outMessage);

						this.Connector.LogTextData(String.Format("Command {0},{1} — {2}/{3}",
							cmdID, devCmd, BitConverter.ToString(message),
							defaultEnc.GetString(message)));

						// Çàãóáèëè ñìå ãðåøêàòà
						lastErrorState.Clear();
						// lastErrorState is reset and stamped with this command before the reply
						// is read, so errors raised in InMessage carry it.
						lastErrorState.Command = cmdID.ToString(System.Globalization.CultureInfo.InvariantCulture);
						lastErrorState.DeviceCommand = devCmd;

						// An empty result, such as a bare ACK with no STX before it, leaves
						// responseData as it was.
						lastACK = InMessage();
						if (lastACK.Length > 0)
						{
							ProcessMessage(lastACK);
						}

						return;
					}
					catch (CommandNotAcknowledgedException) { }

					Thread.Sleep(this.Connector.SendRetryWait);
				}
			}

			// Reached only when every retry ended unacknowledged.
			lastErrorState.SetError("LibSendNAKErr");
			throw new HardwareErrorException(lastErrorState, null);
		}
		catch (System.IO.IOException ex)
		{
			// I/O errors are logged with the connector's data log and wrapped as
			// LibConnectCOMError; hardware errors are logged and rethrown unchanged.
			ErrorHandling.LogError(this.Connector.FinishDataLogging(),
				ErrorSeverity.Error);
			throw new HardwareErrorException(
				new ErrorState("LibConnectCOMError",
				Warehouse.Business.Devices.HardwareErrorSeverity.Error), ex);
		}
		catch (HardwareErrorException)
		{
			ErrorHandling.LogError(this.Connector.FinishDataLogging(),
				ErrorSeverity.Error);
			throw;
		}
	}

	private void ProcessMessage(byte[] bytes)
	{
		if (bytes == null)
		{
			throw new ArgumentNullException("bytes");
		}
		// A frame needs STX first, ETX last and room for the four length and checksum characters.
		if (bytes.Length < 6 || bytes[0] != 0x02 || bytes[bytes.Length - 1] != 0x03)
		{
			throw new ArgumentException("the array should be a valid buffer");
		}

		List<byte> data = new List<byte>();
		// Keeps the bytes after STX and drops the last five (two length, two checksum, ETX); e.g.
		// a 10-byte frame yields 4 payload bytes.
		for (int i = 1; i < bytes.Length - 5; i++)
		{
			data.Add(bytes[i]);
		}

		responseData = data.ToArray();

		this.Connector.LogTextData(String.Format("Result — {0}/{1} [{2}]",
			BitConverter.ToString(responseData), defaultEnc.GetString(responseData), lastErrorState));
	}

	private byte[] InMessage()
	{
		List<byte> buffer = new List<byte>();
		// Starts as 0x05 so a read loop that receives nothing is reported below as unacknowledged.
		byte code = 0x05;

		int i = 0;
		// i counts only failed reads; successful reads do not advance it, so a steady byte stream
		// is read until ACK (0x06), NAK (0x15) or ETX (0x03).
		while (i < this.Connector.MaxReceiveRetries)
		{
			try
			{
				code = this.Connector.ReceiveByte();

				// Bytes are buffered only from the first STX on; anything before it is dropped.
				if (buffer.Count > 0 || code == 0x02)
					buffer.Add(code);

				if (code == 0x06 || code == 0x15 || code == 0x03)
					break;
			}
			catch (Exception)
			{
				Thread.Sleep(this.Connector.ReceiveRetryWait);
				i++;
			}
		}

		// NAK becomes LibFiscalPrinterACKFail, after a status query when GetStatus is supported.
		if (code == 0x15)
		{
			// Çàïèòâàìå ãî äàëè èìà ãðåøêà
			if (SupportedCommands.Contains(DeviceCommands.GetStatus))
			{
				GetStatus();
			}
			else
			{
				lastErrorState.Clear();
			}

			lastErrorState.SetError("LibFiscalPrinterACKFail");

			throw new HardwareErrorException(lastErrorState, null);
		}
		// Still 0x05 after the loop: SendCommand catches this exception and resends.
		if (code == 0x05)
		{
			throw new CommandNotAcknowledgedException("LibNAKErr");
		}

		// Sometimes a random byte (\x01, \x60) is read from the printer connection.
		if (Warehouse.Data.PlatformHelper.Platform == PlatformTypes.Windows)
		{
			return buffer.Filter(buffer.Count, new byte[] { 1, 0x60 }).ToArray();
		}
		return buffer.ToArray();
	}
	#endregion

	#region Inherited driver extensions

	public string Name
	{
		get { return "ObrarixPrinterFiscalDriverBase"; }
	}

	public string Description
	{
		get { return Translator.GetString("ProcessorObrarixFiscalDescription", null); }
	}

	public string LicenseType
	{
		get { return Translator.GetString("ProcessorFiscalPrinter", "FeatureHardware"); }
	}

	public LicenseConsumerStatus Status
	{
		get
		{
			// Valid only while Reinit has found an active license.
			if (currentLicense != null)
			{
				return LicenseConsumerStatus.Valid;
			}
			return LicenseConsumerStatus.Invalid;
		}
	}

	public void Reinit()
	{
		currentLicense = new LicenseManager ().FindActiveLicense (false);
	}

	public override void Initialize()
	{
		// Base initialization runs first, then the license lookup ValidateItem relies on, then
		// registration as a license consumer.
		base.Initialize();

		Reinit();

		BusinessDomain.RegisterLicenseConsumer(this);
	}

	#endregion

	#region Business logic additions

	Warehouse.Business.Licensing.License currentLicense;

	protected int itemCount;

	protected void ValidateItem(double quantity, double price)
	{
		// Without a license each receipt allows five items, each priced under 10 and with quantity
		// under 3; the sixth AddItem after OpenFiscal throws. itemCount rises for licensed items
		// too.
		if (currentLicense == null)
		{
			if (itemCount >= 5)
			{
				throw new HardwareErrorException(new ErrorState(
					"DevicesUnlicensedErrorItemCount",
					Warehouse.Business.Devices.HardwareErrorSeverity.Error), null);
			}
			if (price >= 10)
			{
				throw new HardwareErrorException(new ErrorState(
					"DevicesUnlicensedErrorItemPrice",
					Warehouse.Business.Devices.HardwareErrorSeverity.Error), null);
			}
			if (quantity >= 3)
			{
				throw new HardwareErrorException(new ErrorState("DevicesUnlicensedErrorItemQuantity",
					Warehouse.Business.Devices.HardwareErrorSeverity.Error), null);
			}
		}
		itemCount++;
	}
	#endregion

	#region IDisposable Members

	/// <summary>
	/// Cleanup
	/// </summary>
	public override void Dispose()
	{
		// Undoes the registration made in Initialize before base disposal.
		BusinessDomain.UnregisterLicenseConsumer(this);

		base.Dispose();
	}
	#endregion
	#region Protocol codes

	/// <summary>
	/// The command bytes of the framed protocol (ConstructOutMessage). The ISL commands keep their codes:
	/// 'C'/'D' item, 'E' void, 'G' discount, 'I' total, 'Q' daily report, 'U'/'V' fiscal memory reports,
	/// 'W' journal, 0x50 receipt info, 0x60 feed, 0x61 cash, 0x73/0xF3 set/get time, 0x74 VAT, 0x81 text, 0xF8 status;
	/// the header, sale, return, serial number, barcode and duplicate commands of the USN printers take free codes.
	/// </summary>
	protected enum PrinterCommand : byte
	{
		/// <summary>
		/// Codes travel as decimal text through ConstructOutMessage; aliases share a value, and
		/// XReport and ZReport are told apart only by their data digit.
		/// </summary>
		FiscalReceiptItemAdd = 0x43,
		SaleItem = 0x43,
		FiscalReceiptLongItemAdd = 0x44,
		DocumentCancel = 0x45,
		ItemDiscountSet = 0x47,
		FiscalReceiptClose = 0x49,
		XReport = 0x51,
		ZReport = 0x51,
		FiscalMemoryReportByDates = 0x55,
		FiscalMemoryReportByNumbers = 0x56,
		DailyEJReport = 0x57,
		ReceiptInfoSet = 0x50,
		PaperFeed = 0x60,
		SumInCash = 0x61,
		ReturnItem = 0x62,
		ReceiptHeader = 0x63,
		GetSerialNumber = 0x64,
		PrintBarcode = 0x65,
		PrintDuplicate = 0x66,
		TaxRateSet = 0x67,
		FiscalDeviceDateTimeSet = 0x73,
		FiscalReceiptVATSet = 0x74,
		FiscalReceiptTextAdd = 0x81,
		PrintText = 0x81,
		GetDateTime = 0xF3,
		GetStatus = 0xF8
	}

	/// <summary>The payment's digit in the total command ('0' + value).</summary>
	protected enum PaymentType2 : ushort
	{
		Cash,
		Check,
		Coupon,
		Card,
		GiftCertificate,
		FreeTender1,
		FreeTender2,
		FreeTender3,
		FreeTender4,
		FreeTender5,
		FreeTender6,
		FreeTender7
	}

	/// <summary>The slot of the tax rate display mode ('0' + value); None sends no display time.</summary>
	public enum TaxRateSlot : ushort
	{
		None,
		A,
		B,
		C,
		D
	}

	/// <summary>The kind of receipt that is open.</summary>
	protected enum FiscalState
	{
		None,
		ReceiptState,
		USNSaleState,
		USNAnnulState,
		USNReturnState
	}

	#endregion
}

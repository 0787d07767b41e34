/*
 * Drives a serial receipt printer by building each receipt as an in-memory journal and sending it
 * in one framed packet. BeginReceipt resets the shared PrinterState and writes the header entries.
 * AddItem, PrintTextFiscal and Payment then append entries or stage them. CloseFiscal or
 * RegisterCashExtended puts a header and the entry count in front of the journal and sends it all
 * as one PrintDocument command. Framed commands go through SendCommand, which wraps them with
 * BuildPacket, retries up to ten times and decodes the reply's status fields into lastErrorState;
 * non-fiscal text instead switches to raw mode, sending bare single bytes until CloseNonFiscal
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Warehouse.Hardware;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Fiscal and printing devices driver.
/// </summary>
internal abstract class FiscalPrinterBase2 : CashReceiptPrinterBase<SerialDeviceConnector>, ILicenseConsumer
{
	#region private - variables and properties

	/// <summary>
	/// Set from bit 7 of the second printer-flag byte on every status check, and true when that bit
	/// is clear. It decides whether raw-mode sends wait for a reply and whether CloseNonFiscal
	/// feeds extra lines or cuts.
	/// </summary>
	private bool device = false;

	/// <summary>
	/// Filled by ParseResponse from the second byte of the reply; ParseResponse uses it to choose
	/// which part of the reply to keep.
	/// </summary>
	protected CommandCode LastResponseCode;

	/// <summary>
	/// Last reply from the printer, with every ACK byte removed by SendCommand. CheckStatus reads
	/// its status fields at fixed offsets 3 to 14, so a framed reply shorter than that makes those
	/// checks throw.
	/// </summary>
	protected byte[] LastResponse;

	/// <summary>
	/// Payload taken from LastResponse by ParseResponse; for status and last-document replies the
	/// zero bytes are dropped.
	/// </summary>
	protected byte[] ResponseData;

	/// <summary>
	/// Per-document state shared by all receipt methods; ResetState replaces it whole, so it lives
	/// only from one BeginReceipt or Connect to the next.
	/// </summary>
	private PrinterState printerState;

	private string serialNumber;

	/// <summary>
	/// True when none of the models from GetSupportedDevices matches one specific model string. It
	/// selects the fixed-position header layout in BeginReceipt and the row adjustment in AddLine.
	/// </summary>
	private bool allModelsAllowed;

	/// <summary>
	/// Items added to the current fiscal receipt; OpenFiscal resets it and AddItem checks it
	/// against the limit that applies without a license.
	/// </summary>
	private int itemCount;

	private HashSet<Warehouse.Data.DeviceCommands> supportedCommands = null;

	/// <summary>
	/// Active license found by Reinit. Null means unlicensed, which makes Status Invalid and turns
	/// on AddItem's limits.
	/// </summary>
	private Warehouse.Business.Licensing.License license = null;

	/// <summary>
	/// Framing bytes used by BuildPacket and the reply readers. They are protected and writable, so
	/// a derived driver can change them before any command is sent.
	/// </summary>
	protected byte AckCode = 6;

	protected byte NakCode = 21;

	protected byte StxCode = 2;

	protected byte EtxCode = 3;

	protected FiscalPrinterBase2()
	{
		// The connector already exists from the base class at this point; only its write timeout
		// is changed.
		this.Connector.WriteTimeout = 10000;
	}

	public string Name
	{
		get { return StringDecoder.GetString(442632202); }
	}

	public string Description
	{
		get { return Translator.GetString(StringDecoder.GetString(442632391), null); }
	}

	public override HashSet<Warehouse.Data.DeviceCommands> SupportedCommands
	{
		get
		{
			// Built once and cached, so every call returns the same set instance, and a caller
			// that changes the set changes what later callers see.
			if (this.supportedCommands == null)
			{
				this.supportedCommands = new HashSet<Warehouse.Data.DeviceCommands>();

                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.CashInOut);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.OpenCashDrawer);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.CashCheckControl);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.OpenFiscalReceipt);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.PrintFiscalText);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.Payment);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.CloseFiscalReceipt);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.ReceiptPaperFeed);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.ReceiptCut);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.PrintNonFiscalText);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.OpenNonFiscalReceipt);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.CloseNonFiscalReceipt);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.DetailLastInvoiceCopy);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.GetLastInvoiceCopy);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.DailyFiscalClosure);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.DailyNonFiscalClosure);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.PrintActiveTax);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.GetStatus);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.DetailFiscalReportByNumbers);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.ShortFiscalReportByNumbers);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.DetailFiscalReportByDates);
                this.supportedCommands.Add(Warehouse.Data.DeviceCommands.ShortFiscalReportByDates);
			}

			return this.supportedCommands;
		}
	}

	#endregion

	#region private - method
	/// <summary>
	/// Appends one entry to the journal and advances LineCount; a row of 0 means the current
	/// LineCount. With allModelsAllowed, BeginReceipt writes five entries into rows 5, 6, 6, 7 and
	/// 7, so LineCount runs three ahead of the printed row, and subtracting 3 from rows above 8
	/// corrects that. Example: after that header LineCount is 11, so the first item lands on row 8.
	/// Empty text becomes 45 separator characters, so each entry keeps a fixed width.
	/// </summary>
	private void AddLine(ReceiptLineKind kind, string text, string code, long column, long row)
	{
		if (row == 0)
		{
			row = this.printerState.LineCount;
		}

		if ((row > 8) && this.allModelsAllowed)
		{
			row = row - 3;
		}

		if (text == string.Empty)
		{
			text = string.Empty.PadRight(45, this.printerState.Separator);
		}

		this.printerState.Journal += string.Format(StringDecoder.GetString(442634022), (int)kind, this.printerState.Separator, code, this.printerState.Separator,
			Pad(column, 2), this.printerState.Separator, Pad(row, 3), this.printerState.Separator, text, this.printerState.Separator);
		this.printerState.LineCount++;
	}

	/// <summary>
	/// The shorter overloads pass the current LineCount as row and 0 as column, so their entries go
	/// on the next row in order; the one- and two-argument forms also supply a fixed code string.
	/// </summary>
	private void AddLine(ReceiptLineKind kind, string text, string code)
	{
		AddLine(kind, text, code, 0, this.printerState.LineCount);
	}

	private void AddLine(ReceiptLineKind kind, string text)
	{
		AddLine(kind, text, StringDecoder.GetString(442634190), 0, this.printerState.LineCount);
	}

	private void AddLine(ReceiptLineKind kind)
	{
		AddLine(kind, string.Empty, StringDecoder.GetString(442634190), 0, this.printerState.LineCount);
	}

	/// <summary>
	/// Right-pads with char 0 and never truncates, so a value longer than length passes through
	/// unchanged. Separator is also char 0 after ResetState, so padding and separators are the same
	/// byte on the wire.
	/// </summary>
	private static string Pad(string value, int length)
	{
		return value.PadRight(length, (char)0);
	}

	/// <summary>
	/// Example: Pad(7, 3) gives the digit 7 followed by two zero characters.
	/// </summary>
	private static string Pad(long value, int length)
	{
		return Pad(value.ToString(), length);
	}

	private void Prepare()
	{
		// Sends the Prepare command with a three-character zero field and 40 separators. Receipts
		// and reports call this before their main command, and a transport failure here throws
		// before anything else is sent.
		this.SendCommand(CommandCode.Prepare, this.defaultEnc.GetBytes(Pad(0L, 3) + string.Empty.PadRight(40, this.printerState.Separator)));
	}

	/// <summary>
	/// Writes each byte as eight binary digits, most significant first, then reads that string
	/// backwards. Index k is then bit k of the last byte, index 8 + k is bit k of the byte before
	/// it, and so on. Example: {0x01, 0x80} gives 0000000110000000; index 7 is true (top bit of
	/// 0x80) and index 8 is true (low bit of 0x01).
	/// </summary>
	private BitArray ToBitArray(byte[] data)
	{
		string bitString = string.Empty;

		for (int i = 0; i < data.Length; ++i)
		{
			bitString += Convert.ToString(data[i], 2).PadLeft(8, '0');
		}

		char[] bits = bitString.ToCharArray();

		BitArray result = new BitArray(bits.Length);

		for (int j = 0; j < bits.Length; ++j)
		{
			// Subtracting 48 turns the digit character into 0 or 1 for Convert.ToBoolean.
			result[j] = Convert.ToBoolean(((byte)bits[bits.Length - j - 1]) - 48);
		}

		return result;
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void Initialize()
	{
		// Order matters here. allModelsAllowed must be set before any receipt is built.
		// ReadSerialNumber sends a framed Status command, so it needs the password and separator
		// that Connect sets through ResetState.
		this.allModelsAllowed = this.GetSupportedDevices().All(info => info.Model != StringDecoder.GetString(442634066));
		this.serialNumber = this.ReadSerialNumber().Trim();
		this.Reinit();
		// Registers this driver as a license consumer after Reinit has already looked up the
		// license that Status reports on.
		BusinessDomain.RegisterLicenseConsumer(this);
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void Connect(ConnectParametersCollection parameters)
	{
		// ResetState must run first: it sets the password and separator that BuildPacket puts in
		// every packet, including the Status command that Initialize sends.
		this.ResetState();
		try
		{
			// An open connection is reused. IO and access errors from opening it or from
			// Initialize are rethrown as HardwareErrorException, with the original error kept as
			// the inner exception.
			if (!this.Connector.IsConnected)
			{
				this.Connector.Connect();
			}

			this.Initialize();
		} catch (System.IO.IOException ioException) {
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ioException);
		} catch (System.UnauthorizedAccessException accessException) {
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), accessException);
		}

		// Reached only after the printer has answered Initialize, since any earlier exception
		// leaves the method.
		base.Connect(parameters);
	}

	public override void Disconnect()
	{
		// Does nothing when there is no connector or it is already closed.
		if ((null != this.Connector) && this.Connector.IsConnected)
		{
			this.Connector.Disconnect();
		}
	}

	private void ResetState()
	{
		// Starting from default(PrinterState) makes all amounts, LineCount, RawMode and HasPayment
		// zero or false, and leaves Journal, Header and the payment label and text null. String
		// concatenation in AddLine treats the null Journal as empty.
		this.printerState = default(PrinterState);
		this.printerState.Password = StringDecoder.GetString(442648846);
		this.printerState.Separator = '\0';
		// Five slots, one for each of groups A to E as mapped in AddItem.
		this.printerState.TaxGroupUsed = new bool[5];
		this.printerState.SignMark = StringDecoder.GetString(442634225);
		// SignMark and AmountText hold what an item line carries when there is no discount;
		// AddItem restores these same values after each discount line.
		this.printerState.AmountText = string.Empty.PadRight(5, this.printerState.Separator);
	}

	/// <summary>
	/// Clears all per-document state, sends Prepare and writes the header part of the journal. The
	/// receipt mode value is cast to a character and becomes the first field of Header, which
	/// CloseFiscal and RegisterCashExtended put in front of the entry count and journal.
	/// </summary>
	private void BeginReceipt(ReceiptMode mode)
	{
		this.ResetState();
		this.Prepare();

		this.printerState.Header = ((char)mode) + this.printerState.Separator.ToString() + StringDecoder.GetString(442633642) + this.printerState.Separator.ToString();

		this.AddLine(ReceiptLineKind.HeaderLine1);
		this.AddLine(ReceiptLineKind.HeaderLine2);
		this.AddLine(ReceiptLineKind.HeaderLine3);
		this.AddLine(ReceiptLineKind.HeaderLine4);
		// Text entries start with five separators followed by 40 characters, the same shape
		// PrintTextFiscal and AddItem use.
		this.AddLine(ReceiptLineKind.Text, string.Empty.PadRight(5, this.printerState.Separator) + string.Empty.PadRight(40, '='));
		this.AddLine(ReceiptLineKind.TitleLine);

		// With allModelsAllowed the document fields get fixed rows and columns, sharing rows 5 to
		// 7 with the title or each other; otherwise each takes the next row.
		if (this.allModelsAllowed)
		{
			this.AddLine(ReceiptLineKind.DocumentNumber, string.Empty, StringDecoder.GetString(442634190), 29, 5);
			this.AddLine(ReceiptLineKind.OperatorName, string.Empty, StringDecoder.GetString(442634190), 0, 6);
			this.AddLine(ReceiptLineKind.DocumentDate, string.Empty, StringDecoder.GetString(442634190), 31, 6);
			this.AddLine(ReceiptLineKind.TerminalNumber, string.Empty, StringDecoder.GetString(442634190), 0, 7);
			this.AddLine(ReceiptLineKind.DocumentTime, string.Empty, StringDecoder.GetString(442634190), 32, 7);
		}
		else
		{
			this.AddLine(ReceiptLineKind.DocumentNumber);
			this.AddLine(ReceiptLineKind.OperatorName);
			this.AddLine(ReceiptLineKind.DocumentDate);
			this.AddLine(ReceiptLineKind.TerminalNumber);
			this.AddLine(ReceiptLineKind.DocumentTime);
		}
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void OpenFiscal()
	{
		this.BeginReceipt(ReceiptMode.Fiscal);

		// Reset after BeginReceipt, so the unlicensed item limit counts only this receipt.
		this.itemCount = 0;
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void AddItem(string code, string name, double quantity, string measure, double price, double total, double discount, FiscalPrinterTaxGroup taxGroup, long itemId = 0L)
	{
		// Without a license, the sixth item, a price of 10 or more, or a quantity of 3 or more is
		// refused with a HardwareErrorException before anything is added. Example: the fifth item
		// passes with itemCount 4, and the next call sees itemCount 5 and throws.
		if (this.license == null)
		{
			if (this.itemCount >= 5)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649199), HardwareErrorSeverity.Error));
			}

			if (price >= 10)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649089), HardwareErrorSeverity.Error));
			}

			if (quantity >= 3)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649147), HardwareErrorSeverity.Error));
			}
		}
		
		// Counted before the journal entries are written, so the count includes an item whose
		// later steps throw.
		this.itemCount++;

		int index;

		// Groups A to E map to slots 0 to 4. Any other group falls back to slot 0, so it is marked
		// and coded like group A.
		switch (taxGroup)
		{
			case FiscalPrinterTaxGroup.A:
				index = 0;
				break;
			case FiscalPrinterTaxGroup.B:
				index = 1;
				break;
			case FiscalPrinterTaxGroup.C:
				index = 2;
				break;
			case FiscalPrinterTaxGroup.D:
				index = 3;
				break;
			case FiscalPrinterTaxGroup.E:
				index = 4;
				break;
			default:
				index = 0;
				break;
		}
		
		this.printerState.TaxGroupUsed[index] = true;

		// Round-trips the name through the driver's byte conversion and defaultEnc, so the journal
		// holds only text the encoding can carry.
		name = this.defaultEnc.GetString(base.GetTextBytes(name, null));

		// PadRight followed by Substring(0, 40) pads short names and cuts long ones, giving
		// exactly 40 characters.
		string line = string.Empty.PadRight(5, this.printerState.Separator) + name.PadRight(40, this.printerState.Separator).Substring(0, 40);

		this.AddLine(ReceiptLineKind.Text, line);

		// The item line carries quantity and price in 11-character fields and the current
		// AmountText, which for a plain item is the default five separators.
		line = Pad(1, 2)
			+ this.printerState.Separator.ToString()
			+ Pad(0, 6)
			+ this.printerState.Separator.ToString()
			+ this.printerState.AmountText
			+ this.printerState.Separator.ToString()
			+ Pad(string.Format(StringDecoder.GetString(442634234), quantity), 11)
			+ this.printerState.Separator.ToString()
			+ Pad(string.Format(StringDecoder.GetString(442634218), price), 11)
			+ this.printerState.Separator.ToString()
			+ string.Empty.PadRight(5, this.printerState.Separator);

		// The entry code joins a fixed prefix, the tax slot index and SignMark, so the tax group
		// travels in the code field of the entry.
		this.AddLine(ReceiptLineKind.Item, line, StringDecoder.GetString(442647029) + index.ToString() + this.printerState.SignMark);

		// With no discount, only the text and item entries are written.
		if (Warehouse.Data.Number.IsZero(discount))
		{
			return;
		}

		// A nonzero discount repeats the item line with a sign mark chosen by the discount's sign
		// and the absolute value in AmountText. Example: a discount of -2.5 picks the second mark
		// and puts the formatted 2.5 into a five-character field.
		this.printerState.SignMark = discount > 0 ? StringDecoder.GetString(442634114) : StringDecoder.GetString(442634137);

		this.printerState.AmountText = Pad(Math.Abs(discount).ToString(StringDecoder.GetString(442631752)), 5);

		line = Pad(1, 2)
			+ this.printerState.Separator.ToString()
			+ Pad(0, 6)
			+ this.printerState.Separator.ToString()
			+ this.printerState.AmountText
			+ this.printerState.Separator.ToString()
			+ Pad(string.Format(StringDecoder.GetString(442634234), quantity), 11)
			+ this.printerState.Separator.ToString()
			+ Pad(string.Format(StringDecoder.GetString(442634218), price), 11)
			+ this.printerState.Separator.ToString()
			+ string.Empty.PadRight(5, this.printerState.Separator);

		this.AddLine(ReceiptLineKind.Item, line, StringDecoder.GetString(442647029) + index.ToString() + this.printerState.SignMark);

		// Restores the defaults from ResetState, so the next item's first line is not marked as a
		// discount.
		this.printerState.SignMark = StringDecoder.GetString(442634225);
		this.printerState.AmountText = string.Empty.PadRight(5, this.printerState.Separator);
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void Payment(double amount, BasePaymentType paymentType, long paymentId = 0L)
	{
		// Each payment type is routed into one of the state's totals. Advance and Cash go through
		// PendingAmount, which is then added to CardAmount and cleared. Only the default branch
		// sets HasPayment, which later adds a change entry. Example: a Cash payment of 20 on a
		// fresh receipt leaves CardAmount 20 and the other totals 0, so the second label case is
		// chosen.
		switch (paymentType)
		{
			case BasePaymentType.Advance:
			case BasePaymentType.Cash:
				this.printerState.PendingAmount = amount;
				break;
			case BasePaymentType.Card:
				this.printerState.VoucherAmount += amount;
				break;
			case BasePaymentType.BankTransfer:
				this.printerState.CardAmount += amount;
				break;
			default:
				this.printerState.CashAmount += amount;
				this.printerState.HasPayment = true;
				break;
		}

		// Every amount is added, not assigned, so each field keeps growing over repeated payments
		// of its types.
		this.printerState.CardAmount += this.printerState.PendingAmount;

		this.printerState.PendingAmount = 0;

		// Label and text are rebuilt from the three totals after every call. Only the five listed
		// mixes of positive and zero totals set them. Any other mix, such as all three positive,
		// keeps the label and text from an earlier call, or null if none matched yet.
		if ((this.printerState.CashAmount > 0) && (this.printerState.CardAmount == 0) && (this.printerState.VoucherAmount == 0))
		{
			this.printerState.PaymentLabel = StringDecoder.GetString(442634190);
			this.printerState.PaymentText = string.Empty.PadRight(5, this.printerState.Separator) + Pad(string.Format(StringDecoder.GetString(442634218), this.printerState.CashAmount), 40);
		} else if ((this.printerState.CashAmount == 0) && (this.printerState.CardAmount > 0) && (this.printerState.VoucherAmount == 0)) {
			this.printerState.PaymentLabel = StringDecoder.GetString(442634123);
			this.printerState.PaymentText = string.Empty.PadRight(5, this.printerState.Separator) + Pad(string.Format(StringDecoder.GetString(442634218), this.printerState.CardAmount), 40);
		} else if ((this.printerState.CashAmount == 0) && (this.printerState.CardAmount == 0) && (this.printerState.VoucherAmount > 0)) {
			this.printerState.PaymentLabel = StringDecoder.GetString(442634174);
			this.printerState.PaymentText = string.Empty.PadRight(5, this.printerState.Separator) + Pad(string.Format(StringDecoder.GetString(442634218), this.printerState.VoucherAmount), 40);
		} else if ((this.printerState.CashAmount > 0) && (this.printerState.CardAmount > 0) && (this.printerState.VoucherAmount == 0)) {
			this.printerState.PaymentLabel = StringDecoder.GetString(442634145);
			this.printerState.PaymentText = string.Empty.PadRight(5, this.printerState.Separator) + Pad(string.Format(StringDecoder.GetString(442634218), this.printerState.CashAmount)
				+ this.printerState.Separator.ToString() + string.Format(StringDecoder.GetString(442634218), this.printerState.CardAmount), 40);
		} else if ((this.printerState.CashAmount > 0) && (this.printerState.CardAmount == 0) && (this.printerState.VoucherAmount > 0)) {
			this.printerState.PaymentLabel = StringDecoder.GetString(442632276);
			this.printerState.PaymentText = string.Empty.PadRight(5, this.printerState.Separator) + Pad(string.Format(StringDecoder.GetString(442634218), this.printerState.CashAmount)
				+ this.printerState.Separator.ToString() + string.Format(StringDecoder.GetString(442634218), this.printerState.VoucherAmount), 40);
		}
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void CloseFiscal(out string documentNumber)
	{
		// Completes the journal in a fixed order: total, a tax entry for each used group, payment,
		// then change when HasPayment is set. It sends the whole document in one PrintDocument
		// command. The payment text and label come from the last Payment call, and no document
		// number is read back, so documentNumber is always null.
		this.AddLine(ReceiptLineKind.Total);

		if (this.printerState.TaxGroupUsed[0])
		{
			this.AddLine(ReceiptLineKind.TaxGroupA);
		}

		if (this.printerState.TaxGroupUsed[1])
		{
			this.AddLine(ReceiptLineKind.TaxGroupB);
		}

		if (this.printerState.TaxGroupUsed[2])
		{
			this.AddLine(ReceiptLineKind.TaxGroupC);
		}

		if (this.printerState.TaxGroupUsed[3])
		{
			this.AddLine(ReceiptLineKind.TaxGroupD);
		}

		if (this.printerState.TaxGroupUsed[4])
		{
			this.AddLine(ReceiptLineKind.TaxGroupE);
		}

		this.AddLine(ReceiptLineKind.Payment, this.printerState.PaymentText, this.printerState.PaymentLabel);

		if (this.printerState.HasPayment)
		{
			this.AddLine(ReceiptLineKind.Change);
		}

		// The count sent is LineCount, the number of journal entries. With allModelsAllowed this
		// is three more than the number of rows used. Example: 14 entries are sent as 14 followed
		// by one zero character.
		string document = this.printerState.Header + Pad(this.printerState.LineCount, 3) + this.printerState.Separator.ToString() + this.printerState.Journal;

		this.SendCommand(CommandCode.PrintDocument, this.defaultEnc.GetBytes(document));

		documentNumber = null;
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void PrintTextFiscal(string text, Warehouse.Business.Devices.DriverBase.TextAlign align)
	{
		// Converts the text the same way AddItem does, aligns it in 40 columns, then forces it to
		// exactly 40 characters behind a five-separator prefix. It only appends to the journal;
		// nothing is sent until the receipt is closed.
		text = this.defaultEnc.GetString(base.GetTextBytes(text, null));

		text = Warehouse.Business.Devices.DriverBase.GetAlignedString(text, 40, align);

		text = string.Empty.PadRight(5, this.printerState.Separator) + text.PadRight(40, this.printerState.Separator).Substring(0, 40);

		this.AddLine(ReceiptLineKind.Text, text);
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void RegisterCashExtended(double amount, string reason, string description)
	{
		// A zero amount returns before BeginReceipt, so no state is reset and nothing is printed.
		// The sign chooses the receipt mode, and only the absolute value is printed.
		if (amount > 0)
		{
			this.BeginReceipt(ReceiptMode.CashIn);
		} else if (amount < 0) {
			this.BeginReceipt(ReceiptMode.CashOut);
		} else {
			return;
		}

		// 28 separators, the amount in 11 characters and 6 separators make a 45-character line,
		// the same width as an empty entry in AddLine.
		string line = new String(this.printerState.Separator, 28)
			+ Pad(string.Format(StringDecoder.GetString(442634218), Math.Abs(amount)), 11)
			+ new String(this.printerState.Separator, 6);

		// Only a non-empty description adds a text entry, cut or padded to 40 characters.
		if (description != string.Empty)
		{
			description = this.defaultEnc.GetString(base.GetTextBytes(description, null));

			description = string.Empty.PadRight(5, this.printerState.Separator) + description.PadRight(40, this.printerState.Separator).Substring(0, 40);

			this.AddLine(ReceiptLineKind.Text, description);
		}

		this.AddLine(ReceiptLineKind.Item, line, StringDecoder.GetString(442649324) + this.printerState.SignMark);

		// The total entry holds 44 separators.
		this.AddLine(ReceiptLineKind.Total, new String(this.printerState.Separator, 44));

		// Sent right away, so no CloseFiscal call follows a cash receipt.
		string document = this.printerState.Header + Pad(this.printerState.LineCount, 3) + this.printerState.Separator.ToString() + this.printerState.Journal;

		this.SendCommand(CommandCode.PrintDocument, this.defaultEnc.GetBytes(document));
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void PaperFeed(int lines)
	{
		// PaperFeed, PaperCut and FeedAndCut all send PaperControl with two fields and differ only
		// in the fixed values used. PaperFeed and FeedAndCut format the line count with the same
		// format string.
		string parameters = lines.ToString(StringDecoder.GetString(442649324)) + this.printerState.Separator.ToString() + StringDecoder.GetString(442649324);

		this.SendCommand(CommandCode.PaperControl, this.defaultEnc.GetBytes(parameters));
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void PaperCut()
	{
		string parameters = StringDecoder.GetString(442649324) + this.printerState.Separator.ToString() + StringDecoder.GetString(442649331);

		this.SendCommand(CommandCode.PaperControl, this.defaultEnc.GetBytes(parameters));
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public void FeedAndCut(int lines)
	{
		// Takes PaperFeed's first field and PaperCut's second, so one command both feeds and cuts;
		// CloseNonFiscal uses it with 2 lines.
		string parameters = lines.ToString(StringDecoder.GetString(442649324)) + this.printerState.Separator.ToString() + StringDecoder.GetString(442649331);

		this.SendCommand(CommandCode.PaperControl, this.defaultEnc.GetBytes(parameters));
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void OpenNonFiscal(bool print)
	{
		// The print argument is ignored: the command always goes out after Prepare, with no
		// payload.
		this.Prepare();

		this.SendCommand(CommandCode.OpenNonFiscal, new byte[] { });
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void PrintTextNonFiscal(string text)
	{
		// Raw mode stays on until CloseNonFiscal, so every later SendCommand sends bare single
		// bytes instead of framed packets. Each text byte is sent as its own one-byte command.
		this.printerState.RawMode = true;

		byte[] textBytes = base.GetTextBytes(text, null);

		for (int i = 0; i < textBytes.Length; ++i)
		{
			this.SendCommand(textBytes[i], new byte[] { });
			// IEEERemainder is zero when i + 1 is a multiple of 40, so byte 10 follows every 40th
			// byte. Example: 85 bytes get it after the 40th and the 80th, and then bytes 13 and 10
			// end the text.
			if (Math.IEEERemainder(i + 1, 40) == 0)
			{
				this.SendCommand(10, new byte[] { });
			}
		}

		this.SendCommand(13, new byte[] { });
		this.SendCommand(10, new byte[] { });
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void CloseNonFiscal()
	{
		// Still in raw mode, so each call sends one byte. When device is false, five extra 13 and
		// 10 pairs are sent; when it is true, a framed FeedAndCut(2) follows instead.
		this.SendCommand(13, new byte[] { });
		this.SendCommand(10, new byte[] { });

		if (!this.device)
		{
			for (int i = 0; i < 5; ++i)
			{
				this.SendCommand(13, new byte[] { });
				this.SendCommand(10, new byte[] { });
			}
		}

		this.SendCommand(27, new byte[] { });
		this.SendCommand(27, new byte[] { });

		// Must be cleared before FeedAndCut, or its PaperControl command would go out as a single
		// raw byte without its parameters.
		this.printerState.RawMode = false;

		if (this.device)
		{
			this.FeedAndCut(2);
		}
	}

	private string ReadSerialNumber()
	{
		// Relies on ParseResponse taking the Status branch, which keeps the nonzero bytes among
		// the seven at offsets 16 to 22 of the reply.
		this.SendCommand(CommandCode.Status, new byte[] { });

		this.ParseResponse(this.LastResponse);

		return new string(this.defaultEnc.GetChars(this.ResponseData));
	}
	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void GetLastDocumentNumber(out string documentNumber)
	{
		// ParseResponse keeps the nonzero bytes among the 40 at offsets 20 to 59. A reply whose
		// code byte is not LastDocument is returned whole instead.
		this.SendCommand(CommandCode.LastDocument, this.defaultEnc.GetBytes(StringDecoder.GetString(442632287)));

		this.ParseResponse(this.LastResponse);

		documentNumber = new string(this.defaultEnc.GetChars(this.ResponseData));
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void GetSerialNumbers(out string number, out string fiscalNumber)
	{
		number = this.ReadSerialNumber();

		// No fiscal number is read; it is always empty.
		fiscalNumber = string.Empty;
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void GetStatus()
	{
		// SendCommand already decodes this same reply through CheckStatus, and the call below
		// clears the state and decodes it again.
		this.lastErrorState.Clear();

		this.SendCommand(CommandCode.Status, new byte[] { });

		this.CheckStatus(this.LastResponse);
	}
    /// <summary>
    /// Clears the error state and rebuilds it from LastResponse in this order: printer flags, paper
    /// flags, then the error code. SendCommand(CommandCode) ends with this call, so each framed
    /// command leaves lastErrorState describing its own reply.
    /// </summary>
    private void CheckStatus(byte[] response)
    {
        this.lastErrorState.Clear();

		this.CheckPrinterFlags();

		this.CheckPaperFlags();

		this.CheckErrorCode();
    }

	private void CheckErrorCode()
	{
		// The error code is four hexadecimal characters at offsets 8 to 11, and non-hex characters
		// make Convert.ToInt32 throw. Example: 0070 parses to 112 and falls in the range below;
		// 001F parses to 31 and goes to the switch.
		int errorCode = Convert.ToInt32(new String(new char[] { (char)this.LastResponse[8], (char)this.LastResponse[9], (char)this.LastResponse[10], (char)this.LastResponse[11] }), 16);

		// Codes 112 to 155 are handled as one block before the switch, so none in that range is
		// listed there.
		if ((errorCode >= 112) && (errorCode <= 155))
		{
			this.lastErrorState.SetError(StringDecoder.GetString(442653528));
			return;
		}

        // Codes not listed, including 0, leave the state as the flag checks set it. Code 8 is the
        // only one raised as a warning.
        switch (errorCode)
        {
			case 1:
			case 22:
			case 43:
			case 44:
			case 45:
			case 47:
			case 49:
			case 50:
			case 51:
			case 52:
			case 53:
			case 54:
			case 55:
			case 56:
			case 57:
			case 66:
			case 70:
			case 71:
			case 72:
			case 73:
			case 74:
			case 75:
			case 76:
			case 77:
			case 79:
			case 80:
				this.lastErrorState.SetError(StringDecoder.GetString(442650850));
				break;
			case 2:
				this.lastErrorState.SetError(StringDecoder.GetString(442650808));
				break;
			case 3:
				this.lastErrorState.SetError(StringDecoder.GetString(442650835));
				break;
			case 4:
			case 5:
			case 78:
				this.lastErrorState.SetError(StringDecoder.GetString(442660251));
				break;
			case 6:
			case 10:
			case 13:
			case 14:
			case 17:
			case 18:
			case 19:
			case 20:
			case 21:
			case 24:
			case 26:
			case 27:
			case 28:
			case 30:
			case 31:
			case 33:
			case 36:
			case 37:
			case 41:
			case 46:
			case 48:
				this.lastErrorState.SetError(StringDecoder.GetString(442652688));
				break;
			case 7:
				this.lastErrorState.SetError(StringDecoder.GetString(442632257));
				break;
			case 8:
				this.lastErrorState.SetWarning(StringDecoder.GetString(442653372));
				break;
			case 9:
			case 16:
				this.lastErrorState.SetError(StringDecoder.GetString(442632167));
				break;
			case 11:
				this.lastErrorState.SetError(StringDecoder.GetString(442632306));
				break;
			case 12:
				this.lastErrorState.SetError(StringDecoder.GetString(442662681));
				break;
			case 15:
				this.lastErrorState.SetError(StringDecoder.GetString(442650758));
				break;
			case 23:
				this.lastErrorState.SetError(StringDecoder.GetString(442653528));
				break;
			case 25:
			case 29:
				this.lastErrorState.SetError(StringDecoder.GetString(442656213));
				break;
			case 42:
			case 156:
			case 157:
			case 158:
				this.lastErrorState.SetError(StringDecoder.GetString(442653312));
				break;
			default:
				break;
            }
	}

	private void CheckPaperFlags()
	{
		// One byte built from the two hex characters at offsets 13 and 14; with a single byte,
		// index k of the bit array is bit k of that byte. Bits 3 and 6 must be set and bits 5 and
		// 7 clear, and bits 3, 6 and 7 share one message.
		BitArray paperFlags = this.ToBitArray(new []
			{
				Convert.ToByte(new String(new char[]{
						(char)this.LastResponse[13],
						(char)this.LastResponse[14]
					}), 16)
			});

		if (false == paperFlags[3])
		{
			this.lastErrorState.SetError(StringDecoder.GetString(442656804));
		}

		if (true == paperFlags[5])
		{
			this.lastErrorState.SetError(StringDecoder.GetString(442652537));
		}

		if (false == paperFlags[6])
		{
			this.lastErrorState.SetError(StringDecoder.GetString(442656804));
		}

		if (true == paperFlags[7])
		{
			this.lastErrorState.SetError(StringDecoder.GetString(442656804));
		}
	}

	private void CheckPrinterFlags()
	{
		// Two bytes built from offsets 3-4 and 5-6. ToBitArray puts the last byte first, so
		// indexes 4 to 7 tested here are bits 4 to 7 of the second byte; the first byte's bits sit
		// at indexes 8 to 15.
		BitArray printerFlags = this.ToBitArray(new []
			{
				Convert.ToByte(new String(new char[]{
						(char)this.LastResponse[3],
						(char)this.LastResponse[4]
					}), 16),
				Convert.ToByte(new String(new char[]{
						(char)this.LastResponse[5],
						(char)this.LastResponse[6]
					}), 16)
			});

		if (true == printerFlags[4])
		{
			this.lastErrorState.SetInformation(StringDecoder.GetString(442656451));
		}

		if (true == printerFlags[5])
		{
			this.lastErrorState.SetInformation(StringDecoder.GetString(442656304));
		}

		if (true == printerFlags[6])
		{
			this.lastErrorState.SetError(StringDecoder.GetString(442650835));
		}

		// Updated on every status check, so a later reply can change how raw sends and
		// CloseNonFiscal behave.
		this.device = (false == printerFlags[7]);
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void DailyZReport(bool print, out string reportNumber, out Dictionary<FiscalPrinterTaxGroup, double> taxTotals)
	{
		this.Prepare();

		// The Z and X reports send the same DailyReport command and differ only in the first
		// field. Neither reads a reply, so the report number is empty and the tax totals
		// dictionary has no entries.
		this.SendCommand(CommandCode.DailyReport, this.defaultEnc.GetBytes(StringDecoder.GetString(442647029) + this.printerState.Separator.ToString() + StringDecoder.GetString(442633642) + string.Empty.PadRight(3, this.printerState.Separator)));

		reportNumber = string.Empty;

		taxTotals = new Dictionary<FiscalPrinterTaxGroup, double>();
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void DailyXReport(bool print, out string reportNumber, out Dictionary<FiscalPrinterTaxGroup, double> taxTotals)
	{
		this.Prepare();

		this.SendCommand(CommandCode.DailyReport, this.defaultEnc.GetBytes(StringDecoder.GetString(442649926) + this.printerState.Separator.ToString() + StringDecoder.GetString(442633642) + string.Empty.PadRight(3, this.printerState.Separator)));

		reportNumber = string.Empty;

		taxTotals = new Dictionary<FiscalPrinterTaxGroup, double>();
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void DetailFMReportByNumbers(int startNumber, int endNumber)
	{
		this.Prepare();

		// Both numbers are clamped to 0..9999 and then ordered, so reversed or out-of-range input
		// still gives a valid range. Example: (120, 15) becomes 15 to 120, and (-3, 20000) becomes
		// 0 to 9999.
		startNumber = Math.Min(startNumber, 9999);
		startNumber = Math.Max(startNumber, 0);
		endNumber = Math.Min(endNumber, 9999);
		endNumber = Math.Max(endNumber, 0);

		int fromNumber = Math.Min(endNumber, startNumber);
		int toNumber = Math.Max(endNumber, startNumber);

		this.SendCommand(CommandCode.FiscalMemoryReport, this.defaultEnc.GetBytes(StringDecoder.GetString(442649316) + this.printerState.Separator.ToString()
			+ Pad(fromNumber, 8) + this.printerState.Separator.ToString()
			+ Pad(toNumber, 8)));
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void ShortFMReportByNumbers(int startNumber, int endNumber)
	{
		this.Prepare();

		// Same clamping and ordering as DetailFMReportByNumbers; only the first field differs.
		startNumber = Math.Min(startNumber, 9999);
		startNumber = Math.Max(startNumber, 0);
		endNumber = Math.Min(endNumber, 9999);
		endNumber = Math.Max(endNumber, 0);

		int fromNumber = Math.Min(endNumber, startNumber);
		int toNumber = Math.Max(endNumber, startNumber);

		this.SendCommand(CommandCode.FiscalMemoryReport, this.defaultEnc.GetBytes(StringDecoder.GetString(442647443) + this.printerState.Separator.ToString()
			+ Pad(fromNumber, 8) + this.printerState.Separator.ToString()
			+ Pad(toNumber, 8)));
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void DetailFMReportByDates(DateTime startDate, DateTime endDate)
	{
		this.Prepare();

		// Unlike the number reports, the dates go out in the order given, each formatted and
		// padded to 8 characters.
		this.SendCommand(CommandCode.FiscalMemoryReport, this.defaultEnc.GetBytes(StringDecoder.GetString(442647013) + this.printerState.Separator.ToString()
			+ Pad(startDate.ToString(StringDecoder.GetString(442632214)), 8) + this.printerState.Separator.ToString()
			+ Pad(endDate.ToString(StringDecoder.GetString(442632214)), 8)));
	}

	/// <exception cref="HardwareErrorException">Thrown when a Hardware Error error condition occurs.</exception>
	public override void ShortFMReportByDates(DateTime startDate, DateTime endDate)
	{
		this.Prepare();

		// Same layout as DetailFMReportByDates, with a different first field.
		this.SendCommand(CommandCode.FiscalMemoryReport, this.defaultEnc.GetBytes(StringDecoder.GetString(442655500) + this.printerState.Separator.ToString()
			+ Pad(startDate.ToString(StringDecoder.GetString(442632214)), 8) + this.printerState.Separator.ToString()
			+ Pad(endDate.ToString(StringDecoder.GetString(442632214)), 8)));
	}

	/// <summary>
	/// Frames a command as STX, the command byte, the password and a separator. A non-empty payload
	/// and another separator come next, then the checksum and ETX. With an empty payload the packet
	/// ends after the password's separator.
	/// </summary>
	private byte[] BuildPacket(byte command, IEnumerable<byte> payload)
	{
		List<byte> packet = new List<byte>();

		List<byte> payloadBytes = new List<byte>();

		payloadBytes.AddRange(payload);

		packet.Add(this.StxCode);

		packet.Add(command);
		{
			packet.AddRange(this.defaultEnc.GetBytes(this.printerState.Password));

			packet.Add((byte)this.printerState.Separator);
		}

		if (payloadBytes.Count != 0)
		{
			packet.AddRange(payload);

			packet.Add((byte)this.printerState.Separator);
		}

		int checksum = 0;

		// The sum runs from the command byte up to but not including the last byte, so STX and the
		// final separator are left out. Each byte 44 in that span is replaced with 46 before it is
		// summed, so the sum matches the bytes actually sent.
		for (int i = 1; i < (packet.Count - 1); ++i)
		{
			if (packet[i] == 44)
			{
				packet[i] = 46;
			}

			checksum += packet[i];
		}

		// The cast keeps only the low eight bits of the sum. Example: a sum of 419 (0x1A3) is
		// formatted as the byte 163 (0xA3).
		packet.AddRange(this.defaultEnc.GetBytes(string.Format(StringDecoder.GetString(442632197), (byte)checksum)));

		packet.Add(this.EtxCode);

		return packet.ToArray();
	}
	/// <summary>
	/// Every framed command is followed by a status decode of its reply, so a printer error code is
	/// recorded in lastErrorState rather than thrown here.
	/// </summary>
	private void SendCommand(CommandCode command, IEnumerable<byte> payload)
	{
		this.SendCommand((byte)command, payload);

		this.CheckStatus(this.LastResponse);
	}
    /// <summary>
    /// Tries up to ten times, with a 50 ms pause between attempts. A send timeout is ignored and
    /// the read still happens. A reply starting with STX or ACK is accepted; anything else, or no
    /// reply, is retried. After ten failures the error message depends on whether the last reply
    /// read was a NAK, and a HardwareErrorException is thrown.
    /// </summary>
    private void SendCommand(byte command, IEnumerable<byte> payload)
    {
        // In raw mode the command byte alone is the whole packet and the payload is ignored.
        byte[] packet = (this.printerState.RawMode ?
				new byte[] { command } :
				this.BuildPacket(command, payload));

		bool commandNotAcknowledged = false;

		for (int j = 0; j < 10; ++j)
		{
            try
            {
				this.Connector.SendMessage(packet);
			}
            catch (TimeoutException)
            {
            }

			// In raw mode with device false no reply is awaited: the byte is sent once and the
			// method returns.
			if (!this.device && this.printerState.RawMode)
			{
				return;
			}

			try
			{
				this.LastResponse = this.ReceiveResponse();

				if ((this.LastResponse[0] == this.StxCode) || (this.LastResponse[0] == this.AckCode))
				{
					List<byte> response = new List<byte>();

					// Removes every byte equal to AckCode, not just a leading one, so later
					// offsets shift if the reply contained that value elsewhere.
					foreach (byte b in this.LastResponse)
					{
						if (b != this.AckCode)
						{
							response.Add(b);
						}
					}

					this.LastResponse = response.ToArray();

					return;
				}

				// Only the most recent reply that was read decides the final message; an attempt
				// with no reply leaves the earlier value.
				commandNotAcknowledged = (this.LastResponse[0] == this.NakCode);
			}
			catch (CommandNotAcknowledgedException)
			{
			}

			Thread.Sleep(50);
		}

		if (commandNotAcknowledged)
		{
			this.lastErrorState.SetError(StringDecoder.GetString(442653312));
		} else {
			this.lastErrorState.SetError(StringDecoder.GetString(442653435));
		}

		throw new HardwareErrorException(this.lastErrorState);
    }
	/// <summary>
	/// Holds a command byte and its payload; the constructor sets the payload first, then the
	/// command.
	/// </summary>
	protected sealed class CommandPacket
	{
		private byte command;

		private IEnumerable<byte> payload;

		public CommandPacket(byte command, IEnumerable<byte> payload)
		{
			this.SetPayload(payload);

			this.SetCommand(command);
		}

		public byte GetCommand()
		{
			return this.command;
		}

		public void SetCommand(byte command)
		{
			this.command = command;
		}

		public IEnumerable<byte> GetPayload()
		{
			return this.payload;
		}

		public void SetPayload(IEnumerable<byte> payload)
		{
			this.payload = payload;
		}
	}

	/// <summary>
	/// Reads byte by byte and drops any bytes before the first STX or ACK. Reading stops at ETX, at
	/// an ACK while in raw mode, or at the first receive timeout. Each received byte resets the
	/// counter, so the ten-try limit counts only UnauthorizedAccessException failures in a row,
	/// each followed by a 500 ms wait. An empty result throws CommandNotAcknowledgedException,
	/// which SendCommand treats as a failed attempt.
	/// </summary>
	private byte[] ReceiveResponse()
	{
		List<byte> output = new List<byte>();

		for (int i = 0; i < 10; ++i)
		{
			try
			{
				byte data = this.Connector.ReceiveByte();

				i = 0;

				if ((output.Count != 0) || (data == this.StxCode) || (data == this.AckCode))
				{
					output.Add(data);
				}

				if ((data == this.AckCode) && (this.printerState.RawMode))
				{
					break;
				}

				if (data == this.EtxCode)
				{
					break;
				}
			} catch (TimeoutException) {
				break;
			} catch (System.UnauthorizedAccessException) {
				Thread.Sleep(500);
			}
		}

		if (output.Count == 0)
		{
			throw new CommandNotAcknowledgedException(StringDecoder.GetString(442659160));
		}

		return output.ToArray();
	}

	private void ParseResponse(byte[] response)
	{
		// Reads the reply code from the character at offset 1, the byte after STX once SendCommand
		// has removed ACKs. Status and LastDocument replies keep only the nonzero bytes from a
		// fixed window, and a reply shorter than that window throws IndexOutOfRangeException; any
		// other code copies the whole reply.
		this.LastResponseCode = (CommandCode)this.defaultEnc.GetChars(response, 1, 1)[0];

		List<byte> data = new List<byte>();

		switch (this.LastResponseCode)
		{
			case CommandCode.Status:
				for (int i = 0; i < 7; ++i)
				{
					if (response[i + 16] != 0)
					{
						data.Add(response[i + 16]);
					}
				}
				break;
			case CommandCode.LastDocument:
				for (int i = 0; i < 40; ++i)
				{
					if (response[i + 20] != 0)
					{
						data.Add(response[i + 20]);
					}
				}
				break;
			default:
				for (int i = 0; i < response.Length; ++i)
				{
					data.Add(response[i]);
				}
				break;
		}

		this.ResponseData = data.ToArray();
	}

	/// <summary>
	/// Each value is cast to a character and written as the first field of the receipt header.
	/// </summary>
	private enum ReceiptMode
	{
		Fiscal = 48,
		CashIn = 50,
		CashOut = 51
	}

	/// <summary>
	/// Each value is cast to int and written as the first field of a journal entry. Header,
	/// document and tax-group entries are added with empty text, which AddLine turns into 45
	/// separators.
	/// </summary>
	private enum ReceiptLineKind
	{
		DocumentNumber = 0,
		HeaderLine1 = 1,
		HeaderLine2 = 2,
		HeaderLine3 = 3,
		HeaderLine4 = 4,
		OperatorName = 5,
		TerminalNumber = 6,
		DocumentDate = 7,
		DocumentTime = 8,
		TitleLine = 10,
		Item = 11,
		Total = 12,
		Payment = 13,
		Change = 14,
		TaxGroupA = 15,
		TaxGroupB = 16,
		TaxGroupC = 17,
		TaxGroupD = 18,
		TaxGroupE = 19,
		Text = 99
	}

	/// <summary>
	/// Cast to byte as the second byte of each packet; ParseResponse casts the reply's second byte
	/// back to choose how to read the reply.
	/// </summary>
	protected enum CommandCode
	{
		Prepare = 49,
		OpenNonFiscal = 54,
		Status = 69,
		PaperControl = 82,
		PrintDocument = 83,
		FiscalMemoryReport = 89,
		LastDocument = 92,
		DailyReport = 95
	}

	/// <summary>
	/// Held in a field and always changed through this.printerState, so updates go to the stored
	/// struct, not to a copy.
	/// </summary>
	private struct PrinterState
	{
		/// <summary>
		/// Sent in every framed packet.
		/// </summary>
		public string Password;
		/// <summary>
		/// Char 0 after ResetState, the same value Pad fills with.
		/// </summary>
		public char Separator;
		public string Header;
		public string Journal;
		/// <summary>
		/// Number of journal entries so far, and the default row for the next one.
		/// </summary>
		public long LineCount;
		/// <summary>
		/// Five flags, slots 0 to 4 for groups A to E.
		/// </summary>
		public bool[] TaxGroupUsed;
		public double CashAmount;
		public double CardAmount;
		public double VoucherAmount;
		/// <summary>
		/// Holds a Cash or Advance amount only within one Payment call.
		/// </summary>
		public double PendingAmount;
		public string PaymentLabel;
		public string PaymentText;
		/// <summary>
		/// SignMark and AmountText are the code suffix and amount field for the next item line;
		/// only a discount line changes them.
		/// </summary>
		public string SignMark;
		public string AmountText;
		/// <summary>
		/// Set by PrintTextNonFiscal and cleared by CloseNonFiscal and ResetState.
		/// </summary>
		public bool RawMode;
		/// <summary>
		/// Set only by Payment's default branch; it makes CloseFiscal add a change entry.
		/// </summary>
		public bool HasPayment;
	}

	#endregion

	#region ILicenseConsumer

	/// <summary>
	/// Gets the consumer status.
	/// </summary>
	/// <value>The consumer status.</value>
	public Warehouse.Business.Licensing.LicenseConsumerStatus Status
	{
		get
		{
			// Valid only while Reinit has found an active license.
			return (this.license == null)
				? Warehouse.Business.Licensing.LicenseConsumerStatus.Invalid
				: Warehouse.Business.Licensing.LicenseConsumerStatus.Valid;
		}
	}

	/// <summary>
	/// Gets the type of the license code.
	/// </summary>
	/// <value>The license code.</value>
	public string LicenseType
	{
		get { return Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209)); }
	}

	/// <summary>
	/// Reinits the specified consumer.
	/// </summary>
	public void Reinit()
	{
		// Called from Initialize on every connect, so a newly active license takes effect on the
		// next Connect or a direct Reinit call.
		this.license = new LicenseManager ().FindActiveLicense (false);
	}

	#endregion
}

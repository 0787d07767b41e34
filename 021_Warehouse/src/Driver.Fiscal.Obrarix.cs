/*
 * Drives a serial fiscal printer by building text payloads, sending them through SendCommand and
 * reading the reply from responseData. Two fields carry the receipt between calls: dataState
 * records which kind of document is open, and currentTransactionHeader is prefixed to every item
 * and text line. An Open method resets counters and payments, starts data logging and sets the
 * header. AddItem sends each line, Payment only queues tenders in payments, and CloseFiscal reads
 * the fiscal number, resets both fields and finishes logging. GetStatus decodes a six-byte status
 * reply into lastErrorState flags, which Initialize and CancelFiscalOperation check for a receipt
 * left open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Warehouse.Business.Devices;
using Warehouse.Component.Documenting;
using Warehouse.Data;

/// <summary>
/// The fiscal driver base.
/// </summary>
/// <typeparam name="T0">The device connector type.</typeparam>
abstract partial class FiscalPrinterDriver5<T0> : ExtendedFiscalPrinterBase<T0> where T0 : DeviceConnector, new()
{
	#region Members

	/// <summary>
	/// The state of the current document.
	/// </summary>
	FiscalState dataState;

	/// <summary>
	/// The current transaction header.
	/// </summary>
	string currentTransactionHeader;

	/// <summary>
	/// The supported commands.
	/// </summary>
	HashSet<DeviceCommands> supportedCommands;

	#endregion

	/// <summary>
	/// Construct the instance.
	/// </summary>
	protected FiscalPrinterDriver5()
	{
	}

	#region IAddinDriver Members

	/// <summary>
	/// Returns a list of the supported commands.
	/// </summary>
	/// <value>The supported commands.</value>
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Built once on first access and cached, so later calls return the same set and later
			// changes to the base set are not picked up.
			if (this.supportedCommands == null)
			{
				// Starts from a copy of the base commands, then adds the five this driver handles
				// itself.
				this.supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				this.supportedCommands.Add(DeviceCommands.PrintDuplicate);
				this.supportedCommands.Add(DeviceCommands.PrintBarcode);
				this.supportedCommands.Add(DeviceCommands.GetSerialNumber);
				this.supportedCommands.Add(DeviceCommands.GetFiscalPrinterState);
				this.supportedCommands.Add(DeviceCommands.AddItem);
			}

			return this.supportedCommands;
		}
	}

	#endregion

	#region IFiscalPrinter Members

	/// <summary>
	/// Initializes the device, closing an opened receipt.
	/// </summary>
	public override void Initialize()
	{
		// Refreshes lastErrorState from the device so the opened-receipt check below sees current
		// flags.
		this.GetStatus();

		if (this.lastErrorState.Check("_ErrOpenedReceipt_"))
		{
			// A receipt left open on the device is closed by paying zero in cash; the three resets
			// after it make the driver's state match the device again.
			this.PrintPayment(0, PaymentType2.Cash); // do the payment

			// cleaning up.
			this.payments.Clear();
			this.dataState = FiscalState.None;
			this.currentTransactionHeader = null;
		}

		// Base initialization runs only after any hanging receipt has been closed.
		base.Initialize();
	}

	/// <summary>
	/// Opens a non-fiscal slip.
	/// </summary>
	public override void OpenNonFiscal(bool cutPaper)
	{
		// Gives non-fiscal text lines the serial-number header used by SendFiscalText;
		// CloseNonFiscal clears it.
		this.BindHeader();
	}

	/// <summary>
	/// Closes the non-fiscal slip.
	/// </summary>
	public override void CloseNonFiscal()
	{
		this.currentTransactionHeader = null;
	}

	/// <summary>
	/// Открывает фискальный чек.
	/// </summary>
	public override void OpenFiscal()
	{
		// Item count and payments are reset before logging starts. BindHeader then costs an extra
		// device round trip to read the serial number.
		this.itemCount = 0;
		this.dataState = FiscalState.ReceiptState;

		this.payments.Clear();
		this.Connector.StartDataLogging();
		this.BindHeader();
	}

	void BindHeader()
	{
		string serialNumber, ccnNumber;
		this.GetSerialNumbers(out serialNumber, out ccnNumber);

		// The header is the 8-character serial number plus a 0x1F separator, e.g. "12345678"
		// becomes "12345678\x1F".
		this.currentTransactionHeader = serialNumber + "\x1F";
	}

	/// <summary>
	/// Открывает фискальный чек (со специфическим форматированием реквизитов).
	/// </summary>
	/// <param name="usnNumber">The USN number.</param>
	public override void OpenFiscalUSNSale(string usnNumber)
	{
		this.itemCount = 0;
		this.dataState = FiscalState.USNSaleState;

		this.payments.Clear();
		this.Connector.StartDataLogging();

		// For USN sales the USN number itself is the header, and no 0x1F separator is appended
		// here.
		this.currentTransactionHeader = usnNumber;
	}

	/// <summary>
	/// Открывает фискальный чек сторнирования.
	/// </summary>
	/// <param name="usnNumber">The USN number.</param>
	/// <param name="prevUsnNumber">The previous USN number.</param>
	/// <param name="prevDate">The previous date.</param>
	/// <param name="prevFiscalNumber">The previous fiscal number.</param>
	public override void OpenFiscalUSNAnnul(string usnNumber, string prevUsnNumber, DateTime prevDate, string prevFiscalNumber)
	{
		this.itemCount = 0;
		this.dataState = FiscalState.USNAnnulState;

		this.payments.Clear();
		this.currentTransactionHeader = usnNumber;
		this.Connector.StartDataLogging();

		// The annul header goes to the device at once. prevUsnNumber passes through
		// PadOrTrimLeft(10, '0'), and the date is written as six digits (two-digit year, month,
		// day) followed directly by prevFiscalNumber.
		this.SendCommand(
			PrinterCommand.ReceiptHeader,
			DeviceCommands.OpenFiscalUSNAnnul,
			this.GetTextBytes(string.Format("Курсового пересчета на расчетную цену\x1F0000000000\x1F 0000002000\x1F{0}\x1F{1:yyMMdd}{2}", prevUsnNumber.PadOrTrimLeft(10, '0'), prevDate, prevFiscalNumber)));
	}

	/// <summary>
	/// Открывает фискальный чек возврата.
	/// </summary>
	/// <param name="usnNumber">The USN number.</param>
	/// <param name="prevUsnNumber">The previous USN number.</param>
	/// <param name="prevDate">The previous date.</param>
	/// <param name="prevFiscalNumber">The previous fiscal number.</param>
	public override void OpenFiscalUSNReturn(string usnNumber, string prevUsnNumber, DateTime prevDate, string prevFiscalNumber)
	{
		this.itemCount = 0;
		this.dataState = FiscalState.USNReturnState;

		this.payments.Clear();
		this.currentTransactionHeader = usnNumber;
		this.Connector.StartDataLogging();

		// Same payload as the annul header; only dataState and the DeviceCommands value differ.
		this.SendCommand(
			PrinterCommand.ReceiptHeader,
			DeviceCommands.OpenFiscalUSNReturn,
			this.GetTextBytes(string.Format("Курсового пересчета на расчетную цену\x1F0000000000\x1F 0000002000\x1F{0}\x1F{1:yyMMdd}{2}", prevUsnNumber.PadOrTrimLeft(10, '0'), prevDate, prevFiscalNumber)));
	}

	/// <summary>
	/// Печатает позицию.
	/// </summary>
	public override void AddItem(string plu, string itemName, double quantity, string unitOfMeasure, double unitPrice, double taxValue, double markupMarkdown, FiscalPrinterTaxGroup taxName, long markingCode = 0)
	{
		// A quantity or price below 0.01 makes the item a silent no-op: nothing is validated or
		// sent.
		if (quantity < .01 || unitPrice < .01)
		{
			return;
		}

		this.ValidateItem(quantity, unitPrice);

		uint taxIndex;
		// Maps tax groups A to 1, C to 3 and D to 4; every other group, B included, maps to 2.
		switch (taxName)
		{
			case FiscalPrinterTaxGroup.A:
				taxIndex = 1;
				break;
			case FiscalPrinterTaxGroup.C:
				taxIndex = 3;
				break;
			case FiscalPrinterTaxGroup.D:
				taxIndex = 4;
				break;
			default:
				taxIndex = 2;
				break;
		}

		if (string.IsNullOrEmpty(itemName))
		{
			// An empty name is replaced by a placeholder, and a name longer than 40 characters is
			// cut to its first 40.
			itemName = "*NO CODE";
		}
		else if (itemName.Length > 40)
		{
			itemName = itemName.Substring(0, 40);
		}

		// Only a positive markup is applied; a negative markupMarkdown leaves the price unchanged.
		// Example: 10.00 with 5 becomes 10.50.
		if (markupMarkdown > 0)
		{
			unitPrice += (unitPrice * (markupMarkdown / 100));
		}

		// Converts the price to hundredths and caps it at eight digits, e.g. 10.50 becomes 1050.
		unitPrice = Math.Round(unitPrice * 100, MidpointRounding.AwayFromZero);

		if (unitPrice > 99999999)
		{
			unitPrice = 99999999;
		}

		// Converts the quantity to thousandths and caps it the same way, e.g. 1.5 becomes 1500.
		quantity = Math.Round(quantity * 1000, MidpointRounding.AwayFromZero);

		if (quantity > 99999999)
		{
			quantity = 99999999;
		}

		// Payload: header, quantity, 0x1F, price, then the fixed '1', the tax digit, '0', '0' and
		// the name, with no separator after the price. Example: 1.5 at 10.50, group A, name "Tea"
		// gives header + "1500\x1F10501100Tea".
		StringBuilder builder = new StringBuilder();
		builder.Append(this.currentTransactionHeader);

		builder.Append(((int)quantity).ToString(CultureInfo.InvariantCulture));
		builder.Append('\x1F');

		builder.Append(((int)unitPrice).ToString(CultureInfo.InvariantCulture));

		builder.Append('1');

		builder.Append(taxIndex.ToString(CultureInfo.InvariantCulture));

		builder.Append('0');

		builder.Append('0');

		builder.Append(itemName);

		var fiscalCommand = PrinterCommand.SaleItem;
		// In annul and return documents, items are sent as returns rather than sales.
		if (this.dataState == FiscalState.USNAnnulState
			|| this.dataState == FiscalState.USNReturnState)
		{
			fiscalCommand = PrinterCommand.ReturnItem;
		}
		this.SendCommand(fiscalCommand, DeviceCommands.FiscalTransactionItem, this.GetTextBytes(builder.ToString()));
	}

	/// <summary>
	/// Регистрирует тип оплаты.
	/// </summary>
	public override void Payment(double amount, BasePaymentType paymentType, long paymentSubCode = 0)
	{
		// Only queues the tender for the closing step; nothing is sent here. Any type not listed,
		// including cash, is queued as Cash.
		switch (paymentType)
		{
			case BasePaymentType.Card:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.Card, amount));
				return;
			case BasePaymentType.GiftCertificate:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.GiftCertificate, amount));
				return;
			case BasePaymentType.FreeTender1:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.FreeTender1, amount));
				return;
			case BasePaymentType.FreeTender2:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.FreeTender2, amount));
				return;
			case BasePaymentType.FreeTender3:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.FreeTender3, amount));
				return;
			case BasePaymentType.FreeTender4:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.FreeTender4, amount));
				return;
			case BasePaymentType.FreeTender5:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.FreeTender5, amount));
				return;
			case BasePaymentType.FreeTender6:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.FreeTender6, amount));
				return;
			case BasePaymentType.FreeTender7:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.FreeTender7, amount));
				return;
			default:
				this.payments.Add(new ObjectsContainer<PaymentType2, double>(PaymentType2.Cash, amount));
				return;
		}
	}

	/// <summary>
	/// Печатает фискальный итог.
	/// </summary>
	public override void CloseFiscal(out string fiscalNumber)
	{
		string command;

		// The base close runs first; its out value is discarded and the variable is reused for the
		// status reply.
		base.CloseFiscal(out command);

		// Требуем фискальный номер.
		this.SendCommand(PrinterCommand.GetStatus, DeviceCommands.GetFiscalPrinterState, this.GetTextBytes("\x1F"));
		command = this.defaultEnc.GetString(this.responseData);
		// The first six characters of the status reply are taken as the fiscal number; a reply
		// shorter than six characters makes Substring throw.
		fiscalNumber = command.Substring(0, 6);

		// Resets the receipt state and stops the data logging started by the Open methods.
		this.dataState = FiscalState.None;
		this.currentTransactionHeader = null;

		this.Connector.FinishDataLogging();
	}

	/// <summary>
	/// Отменяет печать документа.
	/// </summary>
	public override void CancelFiscalOperation(out bool isClosed)
	{
		// isClosed stays false unless the device reports an opened receipt; when it does, the
		// receipt is closed with a zero cash payment.
		isClosed = false;
		this.GetStatus();

		if (this.lastErrorState.Check("_ErrOpenedReceipt_") == false)
		{
			return;
		}

		this.PrintPayment(0, PaymentType2.Cash); // do the payment
		isClosed = true;

		// cleaning up.
		this.payments.Clear();
		this.dataState = FiscalState.None;
		this.currentTransactionHeader = null;
	}

	/// <summary>
	/// Печатает текст комментария.
	/// </summary>
	protected override void SendFiscalText(string text)
	{
		// Each text line is prefixed with the current header; a null header adds nothing.
		this.SendCommand(
			PrinterCommand.PrintText,
			DeviceCommands.OpenNonFiscalDocument,
			this.GetTextBytes(this.currentTransactionHeader + text));
	}

	/// <summary>
	/// Повторяет последний документ.
	/// </summary>
	public override void PrintDuplicate()
	{
		// The command carries an empty payload.
		this.SendCommand(PrinterCommand.PrintDuplicate, DeviceCommands.PrintDuplicate, new byte[] { });
	}

	/// <summary>
	/// Печатает штрих-код.
	/// </summary>
	public override void PrintBarcode(BarcodeType type, string code, bool printCode)
	{
		string barcodeType;

		switch (type)
		{
			case BarcodeType.Code128:
				barcodeType = "CODE128";
				break;
			case BarcodeType.EAN8:
				barcodeType = "EAN8";
				break;
			default:
				barcodeType = "EAN13";
				break;
		}

		// Selects "NOCODE" when no fiscal document is open and "CODE" otherwise.
		string showCode = this.dataState == FiscalState.None ? "NOCODE" : "CODE";
		this.SendCommand(PrinterCommand.PrintBarcode, DeviceCommands.PrintBarcode, this.GetTextBytes(@"BAR39 \" + barcodeType + showCode + code));
	}

	/// <summary>
	/// Возвращает серийный номер и номер в ККН устройства.
	/// </summary>
	/// <param name="serialNumber">Serial number to print on the bill.</param>
	/// <param name="ccnNumber">CCN number to print on the bill.</param>
	public override void GetSerialNumbers(out string serialNumber, out string ccnNumber)
	{
		// The reply holds the serial number in characters 0–7 and the CCN number in 8–15; a reply
		// shorter than 16 characters makes Substring throw.
		this.SendCommand(PrinterCommand.GetSerialNumber, DeviceCommands.GetSerialNumber, new byte[] { });

		string decString = this.defaultEnc.GetString(this.responseData);
		serialNumber = decString.Substring(0, 8);
		ccnNumber = decString.Substring(8, 8);
	}

	/// <summary>
	/// Updates the device status.
	/// </summary>
	public override void GetStatus()
	{
		// Uses the same status command as CloseFiscal.
		this.SendCommand(PrinterCommand.GetStatus, DeviceCommands.GetFiscalPrinterState, this.GetTextBytes("\x1F"));

		// With no reply, only a warning is added; earlier flags stay because Clear has not yet
		// run.
		if (this.responseData == null || this.responseData.Length == 0)
		{
			this.lastErrorState.SetWarning("_DeviceNoResponse_");
			return;
		}

		// The decoded reply must be exactly six bytes, otherwise it is treated as no response.
		byte[] answer = this.defaultEnc.GetString(this.responseData).ToByteArray();
		this.lastErrorState.Clear();
		if (answer == null || answer.Length != 6)
		{
			this.lastErrorState.SetWarning("_DeviceNoResponse_");
			return;
		}

		// FIRST STATUS WORD \ FIRST BYTE (1)
		byte statusWord = answer[0];
		// First byte: bit 1 means low battery, bit 2 no tape, and mask 3 << 3 (0x18) means bit 3
		// or bit 4 set.
		if ((statusWord & (0x01 << 1)) != 0x00)
		{
			this.lastErrorState.SetInformation("_ErrLowBatt_");
		}

		if ((statusWord & (0x01 << 2)) != 0x00)
		{
			this.lastErrorState.SetWarning("_ErrNoTape_");
		}

		if ((statusWord & (3 << 3)) != 0x00)
		{
			this.lastErrorState.SetInformation("_ErrLiquidIndicators_");
		}

		// SECOND STATUS WORD \ ANOTHER BYTE (2)
		byte fStateWord = answer[1];
		// Second byte: bits 3 to 7 each record a separate CCN condition, with bits 4 to 6 set as
		// errors.
		if ((fStateWord & (1 << 3)) != 0x00)
		{
			this.lastErrorState.SetInformation("_ErrCCNOpened_");
		}

		if ((fStateWord & (1 << 4)) != 0x00)
		{
			this.lastErrorState.SetError("_ErrCCNError_");
		}

		if ((fStateWord & (1 << 5)) != 0x00)
		{
			this.lastErrorState.SetError("_ErrCCNOverflow_");
		}

		if ((fStateWord & (1 << 6)) != 0x00)
		{
			this.lastErrorState.SetError("_ErrCCNFault_");
		}

		if ((fStateWord & (1 << 7)) != 0x00)
		{
			this.lastErrorState.SetInformation("_ErrCCNDisconnected_");
		}

		// THIRD STATUS WORD \ YET ANOTHER BYTE (3)
		if ((answer[2] & (1 << 6)) != 0x00)
		{
			this.lastErrorState.SetInformation("_ErrOpenedReceipt_");
		}

		// FOURTH STATUS WORD \ THE LAST ONE (4)
		byte s4Word = answer[3];

		// Fourth byte: bits 2, 4, 5 and 6 are tested. Bit 6 is tested twice, so when it is set
		// both _ErrRollEnd_ and _ErrRolNotFound_ are recorded.
		if ((s4Word & (1 << 2)) != 0x00)
		{
			this.lastErrorState.SetError("_ErrPaperLenEnd_");
		}

		if ((s4Word & (1 << 4)) != 0x00)
		{
			this.lastErrorState.SetWarning("_ErrFPOutOfPapper_");
		}

		if ((s4Word & (1 << 5)) != 0x00)
		{
			this.lastErrorState.SetError("_ErrPaperStack_");
		}

		if ((s4Word & (1 << 6)) != 0x00)
		{
			this.lastErrorState.SetWarning("_ErrRollEnd_");
		}

		if ((s4Word & (1 << 6)) != 0x00)
		{
			this.lastErrorState.SetInformation("_ErrRolNotFound_");
		}
	}

	#endregion
}

/*
 * Drives a fiscal printer over a connector type chosen by the caller, and adds sale, credit-note
 * and return receipts that carry a barcode or invoice details. A receipt starts with one of the
 * Open methods. These zero the running balance and item count, which AddItem and SubTotal then
 * update and which Payment uses to cap amounts. Each command goes through SendMessage, and the
 * reply text in receivedArguments is split on tabs or commas, or matched with regular expressions,
 * to fill the out parameters. ParseStatus turns the reply's leading numeric code and an 8-byte
 * status block into errors, warnings and information on lastErrorState.
 */
using System;
using Warehouse.Business.Devices;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

// ReSharper disable once CheckNamespace
internal class UsnFiscalPrinter<TConnector> : ClPrinterDriverBase<TConnector>
	where TConnector : DeviceConnector, new()
{
	private HashSet<DeviceCommands> _supportedCommands;

	public UsnFiscalPrinter() : base()
	{
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Built on the first read and then cached: the base command set without PrintQRCode,
			// plus eight more commands. Because the base set is copied, later changes to it are
			// not seen here.
			if (_supportedCommands == null)
			{
				_supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				_supportedCommands.Remove(DeviceCommands.PrintQRCode);
				_supportedCommands.Add(DeviceCommands.OpenFiscalReceiptSaleUSN);
				_supportedCommands.Add(DeviceCommands.OpenFiscalReceiptCreditNoteUSN);
				_supportedCommands.Add(DeviceCommands.OpenFiscalReceiptReturnUSN);
				_supportedCommands.Add(DeviceCommands.GetRealTimeData);
				_supportedCommands.Add(DeviceCommands.SubTotal);
				_supportedCommands.Add(DeviceCommands.PrintBarcode);
				_supportedCommands.Add(DeviceCommands.PrintDuplicate);
				_supportedCommands.Add(DeviceCommands.GetLastDocumentNumberFromFiscalReceipt);
			}
			return _supportedCommands;
		}
	}

	public override void GetLastDocumentNumber(out string documentNumber)
	{
		SendMessage(0x4c, DeviceCommands.GetLastDocumentNumberFromFiscalReceipt);
		// The reply is tab-separated: field 2 is the document number, and fields 4 and 5 are read
		// as total and paid amounts. Shorter replies give an empty number or 0.
		var res = defaultEnc.GetString(receivedArguments).Split('\x09');
		documentNumber = res.Length > 2 ? res[2] : String.Empty;
		var total = res.Length > 4 ? Convert.ToDouble(res[4], CultureInfo.InvariantCulture) : 0;
		var paid = res.Length > 5 ? Convert.ToDouble(res[5], CultureInfo.InvariantCulture) : 0;
		// When the total exceeds the paid amount, for example 25.50 against 20.00, the cached
		// lastFiscalReceiptNumber is returned instead of field 2.
		if (total > paid) documentNumber = lastFiscalReceiptNumber;
	}

	public override void OpenFiscal()
	{
		// Reset before sending so that AddItem and Payment start from an empty receipt; the same
		// three steps open each of the four Open methods here.
		balance = 0;
		itemCountInReceipt = 0;
		Connector.StartDataLogging();
		SendMessage(0x30, DeviceCommands.OpenFiscalReceiptSale, defaultEnc.GetBytes(StringDecoder.GetString(442655284) + operatorPassword + StringDecoder.GetString(442655293)));
	}

	public override void OpenFiscalUSNSale(string barcode)
	{
		balance = 0;
		itemCountInReceipt = 0;
		Connector.StartDataLogging();
		// Same payload as OpenFiscal, with ')' and the barcode inserted after the operator
		// password.
		SendMessage(0x30, DeviceCommands.OpenFiscalReceiptSaleUSN, defaultEnc.GetBytes(StringDecoder.GetString(442655284) + operatorPassword + ')' + barcode + StringDecoder.GetString(442655293)));
	}

	public override void OpenFiscalUSNAnnul(string serialNumber_PersonalNumber, string invoiceNum, DateTime invoiceDate, string fiscalCode)
	{
		balance = 0;
		itemCountInReceipt = 0;
		Connector.StartDataLogging();
		// The payload is the password followed by ");", then the invoice number, date, fiscal code
		// and serial or personal number joined by ';'. The '/' in the date format is the current
		// culture's date separator, so it is not always a slash.
		SendMessage(0x2B, DeviceCommands.OpenFiscalReceiptCreditNoteUSN, defaultEnc.GetBytes(String.Format("{0});{1};{2:dd/MM/yy};{3};{4}", operatorPassword, invoiceNum, invoiceDate, fiscalCode, serialNumber_PersonalNumber)));
	}

	public override void OpenFiscalUSNReturn(string serialNumber_PersonalNumber, string invoiceNumber, DateTime invoiceDate, string fiscalCode)
	{
		balance = 0;
		itemCountInReceipt = 0;
		Connector.StartDataLogging();
		// Sends the same command code and payload layout as OpenFiscalUSNAnnul; only the
		// DeviceCommands value passed to SendMessage differs.
		SendMessage(0x2B, DeviceCommands.OpenFiscalReceiptReturnUSN, defaultEnc.GetBytes(String.Format("{0});{1};{2:dd/MM/yy};{3};{4}", operatorPassword, invoiceNumber, invoiceDate, fiscalCode, serialNumber_PersonalNumber)));
	}

	public override void AddItem(string articleCode, string articleName, double itemQuantity, string unitOfMeasure,
		double articlePrice, double itemDiscountAmount, double itemDiscountPercent, FiscalPrinterTaxGroup itemTaxGroup,
		long itemId = 0)
	{
		CheckItemLimits(itemQuantity, articlePrice);
		articleName = Str.FilterControlCharacters(articleName);
		articleName = Str.Trim(articleName, itemNameCharsPerLine);
		// The fields are tab-separated: name, tax group, an optional '-', price and quantity. The
		// ';'-delimited discount and unit parts follow, closed by ')'.
		var sb = new StringBuilder(articleName);
		sb.Append('\t');
		sb.Append(TaxGroupToString(itemTaxGroup));
		sb.Append('\t');
		// A negative quantity is sent as a positive value with '-' before the price, and sign
		// keeps the direction for the balance update; for example, -2 produces '-' and '2.000'.
		var sign = 1;
		if (itemQuantity < 0)
		{
			sb.Append('-');
			itemQuantity = -itemQuantity;
			sign = -1;
		}
		var nfi = new NumberFormatInfo { NumberDecimalSeparator = priceDecimalSeparator, NumberGroupSeparator = String.Empty };
		// The price is rounded half away from zero and then capped, so 12.345 becomes 12.35. It is
		// written with priceDecimalSeparator and no group separator.
		articlePrice = Math.Round(articlePrice, 2, MidpointRounding.AwayFromZero);
		articlePrice = Math.Min(articlePrice, maxItemPrice);
		sb.Append(articlePrice.ToString("0.00", nfi)); // format cif pret item,0000000.00
		// The quantity is rounded to 3 decimals and kept between 0 and maxItemQuantity. The shared
		// NumberFormatInfo is switched to the quantity separator here and back to the price
		// separator for the discount.
		itemQuantity = Math.Round(itemQuantity, 3, MidpointRounding.AwayFromZero);
		itemQuantity = Math.Min(itemQuantity, maxItemQuantity);
		itemQuantity = Math.Max(itemQuantity, 0);
		nfi.NumberDecimalSeparator = quantityDecimalSeparator;
		sb.Append('\t');
		sb.Append(itemQuantity.ToString("0.000", nfi)); // format cif cantite,000000.000
		// The percent is clamped to ±99.99, so 150 is sent as ';x,+99.99' and -5 as ';x,-5.00'. A
		// value that rounds to zero sends ';x,0'.
		itemDiscountPercent = Math.Round(itemDiscountPercent, 2, MidpointRounding.AwayFromZero);
		itemDiscountPercent = Math.Min(itemDiscountPercent, 99.99);
		itemDiscountPercent = Math.Max(itemDiscountPercent, -99.99);
		if (!itemDiscountPercent.IsZero())
		{
			// discount options are not used, so discount is always percentage
			nfi.NumberDecimalSeparator = priceDecimalSeparator;
			sb.AppendFormat(";x,{0}{1}", itemDiscountPercent > 0 ? '+' : '-', Math.Abs(itemDiscountPercent).ToString("0.00", nfi));
		}
		else
		{
			sb.Append(";x,0");
		}
		// The unit of measure is cut to its first six characters.
		sb.Append(";D" + Str.First(unitOfMeasure, 6) + ")");
		// The balance is updated from the signed, rounded and clamped values, the same ones
		// written into the command.
		ICLPrinter<TConnector>.IncrementBalance(itemQuantity * sign, articlePrice, itemDiscountPercent, ref balance);
		SendMessage(0x31, DeviceCommands.AddItem, GetTextBytes(sb.ToString(), null));
	}

	public override void SubTotal(bool showTotalAmount, bool printAtBottom, double totalDiscountAmount)
	{
		// With a discount, a recursive call with zero discount first sends a plain subtotal, and
		// the discounted one follows. The "SubTotal" text is therefore printed three times: once
		// by the inner call, then before and after the discounted command.
		if (totalDiscountAmount > 0)
		{
			SubTotal(showTotalAmount, printAtBottom, 0);
		}

		PrintTextFiscal("SubTotal");
		var sb = new StringBuilder();
		sb.Append(showTotalAmount ? '1' : '0');
		sb.Append('\t');
		sb.Append(printAtBottom ? '1' : '0');
		sb.Append('\t');
		if (totalDiscountAmount > 0)
		{
			var nfi = new NumberFormatInfo { NumberDecimalSeparator = priceDecimalSeparator, NumberGroupSeparator = String.Empty };
			// Written in the default number format with a leading minus, so 5.5 gives ',-5.5'. It
			// is also subtracted from the balance, so Payment caps against the discounted total;
			// zero or negative discounts send ',0' and leave the balance alone.
			sb.Append(",-" + totalDiscountAmount.ToString(nfi)); // format cif suma inc sau scaz
			balance -= totalDiscountAmount;
		}
		else
		{
			sb.Append(",0"); // format cif suma inc sau scaz
		}
		sb.Append('\t');
		SendMessage(0x33, DeviceCommands.SubTotal, defaultEnc.GetBytes(sb.ToString()));
		if (totalDiscountAmount > 0)
		{
			PrintTextFiscal("SubTotal");
		}
	}

	public override void Payment(double amount, BasePaymentType paymentType, long id = 0)
	{
		// Non-Rest payments above the running balance are lowered to it, so 15 against a balance
		// of 10 sends 10; Rest payments pass through unchanged.
		if (balance < amount && paymentType != BasePaymentType.Rest)
		{
			amount = balance;
		}
		base.Payment(amount, paymentType, id);
	}

	public override void GetSerialNumbers(out string serialNumber,out string nationalTaxCode)
	{
		SendMessage(0x5A, DeviceCommands.GetSerialNumbers);
		var values = defaultEnc.GetString(receivedArguments);
		// For a reply such as '0 ,a,1,+2,3,ABC1,RO45', the first alternative matches with group 5
		// = '3' as the serial number and group 6 = 'ABC1' as the tax code. Groups 5 and 6 only
		// capture inside that first alternative.
		var match = Regex.Match(values, @"^\d+ *(,(\w*),(\d+),([-+]\d+),(\d+),(\w+),((RO)?\d+)|\w+\*M\d+\*AV(SP)?\d+)$");
		if (match.Success)
		{
			serialNumber = match.Groups[5].Value;
			nationalTaxCode = match.Groups[6].Value;
		}
		else
		{
			// The fallback drops everything up to the first space; Math.Min keeps Substring in
			// range when that space is the last character. It then needs at least six
			// comma-separated fields and takes fields 4 and 5; fewer fields throw
			// HardwareErrorException.
			var spaceIndex = values.IndexOf(' ');
			if (spaceIndex > 0)
			{
				values = values.Substring(Math.Min(spaceIndex + 1, values.Length));
			}
			var array = values.Split(',');
			if (array.Length < 6)
			{
				throw new HardwareErrorException(new ErrorState("Card fiscal inexistent sau descarcat!", HardwareErrorSeverity.Error), null);
			}
			serialNumber = array[4];
			nationalTaxCode = array[5];
		}
	}

	public override void CancelFiscalOperation(out bool isInFiscalReceipt)
	{
		// Cancellation is left entirely to CancelFiscalOperationWithAnnul, which also sets
		// isInFiscalReceipt.
		CancelFiscalOperationWithAnnul(out isInFiscalReceipt);
	}

	public override void GetFiscalReceiptStatus(bool idLogAvailable, out bool isOpen, out int itemCount, out double subtotalAmount, out double totalPaidAmount)
	{
		// Uses the same command code as GetLastDocumentNumber but reads other fields. The receipt
		// counts as open when field 1 is "0" to "3"; field 3 is the item count; fields 4 and 5 are
		// parsed with '.' as the decimal separator. Non-numeric fields make int.Parse or
		// double.Parse throw FormatException.
		SendMessage(0x4C, DeviceCommands.GetFiscalReceiptStatus);
		var array = defaultEnc.GetString(receivedArguments).Split('\x09');
		if (array.Length < 6)
		{
			throw new HardwareErrorException(new ErrorState("Raspuns incorect la coamda UIdF", HardwareErrorSeverity.Error), null);
		}
		isOpen = array[1].IsIn("0", "1", "2", "3");
		itemCount = int.Parse(array[3]);
		var nfi = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = String.Empty };
		subtotalAmount = double.Parse(array[4], nfi);
		totalPaidAmount = double.Parse(array[5], nfi);
	}

	public override void PrintDuplicate()
	{
		SendMessage(0x6D, DeviceCommands.PrintDuplicate);
	}

	public override void PrintBarcode(BarcodeType barcodeType, string barcodeData, bool wideFormat)
	{
		int printType;
		// EAN8 is sent as type 1 with a check digit computed over the first 7 characters; every
		// other BarcodeType is sent as type 2 with one computed over the first 12. The digit is
		// appended to the full input string, and input shorter than 7 or 12 characters makes
		// Substring throw ArgumentOutOfRangeException.
		if (barcodeType == BarcodeType.EAN8)
		{
			printType = 1;
			barcodeData += BarcodeEANGenerator.CalculateModulo10Checksum(barcodeData.Substring(0, 7));
		}
		else
		{
			printType = 2;
			barcodeData += BarcodeEANGenerator.CalculateModulo10Checksum(barcodeData.Substring(0, 12));
		}
		SendMessage(0x54, DeviceCommands.PrintBarcode, GetTextBytes(string.Format("{0}){1}", printType, barcodeData), null));
	}

	public override void OpenCashDrawer()
	{
		// When openCashDrawerEnabled is false, the call returns without contacting the device.
		if (openCashDrawerEnabled)
		{
			SendMessage(0x6A, DeviceCommands.OpenCashDrawer, GetTextBytes("0", null));
		}
	}

	protected override void ParseStatus(Byte[] args)
	{
		// Cleared first so that only conditions from this reply remain. The leading signed integer
		// is read from receivedArguments, not from args, and a reply without one skips the switch.
		lastErrorState.Clear();
		var match = Regex.Match(defaultEnc.GetString(receivedArguments), @"^(-?\d+)");
		if (match.Success)
		{
			// Zero means no error, the listed codes map to shared messages, and any other code
			// falls to the default error. A number too large for an int makes Convert.ToInt32
			// throw OverflowException.
			switch (Convert.ToInt32(match.Groups[1].Value))
			{
				case 0:
					break;
				case -100116:
				case -100115:
				case -100113:
				case -100112:
				case -100111:
				case -100110:
				case -100109:
				case -100107:
				case -100106:
				case -100104:
				case -100103:
				case -100101:
				case -100100:
					lastErrorState.SetError(StringDecoder.GetString(442650850));
					break;
				case -100102:
					lastErrorState.SetError(StringDecoder.GetString(442650758));
					break;
				case -100105:
					lastErrorState.SetError(StringDecoder.GetString(442650831));
					break;
				case -100108:
				case -100114:
					lastErrorState.SetError(StringDecoder.GetString(442650835));
					break;
				case -102000:
					lastErrorState.SetError(StringDecoder.GetString(442655560));
					break;
				case -102002:
					lastErrorState.SetError(StringDecoder.GetString(442655609));
					break;
				case -104000:
				case -104011:
				case -104012:
					lastErrorState.SetError(StringDecoder.GetString(442650808));
					break;
				case -105001:
				case -105010:
					lastErrorState.SetError(StringDecoder.GetString(442650895));
					break;
				case -105009:
					lastErrorState.SetWarning("Memoria TAM este aproape plina (99% din capacitate)");
					break;
				default:
					lastErrorState.SetError("Card fiscal inexistent sau descarcat!");
					break;
			}
		}

		// The flag checks need exactly 8 bytes; bytes 0, 1, 2, 4 and 5 are tested bit by bit, and
		// bytes 3, 6 and 7 are not examined. Several bits can be set at once: 0x22 in byte 0 runs
		// both the 0x02 and 0x20 branches.
		if (args != null && args.Length == 8)
		{
			var cd = args[0];
			if ((cd & 0x01) != 0)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653358));
			}
			if ((cd & 0x02) != 0)
			{
				lastErrorState.SetError("Raport Z emis!");
			}
			if ((cd & 0x04) != 0)
			{
				lastErrorState.SetWarning("Memoria TAM este aproape plina (99% din capacitate)!");
			}
			if ((cd & 0x10) != 0)
			{
				lastErrorState.SetError("Acoperire");
			}
			if ((cd & 0x20) != 0)
			{
				lastErrorState.SetError("Card fiscal inexistent sau descarcat!");
			}
			if ((cd & 0x40) != 0)
			{
				lastErrorState.SetInformation("JournalOpen");
			}
			var cls = args[1];
			if ((cls & 0x01) != 0)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653528));
			}
			if ((cls & 0x02) != 0)
			{
				lastErrorState.SetError("Hartie epuizata");
			}
			var ceb = args[2];
			if ((ceb & 0x01) != 0)
			{
				lastErrorState.SetInformation(StringDecoder.GetString(442652537));
			}
			if ((ceb & 0x02) != 0)
			{
				lastErrorState.SetInformation("Hartie aproape epuizata (verificati imprimanta)");
			}
			if ((ceb & 0x04) != 0)
			{
				lastErrorState.SetInformation(StringDecoder.GetString(442650895));
			}
			if ((ceb & 0x08) != 0)
			{
				lastErrorState.SetInformation("RTC necesita reprogramare");
			}
			if ((ceb & 0x10) != 0)
			{
				lastErrorState.SetInformation("Memoria TAM este aproape plina (99% din capacitate)");
			}
			if ((ceb & 0x20) != 0)
			{
				lastErrorState.SetInformation("Trebuie efectuat Raport Z cu reset!");
			}
			var dcb = args[4];
			if ((dcb & 0x01) != 0)
			{
				lastErrorState.SetError(StringDecoder.GetString(442650758));
			}
			if ((dcb & 0x04) != 0)
			{
				lastErrorState.SetInformation("Raportul zilnic a fost efectuat");
			}
			if ((dcb & 0x08) != 0)
			{
				lastErrorState.SetInformation("Raportul saptamanal a fost efectuat");
			}
			if ((dcb & 0x10) != 0)
			{
				lastErrorState.SetError(StringDecoder.GetString(442650835));
			}
			if ((dcb & 0x20) != 0)
			{
				lastErrorState.SetError(StringDecoder.GetString(442650850));
			}
			if ((dcb & 0x40) != 0)
			{
				lastErrorState.SetError(StringDecoder.GetString(442650850));
			}
			var deb = args[5];
			if ((deb & 0x02) != 0)
			{
				lastErrorState.SetInformation("Eroare citire corp RFID");
			}
			if ((deb & 0x08) != 0)
			{
				lastErrorState.SetInformation("Index capsula depasit");
			}
			if ((deb & 0x10) != 0)
			{
				lastErrorState.SetInformation("CUI sau ANAF neconfigurat");
			}
		}
		else
		{
			// Args that are null or not 8 bytes long add this warning even when the numeric code
			// was 0.
			lastErrorState.SetWarning("Raspuns incorect la coamda UIdF");
		}
	}

	public override void Reinit()
	{
		// Replaces currentLicense with the result of a fresh LicenseManager lookup.
		currentLicense = new LicenseManager ().FindActiveLicense (true);
	}
}

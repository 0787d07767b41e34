/*
 * Drives a serial fiscal printer with a customer display. Receipt, payment, VAT, text-field, logo,
 * barcode, report and display requests become argument bytes that the inherited SendMessage sends
 * under a one-byte command code; replies are read back from receivedArguments. Connect configures
 * the port, baud rate, password and code page 1250 before the base connects. Initialize then reads
 * status, closes documents that ParseStatus flagged as still open, and sizes text and logo widths
 * from the device constants. It also registers the driver as a license consumer, which Dispose
 * undoes.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Ports;
using System.Collections.Generic;
using System.Globalization;
using Mono.Addins;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Devices;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Drawing = System.Drawing;

/// <summary>
/// Mono.Addins discovers the driver through this extension path.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalPrinter2 : LicensedPrinterDriver3<SerialDeviceConnector>, IExternalDisplayController
{
	/// <summary>
	/// Filled by GetSerialNumbers during Initialize.
	/// </summary>
	private string fiscalSerial;
	/// <summary>
	/// Last text written to each display line, compared by DisplayUpperText and DisplayLowerText to
	/// skip resending the same text. DisplayClear and DisplayShowDateTime set both to null so the
	/// next non-null text is always sent.
	/// </summary>
	private string lastDisplayLineUp = string.Empty;
	private string lastDisplayLineDown = string.Empty;

	public SerialFiscalPrinter2() : base()
	{
	}

	/// <summary>
	/// Builds a new dictionary on each call with seven fixed keys: five set to true, one to a fixed
	/// string and one to 115200.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442650061), true);
		attributes.Add(StringDecoder.GetString(442648955), true);
		attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		attributes.Add(StringDecoder.GetString(442650084), true);
		attributes.Add(StringDecoder.GetString(442650001), 115200);
		attributes.Add(StringDecoder.GetString(442648881), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}

	/// <summary>
	/// Both entries share the same first string and differ only in the second.
	/// </summary>
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] {
			new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442630357)),
			new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442630337))
		};
	}

	/// <summary>
	/// Built lazily by SupportedCommands and then reused for the driver's lifetime.
	/// </summary>
	private HashSet<DeviceCommands> commands;

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if (commands == null)
			{
				// Copies the base set instead of adding to it, so the base collection is left
				// unchanged; every later get returns this same instance.
				commands = new HashSet<DeviceCommands>(base.SupportedCommands);

				commands.Add(DeviceCommands.SetVatRates);
				commands.Add(DeviceCommands.SetBarcodeHeight);
				commands.Add(DeviceCommands.GetBarcodeHeight);
				commands.Add(DeviceCommands.SetGraphicalLogoBitmap);
				commands.Add(DeviceCommands.SetTextField);
				commands.Add(DeviceCommands.GetTextField);
				commands.Add(DeviceCommands.SetPaymentTypeNames);
				commands.Add(DeviceCommands.GetPaymentTypeNames);
				commands.Add(DeviceCommands.DisplayClear);
				commands.Add(DeviceCommands.DisplayLowerText);
				commands.Add(DeviceCommands.DisplayUpperText);
				commands.Add(DeviceCommands.DisplayWriteDateTime);
				commands.Add(DeviceCommands.PrintBarcode);
				commands.Add(DeviceCommands.GetVatRates);
				commands.Add(DeviceCommands.GetConstants);
				commands.Add(DeviceCommands.SetPrintFonts);
				commands.Add(DeviceCommands.RAMResetsReport);
				commands.Add(DeviceCommands.VATRateChangesReport);
				commands.Add(DeviceCommands.RegisterCashExtended);
				commands.Add(DeviceCommands.PrintGraphicalLogo);
			}

			return commands;
		}
	}

	public override FiscalPrinterTaxGroup DefaultTaxGroup
	{
		get { return FiscalPrinterTaxGroup.A; }
	}

	public override void Initialize()
	{
		// Status must be read first so that lastErrorState reflects the printer before the checks
		// below.
		GetStatus();

		// Check for unfinished operations and finish them
		if (lastErrorState.Check(new string[] { StringDecoder.GetString(442656164) }))
		{
			bool r;
			CancelFiscalOperation(out r);
		}
		if (lastErrorState.Check(new string[] { StringDecoder.GetString(442656131) }))
			CloseNonFiscal();

		// Get constants
		Dictionary<string, string> constants;
		GetConstants(out constants);
		// GetConstants keys fields by a prefix plus a 1-based position. int.Parse throws if a key
		// is missing or a field is not an integer. The width and display fields below must be set
		// before SetGraphicalLogoBitmap, AddItem and RegisterCashExtended use them.
		graphicalLogoWidth = int.Parse(constants[StringDecoder.GetString(442658710)]);
		graphicalLogoHeight = int.Parse(constants[StringDecoder.GetString(442658719)]);
		fiscalTextCharsPerLine = int.Parse(constants[StringDecoder.GetString(442656862)]);
		// Both widths come from the same constant. For a value of 48, fiscal text gets 48
		// characters per line, while non-fiscal text and item names get 44.
		nonFiscalTextCharsPerLine = int.Parse(constants[StringDecoder.GetString(442656862)]) - 4;
		displayCharsPerLine = int.Parse(constants[StringDecoder.GetString(442630390)]);
		itemNameCharsPerLine = fiscalTextCharsPerLine - 4;

		// Read fiscal printer serials
		string posSerial;
		GetSerialNumbers(out fiscalSerial, out posSerial);

		Reinit();

		BusinessDomain.RegisterLicenseConsumer(this);
	}
	/// <summary>
	/// Port, baud rate, password and encoding are only applied while disconnected, but base.Connect
	/// runs in both cases.
	/// </summary>
	public override void Connect(ConnectParametersCollection pc)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(pc);
			Connector.SetBaudRate(pc, 9600);
			SetPassword(pc);

			SetEncoding(1250);
		}
		base.Connect(pc);
	}

	/// <summary>
	/// Sends six rates, A to F, as one comma-separated argument under command 0x60. A null rate is
	/// sent as a fixed placeholder string.
	/// </summary>
	public override void SetVATRates(double? vatA, double? vatB, double? vatC, double? vatD, double? vatE, double? vatF)
	{
		StringBuilder taxes = new StringBuilder();
		taxes.Append(FormatVATRate(vatA));
		taxes.Append(',');
		taxes.Append(FormatVATRate(vatB));
		taxes.Append(',');
		taxes.Append(FormatVATRate(vatC));
		taxes.Append(',');
		taxes.Append(FormatVATRate(vatD));
		taxes.Append(',');
		taxes.Append(FormatVATRate(vatE));
		taxes.Append(',');
		taxes.Append(FormatVATRate(vatF));

		SendMessage((byte)0x60, DeviceCommands.SetVatRates, GetTextBytes(taxes.ToString()));
	}

	private static string FormatVATRate(double? value)
	{
		if (value == null)
			return StringDecoder.GetString(442630392);

		// Clamps to the range -99.99 to 99.99, so 120 becomes 99.99. The decimal separator is
		// fixed here instead of taken from the current culture.
		value = Math.Max((double)value, -99.99);
		value = Math.Min((double)value, 99.99);

		NumberFormatInfo fi = new NumberFormatInfo();
		fi.NumberDecimalSeparator = StringDecoder.GetString(442646989);

		return ((double)value).ToString(StringDecoder.GetString(442651935), fi);
	}

	public override void SetBarcodeHeight(int height)
	{
		// Clamps to the range 3 to 240, so 500 becomes 240 and 1 becomes 3. Set and get share
		// command 0x2B and differ only in the leading argument.
		height = Math.Min(height, 240);
		height = Math.Max(height, 3);

		StringBuilder data = new StringBuilder(StringDecoder.GetString(442652262));

		data.Append(height);

		SendMessage((byte)0x2B, DeviceCommands.SetBarcodeHeight, GetTextBytes(data.ToString()));
	}
	public override void GetBarcodeHeight(out int height)
	{
		SendMessage((byte)0x2B, DeviceCommands.GetBarcodeHeight, defaultEnc.GetBytes(StringDecoder.GetString(442630380)));

		// If the reply does not parse, TryParse leaves height at 0.
		int.TryParse(defaultEnc.GetString(receivedArguments), out height);
	}

	public override void SetGraphicalLogoBitmap(string filename)
	{
		if (string.IsNullOrEmpty(filename))
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442660251), HardwareErrorSeverity.Error), null);

		Drawing.Bitmap bitmap;
		try
		{
			bitmap = new Drawing.Bitmap(filename);
		}
		catch (ArgumentException ex)
		{
			// File does not exist or is not a valid image
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442660251), HardwareErrorSeverity.Error), ex);
		}
		catch (OutOfMemoryException ex)
		{
			// File does not exist or is not a valid image
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442660251), HardwareErrorSeverity.Error), ex);
		}

		// Images larger than the logo size read in Initialize are rejected with the same error
		// state as a missing file.
		if (bitmap == null ||
			bitmap.Width > graphicalLogoWidth || bitmap.Height > graphicalLogoHeight)
		{
			throw new HardwareErrorException(
				new ErrorState(StringDecoder.GetString(442660251), HardwareErrorSeverity.Error), null);
		}

		List<byte> bytes;
		// Sends one 0x73 message per pixel row. Each payload is the row index, a separator, then
		// one character per four pixels.
		for (int i = 0; i < bitmap.Height; i++)
		{
			bytes = new List<byte>();
			bytes.AddRange(defaultEnc.GetBytes(i.ToString(CultureInfo.InvariantCulture)));
			bytes.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442649372)));

			// Marks where pixel characters start, so the right padding below counts only the pixel
			// part.
			int offset = bytes.Count;

			// add left padding
			for (int j = 0; j < (graphicalLogoWidth - bitmap.Width) / 2 / 4; j++)
				bytes.Add((byte)'0');

			for (int j = 0; j < bitmap.Width / 4; j++)
			{
				// Packs four pixels into one value, with the leftmost pixel in bit 3; a brightness
				// of 0.5 or less counts as dark. For dark, light, dark, dark the value is 1011 in
				// binary, 11. A width that is not a multiple of 4 drops its last columns, so a
				// width of 42 sends 10 characters.
				byte b = 0;
				for (int k = 0; k < 4; k++)
				{
					if (bitmap.GetPixel(j * 4 + k, i).GetBrightness() <= 0.5)
						b |= (byte)(1 << (3 - k));
				}
				bytes.AddRange(defaultEnc.GetBytes(b.ToString(StringDecoder.GetString(442649291))));
			}

			// add right padding
			for (int j = bytes.Count; j < (graphicalLogoWidth / 4) + offset; j++)
				bytes.Add((byte)'0');

			// Each row gets a longer read timeout, and finally restores the old value even if
			// SendMessage throws.
			int to = Connector.ReadTimeout;
			try
			{
				Connector.ReadTimeout = 10000;
				SendMessage((byte)0x73, DeviceCommands.SetGraphicalLogoBitmap, bytes.ToArray());
			}
			finally
			{
				Connector.ReadTimeout = to;
			}
		}
	}

	/// <summary>
	/// Text is encoded with defaultEnc instead of GetTextBytes. Command 0x95 is shared with
	/// GetTextField, which uses a different leading string.
	/// </summary>
	public override void SetTextField(int number, string text)
	{
		List<byte> bytes = new List<byte>();
		bytes.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442651960)));
		bytes.AddRange(defaultEnc.GetBytes(number.ToString(CultureInfo.InvariantCulture)));
		bytes.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442649372)));
		bytes.AddRange(defaultEnc.GetBytes(text));
		SendMessage(0x95, DeviceCommands.SetTextField, bytes.ToArray());
	}
	public override void GetTextField(int number, out string text)
	{
		List<byte> bytes = new List<byte>();
		bytes.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442657741)));
		bytes.AddRange(defaultEnc.GetBytes(number.ToString(CultureInfo.InvariantCulture)));
		SendMessage((byte)0x95, DeviceCommands.GetTextField, bytes.ToArray());

		// The value is taken only when the reply splits into exactly two parts, so text containing
		// a comma comes back empty.
		string[] parts = defaultEnc.GetString(receivedArguments).Split((char)0x2C);	// ,
		text = ((parts.Length == 2) ? parts[1] : string.Empty);
	}

	public override void SetPaymentName(BasePaymentType paymentType, string name)
	{
		// Payment names are stored in text fields 10, 11 and 13. Other payment types are silently
		// ignored here, and GetPaymentName returns an empty name for them.
		switch (paymentType)
		{
			case BasePaymentType.Bank:
				SetTextField(10, name);
				break;

			case BasePaymentType.Credit:
				SetTextField(11, name);
				break;

			case BasePaymentType.TalonAndVaucher:
				SetTextField(13, name);
				break;
		}
	}

	public override void GetPaymentName(BasePaymentType paymentType, out string name)
	{
		switch (paymentType)
		{
			case BasePaymentType.Bank:
				GetTextField(10, out name);
				break;

			case BasePaymentType.Credit:
				GetTextField(11, out name);
				break;

			case BasePaymentType.TalonAndVaucher:
				GetTextField(13, out name);
				break;

			default:
				name = string.Empty;
				break;
		}
	}

	public override void AddItem(string name, string unitOfMeasure, double quantity, string barcode, double unitPrice, double grossSum, double discount, FiscalPrinterTaxGroup taxGroup, long itemId = 0)
	{
		// Items with a zero or negative unit price are neither sent nor added to the balance.
		if (unitPrice <= 0)
			return;

		CheckItemLimits(quantity, unitPrice);

		name = Str.FilterControlCharacters(name);
		// The name is wrapped to itemNameCharsPerLine, which Initialize sets 4 characters below
		// the fiscal line width.
		name = Str.Wrap(name, itemNameCharsPerLine, 2);

		StringBuilder data = new StringBuilder(name);
		data.Append('\t');
		data.Append(TaxGroupToString(taxGroup));

		NumberFormatInfo fi = new NumberFormatInfo();
		fi.NumberDecimalSeparator = priceDecimalSeparator;
		fi.NumberGroupSeparator = string.Empty;

		// Rounds half away from zero, so 0.125 becomes 0.13, then caps the price at 99999999.99.
		unitPrice = Math.Round(unitPrice, 2, MidpointRounding.AwayFromZero);
		unitPrice = Math.Min(unitPrice, 99999999.99);
		data.Append(unitPrice.ToString(StringDecoder.GetString(442651935), fi));

		// Quantity is kept to 3 decimals, and negative values become 0. Only a quantity other than
		// 1 is appended, so 2.5 is sent and 1 is left out.
		quantity = Math.Round(quantity, 3, MidpointRounding.AwayFromZero);
		quantity = Math.Min(quantity, 99999999.999);
		if (quantity <= 0)
			quantity = 0;

		if (!Number.IsEqualTo(quantity, 1))
		{
			fi.NumberDecimalSeparator = quantityDecimalSeparator;
			data.AppendFormat(StringDecoder.GetString(442652545), quantity.ToString(StringDecoder.GetString(442652596), fi));
		}

		// Discount is clamped to the range -99.99 to 99.99 and appended only when it is non-zero.
		discount = Math.Round(discount, 2, MidpointRounding.AwayFromZero);
		discount = Math.Min(discount, 99.99);
		discount = Math.Max(discount, -99.99);

		if (!Number.IsZero(discount))
		{
			fi.NumberDecimalSeparator = priceDecimalSeparator;
			data.AppendFormat(StringDecoder.GetString(442649224), discount.ToString(StringDecoder.GetString(442651935), fi));
		}

		// Barcode
		if (!string.IsNullOrEmpty(barcode))
			data.AppendFormat(StringDecoder.GetString(442630293), barcode);

		// Balance is updated from the rounded and clamped values before the item message is sent.
		ICLPrinter<SerialDeviceConnector>.IncrementBalance(quantity, unitPrice, discount, ref balance);

		SendMessage((byte)0x31, DeviceCommands.AddItem, GetTextBytes(data.ToString()));
	}
	public override void Payment(double amount, BasePaymentType ptype, long orderId = 0)
	{
		StringBuilder data = new StringBuilder();
		data.Append('\t');
		// Card and TalonAndVaucher both map to 'B', and any unlisted type falls back to 'P'. The
		// amount is rounded but not clamped.
		switch ((int)ptype)
		{
			case (int)BasePaymentType.Bank: data.Append('C'); break;
			case (int)BasePaymentType.Credit: data.Append('N'); break;
			case (int)BasePaymentType.Card:
			case (int)BasePaymentType.TalonAndVaucher: data.Append('B'); break;
			default: data.Append('P'); break;
		}

		NumberFormatInfo fi = new NumberFormatInfo();
		fi.NumberDecimalSeparator = priceDecimalSeparator;
		fi.NumberGroupSeparator = string.Empty;

		amount = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
		data.Append(amount.ToString(StringDecoder.GetString(442651935), fi));

		SendMessage((byte)0x35, DeviceCommands.Payment, GetTextBytes(data.ToString()));

		// Balance drops by the rounded amount after the 0x35 message returns.
		balance -= amount;
	}
	/// <summary>
	/// If the printer's last document number differs from the stored one, nothing is sent, canceled
	/// is false and the stored number is updated. If the numbers match, 0x82 is sent and the number
	/// is refreshed afterwards.
	/// </summary>
	public override void CancelFiscalOperation(out bool canceled)
	{
		string num;
		GetLastDocumentNumber(out num);

		if (num != lastFiscalReceiptNumber)
		{
			canceled = false;
			lastFiscalReceiptNumber = num;
		}
		else
		{
			SendMessage(0x82, DeviceCommands.CancelFiscalOperation, new byte[0]);
			canceled = true;

			GetLastDocumentNumber(out lastFiscalReceiptNumber);
		}
	}
	#region Barcode
	public override void PrintBarcode(BarcodeType type, string text, bool printTextBelow)
	{
		// EAN13 maps to 1, Code128 to 2, and every other type to 3. printTextBelow is sent as '1'
		// or '0'.
		int kind;
		switch (type)
		{
			case BarcodeType.EAN13:
				kind = 1;
				break;
			case BarcodeType.Code128:
				kind = 2;
				break;
			default:
				kind = 3;
				break;
		}

		string data = string.Format(StringDecoder.GetString(442630296), kind, text, (printTextBelow ? '1' : '0'));
		SendMessage((byte)0x54, DeviceCommands.PrintBarcode, GetTextBytes(data));
	}

	#endregion
	public override void SetPrintFonts(bool large, bool bld)
	{
		List<byte> bytes = new List<byte>();
		// The same two strings serve both flags in opposite roles: large picks the first string
		// when true, while bld picks it when false.
		bytes.AddRange(defaultEnc.GetBytes(large ? StringDecoder.GetString(442649926) : StringDecoder.GetString(442649316)));
		bytes.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442649372)));
		bytes.AddRange(defaultEnc.GetBytes(bld ? StringDecoder.GetString(442649316) : StringDecoder.GetString(442649926)));
		bytes.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442654933)));

		SendMessage((byte)0x91, DeviceCommands.SetPrintFonts, bytes.ToArray());
	}

	public override void GetConstants(out Dictionary<string, string> constants)
	{
		SendMessage((byte)0x80, DeviceCommands.GetConstants, new byte[0]);

		// Each comma-separated field is keyed by the prefix plus its 1-based position, so the
		// third field becomes prefix+"3". An empty reply still yields one key with an empty value.
		string[] split = defaultEnc.GetString(receivedArguments).Split((char)0x2C);	// ,

		Dictionary<string, string> items = new Dictionary<string, string>();
		for (int i = 0; i < split.Length; i++)
			items.Add(StringDecoder.GetString(442651960) + (i + 1).ToString(), split[i]);

		constants = items;
	}
	public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> items)
	{
		SendMessage((byte)0x61, DeviceCommands.GetVatRates, new byte[0]);

		string[] split = defaultEnc.GetString(receivedArguments).Split((char)0x2C);	// ,

		NumberFormatInfo fi = new NumberFormatInfo();
		fi.NumberDecimalSeparator = StringDecoder.GetString(442646989);
		fi.NumberGroupSeparator = string.Empty;

		items = new Dictionary<FiscalPrinterTaxGroup, double>();

		// The position counter also advances for fields that fail to parse, so groups stay
		// aligned: "20,x,9" gives A=20 and C=9 with B absent. Fields past the sixth are ignored.
		int j = 0;
		foreach (string s in split)
		{
			double? d = ParseVatInfo(s, fi);
			int index = j++;
			if (d == null)
				continue;

			switch (index)
			{
				case 0:
					items.Add(FiscalPrinterTaxGroup.A, (double)d);
					break;
				case 1:
					items.Add(FiscalPrinterTaxGroup.B, (double)d);
					break;
				case 2:
					items.Add(FiscalPrinterTaxGroup.C, (double)d);
					break;
				case 3:
					items.Add(FiscalPrinterTaxGroup.D, (double)d);
					break;
				case 4:
					items.Add(FiscalPrinterTaxGroup.E, (double)d);
					break;
				case 5:
					items.Add(FiscalPrinterTaxGroup.F, (double)d);
					break;
			}
		}

		// Ztwelve and Zero are always reported at rate 0, whatever the printer returns.
		items.Add(FiscalPrinterTaxGroup.Ztwelve, 0);
		items.Add(FiscalPrinterTaxGroup.Zero, 0);
	}

	private static double? ParseVatInfo(string s, IFormatProvider fp)
	{
		double d;
		// NumberStyles.Any with the fixed decimal separator accepts signs, spaces and the like
		// around the number.
		if (double.TryParse(s, System.Globalization.NumberStyles.Any, fp, out d))
			return d;
		return null;
	}
	public override void DailyEJReport(bool detailed, out string jsonInfo, out Dictionary<FiscalPrinterTaxGroup, double> items)
	{
		// Delegates to the shared DailyReport with the command byte 0x02.
		DailyReport(0x02, DeviceCommands.DailyEJReport, detailed, out jsonInfo, out items);
	}

	public override void RAMResetsReport()
	{
		SendMessage((byte)0xBA, DeviceCommands.RAMResetsReport, new byte[0]);
	}
	public override void VATRateChangesReport()
	{
		SendMessage((byte)0xBB, DeviceCommands.VATRateChangesReport, new byte[0]);
	}

	public override void RegisterCashExtended(double cashAmount, string description, string additionalData)
	{
		List<byte> data = new List<byte>();

		// Clamps to the range -999999999 to 999999999 and formats with the fixed decimal
		// separator. additionalData is added, after a separator, only when non-empty, and it is
		// encoded with GetTextBytes.
		cashAmount = Math.Min(999999999, cashAmount);
		cashAmount = Math.Max(-999999999, cashAmount);

		NumberFormatInfo fi = new NumberFormatInfo();
		fi.NumberDecimalSeparator = StringDecoder.GetString(442646989);
		fi.NumberGroupSeparator = string.Empty;

		data.AddRange(defaultEnc.GetBytes(cashAmount.ToString(StringDecoder.GetString(442651935), fi)));
		data.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442654933)));
		if (!string.IsNullOrEmpty(additionalData))
			data.AddRange(GetTextBytes(StringDecoder.GetString(442649372) + additionalData));

		// The description lines and the 0x46 command are all sent inside one non-fiscal document,
		// which is closed afterwards. Lines are wrapped to nonFiscalTextCharsPerLine with 100
		// passed as the limit.
		OpenNonFiscal(false);

		string desc = description;
		foreach (string s in Str.WrapLines(desc, nonFiscalTextCharsPerLine, 100))
			PrintTextNonFiscal(s);

		SendMessage((byte)0x46, DeviceCommands.RegisterCashExtended, data.ToArray());
		CloseNonFiscal();
	}
	public override void DisplayClear()
	{
		base.DisplayClear();
		lastDisplayLineUp = null;
		lastDisplayLineDown = null;
	}

	public override void DisplayLowerText(string text)
	{
		// Skips the device write when the text equals the cached text. Because the cache is null
		// after clearing, a null text is skipped then too.
		if (lastDisplayLineDown == text)
			return;
		base.DisplayLowerText(text);
		lastDisplayLineDown = text;
	}

	public override void DisplayUpperText(string text)
	{
		if (lastDisplayLineUp == text)
			return;
		base.DisplayUpperText(text);
		lastDisplayLineUp = text;
	}

	public override void DisplayShowDateTime()
	{
		// The date and time replace both display lines, so both caches are reset to force the next
		// writes through.
		base.DisplayShowDateTime();
		lastDisplayLineUp = null;
		lastDisplayLineDown = null;
	}
	protected override string TaxGroupToString(FiscalPrinterTaxGroup group)
	{
		switch (group)
		{
			case FiscalPrinterTaxGroup.A:
				return StringDecoder.GetString(442652422);
			case FiscalPrinterTaxGroup.B:
				return StringDecoder.GetString(442652262);
			case FiscalPrinterTaxGroup.C:
				return StringDecoder.GetString(442651912);
			case FiscalPrinterTaxGroup.D:
				return StringDecoder.GetString(442651904);
			case FiscalPrinterTaxGroup.E:
				return StringDecoder.GetString(442656107);
			case FiscalPrinterTaxGroup.F:
				return StringDecoder.GetString(442661388);
			case FiscalPrinterTaxGroup.Ztwelve:
				return StringDecoder.GetString(442651952);
			case FiscalPrinterTaxGroup.Zero:
				return StringDecoder.GetString(442652646);
		}
		// Unlisted groups fall back to group A's string, matching DefaultTaxGroup.
		return StringDecoder.GetString(442652422);
	}

	protected override void ParseStatus(byte[] receivedArguments)
	{
		// Clearing first means each call reflects only the latest reply.
		lastErrorState.Clear();

		// A reply shorter than six bytes sets only a warning and decodes no bits.
		if (receivedArguments == null || receivedArguments.Length < 6)
		{
			lastErrorState.SetWarning(StringDecoder.GetString(442656054));
			return;
		}

		// Longer replies keep only their last six bytes, copied in place into the caller's array.
		// With 8 bytes, indexes 2 to 7 move to 0 to 5.
		if (receivedArguments.Length > 6)
		{
			for (int i = 0; i < 6; i++)
				receivedArguments[i] = receivedArguments[i + receivedArguments.Length - 6];
		}

		// Result code 1
		byte b1 = receivedArguments[0];
		if ((b1 & 0x01) != 0)
			lastErrorState.SetError(StringDecoder.GetString(442653358));
		if ((b1 & 0x02) != 0)
			lastErrorState.SetError(StringDecoder.GetString(442656213));
		if ((b1 & 0x04) != 0)
			lastErrorState.SetWarning(StringDecoder.GetString(442653372));
		if ((b1 & 0x20) != 0)
			lastErrorState.SetError(StringDecoder.GetString(442652688));

		// Status bits 1
		byte b2 = receivedArguments[1];
		if ((b2 & (1 << 1)) != 0)
			lastErrorState.SetError(StringDecoder.GetString(442653312));
		if ((b2 & (1 << 2)) != 0)
			lastErrorState.SetInformation(StringDecoder.GetString(442656229));
		if ((b2 & (1 << 4)) != 0)
			lastErrorState.SetWarning(StringDecoder.GetString(442650808));
		if ((b2 & (1 << 5)) != 0)
			lastErrorState.SetInformation(StringDecoder.GetString(442630333));
		if ((b2 & (1 << 6)) != 0)
			lastErrorState.SetWarning(StringDecoder.GetString(442630485));

		// Status bits 2
		byte b3 = receivedArguments[2];
		if ((b3 & (1 << 0)) != 0)
			lastErrorState.SetError(StringDecoder.GetString(442652537));
		if ((b3 & (1 << 1)) != 0)
			lastErrorState.SetError(StringDecoder.GetString(442630519));
		if ((b3 & (1 << 2)) != 0)
			lastErrorState.SetError(StringDecoder.GetString(442650895));
		if ((b3 & (1 << 3)) != 0)
			lastErrorState.SetInformation(StringDecoder.GetString(442656164));
		if ((b3 & (1 << 5)) != 0)
			lastErrorState.SetInformation(StringDecoder.GetString(442656131));

		// Bit 7 is masked off, so 0xA5 gives 37 and hits the first case. A code of 0 means no
		// error, and any unlisted code reuses the error of bit 5 in the first byte. Several codes
		// share one message, and code 38 reuses the warning of bit 4 in the second byte.
		switch (receivedArguments[3] & (byte)0x7F)
		{
			case 37:
				lastErrorState.SetError(StringDecoder.GetString(442656782));
				break;
			case 46:
				lastErrorState.SetError(StringDecoder.GetString(442630429));
				break;
			case 21:
				lastErrorState.SetError(StringDecoder.GetString(442656984));
				break;
			case 38:
				lastErrorState.SetWarning(StringDecoder.GetString(442650808));
				break;
			case 0x01:
			case 0x02:
			case 0x06:
			case 0x07:
			case 0x08:
			case 0x16:
			case 0x1B:
				lastErrorState.SetError(StringDecoder.GetString(442653548));
				break;
			case 12:
				lastErrorState.SetError(StringDecoder.GetString(442630411));
				break;
			case 0:
				break;
			default:
				lastErrorState.SetError(StringDecoder.GetString(442652688));
				break;
		}

		// Status bits 3
		byte b5 = receivedArguments[4];
		// Bits 0 and 2 raise the same warning.
		if ((b5 & (1 << 0)) != 0)
			lastErrorState.SetWarning(StringDecoder.GetString(442650758));
		if ((b5 & (1 << 2)) != 0)
			lastErrorState.SetWarning(StringDecoder.GetString(442650758));
		if ((b5 & (1 << 3)) != 0)
			lastErrorState.SetInformation(StringDecoder.GetString(442656304));
		if ((b5 & (1 << 4)) != 0)
			lastErrorState.SetWarning(StringDecoder.GetString(442650835));
		if ((b5 & (1 << 5)) != 0)
			lastErrorState.SetError(StringDecoder.GetString(442650850));

		// Status bits 4
		byte b6 = receivedArguments[5];
		if ((b6 & (1 << 0)) != 0)
			lastErrorState.SetWarning(StringDecoder.GetString(442651118));
		if ((b6 & (1 << 3)) != 0)
			lastErrorState.SetInformation(StringDecoder.GetString(442656451));
		if ((b6 & (1 << 4)) != 0)
			lastErrorState.SetInformation(StringDecoder.GetString(442656508));
		if ((b6 & (1 << 5)) != 0)
			lastErrorState.SetInformation(StringDecoder.GetString(442654880));
	}
	#region IOperationTarget

	public override void SetOperation(Operation operation)
	{
		// Forwards the operation to SendPartnerAddress.
		SendPartnerAddress(operation);
	}

	#endregion

	#region IDisposable

	public override void Dispose()
	{
		// Unregisters before base.Dispose, pairing the registration done at the end of Initialize.
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}

	#endregion

	/// <summary>
	/// Exposes the base display width through the explicit interface.
	/// </summary>
	int IExternalDisplayController.DisplayCharsPerLine
	{
		get { return base.DisplayCharsPerLine; }
	}
}

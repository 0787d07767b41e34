/*
 * Declares fiscal and receipt printer drivers plus a JSON line-item model. SerialPortDriver and
 * PasswordSerialDriver are registered as Mono.Addins extensions under the drivers path. Each of
 * them sets its connector's port, speed and encoding only while no connection is open, and always
 * calls the base Connect afterwards. The generic CashReceiptPrinterDriver2 sends command bytes
 * through SendMessage and reads each reply from receivedArguments. Its ParseStatus fills
 * lastErrorState from a six-byte status block, and CancelFiscalOperation later reads that state.
 * ReceiptItem2 is a plain data holder whose properties are serialized under fixed JSON names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Tanzania;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialPortDriver : LicensedPrinterBase<SerialDeviceConnector>
{
	/// <summary>
	/// Filled on the first read of SupportedCommands and returned unchanged afterwards, so later
	/// changes to base.SupportedCommands are not picked up.
	/// </summary>
	private HashSet<DeviceCommands> supportedCommands;

	public SerialPortDriver()
	{
		// Sets the inherited textCharsPerLine to 27 at construction, before any connection exists.
		textCharsPerLine = 27;
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442650061), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442661503)) };
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Union of the base set with five commands; any already in the base set are kept once,
			// because HashSet ignores duplicates.
			if (supportedCommands == null)
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands) { DeviceCommands.TestStatus, DeviceCommands.GetStatus, DeviceCommands.PaperCut, DeviceCommands.BeepLong, DeviceCommands.BeepShort };

			return supportedCommands;
		}
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Port, baud rate, handshake and encoding are applied only when not yet connected, so
		// calling Connect on an open link leaves its settings alone; base.Connect runs in both
		// cases.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.BaudRate = 115200;
			Connector.Handshake = Handshake.RequestToSendXOnXOff;
			SetEncoding(1250);
		}

		base.Connect(parameters);
	}

	public override void PaperCut()
	{
		// The getter above always adds TestStatus and this class is sealed, so a status read
		// precedes every cut.
		if (SupportedCommands.Contains(DeviceCommands.TestStatus)) GetStatus();
		// The cut sequence is the decoded string encoded with defaultEnc and sent as raw bytes
		// with no command byte.
		SendMessage(defaultEnc.GetBytes(StringDecoder.GetString(442661455)));
	}
}

/// <summary>
/// Generic over any DeviceConnector that has a parameterless constructor, so the same protocol
/// logic works with any connector type.
/// </summary>
class CashReceiptPrinterDriver2<T0> : LicensedPrinterDriver3<T0>
	where T0 : DeviceConnector, new()
{
	private HashSet<DeviceCommands> supportedCommands;

	public CashReceiptPrinterDriver2()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442650061), true);
		attributes.Add(StringDecoder.GetString(442650084), true);
		// Unlike the other attributes, which are boolean flags, this one carries the integer
		// 115200.
		attributes.Add(StringDecoder.GetString(442650001), 115200);
		attributes.Add(StringDecoder.GetString(442648881), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Starts from a copy of the base set, drops GetStatus and adds four commands; the
			// result is cached after the first read.
			if (supportedCommands == null)
			{
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				supportedCommands.Remove(DeviceCommands.GetStatus);
				supportedCommands.Add(DeviceCommands.GetVATRatesInfo);
				supportedCommands.Add(DeviceCommands.PrintLocalLogo);
				supportedCommands.Add(DeviceCommands.PrintBarcode);
				supportedCommands.Add(DeviceCommands.NonFiscalOpenCloseCash);
			}

			return supportedCommands;
		}
	}

	public override void CancelFiscalOperation(out bool cancelled)
	{
		// If the device's last document number differs from the cached one, a document has
		// finished since the last check. The cache is updated and nothing is sent.
		GetLastDocumentNumber(out string documentNumber);
		if (documentNumber != lastFiscalReceiptNumber)
		{
			cancelled = false;
			lastFiscalReceiptNumber = documentNumber;
			return;
		}

		cancelled = false;
		// The numbers match, so the device is asked whether a fiscal receipt is open. An open
		// receipt is cancelled with command 0x82, and the cached number is refreshed afterwards.
		GetFiscalReceiptStatus(false, out bool isOpen, out int itemsCount, out double total, out double paid);
		if (isOpen)
		{
			SendMessage(0x82, DeviceCommands.CancelFiscalOperation);
			cancelled = true;
			GetLastDocumentNumber(out lastFiscalReceiptNumber);
			return;
		}

		// Uses the same message that ParseStatus records for bit 0x20 of status byte 2, so this
		// depends on the status parsed during earlier calls.
		if (lastErrorState.Check(StringDecoder.GetString(442656131))) CloseNonFiscal();
	}

	public override void GetSerialNumbers(out string serialNumber, out string fiscalMemoryNumber)
	{
		// Command 0x5a is sent with a fixed argument. The regex is tried first; on a match, groups
		// 6 and 7 give the two numbers.
		SendMessage(0x5a, DeviceCommands.GetSerialNumbers, defaultEnc.GetBytes(StringDecoder.GetString(442647029)));
		var response = defaultEnc.GetString(receivedArguments);
		var match = Regex.Match(response, StringDecoder.GetString(442631937));
		if (match.Success)
		{
			serialNumber = match.Groups[6].Value;
			fiscalMemoryNumber = match.Groups[7].Value;
			return;
		}

		// As a fallback, text up to the first space is dropped, but only when that space is not at
		// index 0. For example, "X a,b,c,d,SN" becomes "a,b,c,d,SN" and strings[4] is "SN".
		var spaceIndex = response.IndexOf(' ');
		if (spaceIndex > 0) response = response.Substring(Math.Min(spaceIndex + 1, response.Length));
		var strings = response.Split(',');
		// Fewer than five comma fields is reported as a severe hardware error. In the fallback
		// path the fiscal memory number is left empty.
		if (strings.Length < 5) throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.Severe));
		serialNumber = strings[4];
		fiscalMemoryNumber = string.Empty;
	}

	public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> rates)
	{
		// Command 0x61 returns comma-separated rates that map in order to TaxGroup1 through
		// TaxGroup6. Missing or unparsable fields are left out of the dictionary rather than set
		// to zero.
		SendMessage(0x61, DeviceCommands.GetVATRatesInfo);
		var strings = defaultEnc.GetString(receivedArguments).Split(',');
		var result = new Dictionary<FiscalPrinterTaxGroup, double>();
		AddTaxRate(strings, 0, result, FiscalPrinterTaxGroup.TaxGroup1);
		AddTaxRate(strings, 1, result, FiscalPrinterTaxGroup.TaxGroup2);
		AddTaxRate(strings, 2, result, FiscalPrinterTaxGroup.TaxGroup3);
		AddTaxRate(strings, 3, result, FiscalPrinterTaxGroup.TaxGroup4);
		AddTaxRate(strings, 4, result, FiscalPrinterTaxGroup.TaxGroup5);
		AddTaxRate(strings, 5, result, FiscalPrinterTaxGroup.TaxGroup6);
		// VATFree and NotVATable are always added with rate 0, whatever the reply contains.
		result.Add(FiscalPrinterTaxGroup.VATFree, 0);
		result.Add(FiscalPrinterTaxGroup.NotVATable, 0);
		rates = result;
	}

	private void AddTaxRate(string[] values, int index, Dictionary<FiscalPrinterTaxGroup, double> rates, FiscalPrinterTaxGroup taxGroup)
	{
		// A new format is built on each call: its decimal separator is a decoded string and it has
		// no group separator.
		var numberFormatInfo = new NumberFormatInfo {
			NumberDecimalSeparator = StringDecoder.GetString(442646989), NumberGroupSeparator = string.Empty
		};

		// Checking the index first means a short reply skips the remaining groups instead of
		// throwing. The indexer write would overwrite a repeated group.
		if (values.Length <= index || !double.TryParse(values[index], NumberStyles.Any, numberFormatInfo, out var rate)) return;
		rates[taxGroup] = rate;
	}

	public override void Reinit()
	{
		// Only the license is looked up again, with the argument true; the connection and cached
		// command sets are left unchanged.
		license = new LicenseManager ().FindActiveLicense (true);
	}

	public override void PrintBarcode(BarcodeType type, string data, bool printText)
	{
		// QRCode maps to 1, PDF417 to 2, and every other type falls back to 3.
		int barcodeCode;
		switch (type)
		{
			case BarcodeType.QRCode:
				barcodeCode = 1;
				break;
			case BarcodeType.PDF417:
				barcodeCode = 2;
				break;
			default:
				barcodeCode = 3;
				break;
		}

		// The format receives the type code, the data, and '1' or '0' for printText. The text is
		// encoded by GetTextBytes rather than defaultEnc.
		SendMessage(0x54, DeviceCommands.PrintBarcode, GetTextBytes(string.Format(StringDecoder.GetString(442632182), barcodeCode, data, printText ? '1' : '0')));
	}

	protected override string PaymentTypeToString(BasePaymentType paymentType)
	{
		// Cash and GiftCard share one string, and any type not listed here gets the default
		// string.
		switch (paymentType)
		{
			case BasePaymentType.Cash:
			case BasePaymentType.GiftCard:
				return StringDecoder.GetString(442651952);
			case BasePaymentType.SecondaryCurrency:
				return StringDecoder.GetString(442651904);
			case BasePaymentType.SecondaryCurrency5:
				return StringDecoder.GetString(442651912);
			case BasePaymentType.Loan:
				return StringDecoder.GetString(442652262);
			default:
				return StringDecoder.GetString(442651960);
		}
	}

	protected override void ParseStatus(byte[] status)
	{
		// Clearing first makes the state describe only this status block. A null or wrong-length
		// block gives a single warning and no other flags.
		lastErrorState.Clear();
		if ((status == null) || (status.Length != 6))
		{
			lastErrorState.SetWarning(StringDecoder.GetString(442656054));
			return;
		}

		// Bytes 0, 1, 2, 4 and 5 are tested as bit flags. For example, 0x05 in byte 0 sets the
		// 0x01 error and the 0x04 warning.
		var obj = status[0];
		if ((obj & 0x01) != 0) lastErrorState.SetError(StringDecoder.GetString(442653358));
		if ((obj & 0x02) != 0) lastErrorState.SetError(StringDecoder.GetString(442656213));
		if ((obj & 0x04) != 0) lastErrorState.SetWarning(StringDecoder.GetString(442653372));
		if ((obj & 0x20) != 0) lastErrorState.SetError(StringDecoder.GetString(442652688));
		obj = status[1];
		if ((obj & 0x02) != 0) lastErrorState.SetError(StringDecoder.GetString(442653312));
		if ((obj & 0x04) != 0) lastErrorState.SetError(StringDecoder.GetString(442656229));
		obj = status[2];
		if ((obj & 0x01) != 0) lastErrorState.SetError(StringDecoder.GetString(442652537));
		if ((obj & 0x08) != 0) lastErrorState.SetInformation(StringDecoder.GetString(442656164));
		if ((obj & 0x20) != 0) lastErrorState.SetInformation(StringDecoder.GetString(442656131));
		obj = status[3];
		// Byte 3 is compared as a whole code, not as bits; any non-zero code not listed adds
		// nothing.
		if (obj != 0)
		{
			switch (obj)
			{
				case 0x01:
				case 0x07:
				case 0x08:
				case 0x0C:
				case 0x4B:
					lastErrorState.SetError(StringDecoder.GetString(442653528));
					break;
				case 0x18:
					lastErrorState.SetError(StringDecoder.GetString(442650835));
					break;
				case 0x4C:
					lastErrorState.SetError(StringDecoder.GetString(442632167));
					break;
				case 0x4E:
					lastErrorState.SetError(StringDecoder.GetString(442632088));
					break;
			}
		}

		obj = status[4];
		if ((obj & 0x01) != 0) lastErrorState.SetError(StringDecoder.GetString(442650758));
		// Bits 0x01 and 0x04 record the same message, and bit 0x10 repeats the message used for
		// code 0x18 in byte 3.
		if ((obj & 0x04) != 0) lastErrorState.SetError(StringDecoder.GetString(442650758));
		if ((obj & 0x08) != 0) lastErrorState.SetInformation(StringDecoder.GetString(442656304));
		if ((obj & 0x10) != 0) lastErrorState.SetError(StringDecoder.GetString(442650835));
		if ((obj & 0x20) != 0) lastErrorState.SetError(StringDecoder.GetString(442650850));
		obj = status[5];
		if ((obj & 0x01) != 0) lastErrorState.SetError(StringDecoder.GetString(442651118));
		if ((obj & 0x08) != 0) lastErrorState.SetInformation(StringDecoder.GetString(442656451));
		if ((obj & 0x10) != 0) lastErrorState.SetInformation(StringDecoder.GetString(442656508));
		if ((obj & 0x20) != 0) lastErrorState.SetInformation(StringDecoder.GetString(442654880));
	}
}

[Extension("/Warehouse/Business/Drivers")]
sealed class PasswordSerialDriver : LicensedPrinterDriver
{
	public PasswordSerialDriver()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442650061), true);
		attributes.Add(StringDecoder.GetString(442648955), true);
		attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		attributes.Add(StringDecoder.GetString(442648881), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442656949), StringDecoder.GetString(442657118)) };
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Port, 9600 baud, the password taken from the parameters and the encoding are set only
		// before the first connection; base.Connect always follows.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.BaudRate = 9600;
			SetPassword(parameters);
			SetEncoding(866);
		}

		base.Connect(parameters);
	}
}

/// <summary>
/// A mutable line item whose fields are exposed as properties under the JSON names given by the
/// Newtonsoft attributes.
/// </summary>
sealed class ReceiptItem2
{
	private string itemName;
	private string itemCode;
	private double quantity;
	private double price;
	private double total;
	private double vatPercent;
	private double discount;

	public ReceiptItem2()
	{
	}

	[Newtonsoft.Json.JsonPropertyAttribute("itemName")]
	public string ItemName
	{
		get { return itemName; }
		set { itemName = value; }
	}

	[Newtonsoft.Json.JsonPropertyAttribute("itemCodeType")]
	public int ItemCodeType
	{
		// There is no setter, so this is always serialized as 0 and never holds any other value.
		get { return 0x00; }
	}

	[Newtonsoft.Json.JsonPropertyAttribute("itemCode")]
	public string ItemCode
	{
		get { return itemCode; }
		set { itemCode = value; }
	}

	[Newtonsoft.Json.JsonPropertyAttribute("itemQuantity")]
	public double Quantity
	{
		get { return quantity; }
		set { quantity = value; }
	}

	[Newtonsoft.Json.JsonPropertyAttribute("itemPrice")]
	public double Price
	{
		get { return price; }
		set { price = value; }
	}

	[Newtonsoft.Json.JsonPropertyAttribute("itemSum")]
	public double Total
	{
		get { return total; }
		set { total = value; }
	}

	[Newtonsoft.Json.JsonPropertyAttribute("itemVatPercent")]
	public double VatPercent
	{
		get { return vatPercent; }
		set { vatPercent = value; }
	}

	[Newtonsoft.Json.JsonPropertyAttribute("discount")]
	public double Discount
	{
		get { return discount; }
		set { discount = value; }
	}
}

/*
 * A serial fiscal printer driver registered as a Mono.Addins extension that also serves as an
 * IExternalDisplayController. It adds ten commands to the inherited set, sets 28-character lines
 * after base initialisation, connects with a password and code page 1251, and sends every
 * operation as a partner document. CancelFiscalOperation compares the device's last document
 * number with the cached lastFiscalReceiptNumber to decide whether to send a cancel.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class FiscalPrinterDriver4 : LicensedPrinterDriver3<SerialDeviceConnector>, IExternalDisplayController
{
	/// <summary>
	/// Holds a copy of the base commands plus ten additions; it stays null until the first
	/// SupportedCommands read.
	/// </summary>
	private HashSet<DeviceCommands> _supportedCommands;
	public FiscalPrinterDriver4()
	{
	}

	/// <summary>
	/// Uses the same seven-key layout as Cp1251SerialDriver, except that the string-valued entry
	/// gets a different decoded string.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> serializableDictionary = new SerializableDictionary<string, object>();
		serializableDictionary.Add(StringDecoder.GetString(442650061), true);
		serializableDictionary.Add(StringDecoder.GetString(442648955), true);
		serializableDictionary.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442661626));
		serializableDictionary.Add(StringDecoder.GetString(442650084), true);
		serializableDictionary.Add(StringDecoder.GetString(442650001), 115200);
		serializableDictionary.Add(StringDecoder.GetString(442648881), true);
		serializableDictionary.Add(StringDecoder.GetString(442649046), true);
		return serializableDictionary;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442661615))
		};
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// The set is built once. HashSet.Add ignores any command the base set already holds,
			// so overlaps cause no duplicates.
			if (this._supportedCommands == null)
			{
				this._supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				this._supportedCommands.Add(DeviceCommands.Void);
				this._supportedCommands.Add(DeviceCommands.InternetDetect);
				this._supportedCommands.Add(DeviceCommands.SaveCertificate);
				this._supportedCommands.Add(DeviceCommands.SaveDomain);
				this._supportedCommands.Add(DeviceCommands.DeleteCertificates);
				this._supportedCommands.Add(DeviceCommands.DeleteDomains);
				this._supportedCommands.Add(DeviceCommands.GetFreeSpace);
				this._supportedCommands.Add(DeviceCommands.GetBarcodeType);
				this._supportedCommands.Add(DeviceCommands.CutPaper);
				this._supportedCommands.Add(DeviceCommands.ServiceInOut);
			}
			return this._supportedCommands;
		}
	}

	/// <summary>
	/// base.Initialize runs first, so these 28-character widths replace whatever it assigned.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		base.nonFiscalTextCharsPerLine = 28;
		base.fiscalTextCharsPerLine = 28;
		base.itemNameCharsPerLine = 28;
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.SetBaudRate(parameters, 9600);
			base.SetPassword(parameters);
			base.SetEncoding(1251);

		}
		base.Connect(parameters);
	}

	/// <summary>
	/// If the device's last document number differs from the cache, no cancel is sent:
	/// isNumberChanged is false and the cache takes the new number. If the numbers match, command
	/// 130 is sent as Cancel with an empty payload, isNumberChanged is set to true and the number
	/// is read again into the cache. For example, cache "41" with device "42" gives false and the
	/// cache becomes "42", while cache "42" with device "42" sends the cancel.
	/// </summary>
	public override void CancelFiscalOperation(out bool isNumberChanged)
	{
		string lastNumber;
		base.GetLastDocumentNumber(out lastNumber);
		if (lastNumber != this.lastFiscalReceiptNumber)
		{
			isNumberChanged = false;
			this.lastFiscalReceiptNumber = lastNumber;
			return;
		}
		this.SendMessage(130, DeviceCommands.Cancel, Array.Empty<byte>());
		isNumberChanged = true;
		base.GetLastDocumentNumber(out this.lastFiscalReceiptNumber);
	}

	/// <summary>
	/// Four tax groups map to decoded codes, and any other group falls back to the same code as
	/// TaxFree.
	/// </summary>
	protected override string TaxGroupToString(FiscalPrinterTaxGroup taxGroup)
	{
		switch (taxGroup)
		{
		case FiscalPrinterTaxGroup.TaxFree:
			return StringDecoder.GetString(442652422);
		case FiscalPrinterTaxGroup.TaxA:
			return StringDecoder.GetString(442652262);
		case FiscalPrinterTaxGroup.TaxB:
			return StringDecoder.GetString(442651912);
		case FiscalPrinterTaxGroup.TaxE:
			return StringDecoder.GetString(442656107);
		default:
			return StringDecoder.GetString(442652422);
		}
	}

	/// <summary>
	/// Every operation goes through SendPartnerDocument; this override does nothing else.
	/// </summary>
	public override void SetOperation(Operation operation)
	{
		this.SendPartnerDocument(operation);
	}

	/// <summary>
	/// This explicit implementation gives callers that hold the interface the inherited
	/// DisplayCharsPerLine.
	/// </summary>
	int IExternalDisplayController.DisplayCharsPerLine
	{
		get
		{
			return base.DisplayCharsPerLine;
		}
	}
}

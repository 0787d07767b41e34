/*
 * Implements a serial fiscal printer driver as an add-in extension on top of a licensed base
 * driver, and also serves as an external display controller. It advertises its attributes and
 * device, and extends the inherited command set once. Initialize sets 34-character lines for
 * fiscal, non-fiscal and item text. Connect configures the port, baud rate, password and code page
 * 1251 before handing off to the base connect. Cancellation uses a cached last document number to
 * decide whether to send a cancel command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Mono.Addins;

using Newtonsoft.Json;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;

using Warehouse.Data;
using Warehouse.Data.DataBinding;

using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

//fp
[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalPrinterDriver11 : LicensedPrinterDriver3<SerialDeviceConnector>, IExternalDisplayController
{
	private HashSet<DeviceCommands> supportedCommands;

	#region Attributes
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> res = new SerializableDictionary<string, object>();
		res.Add(PortNameAttrName, true);
		res.Add("PasswordUsed", true);
		// The attribute advertises 115200, while Connect passes 9600 to SetBaudRate.
		res.Add(BaudRateAttrName, 115200);
		return res;
	}
	public override DeviceInfo[] GetSupportedDevices()
	{
		DeviceInfo[] res;
		res = new DeviceInfo[] {
			new DeviceInfo("USB", "Viki Tango USB")
		};

		return res;
	}
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// The set is built on first access and cached, so later reads return the same instance
			// with the base commands plus the extra ones.
			if(this.supportedCommands == null) {
				this.supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands); //Inherit common Cash Register Commands + add specific
				this.supportedCommands.Add(DeviceCommands.OpenCashDraw);
				this.supportedCommands.Add(DeviceCommands.PrintZReport);
				this.supportedCommands.Add(DeviceCommands.PrintStatusReport);
				this.supportedCommands.Add(DeviceCommands.PrintTextFiscal);
				this.supportedCommands.Add(DeviceCommands.PrintFiscalRecipeCopy);
				this.supportedCommands.Add(DeviceCommands.PrintFiscalRecipeInvoice);
				this.supportedCommands.Add(DeviceCommands.PrintStatusLine);
				this.supportedCommands.Add(DeviceCommands.WriteSerialNumber);
				this.supportedCommands.Add(DeviceCommands.SetHeaderLineNumberWhenFiscalRecipeClosed);
				this.supportedCommands.Add(DeviceCommands.ReadFiscalRecipeInfo);
			}
			return this.supportedCommands;
		}
	}
	#endregion

	public override void Initialize()
	{
		base.Initialize();
		this.nonFiscalTextCharsPerLine = 34;
		this.fiscalTextCharsPerLine = 34;
		this.itemNameCharsPerLine = 34;

	}

	#region Connection
	public override void Connect(ConnectParametersCollection parameters)
	{
		// Settings are applied only when not already connected, so calling Connect on an open
		// connection keeps the earlier port, baud, password and encoding; base.Connect runs in
		// both cases.
		if(false == Connector.IsConnected) {
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);
			this.SetPassword(parameters);
			this.SetEncoding(1251);
		}

		base.Connect(parameters);
	}
	#endregion

	public override void CancelFiscalOperation(out bool closed)
	{
		string documentNumber;
		GetLastDocumentNumber(out documentNumber);
		// Example: cached "15" and device reports "16" gives closed false, cache becomes "16", and
		// no cancel is sent; when they match, command 0x82 goes out with an empty payload and the
		// cache is re-read.
		if(documentNumber != this.lastFiscalReceiptNumber) {
			closed = false;
			this.lastFiscalReceiptNumber = documentNumber;
			return;
		}

		SendMessage(0x82, DeviceCommands.CancelReceipt, new byte[] { });
		closed = true;
		this.GetLastDocumentNumber(out this.lastFiscalReceiptNumber);

	}

	protected override string TaxGroupToString(FiscalPrinterTaxGroup fiscalPrinterTaxGroup)
	{
		// Each group maps to the 0x0c byte plus a digit; Reserved yields 3, NoTaxRate 4, and
		// unmatched groups share CurrentTaxRates' code.
		switch(fiscalPrinterTaxGroup) {
		case FiscalPrinterTaxGroup.CurrentTaxRates:
			return $"\x0c" + "1";
		case FiscalPrinterTaxGroup.ZeroTaxRate:
			return $"\x0c" + "2";
		case FiscalPrinterTaxGroup.NoTaxRate:
			return $"\x0c" + "4";
		case FiscalPrinterTaxGroup.Reserved:
			return $"\x0c" + "3";
		default:
			return $"\x0c" + "1";
		}
	}

	public override void SetOperation(Operation operation)
	{
		SendPartnerDocument(operation);
	}

	int IExternalDisplayController.DisplayCharsPerLine { get { return base.DisplayCharsPerLine; } }
}

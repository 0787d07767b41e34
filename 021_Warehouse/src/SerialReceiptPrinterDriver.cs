/*
 * Adapts the shared serial fiscal printer base to two device entries. It advertises which serial
 * settings apply and their defaults, and applies port, baud rate, operator, encoding and protocol
 * counters once, before the base connection runs. It also maps tax groups to the single-letter
 * codes the device uses.
 */
using System.Security.Cryptography;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Data.DataBinding;
using Warehouse.Business.Licensing;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension(Path = "/Warehouse/Business/Drivers")]
internal sealed class SerialReceiptPrinterDriver : SerialFiscalPrinter, IAddinDriver
{
	/// <summary>
	/// Enables port, baud rate, encoding, timeout and credential settings, with defaults of 9600
	/// baud, CP866 encoding and a 1250 transaction timeout.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
		attributes.Add("PortNameEnabled", true);
		attributes.Add("BaudRateEnabled", true);
		attributes.Add("BaudRateDefault", 9600);
		attributes.Add("PortNameDefault", true);
		attributes.Add("PortNameParameter", "SerialPort");
		attributes.Add("CharacterEncodingEnabled", true);
		attributes.Add("CharacterEncodingDefaultValue", "CP866");
		attributes.Add("TransactionTimeoutEnabled", true);
		attributes.Add("TransactionTimeoutDefaultValue", 1250);
		attributes.Add("UsernameEnabled", true);
		attributes.Add("PasswordEnabled", true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] {
			new DeviceInfo("Obrarix", "Obrarix Virtual USB"),
			new DeviceInfo("Obrarix", "Obrarix Virtual COM")
		};
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// These settings are applied only on the first connect; later calls go straight to the
		// base connection with the values already set.
		if (!Connector.IsConnected) {
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);
			LoadOperatorId(parameters);
			// The password parameter is stored as the VAT registration code, not as a password.
			VatRegistrationCode = (string)parameters[ConnectParameters.PrinterPassword];
			SetEncoding(parameters);
			// Sequence counter, poll timeout, send retries and line widths are reset here on each
			// fresh connection, with 30 characters per line for both fiscal and non-fiscal text.
			SequenceNumber = 32u;
			PollTimeoutMs = 100;
			Connector.MaxSendRetries = 20;
			nonFiscalTextCharsPerLine = 30;
			fiscalTextCharsPerLine = 30;
		}

		base.Connect(parameters);
	}

	protected override string GetTaxGroupCode(FiscalPrinterTaxGroup taxGroup)
	{
		// Each group maps to one Cyrillic letter; any group not listed falls back to the same
		// letter as group A.
		switch (taxGroup) {
			case FiscalPrinterTaxGroup.Group_A:
				return "а";
			case FiscalPrinterTaxGroup.Group_B:
				return "б";
			case FiscalPrinterTaxGroup.Group_V:
				return "в";
			case FiscalPrinterTaxGroup.Group_G:
				return "г";
			case FiscalPrinterTaxGroup.Group_D:
				return "д";
			case FiscalPrinterTaxGroup.Group_E:
				return "е";
			case FiscalPrinterTaxGroup.ExemptAccList11_A:
				return "ж";
			case FiscalPrinterTaxGroup.ExemptAccList11_C:
				return "з";
			default:
				return "а";
		}
	}
}

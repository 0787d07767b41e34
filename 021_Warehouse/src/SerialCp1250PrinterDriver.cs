/*
 * Registers, as an add-in, a serial fiscal printer built on FiscalPrinterDriver8, with code page
 * 1250 as its default. Connect sets the port, a baud rate with 9600 as fallback, a 40-character
 * fiscal text width and the encoding, then calls the base Connect.
 */
using System.Text;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Hardware;
using Mono.Addins;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialCp1250PrinterDriver : FiscalPrinterDriver8, IAddinDriver
{
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add("Port name", true);
		attributes.Add(StringDecoder.GetString(442656684), true);
		attributes.Add(StringDecoder.GetString(442654791), StringDecoder.GetString(442649926));
		attributes.Add("Baud rate", true);
		attributes.Add("Default baud rate", 9600);
		attributes.Add("Need default job", true);
		attributes.Add("Default codepage", 1250);
		attributes.Add("Needs cache", true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("SerialPortObrarix30", "A14217") };
	}

	public override void Connect(ConnectParametersCollection args)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(args);
			Connector.SetBaudRate(args, 9600);
			// The width and encoding are set only while disconnected, and always before
			// base.Connect runs, so a repeated Connect keeps the values already in place.
			fiscalTextCharsPerLine = 40;
			SetEncoding(args);
		}
		base.Connect(args);
	}
}

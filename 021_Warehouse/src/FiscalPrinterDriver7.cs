/*
 * Registers a serial fiscal printer driver through Mono.Addins and passes most of its work to
 * RestrictedFiscalPrinter. Connect applies device-specific settings first and then always calls
 * base.Connect.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class FiscalPrinterDriver7 : RestrictedFiscalPrinter<SerialDeviceConnector>, IAddinDriver
{
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> serializableDictionary = new SerializableDictionary<string, object>();
		serializableDictionary.Add(StringDecoder.GetString(442650061), true);
		serializableDictionary.Add(StringDecoder.GetString(442647933), true);
		// The only attribute with a numeric value rather than true.
		serializableDictionary.Add(StringDecoder.GetString(442647913), 1251);
		serializableDictionary.Add(StringDecoder.GetString(442648881), true);
		serializableDictionary.Add(StringDecoder.GetString(442651936), true);
		serializableDictionary.Add(StringDecoder.GetString(442649046), true);
		return serializableDictionary;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442657395), StringDecoder.GetString(442657377)),
			new DeviceInfo(StringDecoder.GetString(442657395), StringDecoder.GetString(442657386)),
			new DeviceInfo(StringDecoder.GetString(442657395), StringDecoder.GetString(442657299))
		};
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Port, speed, encoding and line widths are applied only when the connector is still
		// closed.
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.BaudRate = 115200;
			base.SetEncoding(parameters);
			// Fiscal and non-fiscal text both use 30 characters per line.
			this.fiscalTextCharsPerLine = 30;
			this.nonFiscalTextCharsPerLine = 30;
		}
		// Called even when the connector is already open, so the base class decides what a
		// repeated call does.
		base.Connect(parameters);
	}
}

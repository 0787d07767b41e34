/*
 * A serial printer driver registered as a Mono.Addins driver extension, with five attributes and
 * one device entry. When the connector is not yet connected, Connect sets the port, a fixed 9600
 * baud, the password and code page 866, then calls the base Connect.
 */
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class Cp866SerialDriver : LicensedPrinterDriver
{
	public Cp866SerialDriver()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> serializableDictionary = new SerializableDictionary<string, object>();
		serializableDictionary.Add(StringDecoder.GetString(442650061), true);
		serializableDictionary.Add(StringDecoder.GetString(442648955), true);
		serializableDictionary.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		serializableDictionary.Add(StringDecoder.GetString(442648881), true);
		serializableDictionary.Add(StringDecoder.GetString(442649046), true);
		return serializableDictionary;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442656949), StringDecoder.GetString(442657090))
		};
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Setup runs only on a fresh connection, so a repeat Connect keeps the current settings.
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			// The baud rate is assigned directly here instead of going through SetBaudRate with
			// the parameters.
			base.Connector.BaudRate = 9600;
			base.SetPassword(parameters);
			base.SetEncoding(866);
		}
		base.Connect(parameters);
	}
}

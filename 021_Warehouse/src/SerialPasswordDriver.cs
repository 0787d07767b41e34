/*
 * Drives a serial printer based on LicensedPrinterDriver2. On a fresh connection it sets port
 * name, baud rate, password and encoding from the connect parameters, then hands over to the base
 * connect. Its command set is the base one unchanged.
 */
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialPasswordDriver : LicensedPrinterDriver2<SerialDeviceConnector>, IAddinDriver
{
	public SerialPasswordDriver()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object> {
			{ StringDecoder.GetString(442650061), true },
			{ StringDecoder.GetString(442648955), true },
			{ StringDecoder.GetString(442648855), StringDecoder.GetString(442648846) },
			{ StringDecoder.GetString(442650084), true },
			{ StringDecoder.GetString(442650001), 115200 },
			{ StringDecoder.GetString(442647933), true },
			{ StringDecoder.GetString(442647913), (int) 1251 },
			{ StringDecoder.GetString(442648881), true },
			{ StringDecoder.GetString(442649046), true }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442655820)) };
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		// The setup runs only when the connector is closed, so a second Connect on an open port
		// keeps the existing settings. The call to base.Connect still runs in both cases.
		if (!Connector.IsConnected) {
			Connector.SetPortName(cp);
			// The value 9600 is the fallback given to SetBaudRate. The attribute list above offers
			// 115200.
			Connector.SetBaudRate(cp, 9600);
			SetPassword(cp);
			SetEncoding(cp);
		}

		base.Connect(cp);
	}
}

/*
 * Drives a serial line display. It sets port, baud rate and encoding on a fresh connection, and
 * can override the characters per line from the parameters. The base LineDisplayDriver then does
 * the rest of the connect.
 */
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialPrinterDriver : LineDisplayDriver, IAddinDriver
{
	public SerialPrinterDriver()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object> {
			{ StringDecoder.GetString(442650061), true },
			{ StringDecoder.GetString(442650084), true },
			{ StringDecoder.GetString(442650001), 9600 },
			{ StringDecoder.GetString(442647933), true },
			{ StringDecoder.GetString(442647913), (int) 1251 },
			{ StringDecoder.GetString(442659104), true },
			{ StringDecoder.GetString(442659265), true },
			{ StringDecoder.GetString(442662051), true },
			{ StringDecoder.GetString(442659202), 20 },
			{ StringDecoder.GetString(442662222), 10 }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442662250)) };
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		if (!Connector.IsConnected) {
			Connector.SetPortName(cp);
			Connector.SetBaudRate(cp, 9600);
			SetEncoding(cp);
		}

		// The custom width is applied on every Connect, even when the port is already open. It is
		// only used when UseCustomLineWidth is true, and that entry must be a boxed bool.
		if ((bool) cp[ConnectParameters.UseCustomLineWidth])
			charsPerLine = (int) cp[ConnectParameters.CharsPerLine];

		base.Connect(cp);
	}
}

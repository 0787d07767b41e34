/*
 * Registers a serial fiscal printer driver as an add-in. It lists three device models that share
 * the same first value, plus a fixed attribute set. On Connect it sets up the serial connector,
 * encoding and line widths only when not yet connected, then defers to the localized fiscal
 * printer base.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialFiscalDriver: LocalizedFiscalPrinter<SerialDeviceConnector>, IAddinDriver
{
	public SerialFiscalDriver()
	{}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes	= new	 SerializableDictionary<string, object>();

        attributes.Add(StringDecoder.GetString(442650061),	 true);
        attributes.Add(StringDecoder.GetString(442647933),	 true);
        attributes.Add(StringDecoder.GetString(442647913),	 1251);

        attributes.Add(StringDecoder.GetString(442648881),	 true);

        attributes.Add(StringDecoder.GetString(442651936),	 true);
        attributes.Add(StringDecoder.GetString(442649046),	 true);

		return attributes;
	}

	public	override	 DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] {	 new DeviceInfo(StringDecoder.GetString(442657395),	 StringDecoder.GetString(442657284)),
									 new DeviceInfo(StringDecoder.GetString(442657395),	 StringDecoder.GetString(442657331)),
									 new DeviceInfo(StringDecoder.GetString(442657395),	 StringDecoder.GetString(442657322))
								};
	}

	public	override	 void Connect(ConnectParametersCollection	 parameters)
	{
		// When already connected, the port, baud rate, encoding and both 30-character line widths
		// stay as they were.
		if (!Connector.IsConnected)
        {
			Connector.SetPortName(parameters);
			// The baud rate is fixed at 115200 whatever the parameters hold.
			Connector.BaudRate = 115200;
            SetEncoding(parameters);
			fiscalTextCharsPerLine = 30;
			nonFiscalTextCharsPerLine = 30;
		}

		base.Connect(parameters);
	}
}

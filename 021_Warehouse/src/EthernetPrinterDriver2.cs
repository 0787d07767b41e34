/*
 * Registers a printer driver as a Mono.Addins extension under the drivers path, pairing an
 * Ethernet connector with an ESC/POS bitmap printer session. It reports one supported device and a
 * fixed attribute set. On Connect it copies the network address and port, and also the
 * dots-per-line value when graphics printing is requested, then hands off to the base connector
 * driver.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

using ConnectParametersCollection = Warehouse.Business.Devices.ConnectParametersCollection;
using ConnectParameters			  = Warehouse.Business.Devices.ConnectParameters;

[Extension("/Warehouse/Business/Drivers")]
sealed class EthernetPrinterDriver2: ConnectorDriver<EthernetDeviceConnector>, IAddinDriver
{
	/// <summary>
	/// The printer created here is handed to the base, and Connect later casts the device session
	/// back to this printer type.
	/// </summary>
	public EthernetPrinterDriver2(): base(new EscPosBitmapPrinter<EthernetDeviceConnector>())	{}

	public	override	 DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]{ new DeviceInfo(StringDecoder.GetString(442659473))}	;
	}

	public	override	 SerializableDictionary<string, object>	 GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();

        attributes.Add(StringDecoder.GetString(442647688),		 true);
        attributes.Add(StringDecoder.GetString(442647081),		 true);
        attributes.Add(StringDecoder.GetString(442647233),		 23);
        attributes.Add(StringDecoder.GetString(442659104),		 true);
        attributes.Add(StringDecoder.GetString(442659265),		 true);
        attributes.Add(StringDecoder.GetString(442659309),		 true);
        attributes.Add(StringDecoder.GetString(442659202),		 384);
        attributes.Add(StringDecoder.GetString(442659431),		 true);
        attributes.Add(StringDecoder.GetString(442659354),		 false);
        attributes.Add(StringDecoder.GetString(442659378),		 true);
        attributes.Add(StringDecoder.GetString(442649046),		 true);
        attributes.Add(StringDecoder.GetString(442651936),		 true);
        attributes.Add(StringDecoder.GetString(442659544),		 true);
        attributes.Add(StringDecoder.GetString(442659570),		 true);

		return attributes;
	}

	public override	void Connect(ConnectParametersCollection	parameters)
	{
		// Address and port are written only while disconnected, so calling Connect on an open
		// connection with new parameters keeps the old endpoint.
		if (!GetDeviceSession().Connector.IsConnected)
        {
			GetDeviceSession().Connector.NetworkAddress = (string)parameters[ConnectParameters.NetworkAddress];
			GetDeviceSession().Connector.NetworkPort = (int)parameters[ConnectParameters.NetworkPort];
		}

		// Casting through object skips the compile-time check between the session type and the
		// printer class; if the session is some other type, this throws InvalidCastException at
		// run time.
		EscPosBitmapPrinter<EthernetDeviceConnector> printer = (EscPosBitmapPrinter<EthernetDeviceConnector>)(object)GetDeviceSession();

		// DotsPerLine is set on every call, even while connected, but only when PrintGraphics is
		// true; otherwise the printer keeps its previous value.
		if ((bool)parameters[ConnectParameters.PrintGraphics])
        {
			printer.DotsPerLine = (int)parameters[ConnectParameters.DotsPerLine];
		}

		// The base call runs only after the endpoint and printer settings are in place.
		base.Connect(parameters);
	}
}

/*
 * Licensed serial printer driver add-in for a single device model, supplying default attributes,
 * line widths and connection settings.
 */
using Mono.Addins;

using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class StandardSerialDriver: LicensedPrinterDriver2<SerialDeviceConnector>, IAddinDriver
{
	public StandardSerialDriver()
	{}

	public override SerializableDictionary<string,object> GetAttributes ()
	{
		// The defaults include drawer management, VAT printing, port /dev/ttyUSB0, 9600 baud, VAT
		// group letters and operator login.
		var attributes = new SerializableDictionary<string, object> ();

		attributes.Add (ATTRIBUTE_CASH_DRAWER_MANAGEMENT, true);
		attributes.Add (ATTRIBUTE_PRINTS_VAT, true);
		attributes.Add (ATTRIBUTE_PORT_NAME, "/dev/ttyUSB0");
		attributes.Add (ATTRIBUTE_OPEN_DRAWER_AFTER_PAYMENT, true);
		attributes.Add (ATTRIBUTE_BAUD_RATE, 9600);
		attributes.Add (ATTRIBUTE_USES_VAT_GROUP_LETTERS, true);
		attributes.Add (ATTRIBUTE_HAS_OPERATOR_LOGIN, true);

		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]{new DeviceInfo ("ФФФсС-01-К", "rev 3.03.03")};
	}

	public override void Initialize()
	{
		// The widths are assigned before base.Initialize runs, so they are already set during base
		// initialization.
		fiscalTextCharsPerLine = 30;
		nonFiscalTextCharsPerLine = 30;
		itemNameCharsPerLine = 25;

		base.Initialize ();
	}

	public override void Connect (ConnectParametersCollection parameters)
	{
		// On a fresh connection only, the port, 9600 baud, password from parameters and encoding
		// 866 are applied before the base connect runs.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName (parameters);
			Connector.SetBaudRate (parameters, 9600);
			SetPassword (parameters);
			SetEncoding (866);
		}

		base.Connect (parameters);
	}
}

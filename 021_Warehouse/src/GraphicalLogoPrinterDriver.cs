/*
 * Registers a driver built on a driver base over a serial connector for two Janis MK3 models,
 * advertising its connection attributes with defaults of 115200 baud and code page 1251.
 * Initialize fixes line widths and logo size before calling the base, and Connect configures port,
 * baud rate, password and encoding only while the connector is not yet connected, then calls the
 * base connect in every case.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// Janis device.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class GraphicalLogoPrinterDriver : EthernetDriverBase<SerialDeviceConnector>, IAddinDriver
{
	/// <summary>
	/// Gets the attributes.
	/// </summary>
	/// <returns></returns>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		var res = new SerializableDictionary<string, object>();
		res.Add(PortNameAttrName, true);
		// Entries keyed through GetDriverAttrName carry a flag or text value, while the plain
		// BaudRateAttrName and EncodingAttrName keys carry the default numbers.
		res.Add(GetDriverAttrName(ExternalDisplayAttrName), true);
		res.Add(GetDriverAttrName(ExternalDisplayTypeAttrName), "Janis");
		res.Add("ConnParamExternalDisplayTypeDefVal", "Janis");
		res.Add(GetDriverAttrName(BaudRateAttrName), true);
		res.Add(BaudRateAttrName, 115200);
		res.Add(GetDriverAttrName(EncodingAttrName), true);
		res.Add(EncodingAttrName, 1251);
		res.Add(GetDriverAttrName(SpecialModeAttributeAttrName), true);
		res.Add(GetDriverAttrName(ShowChangeAttrName), true);
		res.Add(GetDriverAttrName(ExternalExchangeRatesAttrName), true);
		return res;
	}

	/// <summary>
	/// Gets the supported devices.
	/// </summary>
	/// <returns></returns>
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("Janis MK3", "Janis Classic MK3"), new DeviceInfo("Janis MK3", "Janis Mini MK3") };
	}

	public override void Initialize()
	{
		// These sizes are assigned before base.Initialize runs, so they are already in place while
		// it executes.
		fiscalTextCharsPerLine = 46;
		nonFiscalTextCharsPerLine = 46;
		itemNameCharsPerLine = 72;
		graphicalLogoWidth = 432;
		graphicalLogoHeight = 96;
		base.Initialize();
	}

	/// <summary>
	/// Connects to the device using the defined connection parameters.
	/// </summary>
	/// <param name="parameters">The connection parameters.</param>
	public override void Connect(ConnectParametersCollection parameters)
	{
		// When the connector is already open this setup is skipped, but base.Connect below is
		// still called.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			// The fallback of 115200 matches the baud default advertised in GetAttributes.
			Connector.SetBaudRate(parameters, 115200);
			base.SetPassword(parameters);
			base.SetEncoding(parameters);
		}
		base.Connect(parameters);
	}
}

/*
 * Registers a serial fiscal printer driver for three Janis models that also acts as an external
 * display controller. GetAttributes advertises port, a baud default of 115200, external display
 * type, weight, change, exchange-rate and scale unit options. Connect, only while the connector is
 * not yet connected, sets port, baud rate, parity, display type, code page 1251, text limits and
 * timing, then calls the base connect.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// Janis device.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalPrinterDriver9 : FiscalPrinterDriverBase<SerialDeviceConnector>, IAddinDriver, IExternalDisplayController
{
	/// <summary>
	/// Gets the attributes.
	/// </summary>
	/// <returns></returns>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		var res = new SerializableDictionary<string, object>();
		res.Add(PortNameAttrName, true);
		res.Add(GetDriverAttrName(BaudRateAttrName), true);
		res.Add(BaudRateAttrName, 115200);
		res.Add(GetDriverAttrName(ExternalDisplayAttrName), true);
		res.Add(GetDriverAttrName(ExternalDisplayTypeAttrName), "Janis");
		res.Add("ConnParamExternalDisplayTypeDefVal", "Janis");
		res.Add(ShowWeightAttrName, true);
		res.Add(GetDriverAttrName(ShowTimeWhenCloseModeAttrName), "Janis");
		res.Add(GetDriverAttrName(SpecialModeAttributeAttrName), true);
		res.Add(GetDriverAttrName(ShowChangeAttrName), true);
		res.Add(GetDriverAttrName(ExternalExchangeRatesAttrName), true);
		res.Add(GetDriverAttrName(ScaleUnitAttrName), 2);
		return res;
	}

	/// <summary>
	/// Gets the supported devices.
	/// </summary>
	/// <returns></returns>
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("Janis", "Janis Classic"), new DeviceInfo("Janis", "Janis Multiprice"), new DeviceInfo("Janis", "Janis Mini") };
	}

	/// <summary>
	/// Connects to the device using the defined connection parameters.
	/// </summary>
	/// <param name="parameters">The connection parameters.</param>
	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);
			this.SetParity(parameters);
			// Reading with a direct cast means a non-string value here throws InvalidCastException
			// during connect.
			externalDisplayType = (string)parameters[ConnectParameters.ExternalDisplayType];
			this.SetEncoding(1251);
			// The text length limit is 32 characters, while the two per-line widths set below are
			// 30.
			maxTextLength = 32u;
			commandTimeout = 500;
			// Timeout, retry count and line widths are all in place before base.Connect runs.
			Connector.MaxSendRetries = 20;
			nonFiscalTextCharsPerLine = 30;
			fiscalTextCharsPerLine = 30;
		}
		base.Connect(parameters);
	}
}

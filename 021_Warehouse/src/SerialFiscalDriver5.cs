/*
 * Registers a serial fiscal-printer driver as an add-in on ClPrinterDriverBase, advertising a
 * 115200 baud-rate attribute and code page 1251. Initialize sets 30-character fiscal lines and
 * 46-character non-fiscal lines before base initialization. Connect sets port, baud rate, password
 * and encoding only while disconnected. ParseStatus removes two status messages from
 * lastErrorState after the base parses a response.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Mono.Addins;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalDriver5 : ClPrinterDriverBase<SerialDeviceConnector>, IAddinDriver
{
	#region IAddinDriver Members

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
        attributes.Add(AttributeKeys.IsPrinter, true);
        attributes.Add(PortNameAttrName, true);
        attributes.Add(BaudRateAttrName, 115200);
        attributes.Add("ConnParamEncodingCodePageDefVal", 1251);
        return attributes;
    }

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(
				"VLADISLAV"),
		};
	}

	public override void Initialize()
	{
        fiscalTextCharsPerLine = 30;
		nonFiscalTextCharsPerLine = 46;
		itemNameCharsPerLine = 72;
		graphicalLogoWidth = 432;
		graphicalLogoHeight = 96;
		base.Initialize();
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			// 9600 is passed here alongside the parameters, apart from the 115200 attribute
			// default.
			Connector.SetBaudRate(parameters, 9600);
			SetPassword(parameters);
			SetEncoding(parameters);
		}

		base.Connect(parameters);
	}

	protected override void ParseStatus(byte[] responseData)
	{
		base.ParseStatus(responseData);
		// Runs after base parsing, so these two messages are cleared whatever the base recorded.
		lastErrorState.Unset("не е дефинирана");
		lastErrorState.Unset("логически грешки при работа на ФУ");
	}

	#endregion //IAddin
}

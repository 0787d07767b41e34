using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Mono.Addins;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalDriver5 : ClPrinterDriverBase<SerialDeviceConnector>, IAddinDriver
{
	#region IAddinDriver Members

	/// <summary>
	/// Serial driver: the declared baud rate is 115200, and Connect falls back to 9600 when the
	/// parameters give none.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
        attributes.Add(ConnectParameters.HasDisplayKey, true);
        attributes.Add(ConnectParameters.HasPrinterKey, true);
        attributes.Add(ConnectParameters.DeviceConnectionKey, ConnectParameters.SerialConnectionKey);
        attributes.Add(ConnectParameters.HasPaperCutter, true);
        attributes.Add(ConnectParameters.BaudRateKey, 115200);
        attributes.Add(ConnectParameters.HasPaperCutterKey, true);
        attributes.Add(ConnectParameters.EncodingCodePageKey, 1251);
        attributes.Add(ConnectParameters.ItemLineFiscalKey, true);
        attributes.Add(ConnectParameters.IsIntegratedKey, true);
        return attributes;
    }

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(
				Translator.TranslateBRD(BusinessDomain.AppConfiguration.Localization),
				"VLADISLAV"),
		};
	}

	public override void Initialize()
	{
        // Fiscal text is narrower, at 30 characters, than non-fiscal text at 46.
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
			Connector.SetBaudRate(parameters, 9600);
			SetPassword(parameters);
			SetEncoding(parameters);
		}

		base.Connect(parameters);
	}

	/// <summary>
	/// These two status messages are cleared after base parsing, so they are never reported as
	/// errors for this model.
	/// </summary>
	protected override void ParseStatus(byte[] responseData)
	{
		base.ParseStatus(responseData);
		lastErrorState.Unset("не е дефинирана");
		lastErrorState.Unset("логически грешки при работа на ФУ");
	}

	#endregion //IAddin
}

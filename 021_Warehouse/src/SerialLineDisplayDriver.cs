/*
 * Registers a serial integrated printer-and-display driver as an add-in on
 * SerialFiscalPrinterDriver3. It declares display, printer, serial connection, fiscal item lines
 * and integrated mode. Connect fixes 9600 baud and code page 1251, then sets a custom Cyrillic
 * encoding, all only while disconnected.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Mono.Addins;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialLineDisplayDriver : SerialFiscalPrinterDriver3
{
	#region IAddinDriver Members

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
		attributes.Add(ConnectParameters.HasDisplayKey, true);
		attributes.Add(ConnectParameters.HasPrinterKey, true);
		attributes.Add(ConnectParameters.DeviceConnectionKey, ConnectParameters.SerialConnectionKey);
		attributes.Add(ConnectParameters.ItemLineFiscalKey, true);
		attributes.Add(ConnectParameters.IsIntegratedKey, true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(
				DriverCommons.FiscalPrinterWithDocumentPrinterTitle,
				"Pim"),
		};
	}

	public override void Initialize()
	{
		// The 28-character widths are set after base.Initialize, so they replace whatever the base
		// assigns.
		base.Initialize();

		nonFiscalTextCharsPerLine = 28;
		fiscalTextCharsPerLine = 28;
		itemNameCharsPerLine = 28;
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.BaudRate = 9600;
			SetPassword(parameters);
			SetEncoding(1251);
			// Assigned after SetEncoding(1251), on top of that code page.
			customEnc = CustomEncoding.VladCyrillic;
		}
		base.Connect(parameters);
	}

	#endregion //IAddin
}

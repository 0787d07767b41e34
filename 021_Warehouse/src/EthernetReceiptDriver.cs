/*
 * Registers an Ethernet receipt-printer driver as an add-in on the third fiscal-printer base.
 * GetAttributes declares display, printer, paper cutter, smart init and integrated support, an
 * Ethernet connection, a display queue limit of 4999 and code page 1251. Initialize fixes
 * 36-character text lines and 22-character item names before the base initializes.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Mono.Addins;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetReceiptDriver : FiscalPrinterBase3<EthernetDeviceConnector>, IAddinDriver
{
	#region IAddinDriver Members

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
		attributes.Add(ConnectParameters.HasDisplayKey, true);
		attributes.Add(ConnectParameters.MaxDisplayQueueLengthKey, 4999);
		attributes.Add(ConnectParameters.HasPrinterKey, true);
		attributes.Add(ConnectParameters.DeviceConnectionKey, ConnectParameters.EthernetConnectionKey);
		attributes.Add(ConnectParameters.HasPaperCutter, true);
		attributes.Add(ConnectParameters.EncodingCodePageKey, 1251);
		attributes.Add(ConnectParameters.ItemLineFiscalKey, true);
		attributes.Add(ConnectParameters.HasPaperCutterKey, true);
		attributes.Add(ConnectParameters.IsSmartInitKey, true);
		attributes.Add(ConnectParameters.IsIntegratedKey, true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(
				Translator.TranslateBRD(BusinessDomain.AppConfiguration.Localization),
				"MunaIT EasyPoS/Fina Money FE/MyFP/FVG/Vld"),
		};
	}

	public override void Initialize()
	{
		fiscalTextCharsPerLine = 36;
		nonFiscalTextCharsPerLine = 36;
		itemNameCharsPerLine = 22;
		graphicalLogoWidth = 432;
		graphicalLogoHeight = 96;
		base.Initialize();
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Address, port, the 200 first-send wait, password and encoding are applied only on a
		// fresh connection; an open connection goes straight to base.Connect.
		if (!Connector.IsConnected)
		{
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);
			Connector.WaitBeforeFirstSend = 200;

			SetPassword(parameters);
			SetEncoding(parameters);
		}

		base.Connect(parameters);
	}

	#endregion //IAddin
}

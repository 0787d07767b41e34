/*
 * Registers a network fiscal-printer driver as an add-in under the drivers extension path and fits
 * the shared Ethernet driver base to one device family. GetAttributes advertises printer and
 * external-display support with a default code page of 1251. Initialize sets line and logo sizes
 * before the base initializes. Connect configures the connector only while it is disconnected,
 * then hands over to the base.
 */
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;

using Mono.Addins;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetFiscalDriver2 : EthernetDriverBase<EthernetDeviceConnector>, IAddinDriver
{
	#region IAddinDriver Members

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
		attributes.Add(GetDriverAttrName(ExternalDisplayAttrName), true);
		attributes.Add(AttributeKeys.IsPrinter, true);
		attributes.Add("ConnParamEncodingCodePageDefVal", 1251);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(
				"MunaIT EasyPoS/Fina Money FE/MyFP/FVG"),
		};
	}

	public override void Initialize()
	{
		// Sizes are assigned before base.Initialize, so anything the base reads during
		// initialization sees these values.
		fiscalTextCharsPerLine = 46;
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

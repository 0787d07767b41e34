/*
 * Registers, as an add-in driver, a fiscal printer reached over the network. Its attribute list
 * tells the configuration which settings to ask for and what their defaults are. Connect applies
 * those settings to the Ethernet connector before handing over to the base driver.
 */
using System.Text;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Mono.Addins;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetPrinterDriver7 : UsnUnsupportedDriver<EthernetDeviceConnector>, IAddinDriver
{
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add("Address", true);
		attributes.Add("Network port", true);
		attributes.Add("Default network port", 9100);
		attributes.Add("Password", true);
		attributes.Add("Default password", "0000");
		attributes.Add("Need default job", true);
		attributes.Add("Default codepage", 1251);
		attributes.Add("Needs cache", true);
		attributes.Add("Fiscal logging", true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo ("SerialPortObrarix10", "A14218") };
	}

	public override void Connect(ConnectParametersCollection args)
	{
		// Settings are applied only while disconnected, so a repeated Connect keeps the existing
		// address, password, encoding and line widths. base.Connect runs either way.
		if (!Connector.IsConnected)
		{
			Connector.SetNetworkAddress(args);
			Connector.SetNetworkPort(args);
			Connector.WaitBeforeFirstSend = 200;
			SetPassword(args);
			SetEncoding(args);
			itemNameCharsPerLine = 42;
			fiscalTextCharsPerLine = 46;
			nonFiscalTextCharsPerLine = 46;
		}
		base.Connect(args);
	}
	public override void CancelFiscalOperation(out bool handled)
	{
		// Cancellation is delegated to the annul variant provided by the base driver.
		CancelFiscalOperationWithAnnul(out handled);
	}
}

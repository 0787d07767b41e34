/*
 * Registers a network fiscal printer driver as an add-in extension. It advertises one device and a
 * fixed set of attribute defaults. On first connect it sets the address, port, password, encoding
 * and text widths, then hands over to the restricted fiscal printer base.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class EthernetFiscalDriver : RestrictedFiscalPrinterDriver<EthernetDeviceConnector>
{
	/// <summary>
	/// A new dictionary is built on every call. Its keys come from StringDecoder, and every value
	/// is true except the numbers 9100 and 1251 and one string value.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		var result = new SerializableDictionary<string, object>();

		result.Add(StringDecoder.GetString(442647688), true);
		result.Add(StringDecoder.GetString(442647081), true);
		result.Add(StringDecoder.GetString(442647233), 9100);
		result.Add(StringDecoder.GetString(442648955), true);
		result.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		result.Add(StringDecoder.GetString(442647933), true);
		result.Add(StringDecoder.GetString(442647913), 1251);
		result.Add(StringDecoder.GetString(442648881), true);
		result.Add(StringDecoder.GetString(442649046), true);
		result.Add(StringDecoder.GetString(442651936), true);

		return result;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442656742)) };
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Setup runs only while the link is down, so a repeated Connect keeps the existing
		// settings, but base.Connect is called either way.
		if (!Connector.IsConnected)
		{
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);
			Connector.WaitBeforeFirstSend = 200;

			SetPassword(parameters);
			SetEncoding(parameters);

			// Widths are in characters: 42 for item names and 46 for both fiscal and non-fiscal
			// text.
			itemNameCharsPerLine = 42;
			fiscalTextCharsPerLine = 46;
			nonFiscalTextCharsPerLine = 46;
		}
		base.Connect(parameters);
	}
}

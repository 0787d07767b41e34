/*
 * A network printer driver built on EscPosPrinterDriver with an EthernetDeviceConnector and
 * registered as a Mono.Addins driver extension. GetSupportedDevices lists three entries that share
 * one decoded first string. GetAttributes builds the settings table with integer values 9100, 866,
 * 36, 0 and 8. Connect reads the address, port, text width, encoding and feed lines from the
 * parameters before the base connection.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetPrinterDriver3 : EscPosPrinterDriver<EthernetDeviceConnector>, IAddinDriver
{
	public EthernetPrinterDriver3()
	{
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442661057), StringDecoder.GetString(442661067)),
			new DeviceInfo(StringDecoder.GetString(442661057), StringDecoder.GetString(442661094)),
			new DeviceInfo(StringDecoder.GetString(442661057), StringDecoder.GetString(442661009))
		};
	}

	/// <summary>
	/// Each call returns a new dictionary of nineteen entries under decoded keys. The values are
	/// flags (all true except one false), the integers 9100, 866, 36, 0 and 8, and one decoded
	/// string.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> serializableDictionary = new SerializableDictionary<string, object>();
		serializableDictionary.Add(StringDecoder.GetString(442647688), true);
		serializableDictionary.Add(StringDecoder.GetString(442647081), true);
		serializableDictionary.Add(StringDecoder.GetString(442647233), 9100);
		serializableDictionary.Add(StringDecoder.GetString(442647933), true);
		serializableDictionary.Add(StringDecoder.GetString(442647913), 866);
		serializableDictionary.Add(StringDecoder.GetString(442658291), true);
		serializableDictionary.Add(StringDecoder.GetString(442658196), 36);
		serializableDictionary.Add(StringDecoder.GetString(442658184), true);
		serializableDictionary.Add(StringDecoder.GetString(442658218), 0);
		serializableDictionary.Add(StringDecoder.GetString(442659818), true);
		serializableDictionary.Add(StringDecoder.GetString(442659724), StringDecoder.GetString(442659745));
		serializableDictionary.Add(StringDecoder.GetString(442659431), true);
		serializableDictionary.Add(StringDecoder.GetString(442659354), false);
		serializableDictionary.Add(StringDecoder.GetString(442661983), true);
		serializableDictionary.Add(StringDecoder.GetString(442649046), true);
		serializableDictionary.Add(StringDecoder.GetString(442651936), true);
		serializableDictionary.Add(StringDecoder.GetString(442659544), true);
		serializableDictionary.Add(StringDecoder.GetString(442659570), true);
		serializableDictionary.Add(StringDecoder.GetString(442660673), 8);
		return serializableDictionary;
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!base.Connector.IsConnected)
		{
			// Every setting in this branch is read from the parameters: first address and port,
			// then text width, encoding and feed lines. They are applied only when the connector
			// is not yet connected.
			base.Connector.SetNetworkAddress(parameters);
			base.Connector.SetNetworkPort(parameters);
			this.LoadTextWidth(parameters);
			// This overload takes the encoding from the parameters, whereas the serial drivers
			// here pass a fixed code page.
			base.SetEncoding(parameters);
			this.LoadFeedLines(parameters);
		}
		base.Connect(parameters);
	}
}

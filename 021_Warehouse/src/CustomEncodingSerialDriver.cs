/*
 * A serial fiscal printer driver registered as a Mono.Addins driver extension. It lists three
 * device entries, two of which share the same first decoded string, and five attributes, including
 * the integer 9600. When the connector is not yet connected, Connect sets the port, baud rate,
 * code page 866 and the CustomEncoding.DS mode, then calls the base Connect.
 */
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class CustomEncodingSerialDriver : FiscalPrinterBase2, IAddinDriver
{
	public CustomEncodingSerialDriver()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> serializableDictionary = new SerializableDictionary<string, object>();
		serializableDictionary.Add(StringDecoder.GetString(442650061), true);
		serializableDictionary.Add(StringDecoder.GetString(442650084), true);
		serializableDictionary.Add(StringDecoder.GetString(442650001), 9600);
		serializableDictionary.Add(StringDecoder.GetString(442648881), true);
		serializableDictionary.Add(StringDecoder.GetString(442649046), true);
		return serializableDictionary;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442634050), StringDecoder.GetString(442634006)),
			new DeviceInfo(StringDecoder.GetString(442633890), StringDecoder.GetString(442633989)),
			new DeviceInfo(StringDecoder.GetString(442633890), StringDecoder.GetString(442634036))
		};
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.SetBaudRate(parameters, 9600);
			base.SetEncoding(866);
			// customEnc is an inherited field. It is set in the same branch as code page 866, so
			// both are in place before base.Connect runs.
			this.customEnc = CustomEncoding.DS;
		}
		base.Connect(parameters);
	}
}

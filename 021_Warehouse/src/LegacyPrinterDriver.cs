/*
 * Line display driver add-in that reports one supported device and one true attribute. Connecting
 * sets up a 9600 baud port with code page 866 and its custom additions, then calls the base
 * connect.
 */
using Warehouse.Business.Devices;
using Warehouse.Data;
using Mono.Addins;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class LegacyPrinterDriver : LineDisplayDriver, IAddinDriver
{
	public override SerializableDictionary<string, object> GetAttributes ()
	{
		var attributes = new SerializableDictionary<string, object> ();
		attributes.Add (StringDecoder.GetText (442650061), true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices ()
	{
		return new DeviceInfo[] {
			new DeviceInfo (StringDecoder.GetText (442662148)),
		};
	}

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		// Port settings are applied only while disconnected, so connecting an already open
		// connector leaves them unchanged.
		if (Connector.IsConnected == false)
		{
			Connector.SetPortName(connectParameters);
			Connector.BaudRate = 9600;
			SetEncoding(866);
			this.customEnc = Warehouse.Business.Devices.DriverBase.CustomEncoding.CP866EncodingAddition;
		}
		base.Connect(connectParameters);
	}
}

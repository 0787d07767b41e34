/*
 * Registers, as an add-in driver, a character display on a serial port. GetAttributes asks for a
 * port name and a baud rate, and Connect applies them only when not yet connected, falling back to
 * 9600 baud.
 */
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Hardware;
using Mono.Addins;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialBasicDriver : CharacterDisplayDriver<SerialDeviceConnector>, IAddinDriver
{
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("WindowsALObrarix", "A14117") };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add("Port name", true);
		attributes.Add("Baud rate", true);
		attributes.Add("Default baud rate", 9600);
		attributes.Add("Need default job", true);
		return attributes;
	}

	public override void Connect(ConnectParametersCollection args)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(args);
			Connector.SetBaudRate(args, 9600);
		}
		// base.Connect runs even when already connected, after any port settings have been
		// applied.
		base.Connect(args);
	}
}

/*
 * Registers, as an add-in, a scale on a serial port. Connect fixes parity to none and the encoding
 * to code page 1251 whatever the arguments say. SetItemInScale sends one item built by
 * BuildScaleMessage and then reads the reply.
 */
using System.IO.Ports;

using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Hardware;
using Mono.Addins;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialScaleDriver5 : ScaleProtocolBase<SerialDeviceConnector>, IAddinDriver
{
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("SerialPortObrarix10", "A14216") };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add("Port name", true);
		attributes.Add("Baud rate", true);
		attributes.Add("Default baud rate", 9600);
		return attributes;
	}

	public override void Connect(ConnectParametersCollection args)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(args);
			Connector.SetBaudRate(args, 9600);
			Connector.Parity = Parity.None;
			SetEncoding(1251);
		}
		base.Connect(args);
	}

	public override void SetItemInScale(string name, string comment, double sellPrice, string date, string barcode, ItemExpirationPeriodProperty expirationPeriodProperty)
	{
		// The name, comment, sell price, date and barcode go into the message.
		// expirationPeriodProperty is not used, and ReadResponse is called with 17 after every
		// send.
		Connector.SendMessage(GetTextBytes(BuildScaleMessage(name, comment, sellPrice, date, barcode), null));
		ReadResponse(17);
	}
}

/*
 * Registers a serial scale driver as an add-in that uses the text-command helpers of its base
 * class. Connect sets the port, baud rate, no parity and code page 1251, but only when not yet
 * connected. SetItemInScale sends a number command and then a receipt command, pausing after each
 * one, and finally drains any reply bytes.
 */
using System.Threading;

using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialScaleDriver: TextCommandBase<SerialDeviceConnector>, IAddinDriver
{
	public	override	 DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] {	 new	 DeviceInfo(StringDecoder.GetString(442649257),	 StringDecoder.GetString(442649537))	};
	}

	public	override	 SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes	= new	 SerializableDictionary<string, object>();  

        attributes.Add(StringDecoder.GetString(442650061),  true);
        attributes.Add(StringDecoder.GetString(442650084),  true);
        attributes.Add(StringDecoder.GetString(442650001),  9600);

		return attributes;
	}

	public	override	 void	 Connect(ConnectParametersCollection	 parameters)
	{
		if (!Connector.IsConnected)
        {
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);
			Connector.Parity = System.IO.Ports.Parity.None;
			this.SetEncoding(1251);
		}

		base.Connect(parameters);
	}

	public	override	 void SetItemInScale(string code, string name, double	price,	 string unitName, string groupName, ItemExpirationPeriodProperty expiration)
	{
		Connector.SendMessage(BuildNumberCommand(code));

		// The 100 ms pauses space the two commands apart. The loop below then reads and discards
		// every waiting byte, so stale replies are not left in the buffer for the next exchange.
		Thread.Sleep(100);

		Connector.SendMessage(BuildReceiptCommand(code, name.ToUpper(), price,	 unitName));

		Thread.Sleep(100);

		while (Connector.BytesToRead > 0)
		{
			Connector.ReceiveByte();
		}
	}
}

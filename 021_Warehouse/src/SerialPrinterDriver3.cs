/*
 * Serial printer driver built on ClPrinterDriver. It advertises its attributes and a single
 * supported device, and on first connect it sets the port, a 9600 default baud rate, the password
 * and the encoding before delegating to base.Connect.
 */
using System.Text;
using Warehouse.Hardware.Drivers;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialPrinterDriver3 : ClPrinterDriver<SerialDeviceConnector>, IAddinDriver
{
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> retVal = new SerializableDictionary<string, object>();
		retVal.Add(DriverAttributes.UseByteReadWrite, true);
		retVal.Add(StringDecoder.GetString(442648955), true);
		retVal.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		retVal.Add(StringDecoder.GetString(442650084), true);
		retVal.Add(DriverAttributes.BaudRate, 9600);
		retVal.Add(StringDecoder.GetString(442648881), true);

		return retVal;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo("SMV card reader", "Obrarix") };
	}

	
	public override void Connect(ConnectParametersCollection cp)
	{
		// Settings apply only while the connector is closed, but base.Connect is called either
		// way.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(cp);
			Connector.SetBaudRate(cp, 9600);
			SetPassword(cp);
			SetEncoding(866);
		}

		base.Connect(cp);
	}
}

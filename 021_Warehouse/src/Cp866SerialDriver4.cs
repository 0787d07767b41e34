/*
 * Registers an add-in serial fiscal printer driver that uses code page 866 text. It supplies
 * default port attributes and, before the base class opens the connection, sets port, baud rate
 * and encoding.
 */
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
sealed class Cp866SerialDriver4 : FiscalPrinterBase2, IAddinDriver
{
	public Cp866SerialDriver4()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{ "readDTR", true },
			{ "readCTS", true },
			{ "baudRate", 9600 },
			{ "dataBits", true },
			{ "dtrEnable", true }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo("FiscalPrinter", "Cp866 serial printer") };
	}

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(connectParameters);
			Connector.SetBaudRate(connectParameters, 9600);
			// The encoding and the base class's custom-encoding marker are set together. This
			// happens only while the connector is closed.
			SetEncoding(866);
			customEnc = DriverBase.CustomEncoding.Cp866;
		}
		base.Connect(connectParameters);
	}
}

/*
 * Registers an add-in driver for a fiscal registrar that talks over a serial connector with the
 * Windows-1251 code page. It reports its device, a default attribute set and the connect sequence,
 * and leaves all other printer work to the licensed base driver.
 */
using Mono.Addins;
using System.IO.Ports;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Data;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;
using Warehouse.Business.Operations;

[Extension("/Warehouse/Business/Drivers")]
sealed class Cp1251SerialDriver2 : LicensedPrinterDriver2<SerialDeviceConnector>, IAddinDriver
{
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo(DeviceClasses.FiscalRegistrar, "ШБВ-") };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{ "readDTR", true },
			{ "passwordSel", true },
			{ "password", "1" },
			{ "readCTS", true },
			{ "baudRate", 57600 },
			{ "dataBits", true },
			{ "dtrEnable", true }


		};
	}

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		// Port, baud rate, password and encoding are set only while the connector is closed, so
		// connecting an already open device keeps its earlier settings. The base Connect runs in
		// both cases.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(connectParameters);
			Connector.SetBaudRate(connectParameters, 9600);
			SetPassword(connectParameters);
			SetEncoding(1251);
		}
		base.Connect(connectParameters);
	}
}

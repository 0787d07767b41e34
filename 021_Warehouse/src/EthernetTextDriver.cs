/*
 * Registers a network receipt printer driver with 33 characters per text line. It adds graphical
 * barcode, logo, beep and two cash-box commands to the inherited command set, and it takes
 * address, port and encoding from the connect parameters when the connector is closed.
 */
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Hardware.Drivers;
using System.IO.Ports;
using Warehouse.Business.Operations;
using System.Collections.Generic;

[Extension("/Warehouse/Business/Drivers")]
sealed class EthernetTextDriver : KitchenPrinterDriver<EthernetDeviceConnector>
{
	private HashSet<DeviceCommands> supportedCommands;

	public EthernetTextDriver()
	{
		// This sets the width the base kitchen printer driver uses for text lines.
		textCharsPerLine = 33;
	}

	#region Implementation of IAddinDriver

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{ "readDTR", true },
			{ "readCTS", true },
			{ "netPort", 23 },
			{ "netPortSave", true },
			{ "encodingSel", 1250 },
			{ "dtrEnable", true }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo("ReceiptPrinter", "POS-58T") };
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// The set is built once and then cached. If the base set changes after the first read,
			// that change does not show here.
			if (supportedCommands == null)
			{
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				supportedCommands.Add(DeviceCommands.PrintGraphicalBarcode);
				supportedCommands.Add(DeviceCommands.PrintGraphicalLogo);
				supportedCommands.Add(DeviceCommands.Beep);
				supportedCommands.Add(DeviceCommands.OpenCashBoxA);
				supportedCommands.Add(DeviceCommands.OpenCashBoxB);
			}

			return supportedCommands;
		}
	}

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetNetworkAddress(connectParameters);
			Connector.SetNetworkPort(connectParameters);
			// The encoding comes from the connect parameters. The attribute defaults propose 1250.
			SetEncoding(connectParameters);
		}
		base.Connect(connectParameters);
	}

	#endregion
}

/*
 * Registers a licensed serial printer driver that also serves as an external display controller.
 * It advertises printer, port and a 115200 baud-rate attribute. It extends the base command set
 * with drawer, non-fiscal text, display, logical page, receipt closing and external display
 * commands, and uses 28-character lines. Connect sets port, baud rate, password and code page 1251
 * only while disconnected before calling the base.
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Mono.Addins;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialPosDisplayDriver : LicensedPrinterDriver3<SerialDeviceConnector>, IExternalDisplayController
{
	#region IAddinDriver Members

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attributes = new SerializableDictionary<string, object>();
		attributes.Add(AttributeKeys.IsPrinter, true);
		attributes.Add(PortNameAttrName, true);
		attributes.Add(BaudRateAttrName, 115200);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(
				"MunaIT Pim"),
		};
	}

	private HashSet<DeviceCommands> supportedCommands;
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if (supportedCommands == null)
			{
				// The base set is copied once and cached, so later changes to
				// base.SupportedCommands are not picked up here.
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				supportedCommands.Add(DeviceCommands.OpenCashDrawer);
				supportedCommands.Add(DeviceCommands.PrintNonFiscalText);
				supportedCommands.Add(DeviceCommands.DisplayClear);
				supportedCommands.Add(DeviceCommands.DisplayUpperLine);
				supportedCommands.Add(DeviceCommands.DisplayLowerLine);
				supportedCommands.Add(DeviceCommands.DisplayDateTime);
				supportedCommands.Add(DeviceCommands.LogicalPage);
				supportedCommands.Add(DeviceCommands.CloseFiscalReceipt);
				supportedCommands.Add(DeviceCommands.ControlExternalDisplay);
			}
			return supportedCommands;
		}
	}

	public override void Initialize()
	{
		// The widths below are assigned after base.Initialize and override any values it sets.
		base.Initialize();

		nonFiscalTextCharsPerLine = 28;
		fiscalTextCharsPerLine = 28;
		itemNameCharsPerLine = 28;
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);
			SetPassword(parameters);
			SetEncoding(1251);
		}
		base.Connect(parameters);
	}

	#endregion //IAddin

	/// <summary>
	/// Explicit interface member that only forwards the base DisplayCharsPerLine.
	/// </summary>
	int IExternalDisplayController.DisplayCharsPerLine
	{
		get { return (base.DisplayCharsPerLine); }
	}
}

/*
 * Drives a 32-column ESC/POS kitchen printer over a serial connector and registers itself as an
 * add-in driver. Its command set is the base printer's plus the kitchen sticker, kitchen receipt
 * and copy-text commands. Connect configures the port before handing over to the base class, and
 * PaperCut checks status before cutting.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
sealed class EscPosKitchenPrinter: EscPOSPrinter<SerialDeviceConnector>, IAddinDriver, IKitchenPrinterController
{
	private HashSet<DeviceCommands> supportedCommands;

	public EscPosKitchenPrinter()
	{
		textCharsPerLine = 32;
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> result = new SerializableDictionary<string, object>();
		result.Add("AccessFiscalInfo", true);
		result.Add("AccessStoredEntitiesInfo", true);
		result.Add("BaudRates", 4800);
		result.Add("InvertParity", true);
		result.Add("BarCode", 866);
		result.Add("HasStatus", true);

		return result;
	}

	#region IAddinDriver

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("Obrarix", "Fiscal memory and printer") };
	}
	#endregion

	#region DriverBase
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Built on first access and then cached, so the base set is copied once and later base
			// changes are not seen.
			if (supportedCommands == null)
			{
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				supportedCommands.Add(DeviceCommands.PrintKitchenStickers);
				supportedCommands.Add(DeviceCommands.PrintKitchenReceipt);
				supportedCommands.Add(DeviceCommands.PrintCopyText);
			}
			return supportedCommands;
		}
	}

	public override void Connect(ConnectParametersCollection cpc)
	{
		// Port name, baud rate (9600 unless the parameters say otherwise) and encoding are applied
		// only while the port is closed, because an open port keeps its settings.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(cpc);
			Connector.SetBaudRate(cpc, 9600);
			SetEncoding(cpc);
		}

		base.Connect(cpc);
	}

	public override void PaperCut()
	{
		// Asks for status first when status reporting is supported, so a printer error surfaces
		// before the cut is sent.
		if (SupportedCommands.Contains(DeviceCommands.ReportStatus))
		{
			this.GetStatus();
		}

		// The newline feeds the last line; GS V 0 is the ESC/POS full-cut command.
		SendMessage(defaultEnc.GetBytes("\n\x1dV\0"));
	}
	#endregion

	#region

	int IKitchenPrinterController.TextCharsPerLine
	{
		get
		{
			return this.TextCharsPerLine;
		}
	}
	#endregion
}

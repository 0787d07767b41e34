/*
 * Drives a serial text printer. It sets 41 characters per line, adds barcode, QR and kiosk
 * commands to the base command set, and forces fixed serial settings on a fresh connection before
 * the base connect. Baud rate, handshake and encoding are fixed here, and only the port name comes
 * from the parameters.
 */
using System.Collections.Generic;
using System.IO.Ports;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class TextPrinterDriver : LicensedPrinterBase<SerialDeviceConnector>
{
	HashSet<DeviceCommands> supportedCommands;

	public TextPrinterDriver()
	{
		// Set in the constructor, so this width holds before and after any Connect.
		textCharsPerLine = 41;
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object> {
			{ StringDecoder.GetString(442650061), true },
			{ StringDecoder.GetString(442649046), true }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] {
			new DeviceInfo(StringDecoder.GetString(442661311), StringDecoder.GetString(442661419))
		};
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get {
			if (supportedCommands == null) {
				// Extends a copy of the base set and caches it, so later changes to the base set
				// are not seen after the first call.
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				supportedCommands.Add(DeviceCommands.PrintBarcode);
				supportedCommands.Add(DeviceCommands.PrintQrCode);
				supportedCommands.Add(DeviceCommands.KioskAd);
				supportedCommands.Add(DeviceCommands.KioskPrint);
				supportedCommands.Add(DeviceCommands.KioskPlay);
			}
			return supportedCommands;
		}
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		if (!Connector.IsConnected) {
			Connector.SetPortName(cp);
			// The baud rate is fixed at 115200 and ignores any value in cp.
			Connector.BaudRate = 115200;
			// Handshake.RequestToSendXOnXOff uses both RTS/CTS hardware flow control and XON/XOFF
			// software flow control.
			Connector.Handshake = Handshake.RequestToSendXOnXOff;
			SetEncoding(1250);
		}

		base.Connect(cp);
	}
}

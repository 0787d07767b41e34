/*
 * Drives a serial fiscal printer based on FiscalPrinterDriver5. Its command set adds three
 * free-text commands and removes OpenArticles. Before the base connect, it sets port, baud, the
 * password loaded from the parameters, a fixed encoding 1251 and 46-character line widths.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class FiscalSerialDriver : FiscalPrinterDriver5<SerialDeviceConnector>, IAddinDriver
{
	HashSet<DeviceCommands> supportedCommands;

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get {
			if (supportedCommands == null) {
				// Copies the base set and edits the copy once, then caches it for later calls.
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				supportedCommands.Add(DeviceCommands.SetCashierFreeText);
				supportedCommands.Add(DeviceCommands.SetBillFreeText1);
				supportedCommands.Add(DeviceCommands.SetBillFreeText2);
				supportedCommands.Remove(DeviceCommands.OpenArticles);
			}
			return supportedCommands;
		}
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object> {
			{ StringDecoder.GetString(442650061), true },
			{ StringDecoder.GetString(442650084), true },
			{ StringDecoder.GetString(442650001), 9600 },
			{ StringDecoder.GetString(442656684), true },
			{ StringDecoder.GetString(442648881), true },
			{ StringDecoder.GetString(442649046), true }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442662373), StringDecoder.GetString(442662315)) };
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		// These settings are skipped when the connector is already open, so changing them needs a
		// disconnect first.
		if (!Connector.IsConnected) {
			Connector.SetPortName(cp);
			Connector.SetBaudRate(cp, 9600);
			LoadPasswordParameter(cp);
			// The encoding is fixed here rather than taken from the connect parameters.
			SetEncoding(1251);
			fiscalTextCharsPerLine = 46;
			nonFiscalTextCharsPerLine = 46;
		}

		base.Connect(cp);
	}
}

/*
 * Registers a serial driver for one printer firmware. It adds finalize-from-POS to the base
 * commands and supplies defaults including 115200 baud and password "1". On a new connection it
 * sets port, baud rate, password, encoding and line widths of 29, 38 and 38 before the base
 * connects.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
	sealed class SerialPrinterDriver4 : LicensedPrinterDriver2<SerialDeviceConnector>, IAddinDriver
	{
		HashSet<DeviceCommands> supportedCommands;
		public override DeviceInfo[] GetSupportedDevices() {
			return new DeviceInfo[]
			{
				new DeviceInfo("SM-T300", "v.5.4.Srpski")
			};
		}

		public override SerializableDictionary<string, object> GetAttributes() {
			var dictionary = new SerializableDictionary<string, object>();
			dictionary.Add("AllowPreferencesChanges", true);
			dictionary.Add("PasswordUsed", true);
			dictionary.Add("Password", "1");
			dictionary.Add("RestartConnectionOnError", true);
			dictionary.Add("BaudRate", 115200);
			dictionary.Add("UsePrinting", true);
			dictionary.Add("CustomEncodingPage", 1251);
			dictionary.Add("AlwaysOpenPort", true);
			dictionary.Add("ClearNonFiscalReceiptBeforePrint", true);
			return dictionary;
		}

		public override HashSet<DeviceCommands> SupportedCommands {
			get {
				if(this.supportedCommands == null)
				{
					// Copied from the base set on first read, then cached for every later read.
					this.supportedCommands = new HashSet<DeviceCommands>((IEnumerable<DeviceCommands>)base.SupportedCommands);
					this.supportedCommands.Add(DeviceCommands.FinalizeReceiptFromPOS);
				}
				return this.supportedCommands;
			}
		}

		public override void Connect(ConnectParametersCollection parameters) {
			if(!this.Connector.IsConnected)
			{
				this.Connector.SetPortName(parameters);
				this.Connector.SetBaudRate(parameters, 9600);
				this.SetPassword(parameters);
				this.SetEncoding(parameters);
				// The widths are set only when not yet connected, before base.Connect; an
				// already-connected driver keeps the widths it has.
				itemNameCharsPerLine = 29;
				fiscalTextCharsPerLine = 38;
				nonFiscalTextCharsPerLine = 38;
			}
			base.Connect(parameters);
		}
	}
}

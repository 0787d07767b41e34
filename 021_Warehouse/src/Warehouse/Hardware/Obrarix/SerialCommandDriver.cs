/*
 * Registers a serial fiscal printer driver for one device model. It adds receipt-opening, text,
 * item, finalize and copy commands to the base command set, and its defaults include a decimal
 * password and code page 1251. On a new connection it sets port, a fixed 9600 baud, password and
 * encoding, then calls the base.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
	sealed class SerialCommandDriver : FiscalPrinterBase<SerialDeviceConnector>, IAddinDriver
	{
		HashSet<DeviceCommands> supportedCommands;

		public override SerializableDictionary<string, object> GetAttributes() {
			var dictionary = new SerializableDictionary<string, object>();
			dictionary.Add("AllowPreferencesChanges", true);
			dictionary.Add("PasswordIsDecimal", true);
			dictionary.Add("UsePrinting", true);
			dictionary.Add("CustomEncodingPage", 1251);
			dictionary.Add("ClearNonFiscalReceiptBeforePrint", true);
			return dictionary;
		}

		public override DeviceInfo[] GetSupportedDevices() {
			return new DeviceInfo[]
			{
				new DeviceInfo("Sam4sER-920", "Bcd.Srpski")
			};
		}

		public override HashSet<DeviceCommands> SupportedCommands {
			get {
				// Built lazily from a copy of the base set on first read; later reads return this
				// cached set, so base.SupportedCommands is not consulted again.
				if(this.supportedCommands == null)
				{
					this.supportedCommands = new HashSet<DeviceCommands>((IEnumerable<DeviceCommands>)base.SupportedCommands);
					this.supportedCommands.Add(DeviceCommands.OpenNonFiscalReceipt);
					this.supportedCommands.Add(DeviceCommands.PrintNonFiscalText);
					this.supportedCommands.Add(DeviceCommands.OpenFiscalReceipt);
					this.supportedCommands.Add(DeviceCommands.PrintFiscalText);
					this.supportedCommands.Add(DeviceCommands.PrintFiscalItem);
					this.supportedCommands.Add(DeviceCommands.FinalizeNonFiscalReceipt);
					this.supportedCommands.Add(DeviceCommands.MakeNonFiscalReceiptCopy);
				}
				return this.supportedCommands;
			}
		}

		public override void Connect(ConnectParametersCollection cpar) {
			if(!Connector.IsConnected)
			{
				this.Connector.SetPortName(cpar);
				// Assigned directly, so any baud rate in cpar is ignored here, unlike the drivers
				// that call SetBaudRate.
				this.Connector.BaudRate = 9600;
				LoadPasswordParameter(cpar);
				this.SetEncoding(cpar);
			}
			// Runs even when already connected; the setup above only runs for a new connection.
			base.Connect(cpar);
		}
	}
}

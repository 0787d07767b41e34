/*
 * Registers a serial driver for another firmware of the same device model as SerialPrinterDriver4.
 * Its defaults include 9600 baud and an always-open port, and on connect it sets port, baud rate
 * and a fixed code page 866 before the base connects.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
	sealed class SimpleSerialDriver : FiscalPrinterBase2, IAddinDriver
	{

		public override SerializableDictionary<string, object> GetAttributes() {
			var dictionary = new SerializableDictionary<string, object>();
			dictionary.Add("AllowPreferencesChanges", true);
			dictionary.Add("RestartConnectionOnError", true);
			dictionary.Add("BaudRate", 9600);
			dictionary.Add("AlwaysOpenPort", true);
			dictionary.Add("ClearNonFiscalReceiptBeforePrint", true);
			return dictionary;
		}
		public override DeviceInfo[] GetSupportedDevices() {
			return new DeviceInfo[]
			{
				new DeviceInfo("SM-T300", "v.4.6.Srpski")
			};
		}

		public override void Connect(ConnectParametersCollection cpar) {
			if(!Connector.IsConnected)
			{
				this.Connector.SetPortName(cpar);
				this.Connector.SetBaudRate(cpar, 9600);
				// Both the encoding and customEnc are set to code page 866; any encoding in cpar
				// is not used.
				this.SetEncoding(866);
				customEnc = CustomEncoding.CP866;
			}
			base.Connect(cpar);
		}
	}
}

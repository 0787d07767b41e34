/*
 * Registers a serial driver for a printer with 24-character lines. It supplies default settings
 * and sets narrow line widths before base initialization. On a new connection it sets port, baud
 * rate, password and code page 866. It maps payment types to the printer's P-codes.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
	sealed class NarrowPaperDriver : ClPrinterDriver<SerialDeviceConnector>, IAddinDriver
	{
		public override SerializableDictionary<string, object> GetAttributes() {
			var dictionary = new SerializableDictionary<string, object>();
			dictionary.Add("AllowPreferencesChanges", true);
			dictionary.Add("PasswordUsed", true);
			dictionary.Add("Password", "1");
			dictionary.Add("RestartConnectionOnError", true);
			dictionary.Add("BaudRate", 9600);
			dictionary.Add("AlwaysOpenPort", true);
			dictionary.Add("ClearNonFiscalReceiptBeforePrint", true);
			return dictionary;
		}

		public override DeviceInfo[] GetSupportedDevices() {
			return new[]
			{
				new DeviceInfo("FP-101SCG", "1.0SCG"),
				new DeviceInfo("FP-101SCG", "1.0")
			};
		}


		public override void Initialize() {
			// Item names get 19 of the 24 characters.
			fiscalTextCharsPerLine = 24;
			nonFiscalTextCharsPerLine = 24;
			itemNameCharsPerLine = 19;
			base.Initialize();
		}

		public override void Connect(ConnectParametersCollection cpar) {
			if(!Connector.IsConnected)
			{
				this.Connector.SetPortName(cpar);
				this.Connector.SetBaudRate(cpar, 9600);
				this.SetPassword(cpar);
				// The encoding is fixed to 866 here, not read from cpar.
				this.SetEncoding(866);
			}
			base.Connect(cpar);
		}

		protected override string PaymentTypeToString(BasePaymentType paymentType) {
			// None and DoesntApply map to P0, Cheque to P4, Advance to P5; every other type falls
			// through to P1.
			switch(paymentType)
			{
				case BasePaymentType.None:
				case BasePaymentType.DoesntApply:
					return "P0";
				case BasePaymentType.Cheque:
					return "P4";
				case BasePaymentType.Advance:
					return "P5";
				default:
					return "P1";
			}
		}
	}
}

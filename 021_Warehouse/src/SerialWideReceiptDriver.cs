/*
 * Drives the same serial fiscal printer model on wide paper. While disconnected, Connect sets the
 * port, the baud rate with 9600 as fallback, the password and the encoding. It also sets text
 * widths to 46 and item names to 42 characters before calling the base Connect.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialWideReceiptDriver: RestrictedFiscalPrinterDriver<SerialDeviceConnector>, IAddinDriver {

	public override DeviceInfo[] GetSupportedDevices() {
		var info = new DeviceInfo("Mercury-115Ф", "SerialPrinter");

		return new DeviceInfo[] { info };
	}


	public override SerializableDictionary<string, object> GetAttributes() {
		var atts = new SerializableDictionary<string, object>();

		atts.Add("InternalEncoding", true);
		atts.Add("ConnParamPassword", true);
		atts.Add("ConnParamPasswordDefVal", "0000");
		atts.Add("ConnParamBaudRate", true);
		atts.Add("ConnParamBaudRateDefVal", 115200);
		atts.Add("ConnParamPrintMethod", true);
		atts.Add("ConnParamInternalEncoding", 1251);
		atts.Add("PrintBarcode", true);
		atts.Add("FiscalFeedBeforeEnd", true);
		atts.Add("NonfiscalAndKpWriteBeforeEnd", true);

		return atts;
	}

	public override void Connect(ConnectParametersCollection parameters) {
		if(!Connector.IsConnected) {
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);
			SetPassword(parameters);
			SetEncoding(parameters);
			// Apart from the device type name, these widths are the only difference from the
			// narrow-paper driver.
			fiscalTextCharsPerLine = 46;
			nonFiscalTextCharsPerLine = 46;
			itemNameCharsPerLine = 42;
		}
		base.Connect(parameters);
	}

}

/*
 * Provides a licensed add-in driver for one network receipt printer, registered under the drivers
 * extension point. It reports a fixed set of connection defaults and printing flags, which it
 * passes through WithReceiptSettings. On connect it configures the network connector and the text
 * settings from the supplied parameters, then hands over to the base class.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
sealed class EthernetDeviceDriver: LicensedDriverBase<EthernetDeviceConnector>, IAddinDriver {

	public override DeviceInfo[] GetSupportedDevices() {
		var info = new DeviceInfo("EthernetPrinter");

		return new DeviceInfo[] { info };
	}


	public override SerializableDictionary<string, object> GetAttributes() {
		var atts = new SerializableDictionary<string, object>();

		atts.Add("InternalEncoding", true);
		atts.Add("ConnParamPortNumber", true);
		atts.Add("ConnParamPortNumberDefVal", 23);
		atts.Add("ConnParamPrintMethod", true);
		atts.Add("ConnParamInternalEncoding", 866);
		atts.Add("RequireBarcodeWorkaround", true);
		atts.Add("BarcodeWorkaroundOffset", 36);
		atts.Add("BarcodeWorkaroundAsImage", true);
		atts.Add("FinishPrintBufferSize", 0);
		atts.Add("NetPrnBarcodeSupported", true);
		atts.Add("NetPrnBarcodeFix", true);
		atts.Add("NetPrnBarcodeFix_Addons", true);
		atts.Add("NetPrnBarcodeFix_Commands", "HRI,HEIGHT,UNDERLINE,BOLD,SELTEXT");
		atts.Add("NetPrnBarcodeFix_Code39", true);
		atts.Add("ConnParamPortName", false);
		atts.Add("PrintBarcode", true);
		atts.Add("FiscalFeedBeforeEnd", true);
		atts.Add("NonfiscalAndKpWriteBeforeEnd", true);
		atts.Add("PrintLogo", true);
		atts.Add("CutPaper", true);
		atts.Add("ConnParamCharsInLineDefVal", 42);
		atts.Add("ConnParamLinesToFeedBeforeCutDefVal", 0);

		return WithReceiptSettings(atts);
	}


	public override void Connect(ConnectParametersCollection parameters) {
		// Address, port, width, encoding and feed lines are read only while disconnected, so
		// calling Connect again on a live connection skips them and still reaches base.Connect.
		if(!Connector.IsConnected) {
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);

			LoadTextWidth(parameters);
			SetEncoding(parameters);
			LoadFeedLines(parameters);
		}

		base.Connect(parameters);
	}

}

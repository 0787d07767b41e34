/*
 * Adds a license gate and code-page selection to an ESC/POS printer driver for kitchen printing.
 * Initialize looks up an active license and registers the driver as a license consumer, and
 * Dispose unregisters it. Free-text printing fails while no license has been found.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Hardware.Drivers;
using Warehouse.Data;



abstract class KitchenPrinterDriver<T>: Warehouse.Hardware.Drivers.EscPOSPrinter<T>, IKitchenPrinterController, ILicenseConsumer
where T: DeviceConnector, new() {


	#region SetEncoding

	protected override void SetEncoding(int encCodePageNum) {
		base.SetEncoding(encCodePageNum);

		// After the base encoding is set, three code pages also send a three-byte table-selection
		// command; any other page sends nothing.
		switch(encCodePageNum) {
		case 866:
			SendMessage(new byte[] { 0x1B, 0x74, 0x24 });
			break;
		case 1251:
			SendMessage(new byte[] { 0x1B, 0x74, 0x1C });
			break;
		case 866111:
			SendMessage(new byte[] { 0x1B, 0x74, 0x11 });
			break;
		default:
			break;
		}
	}
	#endregion


	#region License - кухонный принтер

	License license;
	protected KitchenPrinterDriver() { }


	public override void Initialize() {
		base.Initialize();

		Reinit();
		BusinessDomain.RegisterLicenseConsumer(this);
	}

	public override void Dispose() {
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}


	public string Name => "kitchen_printer";
	public string Description => Translator.GetString("Kitchen printer");
	public string LicenseType => Translator.GetString("Drivers", "License for driver type");

	public LicenseConsumerStatus Status => license != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;


	/// <summary>
	/// Status and PrintFreeText both read this field, so a later Reinit can enable or block
	/// printing.
	/// </summary>
	public void Reinit() { license = new LicenseManager ().FindActiveLicense (false); }


	#region override PrintFreeText
	public override void PrintFreeText(string data) {
		if(license == null)
			throw new HardwareErrorException(new ErrorState(
				Translator.GetString("License required for kitchen printer driver"),
				HardwareErrorSeverity.AccessError));

		base.PrintFreeText(data);
	}
	#endregion

	int IKitchenPrinterController.TextCharsPerLine => TextCharsPerLine;
	#endregion
}

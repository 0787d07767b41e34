/*
 * Adds licence checks to the serial ICL printer driver. Initialization looks up an active licence
 * and registers this driver as a licence consumer, and every added item first passes
 * CheckLicenseLimits. Without a licence a receipt allows at most five items, with quantities below
 * 10 and prices below 3. OpenFiscal resets the item count, and Dispose unregisters the consumer.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

internal class LicensedPrinterDriver :
	ICLPrinter<SerialDeviceConnector>,
	IAddinDriver,
	ILicenseConsumer
{
	private License license;
	private int FiscalItems;
	public string Name
	{
		get
		{
			return "ObrarixCashReceiptAPIPrinter";
		}
	}

	public string Description
	{
		get
		{
			return Translator.GetString ("Obrarix Cash Receipt API Integration for Serial Dispenser");
		}
	}

	public string LicenseType
	{
		get
		{
			return Translator.GetString ("name", StringDecoder.GetText (442649209));
		}
	}

	public LicenseConsumerStatus Status {
		get{
			if (license != null) {
				return LicenseConsumerStatus.Valid;
			}
			return LicenseConsumerStatus.Invalid;
		}
	}

	public void Reinit(){
		var licenseManager = new LicenseManager ();
		license = licenseManager.FindActiveLicense (false);
	}

	public override void Initialize()
	{
		base.Initialize ();
		// Status follows this lookup from here on; calling Reinit again refreshes it.
		Reinit ();
		BusinessDomain.RegisterLicenseConsumer(this);
	}

	public override void OpenFiscal()
	{
		base.OpenFiscal ();
		FiscalItems = 0;
	}

	public override void AddItem(string name, string code, double price, string unit, double quantity,
		double discount,
		double discountAmount, FiscalPrinterTaxGroup taxGroup, long barcode = 0)
	{
		CheckLicenseLimits (price, quantity);
		base.AddItem (name, code, price, unit, quantity, discount, discountAmount, taxGroup);
	}

	/// <summary>
	/// Without a licence, the sixth item fails because FiscalItems is already 5. A first item with
	/// quantity 10 or price 3.00 fails even though the count is 0. With a licence the checks are
	/// skipped, but the count still grows.
	/// </summary>
	protected void CheckLicenseLimits(double price, double quantity){
		if (license == null) {
			if (FiscalItems >= 5) {
				throw new HardwareErrorException (new ErrorState ("error_item_limit", HardwareErrorSeverity.LockingFailure), null);
			}
			if (quantity >= 10) {
				throw new HardwareErrorException (new ErrorState ("error_discount_limit", HardwareErrorSeverity.LockingFailure), null);
			}
			if (price >= 3) {
				throw new HardwareErrorException (new ErrorState ("error_item_quantity_limit", HardwareErrorSeverity.LockingFailure), null);
			}
		}
		FiscalItems++;
	}

	public override void Dispose()
	{
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}

}

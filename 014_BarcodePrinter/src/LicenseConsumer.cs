/*
 * Reports the license state of the barcode printing module to the add-in host. The constructor
 * looks for an active license once through LicenseManager, and Status reads that stored result.
 * Current keeps the first instance that BusinessDomain returns in a static field, so later calls
 * reuse it.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Licensing;

[Extension("/Warehouse/Business/LicenseConsumer")]
internal sealed class LicenseConsumer : ILicenseConsumer
{

	#region ILicenseConsumer

	public LicenseConsumer()
	{
		Reinit();
	}		
	
	public string Name
	{
		get { return "Barcode Printing"; }
	}

	public string Description
	{
		get
		{
			return Translator.GetString("This module allows setup & printing for individual item barcodes.");
		}
	}

	public string LicenseType
	{
		get { return "Virtual Rpi"; }
	}

	/// <summary>
	/// Becomes Valid only after a license has loaded; without one the module runs as Invalid.
	/// </summary>
	public LicenseConsumerStatus Status
	{
		get
		{
			return license != null  ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
		}
	}
	#endregion
	#region Private
	private static LicenseConsumer licenseConsumer;
	
	private License license;

	public static LicenseConsumer Current()
		{
			return licenseConsumer ?? 
			       (licenseConsumer = BusinessDomain.GetLicenseConsumer<LicenseConsumer>());
		}

	/// <summary>
	/// Looks up the license again, so Status follows whatever the latest call found.
	/// </summary>
	public void Reinit()
	{
		license = new LicenseManager().FindActiveLicense(false);
	}
	#endregion
}

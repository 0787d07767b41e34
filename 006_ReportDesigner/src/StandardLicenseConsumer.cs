/*
 * Reports the custom report designer's license state to the licensing system. The constructor
 * calls Reinit, which asks a new LicenseManager for the updatable license and the active license.
 * Status reflects the first and GetNewLicenseStatus reflects the second, each Valid when a license
 * was found. GetInstance caches the consumer that BusinessDomain returns on the first call.
 */
using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Licensing;

[Extension ("/Warehouse/Business/LicenseConsumer")]
internal sealed class StandardLicenseConsumer : ILicenseConsumer
{
	License reportsLicense;
	License reportsDesignerLicense;

	static StandardLicenseConsumer instance;

	public StandardLicenseConsumer () : base ()
	{
		Reinit ();
	}

	public string Name
	{
		get { return "CustomReportsDesigner"; }
	}

	public string Description
	{
		get { return Translator.GetString ("Custom Reports Designer"); }
	}

	public string LicenseType
	{
		get { return "Designer"; }
	}

	public LicenseConsumerStatus Status
	{
		// Status depends on the updatable license. The "new" status depends on the active one,
		// and the two can differ.
		get { return reportsLicense != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid; }
	}

	public LicenseConsumerStatus GetNewLicenseStatus ()
	{
		return reportsDesignerLicense != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
	}

	/// <summary>
	/// Both references stay as loaded until this runs again, so call it after licenses change to
	/// refresh either status.
	/// </summary>
	public void Reinit ()
	{
		LicenseManager licenses = new LicenseManager ();
		reportsLicense = licenses.FindUpdatableLicense ();
		reportsDesignerLicense = licenses.FindActiveLicense (false);
	}

	public static StandardLicenseConsumer GetInstance ()
	{
		return instance ?? (instance = BusinessDomain.GetLicenseConsumer <StandardLicenseConsumer> ());
	}

}

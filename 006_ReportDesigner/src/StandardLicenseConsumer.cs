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
		// Status depends on the license from GetLicense(). The "new" status depends on the one
		// from GetLicense(false), and the two can differ.
		get { return reportsLicense != null ? LicenseConsumerStatus.Full : LicenseConsumerStatus.NotLicensed; }
	}

	public LicenseConsumerStatus GetNewLicenseStatus ()
	{
		return reportsDesignerLicense != null ? LicenseConsumerStatus.Full : LicenseConsumerStatus.NotLicensed;
	}

	/// <summary>
	/// Both licenses are read again from a new checker, so calling Reinit after the licenses change
	/// updates both statuses.
	/// </summary>
	public void Reinit ()
	{
		LicenseChallengeChecker licenses = new LicenseChallengeChecker ();
		reportsLicense = licenses.GetLicense ();
		reportsDesignerLicense = licenses.GetLicense (false);
	}

	public static StandardLicenseConsumer GetInstance ()
	{
		// The instance is fetched from BusinessDomain once and then cached. The constructor does
		// not set it.
		return instance ?? (instance = BusinessDomain.GetLicenseConsumer <StandardLicenseConsumer> ());
	}

}

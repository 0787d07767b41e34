using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Licensing;

[Extension("/Warehouse/Business/LicenseConsumer")]
internal sealed class ProductLicenseConsumer : ILicenseConsumer
{
	private Warehouse.Business.Licensing.License license;

	public ProductLicenseConsumer() : base()
	{
		Reinit();
	}

	public string Name
	{
		get
		{
			return StringResolver.ResolveString(-1290942862);
		}
	}

	public string Description
	{
		get
		{
			return Translator.GetString(StringResolver.ResolveString(-1290943822));
		}
	}

	public string LicenseType
	{
		get
		{
			return StringResolver.ResolveString(-1290943958);
		}
	}

	public Warehouse.Business.Licensing.LicenseConsumerStatus Status
	{
		get
		{
			// Any license found counts as valid; when none is found the add-in reports as not valid.
			return license != null ? Warehouse.Business.Licensing.LicenseConsumerStatus.Valid : Warehouse.Business.Licensing.LicenseConsumerStatus.Invalid;
		}
	}

	public void Reinit()
	{
		// The license is looked up again each time Reinit runs, so Status reflects the most recent
		// lookup, not a live check.
		license = new LicenseManager().FindStandardLicense();
	}
}

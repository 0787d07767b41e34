using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Licensing;

/// <summary>
/// The valid licences of the editions the Hub asks about (by the licence's Type), among the
/// licence files that 008's LicenseManager loads; null when there is none, as with no licence
/// at all.
/// </summary>
internal sealed class LicenseChecker
{
	private readonly IList<License> licenses = new LicenseManager ().GetLicenses ();

	private License Find (string type, bool includeTrial = true)
	{
		return licenses.FirstOrDefault (l => (type == null || l.Type == type) && (includeTrial || l.ValidUntil == null) && l.GetLicenseStatus () == LicenseStatus.Valid);
	}

	/// <summary>Any valid licence; with includeTrial one that ends (a trial) counts too.</summary>
	public License GetLicense (bool includeTrial)
	{
		return Find (null, includeTrial);
	}

	public License GetISIS ()
	{
		return Find ("ISIS");
	}

	public License GetFreedom ()
	{
		return Find ("Freedom");
	}

	/// <summary>The Professional licence; with includeTrial one that ends (a trial) counts too.</summary>
	public License GetProfessional (bool includeTrial)
	{
		return Find ("Professional", includeTrial);
	}
}

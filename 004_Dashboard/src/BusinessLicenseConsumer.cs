/*
 * Registered as a Mono.Addins extension under the license-consumer path, it reports whether a
 * licence allows use. The constructor loads two licences through Reinit, and Status reads only
 * those cached fields, so it reflects what the last Reinit found. An updatable licence is valid at
 * any time, while the licence from FindActiveLicense(false) counts only while BusinessDomain.Now
 * is before the cutoff date.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Licensing;

[Mono.Addins.Extension("/Warehouse/Business/LicenseConsumer")]
sealed class BusinessLicenseConsumer : ILicenseConsumer
{
    private License activeLicense;
    private License registrationLicense;

    public BusinessLicenseConsumer()
    {
        Reinit();
    }

    private static readonly DateTime cutoffDate = new DateTime(2019, 1, 1);

    public String Name
    {
        get
        {
            // Name and LicenseType come straight from resource strings; only Description passes
            // through Translator.
            return ResourceStrings.afs(-1829558079);
        }
    }

    public String Description
    {
        get
        {
            return Translator.GetString(ResourceStrings.afs(-1829558063), null);
        }
    }

    public String LicenseType
    {
        get
        {
            return ResourceStrings.afs(-1829558148);
        }
    }

    public LicenseConsumerStatus Status
    {
        get
        {
            if (activeLicense != null)
            {
                return LicenseConsumerStatus.Valid;
            }
            if (registrationLicense != null && BusinessDomain.Now < GetCutoffDate())
            {
                return LicenseConsumerStatus.Valid;
            }
            return LicenseConsumerStatus.Invalid;
        }
    }

    public static DateTime GetCutoffDate()
    {
        return cutoffDate;
    }

    /// <summary>
    /// Both licenses are read again from a new LicenseManager; a null result removes that grant.
    /// </summary>
    public void Reinit()
    {
        activeLicense = new LicenseManager().FindUpdatableLicense();
        registrationLicense = new LicenseManager().FindActiveLicense(false);
    }
}

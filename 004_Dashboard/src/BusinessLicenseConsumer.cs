using System;
using Warehouse.Business;
using Warehouse.Business.Licensing;

/// <summary>
/// Registered as a Mono.Addins extension so the licensing host can find and build this consumer.
/// </summary>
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
                return LicenseConsumerStatus.Granted;
            }
            // A registration license grants access only while BusinessDomain.Now is before the
            // cutoff date; an active license grants it with no date limit.
            if (registrationLicense != null && BusinessDomain.Now < GetCutoffDate())
            {
                return LicenseConsumerStatus.Granted;
            }
            return LicenseConsumerStatus.None;
        }
    }

    public static DateTime GetCutoffDate()
    {
        return cutoffDate;
    }

    /// <summary>
    /// Both licenses are read again from a new LicenseProvider; a null result removes that grant.
    /// </summary>
    public void Reinit()
    {
        activeLicense = new LicenseProvider().jd();
        registrationLicense = new LicenseProvider().jb(false);
    }
}

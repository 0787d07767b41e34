/*
 * Holds per-workstation settings for an access control manager: whether it is enabled, its logical
 * address and its poll interval. It also holds license state shared across the process. Each
 * setter goes through SetValueConfig from the configuration base. The attribute gives each value
 * its default text and database key. Addin looks the single registered instance up by its type.
 */
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;

[Mono.Addins.Extension("/Warehouse/Business/Config")]
internal sealed class AccessControlConfiguration : ConfigurationBase, IConfigurationAddin
{
    private static ProductLicenseConsumer licenseConsumer;
    private static bool licenseErrorWarningDisplayed;
    private bool accessControlManagerEnabled;
    private long accessControlManagerLogicalAddress;
    private int accessControlManagerPollInterval;

    public static AccessControlConfiguration Addin => (AccessControlConfiguration)BusinessDomain.AppConfiguration.Addins[typeof(AccessControlConfiguration)];
    /// <summary>
    /// The ??= form caches the first non-null consumer in the static field. While the lookup
    /// returns null, it is retried on every access.
    /// </summary>
    public static ProductLicenseConsumer Consumer => licenseConsumer ?? (licenseConsumer = BusinessDomain.GetLicenseConsumer<ProductLicenseConsumer>());

    /// <summary>
    /// Static, so every instance shares it: once set, the warning counts as shown for the rest of
    /// the process.
    /// </summary>
    public static bool LicenseLimitationWarningDisplayed
    {
        get => licenseErrorWarningDisplayed;
        set => licenseErrorWarningDisplayed = value;
    }

    /// <summary>
    /// Defaults are written as strings in the attribute, and PerWorkstation marks each value as
    /// stored per workstation.
    /// </summary>
    [ConfigurationMember("false", DbKey = "AccessControlManagerEnabled", PerWorkstation = true)]
    public bool AccessControlManagerEnabled
    {
        get => accessControlManagerEnabled;
        set => SetValueConfig(ref accessControlManagerEnabled, value);
    }

    [ConfigurationMember("1", DbKey = "AccessControlManagerLogicalAddress", PerWorkstation = true)]
    public long AccessControlManagerLogicalAddress
    {
        get => accessControlManagerLogicalAddress;
        set => SetValueConfig(ref accessControlManagerLogicalAddress, value);
    }

    [ConfigurationMember("10800", DbKey = "AccessControlManagerPollInterval", PerWorkstation = true)]
    public int AccessControlManagerPollInterval
    {
        get => accessControlManagerPollInterval;
        set => SetValueConfig(ref accessControlManagerPollInterval, value);
    }
}

/*
 * Registers a configuration add-in with one per-workstation setting that decides whether the login
 * screen warns about license expiry, and it defaults to true. Callers reach the instance in one of
 * two ways: through the application configuration (Addin), or through a given provider
 * (GetConfiguration). Both look it up by type in that provider's add-in table.
 */
using Mono.Addins;
using Warehouse.Business;

[Extension("/Warehouse/Business/Config")]
internal sealed class LicenseConfiguration : ConfigurationBase, IConfigurationAddin
{
    public LicenseConfiguration()
    {
    }

    public new static LicenseConfiguration Addin => (LicenseConfiguration) BusinessDomain.AppConfiguration.Addins[typeof (LicenseConfiguration)];

    public static LicenseConfiguration GetConfiguration(ConfigurationProvider config)
    {
        return (LicenseConfiguration) config.Addins[typeof (LicenseConfiguration)];
    }

    #region Members

    private bool _loginScreenShowLicenseExpirationWarning;

    [ConfigurationMember("true", DbKey = "LoginScreenShowLicenseExpirationWarning", PerWorkstation = true)]
    public bool LoginScreenShowLicenseExpirationWarning
    {
        get => _loginScreenShowLicenseExpirationWarning;
        set => SetValueConfig(ref _loginScreenShowLicenseExpirationWarning, value);
    }

    #endregion
}

/*
 * Adds one check box to the login-screen settings page that edits the per-workstation license
 * expiry warning setting. LoadSettings and SaveSettings copy the value between the box and the
 * LicenseConfiguration add-in of the provider they are given. Saving always reports success.
 */
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Res = Warehouse.Business.Resources.LicensingTexts;

[Extension("/Warehouse/Presentation/SettingsLoginScreenWidget")]
internal sealed class LicenseSettingsWidget : SettingsLoginScreenWidget
{
    readonly CheckButton _checkBox;

    public LicenseSettingsWidget()
    {
        _checkBox = new CheckButton(Translator.GetString(Res.ShowAWarningWhenLicenseIsGoingToExpire));
        _checkBox.Show();
    }

    public override Widget Widget => _checkBox;

    public override int Priority => 10;

    public override void LoadSettings(ConfigurationProvider config)
    {
        _checkBox.Active = LicenseConfiguration.GetConfiguration(config).LoginScreenShowLicenseExpirationWarning;
    }

    public override bool SaveSettings(ConfigurationProvider config)
    {
        LicenseConfiguration.GetConfiguration(config).LoginScreenShowLicenseExpirationWarning = _checkBox.Active;
        return true;
    }
}

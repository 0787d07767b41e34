/*
 * Holds the touch screen settings stored per workstation and exposes them through the
 * configuration add-in registry. Each persisted property keeps its value in a private field and
 * hands writes to a base-class setter, while one static flag lives only in memory for the process.
 */
using Mono.Addins;
using Warehouse.Business;


/// <summary>
/// Class with all touch screen related settings.
/// </summary>
[Extension(Path = "/Warehouse/Business/Config")]
internal sealed class KioskConfiguration : ConfigurationBase, IConfigurationAddin
{
    private long layoutProfileId = 0L;

    private string lastKioskImageFolder;

    /// <summary>
    /// Static and without a ConfigurationMember attribute, unlike the two settings above, so all
    /// instances share it and it starts false on each run.
    /// </summary>
    private static bool licenseLimitationWarningDisplayed = false;

    [ConfigurationMember("0", DbKey = "KioskLayoutProfile", PerWorkstation = true)]
    public long LayoutProfileId
    {
        get
        {
            return layoutProfileId;
        }
        set
        {
            SetValueConfig(ref layoutProfileId, value, StringDecoder.Decode(-56702935));
        }
    }

    [ConfigurationMember("", DbKey = "LastKioskImageFolder", PerWorkstation = true)]
    public string LastKioskImageFolder
    {
        get
        {
            return lastKioskImageFolder;
        }
        set
        {
            SetClassConfig(ref lastKioskImageFolder, value, StringDecoder.Decode(-56694386));
        }
    }

    public static bool LicenseLimitationWarningDisplayed
    {
        get
        {
            return licenseLimitationWarningDisplayed;
        }
        set
        {
            licenseLimitationWarningDisplayed = value;
        }
    }

    /// <summary>
    /// Looks up the registered instance by its type in the application configuration and casts it
    /// to this class.
    /// </summary>
    public static KioskConfiguration Addin => (KioskConfiguration)BusinessDomain.AppConfiguration.Addins[typeof(KioskConfiguration)];
}

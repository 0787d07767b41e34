/*
 * Mono.Addins license consumer that reports OK while the LicenseChecker returned a license, read
 * once at construction and again on each Reinit. GetInstance asks BusinessDomain for the
 * registered consumer on first use and reuses it afterwards, so Reinit on that instance updates
 * Status for all callers.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Business.Resources;

[Extension("/Warehouse/Business/LicenseConsumer")]
#pragma warning disable CA1812
internal sealed class WarehouseLicenseConsumer : ILicenseConsumer
#pragma warning restore CA1812
{
    private License? license;


    private static WarehouseLicenseConsumer? @this;


    public string Name => "NavisionLicenseConsumerManager";

    public string Description => Translator.GetString(TranslationKeys.CHANGING_FISCAL_PRINTER);

    public string LicenseType => Translator.GetString(TranslationKeys.SALE_MODULE, TranslationGroups.LICENSE);

    public LicenseConsumerStatus Status => license != null ? LicenseConsumerStatus.OK : LicenseConsumerStatus.NoLicense;


    public WarehouseLicenseConsumer()
    {
        Reinit();
    }


    public static WarehouseLicenseConsumer GetInstance()
    {
        return @this ??= BusinessDomain.GetLicenseConsumer<WarehouseLicenseConsumer>();
    }

    public void Reinit()
    {
        this.license = new LicenseChecker().GetLicense(true);
    }
}

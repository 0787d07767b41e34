/*
 * Reports to the licensing extension point whether an active license was found for this add-in.
 * The constructor and Reinit run the same lookup and cache the result, and Status reads only that
 * cached value.
 */
using Warehouse.Business;
using Warehouse.Business.Licensing;

[Mono.Addins.Extension("/Warehouse/Business/LicenseConsumer")]
internal sealed class PaymentsBusinessLicenseConsumer : ILicenseConsumer
{
    private License _license;

    public PaymentsBusinessLicenseConsumer() => Reinit();

    public string Name => ResourceStrings.GetLocalizedString(1533559605);

    public string Description => Translator.GetString(ResourceStrings.GetLocalizedString(1533559577));

    public string LicenseType => Translator.GetString(ResourceStrings.GetLocalizedString(1533560030), ResourceStrings.GetLocalizedString(1533559972));

    /// <summary>
    /// Reflects the last Reinit only; reading Status never repeats the license lookup.
    /// </summary>
    public LicenseConsumerStatus Status => _license != null ? LicenseConsumerStatus.OK : LicenseConsumerStatus.NoLicense;

    public void Reinit() => _license = new LicenseManager().FindActiveLicense(false);
}

/*
 * Reports license status to the host: Status is Valid only while FindActiveLicense(false) has
 * returned a license, and Reinit repeats that lookup.
 */
using Warehouse.Business.Licensing;

[Mono.Addins.Extension("/Warehouse/Business/LicenseConsumer")]
internal sealed class LicenseConsumerInfo : ILicenseConsumer
{
    License obrarixLicense;

    /// <summary>
    /// Runs the lookup at construction, so Status is meaningful straight away.
    /// </summary>
    public LicenseConsumerInfo()
    {
        Reinit();
    }

    public string Name { get { return StringDecoder.GetString(442636751); } }
    public string Description { get { return Warehouse.Business.Translator.GetString(StringDecoder.GetString(442637238)); } }
    public string LicenseType { get { return StringDecoder.GetString(442639380); } }
    public LicenseConsumerStatus Status { get { return obrarixLicense != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid; } }
    public void Reinit()
    {
        obrarixLicense = new LicenseManager ().FindActiveLicense (false);
    }
}

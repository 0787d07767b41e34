/*
 * Add-in license consumer that works out whether the kiosk may finish operations in its configured
 * way. Reinit reads the license manager and the current kiosk profile into cached flags, and the
 * status members report those flags. GetInstance keeps one shared instance obtained from the
 * business domain. Its flags reflect the licenses and settings at the last Reinit call.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.TouchScreen.Kiosk;

[Extension("/Warehouse/Business/LicenseConsumer")]
internal sealed class KioskFinishingLicense : ILicenseConsumer
{
	private bool isLicensed;
	private bool orderLicensed;
	private bool cardLicensed;
	private bool weightLicensed;
	private static KioskFinishingLicense instance;

	public KioskFinishingLicense()
	{
		Reinit();
	}

	public static KioskFinishingLicense GetInstance()
	{
		// The instance is fetched once and cached in a static field; later calls return it without
		// asking the business domain again.
		return instance ?? (instance = BusinessDomain.GetLicenseConsumer<KioskFinishingLicense>());
	}

	/// <summary>
	/// Call again after license or kiosk profile changes, since Status and the Get*Status methods
	/// only read the cached flags.
	/// </summary>
	public void Reinit()
	{
		LicenseManager licenseManager = new LicenseManager();
		orderLicensed = licenseManager.FindTrialLicense() != null;
		cardLicensed = licenseManager.HasAtLeast(2);
		weightLicensed = licenseManager.HasAtLeast(3);
		KioskSettings kioskConfiguration = KioskSettings.GetCurrentProfile();
		// Order needs a trial license to be found. SaleWithCard needs level 3 when weight
		// validation is on and level 2 otherwise. Any other finishing mode is reported as not
		// licensed.
		switch (kioskConfiguration.FinishOperationAs)
		{
			case KioskFinishing.Order:
				{
					isLicensed = orderLicensed;
					break;
				}

			case KioskFinishing.SaleWithCard:
				{
					isLicensed = kioskConfiguration.EnableWeightValidation ? weightLicensed : cardLicensed;
					break;
				}

			default:
				{
					isLicensed = false;
					break;
				}
		}
	}

	public string Name => StringDecoder.Decode(-56695916);

	public string Description => Translator.GetString(StringDecoder.Decode(-56694293));

	public string LicenseType => StringDecoder.Decode(-56716934);

	public LicenseConsumerStatus Status => isLicensed ? LicenseConsumerStatus.Ok : LicenseConsumerStatus.Error;

	public LicenseConsumerStatus GetOrderStatus()
	{
		return orderLicensed ? LicenseConsumerStatus.Ok : LicenseConsumerStatus.Error;
	}

	public LicenseConsumerStatus GetCardStatus()
	{
		return cardLicensed ? LicenseConsumerStatus.Ok : LicenseConsumerStatus.Error;
	}

	public LicenseConsumerStatus GetWeightStatus()
	{
		return weightLicensed ? LicenseConsumerStatus.Ok : LicenseConsumerStatus.Error;
	}
}

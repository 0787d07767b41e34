using Warehouse.Business;
using Warehouse.Business.Licensing;

/// <summary>
/// Represents the restaurant order module
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/LicenseConsumer")]
internal sealed class ApplicationLicenseConsumer : ILicenseConsumer
{
	private bool status;

	private static ApplicationLicenseConsumer instance;

	/// <summary>
	/// The status is read once at construction. Call Reinit after licences change.
	/// </summary>
	public ApplicationLicenseConsumer()
	{
		Reinit();
	}
	
	public string Name => "RestaurantOrder";

	public string Description => Translator.GetString("Unlock the option for the restaurant order");

	public string LicenseType => Translator.GetString("Restaurant Add-on", "Modules");

	public LicenseConsumerStatus Status
	{
		// Only two states are reported, Valid and Invalid.
		get { return status ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid; }
	}
	
	/// <summary>
	/// Returns the instance of the license consumer
	/// </summary>
	/// <returns></returns>
	public static ApplicationLicenseConsumer GetInstance()
	{
		// The instance is cached lazily and never cleared, so all callers share one consumer.
		return ApplicationLicenseConsumer.instance ?? (ApplicationLicenseConsumer.instance = BusinessDomain.GetLicenseConsumer<ApplicationLicenseConsumer>());
	}

	/// <summary>
	/// Reinitializes the license status of the restaurant order module
	/// </summary>
	public void Reinit()
	{
		// Any active licence counts as present. The argument false is passed through as it stands.
		status = new LicenseManager().FindActiveLicense(false) != null;
	}
}

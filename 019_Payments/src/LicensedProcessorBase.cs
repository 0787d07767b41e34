/*
 * Base for payment processors that need a valid payments license. The license consumer and the
 * "warning shown" flag are static, so every derived processor shares them. CheckLicense shows the
 * limitation warning at most once while the flag stays set.
 */
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Business.Payments;
using Warehouse.Presentation;

abstract class LicensedProcessorBase : PaymentProcessorBase
{
	protected LicensedProcessorBase()
	{
	}

	#region Miscellaneous Functions

	/// <summary>
	/// Fetched lazily on first use. A null result is not cached, so the next call asks
	/// BusinessDomain again.
	/// </summary>
	private static PaymentsBusinessLicenseConsumer licenseConsumer;
	private static bool limitWarningShown;
	
	public static PaymentsBusinessLicenseConsumer GetLicenseConsumer()
	{
		return licenseConsumer ?? (licenseConsumer = BusinessDomain.GetLicenseConsumer<PaymentsBusinessLicenseConsumer>());
	}
	
	public static bool IsLimitWarningShown()
	{
		return limitWarningShown;
	}

	public static void SetLimitWarningShown(bool value)
	{
		limitWarningShown = value;
	}

	/// <summary>
	/// Returns false when the license is valid and true when the caller must refuse. A missing
	/// consumer counts as not valid. Only the first refusal shows the warning.
	/// </summary>
	protected bool CheckLicense()
	{
		if (GetLicenseConsumer()?.Status == LicenseConsumerStatus.Valid)
		{
			return false;
		}

		if (IsLimitWarningShown())
		{
			return true;
		}
		
		PaymentUIController.Controller.DisplayLicenseLimitationWarning(() => Translator.GetString("For business or enterprise solution please visit www.vendor.example"));

		SetLimitWarningShown(true);

		return true;
	}
	#endregion
}

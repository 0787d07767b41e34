/*
 * Extension methods on License that decide whether a license is valid, classify it by markers in
 * its Type text, check usage counts in the connected database against fixed limits, and take an
 * exclusive per-code lock. GetLicenseStatus runs its checks in a fixed order, and the first
 * failing check decides the result. IsWithinUsageLimits caches three counts in static fields
 * shared by every License. It re-queries them at most every six hours, or when the database
 * changes. GetUsageLimitMessage reads those same fields after calling IsWithinUsageLimits, so it
 * depends on that call having refreshed them.
 */
using System;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;

internal static class LicenseExtensions
{
	/// <summary>
	/// Local time of the last count refresh. It stays null until the first check, which forces a
	/// query.
	/// </summary>
	private static DateTime? usageCheckTime;
	/// <summary>
	/// Name of the database the cached counts came from. A different name forces a re-query.
	/// </summary>
	private static string usageCheckDatabase;

	/// <summary>
	/// Cached counts from the last refresh, checked against limits of 1, 5 and 3000.
	/// </summary>
	private static int firstUsageCount;
	private static int secondUsageCount;
	private static int thirdUsageCount;

	internal static LicenseCheckResult GetLicenseStatus(this License license)
	{
		if (license.Product != DataHelper.ProductFullName && license.Product != StringResolver.ResolveString(-1291028252))
			return LicenseCheckResult.InvalidProduct;

		// Compared with the application version date, not with today. A license whose updates
		// ended before this build was dated fails even if it is otherwise current.
		if (license.UpdatesUntil.HasValue && license.UpdatesUntil.Value < BusinessDomain.ApplicationVersionDate)
			return LicenseCheckResult.UpdatesExpired;

		if (license.ValidFrom.HasValue && license.ValidFrom.Value > DateTime.UtcNow)
			return LicenseCheckResult.NotYetValid;

		// A license fails if it has passed now, or if it ended before the version date.
		if (license.ValidUntil.HasValue && (license.ValidUntil.Value < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
			return LicenseCheckResult.Expired;

		if (string.IsNullOrWhiteSpace(license.ChallengeCode))
			return LicenseCheckResult.NotUnlocked;

		// Only challenge type 1 is validated. Every other type falls through to Unknown.
		if (license.ChallengeCodeType == 1)
			return LicenseManager.ValidateCode(license.ChallengeCode, null);

		return LicenseCheckResult.Unknown;
	}

	public static bool IsWithinUsageLimits(this License license)
	{
		// Non-product licenses, and a missing or disconnected database, both count as outside the
		// limits.
		if (!license.IsProductLicense())
			return false;

		DataProvider dataProvider = BusinessDomain.DataAccessProvider;

		if (dataProvider == null || !dataProvider.IsDatabaseConnected)
			return false;

		// Example: with a refresh at 08:00 on the same database, a call at 13:59 reuses the cache
		// and a call at 14:01 re-queries. This uses local time, unlike the UTC checks above.
		if (!usageCheckTime.HasValue || usageCheckTime.Value.AddHours(6) < DateTime.Now || usageCheckDatabase != dataProvider.Database)
		{
			firstUsageCount = dataProvider.ExecuteScalar<int>(StringResolver.ResolveString(-1291028276));
			secondUsageCount = dataProvider.ExecuteScalar<int>(StringResolver.ResolveString(-1291028421));
			thirdUsageCount = dataProvider.ExecuteScalar<int>(StringResolver.ResolveString(-1291028364), new DbParam(StringResolver.ResolveString(-1291028066), 1024));
			usageCheckTime = DateTime.Now;
			usageCheckDatabase = dataProvider.Database;
		}

		// A value equal to its limit passes: a second count of 5 is within limits and 6 is not.
		return firstUsageCount <= 1 && secondUsageCount <= 5 && thirdUsageCount <= 3000;
	}

	public static string GetUsageLimitMessage(this License license)
	{
		// Calling IsWithinUsageLimits here also refreshes stale counts before they are read below.
		if (!license.IsProductLicense() || license.IsWithinUsageLimits())
			return null;

		// Only the first exceeded limit is reported. The arguments are the count and the excess,
		// so a first count of 3 gives 3 and 2.
		if (firstUsageCount > 1)
			return string.Format(Translator.GetString(StringResolver.ResolveString(-1291028077)), firstUsageCount, firstUsageCount - 1);

		if (secondUsageCount > 5)
			return string.Format(Translator.GetString(StringResolver.ResolveString(-1291028133)), secondUsageCount, secondUsageCount - 5);

		if (thirdUsageCount > 3000)
			return string.Format(Translator.GetString(StringResolver.ResolveString(-1291057659)), thirdUsageCount, thirdUsageCount - 3000);

		return null;
	}

	public static bool IsProductLicense(this License license)
	{
		// Substring match, so the marker may appear anywhere in Type.
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains(StringResolver.ResolveString(-1291057166));
	}

	public static bool HasExtendedType(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains(StringResolver.ResolveString(-1291057216)) || license.Type.Contains(StringResolver.ResolveString(-1291057196)) || license.Type.Contains(StringResolver.ResolveString(-1291057370)));
	}

	public static bool HasLimitedType(this License license)
	{
		// && binds tighter than ||. The method is true if the first marker is present, or if both
		// the second and third are.
		return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains(StringResolver.ResolveString(-1290943958)) || license.Type.Contains(StringResolver.ResolveString(-1291057196)) && license.Type.Contains(StringResolver.ResolveString(-1291057370)));
	}

	public static bool IsBundledType(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains(StringResolver.ResolveString(-1290943958)) && license.Type.Contains(StringResolver.ResolveString(-1291057359));
	}

	public static bool IsOptionalType(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains(StringResolver.ResolveString(-1290943958)) && license.Type.Contains(StringResolver.ResolveString(-1291057378));
	}

	internal static bool TryAcquireLicenseLock(this License license)
	{
		// Locking the dictionary stops two threads from opening the same lock file at once.
		lock (BusinessDomain.LicenseUsers)
		{
			// A code this process already holds succeeds without reopening the file.
			if (BusinessDomain.LicenseUsers.TryGetValue(license.Code, out object _))
				return true;

			string lockFile = Path.Combine(Path.GetTempPath(), StringResolver.ResolveString(-1291057390) + license.Code);

			try
			{
				// FileShare.None makes Open throw while another holder has the file, and that
				// exception returns false. The stream is stored and not disposed here, so the lock
				// stays held.
				BusinessDomain.LicenseUsers[license.Code] = File.Open(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

/*
 * Judges whether a license is valid, classifies it by substrings of its Type, enforces usage
 * limits read from the connected database, and holds a per-code lock file. Usage counts are
 * queried at most once per six hours per database and kept in static fields. GetUsageLimitMessage
 * reads those fields right after calling IsWithinUsageLimits. Both usage methods apply only to
 * licenses whose Type contains "organization", returning false or null for the rest.
 */
using System;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;

internal static class LicenseExtensions
{
	/// <summary>
	/// Null until the first query, which forces a query on the first call.
	/// </summary>
	private static DateTime? lastRefresh;

	/// <summary>
	/// Switching to another database forces a new query before the six hours pass.
	/// </summary>
	private static string lastRefreshedDatabase;

	/// <summary>
	/// Together with the next two fields, holds the counts checked against the fixed limits 1, 5
	/// and 3000.
	/// </summary>
	private static int activeUsers;

	private static int usersCount;

	private static int dbSize;

	/// <summary>
	/// Returns the problem with the provided license.
	/// </summary>
	/// <param name="license">The license to check for problems.</param>
	internal static ChallengeResult GetLicenseStatus(this License license)
	{
		// Check the product.
		if (license.Product != DataHelper.ProductFullName && license.Product != "International Code 1D")
			return ChallengeResult.BadLicense;

		// Check the estimated product update date and our application version.
		if (license.UpdatesUntil != null && license.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
			return ChallengeResult.ExpiredLicense;

		// Check the validity period.
		if (license.ValidFrom != null && license.ValidFrom.Value > DateTime.UtcNow)
			return ChallengeResult.LicenseNotYetValid;
		// The checks run in order and the first failure wins. ValidUntil fails when it is already
		// past, and also when it is earlier than the application's version date, even while the
		// license is still current.
		if (license.ValidUntil != null && (license.ValidUntil.Value < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
			return ChallengeResult.LicenseExpiredOrUpdateRequired;
		// Reached only when every date check passes. Only ChallengeCodeType 1 is validated by
		// LicenseProvider; any other type with a non-blank code counts as valid.
		if (string.IsNullOrWhiteSpace(license.ChallengeCode))
			return ChallengeResult.MissingCode;

		// Check the challenge code.
		return license.ChallengeCodeType == 1 ?
			LicenseProvider.ValidateChallengeKey(license.ChallengeCode, null) : ChallengeResult.Valid;
	}

	public static bool IsWithinUsageLimits(this License license)
	{
		if (!license.HasLicenseType())
			return false;
		// With no connected database no counts can be read, so the license is reported as outside
		// its limits.
		var provider = BusinessDomain.DataAccessProvider;
		if (provider == null || !provider.IsDatabaseConnected)
			return false;

		// Cache the result for 6 hours for better performance.
		if (lastRefresh == null || lastRefresh.Value.AddHours(6) < DateTime.Now || lastRefreshedDatabase != provider.Database)
		{
			// All three counts, the timestamp and the database name are refreshed together when
			// nothing is cached, the cache is more than six hours old by local time, or the
			// database has changed.
			activeUsers = provider.ExecuteScalar<int>("SELECT COUNT(1) FROM Device WHERE ReadingsSaved > @Start");
			usersCount = provider.ExecuteScalar<int>(ResourceStrings.Get(-1829552778));
			dbSize = provider.ExecuteScalar<int>("SELECT COUNT(1) FROM GenericPage WHERE ShowPage = @Mno", new DbParam("@Mno", 1024));
			lastRefresh = DateTime.Now;
			lastRefreshedDatabase = provider.Database;
		}
		// All three must hold: 1 active user, 5 users and 3000 GenericPage rows pass, while 6
		// users fail.
		return activeUsers <= 1 && usersCount <= 5 && dbSize <= 3000;
	}

	public static string GetUsageLimitMessage(this License license)
	{
		if (!license.HasLicenseType())
			return null;
		// Refreshes the cached counts when they are due, so the checks below read the figures it
		// just used.
		if (IsWithinUsageLimits(license))
			return null;

		// Only the first exceeded limit is reported, in this order. Each message gets the count
		// and the excess over its limit, so 8 users give 8 and 3.
		if (activeUsers > 1)
			return string.Format(Translator.GetString("لدیک اکنون {0} کاربر فعال و یک‌ کاربر بعنوان متصدی می‌بایست در سیستم فعال باشد. شما {1} کاربر بیشتر می‌بایست در نظر بگیرید."), activeUsers, activeUsers - 1);
		if (usersCount > 5)
			return string.Format(Translator.GetString("لدیک اکنون {0} کاربر در فهرست وجود دارد. شما {1} کاربر بیشتر می‌بایست در نظر بگیرید."), usersCount, usersCount - 5);
		if (dbSize > 3000)
			return string.Format(Translator.GetString("بانک اطلاعاتی شما در حال حاضر {0} فرم دارد. جایگزین کردن لایسنس پیشنهاد می‌شود. شما {1} فرم حجمی بیشتر می‌بایست در نظر بگیرید."), dbSize, dbSize - 3000);
		return null;
	}

	public static bool HasLicenseType(this License license)
	{
		// String.Contains is an ordinal, case-sensitive test, and a null or empty Type never
		// matches.
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("organization");
	}

	public static bool IsTrialOrEvaluation(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains(ResourceStrings.Get(-1829554167)) || license.Type.Contains("web") || license.Type.Contains("browser"));
	}

	public static bool IsFloatingLicense(this License license)
	{
		// Because && binds tighter than ||, this is true for "openruntime" alone or for "web"
		// together with "browser". IsTrialOrEvaluation accepts "web" or "browser" alone.
		return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains("openruntime") || license.Type.Contains("web") && license.Type.Contains("browser"));
	}

	public static bool IsAnnualLicense(this License license)
	{
		// Annual and monthly licenses both require "openruntime", so each also counts as floating.
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("openruntime") && license.Type.Contains("easytech");
	}

	public static bool IsMonthlyLicense(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("openruntime") && license.Type.Contains("individual");
	}

	/// <summary>
	/// A code already in LicenseUsers returns true without touching the file. Otherwise the
	/// exclusive stream is stored there so the handle stays open, and a failed open, such as when
	/// another handle holds the file, returns false.
	/// </summary>
	internal static bool TryAcquireLicenseLock(this License license)
	{
		var licenses = BusinessDomain.LicenseUsers;
		// Locking the shared dictionary stops two threads from both opening the file for the same
		// code.
		lock (licenses)
		{
			if (licenses.TryGetValue(license.Code, out object entry))
				return true;

			string path = Path.Combine(Path.GetTempPath(), ".wh_license_" + license.Code);
			try
			{
				licenses[license.Code] = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

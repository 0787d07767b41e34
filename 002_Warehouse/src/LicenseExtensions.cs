/*
 * Extension methods on License. They rate a license by product, dates and challenge code, and test
 * its Type text for edition keywords. They also enforce usage limits for RETAIL licenses and hold
 * a per-process lock file for a license code. IsWithinUsageLimits caches three database counts in
 * static fields for up to six hours per database. GetUsageLimitMessage reads those cached counts
 * after calling IsWithinUsageLimits to fill them.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;

internal static class LicenseExtensions
{
	/// <summary>
	/// Cache state shared by all licenses: the time and database name of the last count refresh,
	/// plus the counts themselves.
	/// </summary>
	private static DateTime? lastLimitsCheck;
	private static string lastProvider;
	private static int usersCount;
	private static int stationsCount;
	private static int itemsCount;

	internal static LicenseStatus GetLicenseStatus(this License license)
	{
		// Checks run in a fixed order and the first failing one decides the result. A matching
		// product whose UpdatesUntil is before the application version date returns
		// LimitVersionUpdate, even if its validity dates are also out of range.
		if (license.Product != DataHelper.ProductFullName && license.Product != "obrarixreport")
		{
			return LicenseStatus.Invalid;
		}
		if (license.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
		{
			return LicenseStatus.LimitVersionUpdate;
		}
		if (license.ValidFrom != null && license.ValidFrom > DateTime.UtcNow)
		{
			return LicenseStatus.LimitValidFrom;
		}
		// ValidUntil fails when it has passed, and also when it ends before the application
		// version date.
		if (license.ValidUntil != null &&
			(license.ValidUntil < DateTime.UtcNow ||
			 license.ValidUntil < BusinessDomain.ApplicationVersionDate))
		{
			return LicenseStatus.LimitValidUntil;
		}
		if (string.IsNullOrWhiteSpace(license.ChallengeCode))
		{
			return LicenseStatus.Unchallenged;
		}

		// Only online challenge codes are validated here; any other type with a non-blank code
		// counts as Valid.
		return license.ChallengeCodeType == ChallengeCodeType.Online
			? LicenseChecker.ValidateChallengeCode(license.ChallengeCode, null)
			: LicenseStatus.Valid;
	}

	/// <summary>
	/// Check users limit
	/// </summary>
	public static bool IsWithinUsageLimits(this License license)
	{
		// Non-RETAIL licenses return false, and so does a missing or disconnected database.
		if (!license.IsCoreLicense())
			return false;

		var provider = BusinessDomain.DataAccessProvider;
		if (provider == null || !provider.IsDatabaseConnected)
			return false;

		// Counts are refreshed when never taken, when older than six hours, or when the database
		// name has changed since the last refresh.
		if (!lastLimitsCheck.HasValue || lastLimitsCheck.Value.AddHours(6) < DateTime.Now || lastProvider != provider.Database)
		{
			usersCount = provider.ExecuteScalar<int>("SELECT COUNT(AppUserID) FROM dbo.AppUser WHERE RecordingUserStationID is not null");
			stationsCount = provider.ExecuteScalar<int>("SELECT COUNT(WorkstationID) FROM dbo.Workstation WHERE WorkstationType is not null");
			itemsCount = provider.ExecuteScalar<int>("SELECT COUNT(ItemID) FROM dbo.Item WHERE IsDeleted=0 AND Average_Purchase_Price>=@minimalPrice", new DbParam("@minimalPrice", 1024));
			lastLimitsCheck = DateTime.Now;
			lastProvider = provider.Database;
		}

		// Limits are at most 1 user, 5 stations and 3000 items.
		return usersCount <= 1 && stationsCount <= 5 && itemsCount <= 3000;
	}

	/// <summary>
	/// Returns a text with license limits exceeding
	/// </summary>
	public static string GetUsageLimitMessage(this License license)
	{
		// check validity
		if (!license.IsCoreLicense() || license.IsWithinUsageLimits())
			return null;

		// Only the first exceeded limit is reported. For example, 7 stations with 1 user gives the
		// station text asking to delete 2.
		if (usersCount > 1)
			return string.Format(Translator.GetString("Maximum number of users for demo license is 1.\nUsers currently declared into the system: {0}.\nPlease delete {1} user(s) to continue."), usersCount, usersCount - 1);

		if (stationsCount > 5)
			return string.Format(Translator.GetString("Maximum number of work station for demo license is 5.\nWork stations currently declared into the system: {0}.\nPlease delete {1} station(s) to continue."), stationsCount, stationsCount - 5);

		if (itemsCount > 3000)
			return string.Format(Translator.GetString("Maximum number of item for demo license is 3000.\nItems currently declared into the system: {0}.\nPlease delete {1} item(s) to continue."), itemsCount, itemsCount - 3000);
		return null;
	}

	/// <summary>
	/// Check if the licence is a retail
	/// </summary>
	public static bool IsCoreLicense(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("RETAIL");
	}

	public static bool HasLegacyType(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains("STANDARD") || license.Type.Contains("BASIC") || license.Type.Contains("STORE"));
	}

	/// <summary>
	/// Check if the license is professional version
	/// </summary>
	public static bool IsProLicense(this License license)
	{
		// && binds tighter than ||, so this means PROFESSIONAL, or both BASIC and STORE.
		return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains("PROFESSIONAL") || license.Type.Contains("BASIC") && license.Type.Contains("STORE"));
	}

	public static bool HasPremiumModule(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("PROFESSIONAL") && license.Type.Contains("BACKOFFICE");
	}

	public static bool HasSupportModule(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("PROFESSIONAL") && license.Type.Contains("NG");
	}

	internal static bool TryLockLicense(this License license)
	{
		// The shared dictionary also serves as its own lock.
		Dictionary<string, object> dictionary = BusinessDomain.LicenseUsers;

		lock (dictionary)
		{
			object fileStream;
			// A code this process already holds returns true without reopening the file.
			if (dictionary.TryGetValue(license.Code, out fileStream))
			{
				return true;
			}

			var fileName = ".lic" + license.Code;
			var filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);

			try
			{
				// FileShare.None makes the open fail while another process holds the same file,
				// and the catch turns that into false. The open stream stays in the dictionary, so
				// the lock lasts while it is open.
				dictionary[license.Code] = System.IO.File.Open(filePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

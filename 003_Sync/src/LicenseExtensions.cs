/*
 * Extension methods on License that judge its validity, compare free-tier usage with the connected
 * database, classify its Type string and hold a per-code file lock. GetLicenseStatus runs its
 * checks in a fixed order and returns the first state that fails. IsWithinLimits caches the site,
 * user and product counts in static fields for up to six hours for each database. GetLimitMessage
 * reads those same fields after calling IsWithinLimits, so its figures come from that refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Data;

static class LicenseExtensions
{
	/// <summary>
	/// Cache shared by IsWithinLimits and GetLimitMessage: when the counts were last taken, from
	/// which database, and the counts themselves.
	/// </summary>
	static DateTime? limitsCheck;
	static string limitsDatabase;
	static int sites;
	static int users;
	static int products;

	/// <summary>
	/// The first failing check wins. A license for another product reports LicenseMismatch even
	/// when it has also expired. ValidUntil fails if it is in the past or earlier than
	/// ApplicationVersionDate.
	/// </summary>
	internal static LicenseState GetLicenseStatus(this License lic)
	{
		// Different product
		if (lic.Product != DataHelper.ProductFullName && lic.Product != "com.torsalin.warehouse")
			return LicenseState.LicenseMismatch;
		// The updates are for an older version
		if (lic.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
			return LicenseState.OutdatedVersion;
		// Too early to use the license
		if (lic.ValidFrom != null && lic.ValidFrom.Value > DateTime.UtcNow)
			return LicenseState.ValidFromError;
		// Invalid until
		if (lic.ValidUntil != null && (lic.ValidUntil.Value < DateTime.UtcNow || lic.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
			return LicenseState.ValidUntilError;
		// Demo license / empty challenge code
		if (string.IsNullOrWhiteSpace(lic.ChallengeCode))
			return LicenseState.DemoLicense;
		// Only challenge type 1 is handed to LicenseChecker, with a null second argument.
		if (lic.ChallengeCodeType == 1)
			return LicenseChecker.CheckChallengeCode(lic.ChallengeCode, null);
		// Unknown challenge code
		return LicenseState.CodeVersionError;
	}

	/// <summary>
	/// Returns false both when the Type lacks the "Grind%" marker and when no database is
	/// connected, not only when a limit is exceeded.
	/// </summary>
	public static bool IsWithinLimits(this License lic)
	{
		if (!lic.HasLicenseType())
			return false;

		var dp = BusinessDomain.DataAccessProvider;
		if (dp == null || !dp.IsDatabaseConnected)
			return false;

		// The counts are refreshed if they were never taken, are over six hours old by local time,
		// or belong to another database. For example, counts taken at 09:00 are reused at 14:00
		// and refreshed at 15:01.
		if (!limitsCheck.HasValue || limitsCheck.Value.AddHours(6) < DateTime.Now || limitsDatabase != dp.Database)
		{
			sites = dp.ExecuteScalar<int>("SELECT COUNT(0) FROM [dbo].[SySites] WHERE [Inactive] = 0");
			users = dp.ExecuteScalar<int>("SELECT COUNT(0) FROM [dbo].[UsUsers] WHERE [Inactive] = 0");
			products = dp.ExecuteScalar<int>("SELECT COUNT(0) FROM [dbo].[STItems] WHERE [Id] NOT IN (1, 2, 3) AND [SyStatus] = 0", new DbParam("IEnumerable", 1024));

			limitsCheck = DateTime.Now;
			limitsDatabase = dp.Database;
		}
		// All three must hold: at most 1 site, 5 users and 3000 products.
		return sites <= 1 && users <= 5 && products <= 3000;
	}

	/// <summary>
	/// Null when the marker is missing or usage is within limits; otherwise describes the first
	/// exceeded limit, checked as sites, then users, then products. For example, 8 users gives 8
	/// and 3 to remove.
	/// </summary>
	public static string GetLimitMessage(this License lic)
	{
		if (!lic.HasLicenseType() || lic.IsWithinLimits())
			return null;

		if (sites > 1)
			return string.Format(Translator.GetString("Free license can address only one store, but you have configured {0} stores on the local database. Please remove {1} store(s) below the active license condition is restored in {{2}} sec."), sites, sites - 1);
		if (users > 5)
			return string.Format(Translator.GetString("Free license can address only five users, but you have configured {0} users on the local database. Please remove {1} user(s) below the active license condition is restored in {{2}} sec."), users, users - 5);
		if (products > 3000)
			return string.Format(Translator.GetString("Free license can address maximum 3000 products, but you have configured {0} products on the local database. Please remove {1} product(s) below the active license condition is restored in {{2}} sec."), products, products - 3000);
		return null;
	}

	/// <summary>
	/// This method and the Has*Type checks below match substrings of Type case-sensitively and
	/// return false when Type is null or empty.
	/// </summary>
	public static bool HasLicenseType(this License lic)
	{
		return !string.IsNullOrEmpty(lic.Type) && lic.Type.Contains("Grind%");
	}

	public static bool HasOptionalType(this License lic)
	{
		return !string.IsNullOrEmpty(lic.Type) && (lic.Type.Contains("Freemium%PLT") || lic.Type.Contains("FreemiumLessons%PLT") || lic.Type.Contains("FreemiumLessons%"));
	}

	public static bool HasCombinedType(this License lic)
	{
		return !string.IsNullOrEmpty(lic.Type) && (lic.Type.Contains("Freemium%") || lic.Type.Contains("FreemiumLessons%PLT") && lic.Type.Contains("FreemiumLessons%"));
	}

	public static bool HasDualTypeA(this License lic)
	{
		return !string.IsNullOrEmpty(lic.Type) && lic.Type.Contains("Freemium%") && lic.Type.Contains("%MD%");
	}

	public static bool HasDualTypeB(this License lic)
	{
		return !string.IsNullOrEmpty(lic.Type) && lic.Type.Contains("Freemium%") && lic.Type.Contains("%BG%");
	}

	/// <summary>
	/// Locked on the shared dictionary, so concurrent calls for one code register it once. A code
	/// already present returns true without reopening its file.
	/// </summary>
	internal static bool TryLockLicense(this License lic)
	{
		var users = BusinessDomain.LicenseUsers;
		lock (users)
		{
			// Already registered
			object file;
			if (users.TryGetValue(lic.Code, out file))
				return true;

			// First try to get an exclusive file lock (we'll keep the file open while the program is running)
			var path = Path.Combine(Path.GetTempPath(), "~~torsalin " + lic.Code);
			try
			{
				// The stream is opened with FileShare.None and kept in the dictionary, so the lock
				// lasts as long as it stays open. A failed open, for example a file held by
				// another process, stores nothing and returns false.
				users[lic.Code] = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Extension checks for licences. The usage counts are cached in static fields that all callers
/// share.
/// </summary>
internal static class LicenseExtensions
{
	private static DateTime? lastCheck;
	private static string lastDatabase;
	private static int activeUsers;
	private static int printerDesks;
	private static int goodsCount;

	/// <summary>
	/// The checks run in a fixed order and the first failure is returned. So an expired licence
	/// reports expiry even when its challenge code is also empty.
	/// </summary>
	internal static LicenseStatus GetLicenseStatus(this License license)
	{
		if (license.Product != DataHelper.ProductFullName && license.Product != "Fiscal Manager Host") return LicenseStatus.Invalid;
		if (license.UpdatesUntil.HasValue && license.UpdatesUntil.Value < BusinessDomain.ApplicationVersionDate) return LicenseStatus.ExpiredUpdatePeriod;
		if (license.ValidFrom.HasValue && license.ValidFrom.Value > DateTime.UtcNow) return LicenseStatus.DateNotValidYet;
		// A licence also counts as expired if it ended before the application version date, even
		// when it is still valid today.
		if (license.ValidUntil.HasValue && (license.ValidUntil.Value < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate)) return LicenseStatus.ExpiredValidityPeriod;
		if (string.IsNullOrWhiteSpace(license.ChallengeCode)) return LicenseStatus.CorruptionCheck;
		if (license.ChallengeCodeType == 1) return LicenseKeyValidator.hy(license.ChallengeCode, null);
		return LicenseStatus.UnkownChallengeCodeType;
	}

	/// <summary>
	/// Returns false for licences that are not the free edition and when no database is connected.
	/// Only the free edition is measured against the caps.
	/// </summary>
	public static bool IsWithinUsageLimits(this License license)
	{
		if (!license.HasLimitedType()) return false;
		DataProvider provider = BusinessDomain.DataAccessProvider;
		if (provider == null || !provider.IsDatabaseConnected) return false;
		// The counts are refreshed at most every 6 hours, or sooner when the database name
		// changes. Between refreshes, cached counts are used.
		if (!lastCheck.HasValue || (lastCheck.Value.AddHours(6) < DateTime.Now || lastDatabase != provider.Database))
		{
			activeUsers = provider.ExecuteScalar<int>("SELECT COUNT(id) FROM warehouse_users WHERE active=1;");
			printerDesks = provider.ExecuteScalar<int>("SELECT COUNT(id) FROM cash_desks WHERE have_printer=1;");
			goodsCount = provider.ExecuteScalar<int>("SELECT COUNT(id) FROM goods;", new DbParam(LocalizedStrings.od(1678793934), 1024));
			lastCheck = DateTime.Now;
			lastDatabase = provider.Database;
		}
		// Free edition caps: at most 1 active user, 5 cash desks with printers and 3000 goods.
		return activeUsers <= 1 && printerDesks <= 5 && goodsCount <= 3000;
	}

	public static string GetLimitMessage(this License license)
	{
		// Calls IsWithinUsageLimits first, so the static counts are fresh before they are read
		// below.
		if (!license.HasLimitedType() || license.IsWithinUsageLimits()) return null;
		// Only the first cap that is exceeded is reported. The second argument is the excess: for
		// example, 3 active users gives an excess of 2.
		if (activeUsers > 1) return string.Format(Translator.GetString("AdmUsersWarning"), activeUsers, activeUsers - 1);
		if (printerDesks > 5) return string.Format(Translator.GetString("FMCounterWarning"), printerDesks, printerDesks - 5);
		// For example, 3200 goods gives an excess of 200 above 3000.
		if (goodsCount > 3000) return string.Format(Translator.GetString("GoodsCounterWarning"), goodsCount, goodsCount - 3000);
		return null;
	}

	public static bool HasLimitedType(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("Free Edition");
	}

	public static bool IsSubscriptionType(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains(LocalizedStrings.od(1678787208)) || license.Type.Contains("webui") || license.Type.Contains("agent"));
	}

	public static bool IsSpecialEdition(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains("Host") || license.Type.Contains("webui") && license.Type.Contains("agent"));
	}

	public static bool IsDemoEdition(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("Host") && license.Type.Contains("Payments");
	}

	public static bool IsAnnualEdition(this License license)
	{
		return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("Host") && license.Type.Contains("Multientity");
	}

	/// <summary>
	/// Returns true if this process already holds the lock, or if it can open the temp lock file
	/// exclusively.
	/// </summary>
	internal static bool TryLockLicense(this License license)
	{
		Dictionary<string, object> licenseUsers = BusinessDomain.LicenseUsers;
		// The lock on the shared dictionary stops two threads from opening the same lock file at
		// once.
		lock (licenseUsers)
		{
			object existing;
			if (licenseUsers.TryGetValue(license.Code, out existing)) return true;
			string lockFile = Path.Combine(Path.GetTempPath(), "~Fiscal Manager Host_" + license.Code);
			try
			{
				// FileShare.None makes a second process fail to open the same file. The stream is
				// kept in the dictionary so the file stays open.
				licenseUsers[license.Code] = File.Open(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				return true;
			}
			catch (Exception) { return false; }
		}
	}
}

/*
 * Decides whether a License may be used, mostly through string checks on its Type and Product
 * fields. GetLicenseValidity runs its checks in a fixed order and returns the first failure it
 * finds. Starter licenses are also limited by database usage counts, which IsValidStarter caches
 * in static fields. GetStarterWarning reads those same fields after calling IsValidStarter.
 * SetLicenseInUse claims a license by keeping an exclusive lock on a temporary file named after
 * the license code.
 */
using System;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;

namespace Warehouse.Licensing
{
	static class LicenseExtensions
	{
		internal static LicenseValidity GetLicenseValidity(this License lic)
		{
			if (lic.Product != DataHelper.ProductFullName && lic.Product != "Warehouse")
				return LicenseValidity.InvalidProduct;
			// A license whose updates ended before this build's version date fails as
			// VersionMismatch, even if it has not expired yet.
			if ((lic.UpdatesUntil.HasValue) && (lic.UpdatesUntil.Value < BusinessDomain.ApplicationVersionDate))
				return LicenseValidity.VersionMismatch;
			if (lic.ValidFrom.HasValue && (lic.ValidFrom.Value > DateTime.UtcNow))
				return LicenseValidity.NotValidYet;
			// Expired covers two cases: ValidUntil is before the current UTC time, or ValidUntil
			// is before the application version date.
			if ((lic.ValidUntil.HasValue) &&
			    (lic.ValidUntil.Value < DateTime.UtcNow || lic.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
				return LicenseValidity.Expired;

			if (string.IsNullOrWhiteSpace(lic.ChallengeCode))
				return LicenseValidity.ChallengeCodeEmpty;

			return lic.ChallengeCodeType == ChallengeCodeType.HarwareFingerprint1 ? LicenseHelper.CheckHardwareCC(lic.ChallengeCode) : LicenseValidity.InvalidChallengeCodeType;
		}

		static DateTime? starterValidationCheck;
		static string starterDatabase;
		static int termCount;
		static int customerCount;
		static int size;

		public static bool IsValidStarter(this License lic)
		{
			if (!lic.IsStarter())
				return false;
			DataProvider dp = BusinessDomain.DataAccessProvider;
			if (dp == null || !dp.IsDatabaseConnected)
				return false;
			// Counts are queried again only if no check has run yet, the last check is over six
			// hours old, or the connected database has changed; otherwise the cached values are
			// reused.
			if (!starterValidationCheck.HasValue || starterValidationCheck.Value.AddHours(6) < DateTime.Now ||
			    starterDatabase != dp.Database)
			{
				termCount = dp.ExecuteScalar<int>("call query('select count(*) from term')");
				customerCount = dp.ExecuteScalar<int>("call query('select count(*) from customer')");
				size = dp.ExecuteScalar<int>(
					"call query(\"select sum(data_length + index_length) from information_schema.tables where table_schema = ?size\")",
					new DbParam("size", 1024) /*KB*/);
				starterValidationCheck = DateTime.Now;
				starterDatabase = dp.Database;
			}
			return termCount <= 1 && customerCount <= 5 && size <= 3000;
		}

		public static string GetStarterWarning(this License lic)
		{
			// IsValidStarter runs first, so the counts checked below are current or at most six
			// hours old.
			if (!lic.IsStarter() || lic.IsValidStarter())
				return null;
			// Only the first limit that is exceeded is reported, with the excess as the second
			// argument; for example, 7 customers gives the arguments 7 and 2.
			if (termCount > 1)
				return string.Format(Translator.GetString(1004825), termCount, termCount - 1);
			if (customerCount > 5)
				return string.Format(Translator.GetString(1004182), customerCount, customerCount - 5);
			if (size > 3000)
				return string.Format(Translator.GetString(1003876), size, size - 3000);
			return null;
		}

		public static bool IsStarter(this License lic)
		{
			return !String.IsNullOrEmpty(lic.Type) && lic.Type.Contains("Starter");
		}

		public static bool IsBasic(this License lic)
		{
			// A Type that contains both "Complete" and "Community" counts as basic and also as
			// pro.
			return
				!String.IsNullOrEmpty(lic.Type)
				&& (lic.Type.Contains("Basic") || lic.Type.Contains("Complete") || lic.Type.Contains("Community"))
				;
		}

		public static bool IsPro(this License lic)
		{
			return
				!String.IsNullOrEmpty(lic.Type)
				&& (lic.Type.Contains("Professional") || (lic.Type.Contains("Complete") && lic.Type.Contains("Community")));
		}

		public static bool IsProNotForResell(this License lic)
		{
			return
				!String.IsNullOrEmpty(lic.Type)
				&& lic.Type.Contains("Professional")
				&& lic.Type.Contains("Not for Resell");
		}

		public static bool IsProTrial(this License lic)
		{
			return
				!String.IsNullOrEmpty(lic.Type)
				&& lic.Type.Contains("Professional")
				&& lic.Type.Contains("Trial");
		}

		internal static bool SetLicenseInUse(this License lic)
		{
			var licenseUsers = BusinessDomain.LicenseUsers;
			lock (licenseUsers)
			{
				// A license this process already holds counts as in use, so its file is not opened
				// a second time.
				if (licenseUsers.ContainsKey(lic.Code))
					return true;
				var fn = Path.Combine(Path.GetTempPath(), "warehouseLicense." + lic.Code);
				try
				{
					// FileShare.None makes the open fail while another holder has the file open,
					// and that failure returns false; the stream stays in LicenseUsers so the lock
					// is kept.
					licenseUsers[lic.Code] = File.Open(fn, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
	}
}

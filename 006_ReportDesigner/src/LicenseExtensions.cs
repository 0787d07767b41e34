/*
 * Extension methods on License that decide whether a license applies to this build, what kind it
 * is, whether the connected database stays within fixed usage limits, and whether this process may
 * claim the license code. GetStatus runs its checks in a fixed order and returns the result of the
 * first one that fails. IsWithinUsageLimits caches three database counts in static fields, and
 * GetUsageWarning calls it before it reads them. TryAcquireLicenseLock keeps one exclusive
 * temp-file stream per code in the shared BusinessDomain.LicenseUsers dictionary.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;

internal static class LicenseExtensions
{
	/// <summary>
	/// Checks run in this order, and the first failing one decides: product name, updates date
	/// against the application version date, start date, end date, empty challenge code. A code of
	/// type 1 hands the result to the challenge checker, and any other type ends in WidgetKeyEmpty.
	/// </summary>
	internal static LicenseStatus GetStatus ( this License license )
	{
		if ( license.Product != DataHelper.ProductFullName && license.Product != "Warehouse PRO Business solution" )
			return LicenseStatus.InvalidProduct;

		if ( license.UpdatesUntil != null && license.UpdatesUntil < BusinessDomain.ApplicationVersionDate )
			return LicenseStatus.OutdatedProductVersion;

		if ( license.ValidFrom.HasValue && license.ValidFrom.Value > DateTime.UtcNow )
			return LicenseStatus.ValidFrom;

		// The end date fails if it has already passed or if it lies before the application version
		// date.
		if ( license.ValidUntil.HasValue && ( license.ValidUntil.Value < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate ) )
			return LicenseStatus.ValidUntil;

		if ( String.IsNullOrWhiteSpace (license.ChallengeCode) )
			return LicenseStatus.InvalidCode;

		if ( license.ChallengeCodeType == 1 )
			return LicenseChallengeChecker.CalculateExpectedChallengeResponse ( license.ChallengeCode, null );

		return LicenseStatus.WidgetKeyEmpty;
	}

	/// <summary>
	/// Usage counts shared by every License instance. IsWithinUsageLimits refreshes them at most
	/// once per six hours per database, and GetUsageWarning reads them.
	/// </summary>
	private static DateTime? UserLimitsLastChecked;
	private static string UserLimitsLastChecked_Database;
	private static int UsersIssuedCount;
	private static int LoggedUsersCount;
	private static int SharedReportsCount;

	public static bool IsWithinUsageLimits ( this License license )
	{
		if ( !license.IsStandardType () )
			return false;

		DataProvider provider = BusinessDomain.DataAccessProvider;
		if ( provider == null || !provider.IsDatabaseConnected )
			return false;

		// Re-query when there was no check yet, when the last check is over six hours old in local
		// time, or when another database is connected. Example: checked at 09:00 on the same
		// database, a call at 14:59 uses the cache and a call at 15:01 queries again.
		if ( !UserLimitsLastChecked.HasValue || UserLimitsLastChecked.Value.AddHours(6) < DateTime.Now || UserLimitsLastChecked_Database != provider.Database )
		{
			UsersIssuedCount = provider.ExecuteScalar<int> ( DataHelper.IssuedUsersCountLicenseSql );
			LoggedUsersCount = provider.ExecuteScalar<int> ( DataHelper.LoggedUsersCountLicenseSql );
			SharedReportsCount = provider.ExecuteScalar<int> ( DataHelper.SharedReportsCountLicenseSql, new DbParam("@viewedOnScreen", 1024) );
			
			UserLimitsLastChecked = DateTime.Now;
			UserLimitsLastChecked_Database = provider.Database;
		}

		// Limits are at most 1 issued user, 5 logged users and 3000 shared reports; any one count
		// above its limit makes the result false.
		return UsersIssuedCount <= 1 && LoggedUsersCount <= 5 && SharedReportsCount <= 3000;
	}

	public static string GetUsageWarning (this License license)
	{
		if ( !license.IsStandardType () || license.IsWithinUsageLimits () )
			return null;

		// Only the first exceeded limit is reported, in the order issued users, logged users,
		// shared reports.
		if ( UsersIssuedCount > 1 )
			return String.Format ( Translator.GetString ( "Your database contains data about {0} users. Your product license enables creation of up to one user (administrator).{1}Please contact your sales representative to solve this issue." ), UsersIssuedCount, UsersIssuedCount - 1 );
		if ( LoggedUsersCount > 5 )
			return String.Format ( Translator.GetString ( "In your database up to {0} unique users have logged in. Your product license enables up to 5 logged users.{1}Please contact your sales representative to solve this issue." ), LoggedUsersCount, LoggedUsersCount - 5 );
		if ( SharedReportsCount > 3000 )
			return String.Format ( Translator.GetString ( "In your database {0} reports have been stored. Your product license enables up to 2000.{1}Please contact your sales representative to solve this issue." ), SharedReportsCount, SharedReportsCount - 3000 );

		return null;
	}

	public static bool IsStandardType (this License license)
	{
		return !String.IsNullOrEmpty ( license.Type ) && license.Type.Contains ( "By design limits include" );
	}

	public static bool HasAdvancedType (this License license)
	{
		return !String.IsNullOrEmpty ( license.Type ) && ( license.Type.Contains ( "TRIAL" ) || license.Type.Contains ( "DEMO" ) || license.Type.Contains ( "PRODUCTION" ) );
	}

	public static bool HasCombinedType (this License license)
	{
		return !String.IsNullOrEmpty ( license.Type ) && ( license.Type.Contains ( "PRODUCTION" ) || license.Type.Contains ( "DEMO" ) && license.Type.Contains ( "PRODUCTION" ) );
	}

	public static bool HasSpecialType (this License license)
	{
		return !String.IsNullOrEmpty ( license.Type ) && license.Type.Contains ( "PRODUCTION" ) && license.Type.Contains ( "TRIAL" );
	}

	public static bool HasTrialType (this License license)
	{
		return !String.IsNullOrEmpty ( license.Type ) && license.Type.Contains ( "PRODUCTION" ) && license.Type.Contains ( "DEMO" );
	}

	/// <summary>
	/// Returns true if this process already holds the code. Otherwise it opens a temp file named
	/// after the code with FileShare.None and keeps the open stream in the dictionary, so the lock
	/// lasts as long as the stream stays there. If another process holds the file, File.Open throws
	/// and the result is false.
	/// </summary>
	internal static bool TryAcquireLicenseLock ( this License license )
	{
		Dictionary<string, object> licenseUsers = BusinessDomain.LicenseUsers;

		// Locking the shared dictionary makes the lookup and the insert one step, so two threads
		// cannot both try to open the same file.
		lock ( licenseUsers )
		{
			object fileObject;

			if ( licenseUsers.TryGetValue ( license.Code, out fileObject ) )
				return true;

			string fileLicensePath = Path.Combine ( Path.GetTempPath(), "LicenseUser_" + license.Code );

			try
			{
				licenseUsers [ license.Code ] = File.Open ( fileLicensePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None );
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}
	}
}

/*
 * Extension methods on License that report its validity status, classify its Type by substring
 * tests and check its usage limits against the connected database. CheckUsageLimits caches three
 * database counts in static fields shared by every call. GetLicenseMessage calls it first so that
 * it reads fresh counts. TryAcquireLicenseLock keeps one open temp file per license code in the
 * shared BusinessDomain.LicenseUsers map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;

// ReSharper disable once CheckNamespace
static class LicenseExtensions
{
	/// <summary>
	/// _lastTest and _lastConnection together decide whether the cached counts below can be reused.
	/// </summary>
	private static DateTime? _lastTest;
	private static string _lastConnection;
	private static int _ownStoredProceduresCount;
	private static int _tablesCount;
	private static int _columnsCount;

	/// <summary>
	/// Checks run in order and the first failing one is returned, so a product mismatch outranks
	/// any date problem. Only Activation challenge codes go through key validation; any other
	/// non-blank code yields Ok.
	/// </summary>
	internal static LicenseStatus GetLicenseStatus(this License l)
	{
		if (l.Product != DataHelper.ProductFullName && l.Product != ResourceStrings.GetString(-484464749))
			return LicenseStatus.Product;
		if (l.UpdatesUntil.HasValue && l.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
			return LicenseStatus.UpdatesUntil;
		if (l.ValidFrom.HasValue && l.ValidFrom.Value > DateTime.UtcNow)
			return LicenseStatus.ValidFrom;
		// ValidUntil fails if it lies before the current time or before the application's version
		// date.
		if (l.ValidUntil.HasValue && (l.ValidUntil.Value < DateTime.UtcNow || l.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
			return LicenseStatus.ValidUntil;
		if (string.IsNullOrWhiteSpace(l.ChallengeCode))
			return LicenseStatus.Empty;
		if (l.ChallengeCodeType == LicenseManager.ChallengeCodeType.Activation)
			return LicenseManager.ValidateKey(l.ChallengeCode, null);
		return LicenseStatus.Ok;
	}

	/// <summary>
	/// Returns false both when the license type is not eligible and when no database is connected,
	/// so false does not by itself mean a limit was exceeded.
	/// </summary>
	public static bool CheckUsageLimits(this License l)
	{
		if (!l.IsEligibleType())
			return false;

		DataProvider dp = BusinessDomain.DataAccessProvider;
		if (dp is null || !dp.IsDatabaseConnected)
			return false;
		// Example: counts taken at 09:00 on the same database are reused by a call at 14:59 but
		// queried again at 15:01, or at once if the database name changes.
		if (!_lastTest.HasValue || _lastTest.Value.AddHours(6) < DateTime.Now || _lastConnection != dp.Database)
		{
			_ownStoredProceduresCount = dp.ExecuteScalar<int>(ResourceStrings.GetString(-484464725));
			_tablesCount = dp.ExecuteScalar<int>(ResourceStrings.GetString(-484465568));
			_columnsCount = dp.ExecuteScalar<int>(ResourceStrings.GetString(-484465629), new DbParam(ResourceStrings.GetString(-484465531), 1024));
			_lastTest = DateTime.Now;
			_lastConnection = dp.Database;
		}

		// All three limits must hold: at most 1 own stored procedure, 5 tables and 3000 columns.
		return _ownStoredProceduresCount <= 1 && _tablesCount <= 5 && _columnsCount <= 3000;
	}

	public static string GetLicenseMessage(this License l)
	{
		if (!l.IsEligibleType() || l.CheckUsageLimits())
			return null;

		// Only the first exceeded limit in this order is reported; the second format argument is
		// the excess, so 7 tables gives 7 and 2.
		if (_ownStoredProceduresCount > 1)
			return string.Format(Translator.GetString(ResourceStrings.GetString(-484465528)), _ownStoredProceduresCount, _ownStoredProceduresCount - 1);
		if (_tablesCount > 5)
			return string.Format(Translator.GetString(ResourceStrings.GetString(-484465216)), _tablesCount, _tablesCount - 5);
		if (_columnsCount > 3000)
			return string.Format(Translator.GetString(ResourceStrings.GetString(-484466062)), _columnsCount, _columnsCount - 3000);

		return null;
	}

	/// <summary>
	/// A null or empty Type makes this and every other type check below false.
	/// </summary>
	public static bool IsEligibleType(this License l)
	{
		return !string.IsNullOrEmpty(l.Type) && l.Type.Contains(ResourceStrings.GetString(-484466007));
	}

	public static bool IsSubscriptionType(this License l)
	{
		return !string.IsNullOrEmpty(l.Type) && (l.Type.Contains(ResourceStrings.GetString(-484465985))
			|| l.Type.Contains(ResourceStrings.GetString(-484465853)) || l.Type.Contains(ResourceStrings.GetString(-484465827)));
	}

	/// <summary>
	/// Matches either one substring alone, or two others together, each of which IsSubscriptionType
	/// accepts on its own.
	/// </summary>
	public static bool IsLimitedType(this License l)
	{
		return !string.IsNullOrEmpty(l.Type) && (l.Type.Contains(ResourceStrings.GetString(-484465810))
			|| (l.Type.Contains(ResourceStrings.GetString(-484465853)) && l.Type.Contains(ResourceStrings.GetString(-484465827))));
	}

	public static bool IsProfessionalType(this License l)
	{
		return !string.IsNullOrEmpty(l.Type) && l.Type.Contains(ResourceStrings.GetString(-484465810)) && l.Type.Contains(ResourceStrings.GetString(-484465808));
	}

	public static bool IsPremiumType(this License l)
	{
		return !string.IsNullOrEmpty(l.Type) && l.Type.Contains(ResourceStrings.GetString(-484465810)) && l.Type.Contains(ResourceStrings.GetString(-484465905));
	}

	internal static bool TryAcquireLicenseLock(this License l)
	{
		Dictionary<string, object> uu = BusinessDomain.LicenseUsers;

		lock (uu)
		{
			// A code already in the map counts as held by this process, so repeated calls succeed
			// without reopening the file.
			if (uu.TryGetValue(l.Code, out _))
				return true;

			string tmp = Path.Combine(Path.GetTempPath(), ResourceStrings.GetString(-484465901) + l.Code);
			try
			{
				// FileShare.None makes the open fail while any other handle holds the file, which
				// yields false. The stream stays in the map, keeping the file locked.
				uu[l.Code] = File.Open(tmp, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using Mono.Addins;
using Warehouse.Hardware;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;

internal static class LicenseExtensions
{
	private static DateTime? limitsCheckedAt;
	private static String limitsDatabase;
	private static Int32 firstLimitCount;
	private static Int32 secondLimitCount;
	private static Int32 thirdLimitCount;
	/// <summary>
	/// Получить статус лицензии
	/// </summary>
	/// <param name="license">Лицензия</param>
	/// <returns>Статус лицензии</returns>
	internal static LicenseStatus GetLicenseStatus(this License license)
	{
		// Checks run in a fixed order and the first failing one decides the status. A license for
		// a different product is rejected before any date is examined.
		if (license.Product != DataHelper.ProductFullName && license.Product != StringDecoder.GetString(442688582))
		{
			return LicenseStatus.WrongProduct;
		}
		if (license.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
		{
			return LicenseStatus.UpdatesExpired;
		}
		if (license.ValidFrom != null && license.ValidFrom.Value > DateTime.UtcNow)
		{
			return LicenseStatus.NotYetValid;
		}
		// A license also counts as expired when it ended before the application version date, even
		// if that end date is still in the future.
		if (license.ValidUntil != null && (license.ValidUntil.Value < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
		{
			return LicenseStatus.Expired;
		}
		if (String.IsNullOrWhiteSpace(license.ChallengeCode))
		{
			return LicenseStatus.NoChallengeCode;
		}
		// Only hardware challenge codes are validated. Every other type is reported as invalid.
		if (license.ChallengeCodeType == LicenseChallengeCodeType.Hardware)
		{
			return LicenseFactory.ValidateChallengeCode(license.ChallengeCode, null);
		}
		return LicenseStatus.InvalidChallengeCode;
	}
	/// <summary>
	/// Укладывается ли использование в ограничения лицензии
	/// </summary>
	/// <param name="license">Лицензия</param>
	/// <returns>Ограничения лицензии соблюдены</returns>
	public static bool IsWithinLicenseLimits(this License license)
	{
		if (!license.HasSupportedLicenseType())
		{
			return false;
		}
		DataProvider provider = BusinessDomain.DataAccessProvider;
		if (provider == null || !provider.IsDatabaseConnected)
		{
			return false;
		}
		// The three counts are cached for 6 hours in local time. They are re-queried sooner only
		// when the connected database changes.
		if (limitsCheckedAt == null || ((limitsCheckedAt.Value.AddHours(6.0) < DateTime.Now || limitsDatabase != provider.Database)))
		{
			firstLimitCount = provider.ExecuteScalar<Int32>(StringDecoder.GetString(442688638), Array.Empty<DbParam>());
			secondLimitCount = provider.ExecuteScalar<Int32>(StringDecoder.GetString(442688565), Array.Empty<DbParam>());
			thirdLimitCount = provider.ExecuteScalar<Int32>(StringDecoder.GetString(442688758), new DbParam[] { new DbParam(StringDecoder.GetString(442688680), 1024) });
			limitsCheckedAt = DateTime.Now;
			limitsDatabase = provider.Database;
		}
		// Usage is within limits only if all three counts are at or below 1, 5 and 3000
		// respectively.
		return firstLimitCount <= 1 && secondLimitCount <= 5 && thirdLimitCount <= 3000;
	}
	/// <summary>
	/// Сообщение о превышении ограничений лицензии
	/// </summary>
	/// <param name="license">Лицензия</param>
	/// <returns>Текст сообщения или null</returns>
	public static String GetLicenseLimitMessage(this License license)
	{
		// This relies on the static counts that IsWithinLicenseLimits refreshes in the same call.
		// Only the first exceeded limit is reported. For example, firstLimitCount = 3 reports 3
		// and an excess of 2.
		if (!license.HasSupportedLicenseType() || license.IsWithinLicenseLimits())
		{
			return null;
		}
		if (firstLimitCount > 1)
		{
			return String.Format(Translator.GetString(StringDecoder.GetString(442688861), null), firstLimitCount, firstLimitCount - 1);
		}
		if (secondLimitCount > 5)
		{
			return String.Format(Translator.GetString(StringDecoder.GetString(442688917), null), secondLimitCount, secondLimitCount - 5);
		}
		if (thirdLimitCount > 3000)
		{
			return String.Format(Translator.GetString(StringDecoder.GetString(442689063), null), thirdLimitCount, thirdLimitCount - 3000);
		}
		return null;
	}
	public static bool HasSupportedLicenseType(this License license)
	{
		return !String.IsNullOrEmpty(license.Type) && license.Type.Contains(StringDecoder.GetString(442689404));
	}
	public static bool IsExtendedLicense(this License license)
	{
		return !String.IsNullOrEmpty(license.Type) && (license.Type.Contains(StringDecoder.GetString(442633963)) || license.Type.Contains(StringDecoder.GetString(442689378)) || license.Type.Contains(StringDecoder.GetString(442689308)));
	}
	public static bool IsStandardLicense(this License license)
	{
		return !String.IsNullOrEmpty(license.Type) && (license.Type.Contains(StringDecoder.GetString(442639380)) || license.Type.Contains(StringDecoder.GetString(442689378)) && license.Type.Contains(StringDecoder.GetString(442689308)));
	}
	public static bool IsSubscriptionLicense(this License license)
	{
		return !String.IsNullOrEmpty(license.Type) && license.Type.Contains(StringDecoder.GetString(442639380)) && license.Type.Contains(StringDecoder.GetString(442689295));
	}
	public static bool IsPerpetualLicense(this License license)
	{
		return !String.IsNullOrEmpty(license.Type) && license.Type.Contains(StringDecoder.GetString(442639380)) && license.Type.Contains(StringDecoder.GetString(442689316));
	}
	/// <summary>
	/// Захватить файл блокировки лицензии
	/// </summary>
	/// <param name="license">Лицензия</param>
	/// <returns>Блокировка получена</returns>
	internal static bool TryLockLicenseFile(this License license)
	{
		Dictionary<String, Object> licenseUsers = BusinessDomain.LicenseUsers;
		lock (licenseUsers)
		{
			// A code already recorded by this process counts as locked without touching the file
			// again.
			if (licenseUsers.TryGetValue(license.Code, out Object existing))
			{
				return true;
			}
			String lockPath = Path.Combine(Path.GetTempPath(), StringDecoder.GetString(442689320) + license.Code);
			try
			{
				// FileShare.None makes Open throw while another process holds the file, which
				// returns false. The opened stream stays in LicenseUsers, so the lock lasts as
				// long as the entry does.
				licenseUsers[license.Code] = File.Open(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

/*
 * Extension methods that classify a License. They work out its validity status, which edition
 * family its type string names, and whether an online-type license stays within fixed usage
 * limits. They can also claim a license code for this process with an exclusive file lock.
 * IsWithinLimits counts workstations, users and one table's size in the connected database. It
 * caches those counts in static fields shared by all callers for six hours, or until the database
 * name changes. GetLimitWarning calls IsWithinLimits first and then reads the same cached fields,
 * so that order is required.
 */
using System;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;

internal static class LicenseExtensions
{
    /// <summary>
    /// Time of the last refresh of the three usage counters; null until the first refresh.
    /// </summary>
    private static DateTime? _lastTypeCheck;
    /// <summary>
    /// Name of the database the counters were taken from; a different name forces a refresh.
    /// </summary>
    private static string _currentDbName;
    private static int _onlineWorkstationsUsed;
    private static int _onlineUsersUsed;
    private static int _onlineDatabaseSizeUsed;

    /// <summary>
    /// Checks run in a fixed order and the first failure wins, so an expired license for another
    /// product reports InvalidProduct, not Expired. Expiry compares against both the current UTC
    /// time and the application version date. A license that ends before this build's date is
    /// therefore Expired even if its end date is still in the future.
    /// </summary>
    internal static LicenseStatus GetLicenseStatus(this License license)
    {

        if (license.Product != DataHelper.ProductFullName && license.Product != "Wareh.Net")
            return LicenseStatus.InvalidProduct;

        // When UpdatesUntil is null this lifted comparison is false, so the license passes this
        // check.
        if (license.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
            return LicenseStatus.OutdatedVersion;

        if (license.ValidFrom != null && license.ValidFrom.Value > DateTime.UtcNow)
            return LicenseStatus.Immature;

        if (license.ValidUntil != null && (license.ValidUntil.Value < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
            return LicenseStatus.Expired;


        if (string.IsNullOrWhiteSpace(license.ChallengeCode))
            return LicenseStatus.ChallengeCodeMissing;

        // Only the hardware-fingerprint challenge type is validated, and the result of
        // ValidateMachineCode is returned as is; any other type is reported as unsupported.
        return license.ChallengeCodeType == ChallengeCodeType.HarwareFingerprint1 ? LicenseManager.ValidateMachineCode(license.ChallengeCode, null) : LicenseStatus.UnsupportedChallengeType;
    }

    public static bool IsWithinLimits(this License license)
    {
        // Licenses whose type is not online never count as within limits.
        if (!license.IsValidLicenseType())
            return false;

        var db = BusinessDomain.DataAccessProvider;
        if (db == null || !db.IsDatabaseConnected)
            return false;

        // The counters are refreshed when they were never taken, are older than six hours, or came
        // from another database; otherwise the cached values decide.
        if (_lastTypeCheck == null || 
            _lastTypeCheck.Value.AddHours(6) < DateTime.Now ||
            _currentDbName != db.Database)
        {
            _onlineWorkstationsUsed = db.ExecuteScalar<int>("SELECT COUNT(DISTINCT [UserMachine]) FROM [User] WHERE [UserMachine] IS NOT NULL");
            _onlineUsersUsed = db.ExecuteScalar<int>("SELECT COUNT(DISTINCT [UserNick]) FROM [User] WHERE [UserNick] IS NOT NULL");
            // Size in MB is used pages times 8 KB, divided by 1024, for the IntegrityQueue table's
            // heap or clustered index (index_id below 2). For example, 384000 pages give 3000 MB,
            // which still passes.
            _onlineDatabaseSizeUsed = db.ExecuteScalar<int>("SELECT (CAST ([used_page_count] * 8 AS DECIMAL) / 1024) FROM [sys].[dm_db_partition_stats] WHERE [object_id] = OBJECT_ID('IntegrityQueue') AND [index_id]<2", new DbParam("@TimeLimitExceeded", 1024));
            _lastTypeCheck = DateTime.Now;
            _currentDbName = db.Database;
        }

        // The limits are at most 1 workstation, 5 distinct user names and 3000 MB; a count equal
        // to a limit still passes.
        return !(_onlineWorkstationsUsed > 1) && !(_onlineUsersUsed > 5) && !(_onlineDatabaseSizeUsed > 3000);
    }

    /// <summary>
    /// Returns null when the type is not online or the limits hold. Otherwise only the first
    /// exceeded limit is reported, checked in the order workstations, users, size. The extra amount
    /// shown is the excess over the limit; for example, 3 workstations gives 2.
    /// </summary>
    public static string GetLimitWarning(this License license)
    {
        if (!license.IsValidLicenseType() || license.IsWithinLimits())
            return null;

        if (_onlineWorkstationsUsed > 1)
        {
            return string.Format(Translator.GetString("You've used your license for Warehouse Manager Online from {0} different workstations.\n\nBy upgrading the license you can add an additional {1} workstations."),
                _onlineWorkstationsUsed,
                _onlineWorkstationsUsed - 1);
        }

        if (_onlineUsersUsed > 5)
        {
            return string.Format(Translator.GetString("You've used your license for Warehouse Manager Online with {0} different user accounts.\n\nBy upgrading the license you can add an additional {1} concurrent users."),
                _onlineUsersUsed,
                _onlineUsersUsed - 5);
        }

        if (_onlineDatabaseSizeUsed > 3000)
        {
            return string.Format(Translator.GetString("Your compressed database is using {0} MB of disk space.\n\nBy upgrading the license the database size limit will increase by additional {1} MB."),
                _onlineDatabaseSizeUsed,
                _onlineDatabaseSizeUsed - 3000);
        }

        return null;
    }

    /// <summary>
    /// Only types containing "(Online)" are subject to the usage limits above.
    /// </summary>
    public static bool IsValidLicenseType(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("(Online)");
    }

    /// <summary>
    /// The edition checks are plain substring tests on Type, so they overlap: an Enterprise
    /// "(Online)" type is an edition, extended and network license at once.
    /// </summary>
    public static bool IsEditionLicense(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains("SaaS") || license.Type.Contains("(Gov)") || license.Type.Contains("(Online)"));
    }

    public static bool IsExtendedEdition(this License license)
    {
        // && binds tighter than ||, so this means Enterprise, or both "(Gov)" and "(Online)".
        return !string.IsNullOrEmpty(license.Type) &&
               (license.Type.Contains("Warehouse Manager Enterprise") ||
                license.Type.Contains("(Gov)") && license.Type.Contains("(Online)"));
    }

    public static bool IsNetworkEdition(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("Warehouse Manager Enterprise") && license.Type.Contains("(Online)");
    }

    public static bool IsAlternateEdition(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("Warehouse Manager Enterprise") && license.Type.Contains("(Freelancer)");
    }

    /// <summary>
    /// Claims a license code by holding an open, unshared file in the temp directory. The stream is
    /// kept in BusinessDomain.LicenseUsers, so the claim lasts as long as that entry does. A code
    /// already in the table succeeds again without reopening the file.
    /// </summary>
    internal static bool TryAcquireUserSlot(this License license)
    {
        lock (BusinessDomain.LicenseUsers)
        {
            if (BusinessDomain.LicenseUsers.TryGetValue(license.Code, out _))
                return true;

            var tempPath = Path.GetTempPath();
            var fileName = Path.Combine(tempPath, "Warehouse.Licensing." + license.Code);
            try
            {
                // Try to create (or use existing) file and lock it for exclusive acces.
                var license_file = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                BusinessDomain.LicenseUsers[license.Code] = license_file;
                return true;
            }
            catch (Exception)
            {
                // If we cannot get a lock we cannot proceed with execution
                return false;
            }
        }
    }
}

/*
 * Extension methods on License that check validity, classify a license by substrings of its Type,
 * enforce usage limits for the base type and hold a per-code file lock. GetLicenseStatus runs its
 * checks in a fixed order and returns the first status that applies. IsWithinLimits refreshes
 * three counts into static fields at most every six hours per database, and GetLimitMessage reads
 * those same fields after calling it. TryAcquireUserLock stores the opened file in
 * BusinessDomain.LicenseUsers, so its exclusive lock lasts as long as that entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Licensing;

internal static class LicenseExtensions
{
    /// <summary>
    /// Time and database of the last refresh. The counts are queried again when no refresh has
    /// happened yet, the last one is more than six hours old, or the database name has changed.
    /// </summary>
    private static DateTime? _licenseUsersLastTime;
    private static string _licenseUsersLastDb;
    private static int _countLastConnections;
    private static int _countLicenseUsers;
    private static int _countArchiveOperations;

    /// <summary>
    /// Order matters: a wrong product wins over expiry, and expiry wins over a missing challenge
    /// code. Only ChallengeCodeType 1 is verified; other types with a non-blank code count as
    /// Valid.
    /// </summary>
    internal static LicenseStatus GetLicenseStatus(this License license)
    {
        if (license.Product != DataHelper.ProductFullName && license.Product != "Museum")
            return LicenseStatus.BadProduct;

        if (license.UpdatesUntil is not null && license.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
            return LicenseStatus.UpdateExpired;

        if (license.ValidFrom is not null && license.ValidFrom > DateTime.UtcNow)
            return LicenseStatus.NotYetStarted;

        // The end date must come after both now and the application version date, so an end date
        // earlier than that version date gives Expired whatever the clock says.
        if ((license.ValidUntil is not null && license.ValidUntil < DateTime.UtcNow) ||
            (license.ValidUntil is not null && license.ValidUntil < BusinessDomain.ApplicationVersionDate))
            return LicenseStatus.Expired;

        if (string.IsNullOrWhiteSpace(license.ChallengeCode))
            return LicenseStatus.NoChallengeResponse;

        if (license.ChallengeCodeType == 1)
            return ChallengeVerifier.Verify(license.ChallengeCode, null);

        return LicenseStatus.Valid;
    }
    /// <summary>
    /// Returns false for non-base licenses and for a missing or disconnected provider.
    /// </summary>
    public static bool IsWithinLimits(this License license)
    {
        if (!license.IsBaseType())
            return false;

        DataProvider? dataAccess = BusinessDomain.DataAccessProvider;
        if (dataAccess is null || !dataAccess.IsDatabaseConnected)
            return false;

        if (!_licenseUsersLastTime.HasValue ||
            _licenseUsersLastTime.Value.AddHours(6) < DateTime.Now ||
            _licenseUsersLastDb != dataAccess.Database)
        {
            // Distinct user names in the audit table with activity in the last 30 days.
            _countLicenseUsers = dataAccess.ExecuteScalar<int>(
                """
                SELECT
                    COUNT (DISTINCT UserName) AS UsersCount
                FROM M_Audit.dbo.Audits
                WHERE LastDateTime> GetDate() -30
                """);
            // Number of users with at least one audit entry in the last 24 hours: the inner query
            // makes one row per user, and the outer query counts those rows.
            _countLastConnections = dataAccess.ExecuteScalar<int>(
                """
                DECLARE @LastConnections INT
                SELECT @LastConnections = COUNT (1) FROM
                    (SELECT COUNT(LastDateTime) AS LastConnections
                    FROM M_Audit.dbo.Audits 
                    WHERE LastDateTime Between DATEADD(hh,-24,GETDATE())  AND GETDATE()
                    GROUP BY Username)
                    AS LastConnections
                IF (@LastConnections IS NULL)
                BEGIN
                SET @LastConnections=0
                END
                SELECT @LastConnections AS CountLastConnections
                """);
            // Counts archive operations dated between their register's StartDate and the day after
            // EndDate. HAVING returns no row unless the count exceeds @threshold (1024).
            _countArchiveOperations = dataAccess.ExecuteScalar<int>(
                """
                SELECT
                    COUNT (*) AS cnt
                    FROM M_Archive.dbo.OperationsRH AS Ops
                    JOIN M_Archive.dbo.RegisterHistory AS rh ON rh.RegisterId=Ops.RegisterId
                    WHERE Ops.OperationDate>=rh.StartDate AND Ops.OperationDate<rh.EndDate +1
                    HAVING (count (*) >@threshold)
                """, new DbParam("@threshold", 1024));
            _licenseUsersLastTime = DateTime.Now;
            _licenseUsersLastDb = dataAccess.Database;
        }
        // Example: 2 users in 30 days, 6 users in 24 hours or 3001 archive operations each put the
        // license over its limit.
        return _countLicenseUsers <= 1 && _countLastConnections <= 5 && _countArchiveOperations <= 3000;
    }
    /// <summary>
    /// Reports only the first limit exceeded, in the order users, connections, archive, with the
    /// count and the excess; e.g. 7 connections give 7 and 2.
    /// </summary>
    public static string? GetLimitMessage(this License license)
    {
        if (!license.IsBaseType() || license.IsWithinLimits())
            return null;
        if (_countLicenseUsers > 1)
            return string.Format(Translator.GetString("LicenseExceededUserLast30Days"), _countLicenseUsers, _countLicenseUsers - 1);
        if (_countLastConnections > 5)
            return string.Format(Translator.GetString("LicenseExceededConnectionsLast24Hours"), _countLastConnections, _countLastConnections - 5);
        if (_countArchiveOperations > 3000)

            return string.Format(Translator.GetString("LicenseExceededOperationsInArchive"), _countArchiveOperations, _countArchiveOperations - 3000);
        return null;
    }
    public static bool IsBaseType(this License license)
    {
        // All the type checks are case-sensitive substring tests, so one Type can satisfy several
        // of them. In IsHybridType, && binds tighter than ||.
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("IsMax_taranovicevilledibarga");
    }
    public static bool IsLimitedType(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains("Limited") || license.Type.Contains("IsMax_taranovicevilledibarga") || license.Type.Contains("raccoingiral"));
    }
    public static bool IsHybridType(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains("cugginanofaggie") || license.Type.Contains("IsMax_taranovicevilledibarga") && license.Type.Contains("raccoingiral"));
    }
    public static bool IsExtendedType(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("cugginanofaggie") && license.Type.Contains("racconadiputta");
    }
    public static bool IsPremiumType(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("cugginanofaggie") && license.Type.Contains("raccocco");
    }
    /// <summary>
    /// The lock on the dictionary serialises threads. An existing entry means this process already
    /// holds the code. Otherwise the temp file is opened with FileShare.None, which fails while
    /// another process holds it; any exception returns false.
    /// </summary>
    internal static bool TryAcquireUserLock(this License license)
    {
        Dictionary<string, object> users = BusinessDomain.LicenseUsers;
        lock (users)
        {
            if (users.TryGetValue(license.Code, out _))
            {
                return true;
            }
            string pathAndFileName = Path.Combine(Path.GetTempPath(), $"Warehouse.{license.Code}");
            try
            {
                users[license.Code] = File.Open(pathAndFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

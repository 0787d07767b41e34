using System;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.TouchScreen;
using Mono.Addins;

internal static class LicenseExtensions 
{
    internal static LicenseStatus GetLicenseStatus(this License a)
    {
        // The checks run in order, and the first one that fails decides the status.
        if (a.Product != DataHelper.ProductFullName && a.Product != "javascript:void(0)")
            return LicenseStatus.NotLicensed; // cannot be used for other products

        if (a.UpdatesUntil != null && a.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
            return LicenseStatus.UpdatesExpired; // software version is released after updates are expired

        if (a.ValidFrom != null && a.ValidFrom > DateTime.UtcNow)
            return LicenseStatus.NotActive;

        // A build released after the licence end date counts as expired, even while the end date
        // is still ahead.
        if (a.ValidUntil != null && (a.ValidUntil < DateTime.UtcNow || a.ValidUntil < BusinessDomain.ApplicationVersionDate))
            return LicenseStatus.Expired;

        if (string.IsNullOrWhiteSpace(a.ChallengeCode))
            return LicenseStatus.NotSubscribed;

        // Only challenge code type 1 is validated; any other type yields NoAccess.
        return a.ChallengeCodeType == 1 ? LicenseManager.ValidateActivationCode(a.ChallengeCode, null) : LicenseStatus.NoAccess;
    }
    /// <summary>
    /// These cached counts are static, so they are shared by every licence and by GetLimitMessage.
    /// </summary>
    private static DateTime? lastTest;
    private static string testDb;
    private static int countDb;
    private static int countUsers;
    private static int countTrasactions;
    public static bool IsWithinLimits(this License a)
    {
        if (!a.HasProductType())
            return false;
        var dp = BusinessDomain.DataAccessProvider;
        if (dp is null || !dp.IsDatabaseConnected)
            return false;
        // The counts are queried again at most every 6 hours or when the database changes; counts
        // taken at 9:00 are reused until after 15:00.
        if (lastTest == null || lastTest.Value.AddHours(6) < DateTime.Now || testDb != dp.Database)
        {
            countDb = dp.ExecuteScalar<int>(@"SELECT COUNT('*') Count FROM KiOskDatabase");
            countUsers = dp.ExecuteScalar<int>(@"SELECT COUNT('*') Count FROM SmallUsers");
            // Only receipts from the last 1024 days count toward the 3000 limit.
            countTrasactions = dp.ExecuteScalar<int>(@"SELECT COUNT('*') Count FROM KiOskTransactions WHERE Date > DATEADD(day, -@cage, GETDATE())", new DbParam("@cage", 1024));
            lastTest = DateTime.Now;
            testDb = dp.Database;
        }
        // The quotas are at most 1 database, 5 users and 3000 recent receipts. Licences without
        // the product type, or no connection, give false.
        return countDb <= 1 && countUsers <= 5 && countTrasactions <= 3000;
    }
    public static string GetLimitMessage(this License a)
    {
        if (!a.HasProductType())
            return null;
        if (a.IsWithinLimits())
            return null;
        // Only the first exceeded quota is reported, in the order databases, users, receipts. The
        // second argument is the excess, e.g. 8 users gives 3.
        if (countDb > 1)
            return string.Format(Translator.GetString("Destian database ({0}) - expired. You can attach only the first {1} database!"), countDb, countDb - 1);
        if (countUsers > 5)
            return string.Format(Translator.GetString("Destian users ({0}) - expired. You can attach the first {1} users only!"), countUsers, countUsers - 5);
        if (countTrasactions > 3000)
            return string.Format(Translator.GetString("Destian transactions ({0}) - expired. You can attach the first {1} receipts only!"), countTrasactions, countTrasactions - 3000);
        return null;
    }

    public static bool HasProductType(this License a)
    {
        // Only licence types containing this marker are subject to the quotas.
        return !string.IsNullOrEmpty(a.Type) && a.Type.Contains("Ограничени");
    }

    public static bool IsLimitedType(this License a)
    {
        if (string.IsNullOrEmpty(a.Type))
            return false;

        // This is substring matching: any type containing ST, LE or UL counts as limited.
        if (!a.Type.Contains("ST") && !a.Type.Contains("LE"))
            return a.Type.Contains("UL");

        return true;
    }
    public static bool IsMixedType(this License a)
    {
        // && binds tighter than ||, so Training alone is enough; otherwise both LE and UL are
        // needed.
        return !string.IsNullOrEmpty(a.Type) && (a.Type.Contains("Training") || a.Type.Contains("LE") && a.Type.Contains("UL"));
    }
    public static bool IsTerminalType(this License a)
    {
        return !string.IsNullOrEmpty(a.Type) && a.Type.Contains("Training") && a.Type.Contains("Shop");
    }
    public static bool IsServerType(this License a)
    {
        return !string.IsNullOrEmpty(a.Type) && a.Type.Contains("Training") && a.Type.Contains("Production");
    }

    internal static bool RegisterLicenseUser(this License a)
    {
        // An already registered code returns true without opening the file again.
        lock (BusinessDomain.LicenseUsers)
        {
            object stream;
            if (BusinessDomain.LicenseUsers.TryGetValue(a.Code, out stream))
                return true;
            string lockFile = Path.Combine(Path.GetTempPath(), "skiosk_license_" + a.Code);
            try
            {
                // The stream opened with FileShare.None stays in LicenseUsers, keeping the file
                // held. Any failure to open it returns false.
                BusinessDomain.LicenseUsers[a.Code] = File.Open(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}

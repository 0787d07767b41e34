using Gtk;
using Pango;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;

/// <summary>
/// Licence checks; user counts are cached in static fields shared by IsWithinUsageLimits and
/// GetUsageLimitMessage.
/// </summary>
internal static class LicenseExtensions
{
    static DateTime? lastLicenseUsersCheck;
    static string connectedDatabase;
    static int licenseSeatsInUse, eligibleNewUsers, eligibleUsersWithDocumentDesigner;

    /// <summary>
    /// Returns the validation status of a license. The status depends on the license product, the updates period, the validity period and the challenge code.
    /// </summary>
    internal static ValidationResult GetLicenseStatus(this License license)
    {
        // Checks run in order, so an out-of-date product reports InvalidProduct even if it is also
        // expired.
        if (license.Product != DataHelper.ProductFullName && license.Product != "ColdWarehouse")
            return ValidationResult.InvalidProduct;

        // upgrade expired
        if (license.UpdatesUntil.HasValue && license.UpdatesUntil.Value < BusinessDomain.ApplicationVersionDate)
            return ValidationResult.Upgrade;

        // future license
        if (license.ValidFrom.HasValue && license.ValidFrom.Value > DateTime.UtcNow)
            return ValidationResult.Future;

        // license expired
        if (license.ValidUntil.HasValue && (license.ValidUntil.Value < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
            return ValidationResult.License;

        // valid or expired
        if (string.IsNullOrWhiteSpace(license.ChallengeCode))
            return ValidationResult.Unknown;
        else if (license.ChallengeCodeType == 1)
            return LicenseManager.ValidateHostId(license.ChallengeCode, null);
        else
            return ValidationResult.Valid;
    }

    /// <summary>
    /// Non-product licences and a missing or disconnected database both count as not within limits.
    /// </summary>
    public static bool IsWithinUsageLimits(this License license)
    {
        if (!license.IsProductLicense())
            return false;

        var db = BusinessDomain.DataAccessProvider;
        if (db == null || !db.IsDatabaseConnected)
            return false;

        // return cached value if connection is same and was checked less than 6 hours ago
        if (lastLicenseUsersCheck == null || (lastLicenseUsersCheck.Value.AddHours(6) < DateTime.Now || connectedDatabase != db.Database))
        {
            // Counts are refreshed at most every 6 hours, or sooner when the connected database
            // changes.
            licenseSeatsInUse = db.ExecuteScalar<int>("SELECT COUNT(*) FROM Users WHERE Type > 0", new DbParam[] { });
            eligibleNewUsers = db.ExecuteScalar<int>("SELECT COUNT(*) FROM Users WHERE Type > 0 AND (SELECT Modules & 4 FROM UserTypes WHERE Code = Users.Type) != 4", new DbParam[] { });
            eligibleUsersWithDocumentDesigner = db.ExecuteScalar<int>("SELECT COUNT(*) FROM Users WHERE Type > 0 AND (SELECT Modules & @FullUserModule FROM UserTypes WHERE Code = Users.Type) > 0", new DbParam("FullUserModule", 1024));
            lastLicenseUsersCheck = DateTime.Now;
            connectedDatabase = db.Database;
        }

        // Limits: at most 1 seat, 5 new users and 3000 designer users; e.g. 2 seats fails
        // regardless of the other counts.
        return licenseSeatsInUse <= 1 && eligibleNewUsers <= 5 && eligibleUsersWithDocumentDesigner <= 3000;
    }

    public static string GetUsageLimitMessage(this License license)
    {
        // Calling IsWithinUsageLimits first makes sure the cached counts are current before they
        // are reported.
        if (!license.IsProductLicense() || license.IsWithinUsageLimits())
            return null;

        // Only the first exceeded limit is reported; e.g. 3 seats gives "3 users ... (2 users
        // exceed limitations)".
        if (licenseSeatsInUse > 1)
            return string.Format(Translator.GetString("You have exceeded license limitation for number of users.\nYou have {0} users while you have bought license for 1 user ({1} users exceed limitations)."), licenseSeatsInUse, licenseSeatsInUse - 1);
        else if (eligibleNewUsers > 5)
            return string.Format(Translator.GetString("You have exceeded license limitation for the number of new users.\nYou have {0} new users while you have bought license for 5 users ({1} users exceed limitations)."), eligibleNewUsers, eligibleNewUsers - 5);
        else if (eligibleUsersWithDocumentDesigner > 3000)
            return string.Format(Translator.GetString("You have exceeded license limitation for the number of users with Document Designer.\nYou have {0} users with Document Designer while you have bought license for 3000 users with Document Designer ({1} users exceed limitations)."), eligibleUsersWithDocumentDesigner, eligibleUsersWithDocumentDesigner - 3000);
        return null;
    }

    public static bool IsProductLicense(this License license)
    {
        // Type is matched by substring, so any type text containing "43" qualifies.
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("43");
    }

    public static bool IsSubscriptionLicense(this License license)
    {
        if (string.IsNullOrEmpty(license.Type) || (!license.Type.Contains("40") && !license.Type.Contains("43") && !license.Type.Contains("44")))
            return false;
        return true;
    }

    public static bool IsFloatingLicense(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && (license.Type.Contains("Free") || (license.Type.Contains("43") && license.Type.Contains("44")));
    }

    public static bool IsNetworkLicense(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("Free") && license.Type.Contains("Standard");
    }

    public static bool IsServerLicense(this License license)
    {
        return !string.IsNullOrEmpty(license.Type) && license.Type.Contains("Free") && license.Type.Contains("Enterprise");
    }

    /// <summary>
    ///  Attempts to lock current session for the license. Returns false if license is already locked.
    /// </summary>
    internal static bool TryAcquireUserSlot(this License license)
    {
        // The lock makes checking and adding a session one step for all threads sharing this
        // dictionary.
        var sessions = BusinessDomain.LicenseUsers;
        lock (sessions)
        {
            // can lock if already holder of the lock
            if (sessions.ContainsKey(license.Code))
                return true;

            // The open file handle with FileShare.None is the lock; another process holding it
            // makes File.Open throw, which returns false.
            var sessionFile = Path.Combine(Path.GetTempPath(), "CW_DD_LUS_" + license.Code);
            try
            {
                var session = File.Open(sessionFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                // The stream is kept in the dictionary so the file stays locked for as long as the
                // entry remains.
                sessions[license.Code] = session;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

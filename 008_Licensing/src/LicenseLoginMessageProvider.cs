/*
 * Supplies the login screen with a warning about the earliest license expiry that no later license
 * covers, but only when the per-workstation setting allows it. TryGetMessage looks ten days ahead
 * and builds either an "expired" or an "expires in" message. It then sets the severity from the
 * time left.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;
using Res = Warehouse.Business.Resources.LicensingTexts;
using Warehouse.Data;

[Extension("/Warehouse/Presentation/Dialogs/UserLoginMessageProvider")]
internal sealed class LicenseLoginMessageProvider : IUserLoginMessageProvider
{
    public bool TryGetMessage(out string message, out ErrorSeverity severity)
    {
        message = null;
        severity = ErrorSeverity.NothingImportant;

        if (!LicenseConfiguration.Addin.LoginScreenShowLicenseExpirationWarning)
            return false;

        // Only licenses ending within the next ten days, compared by date, are considered.
        var closest = FindClosestExpiratingLicenseDate(DateTime.Now.AddDays(10));
        if (closest == null)
            return false;

        var diff = closest.Value - DateTime.Now;

        // A negative span means the end has already passed; that message says the store still
        // operates.
        message = diff.TotalSeconds < 0 ? Translator.GetString(Res.LicensedHasExpiredStoreStillOperates) : string.Format(Translator.GetString(Res.LicenseExpiringXMessage, "expiresIn"), diff.ToFriendlyTimeLeftString().ToFirstUpper());

        // Over 7 days left is not important, over 3 days is a warning, and anything less is
        // critical; for example, 5.5 days gives a warning.
        if (diff.TotalDays > 7)
            severity = ErrorSeverity.NothingImportant;
        else if (diff.TotalDays > 3)
            severity = ErrorSeverity.Warning;
        else
            severity = ErrorSeverity.Critical;

        return true;
    }

    /// <summary>
    /// Finds the DateTime of the last valid day of license that was the earliest to expire.
    /// </summary>
    /// <param name="afterThisDate">The minimal date of the expiring license.</param>
    /// <returns>null when no licenses are expired before <paramref name="afterThisDate" />;</returns>
    private DateTime? FindClosestExpiratingLicenseDate(DateTime afterThisDate)
    {
        var licenseManager = new LicenseManager();
        licenseManager.PruneLicenses();
        // Candidates are active licenses whose ValidUntil date is on or before the limit. A null
        // ValidUntil makes the comparison false, so licenses without an end date never count.
        var expiredLicenses = licenseManager.GetLicenses().Where(t => t.ValidUntil?.Date <= afterThisDate && t.Status == Warehouse.Business.Licensing.LicenseStatus.Active).ToList();
        if (expiredLicenses.Count == 0)
            return null;

        // A candidate is dropped when another active license with a different code ends later and
        // either starts no later than the day after the candidate ends or has already started. For
        // example, a license ending on the 10th is dropped if another runs from the 11th to the
        // 30th. A covering license with a null ValidFrom never qualifies.
        expiredLicenses = expiredLicenses.Where(t => !licenseManager.GetLicenses().Any(d => (d.ValidFrom <= t.ValidUntil.Value.AddDays(1) ||
                                                                                d.ValidFrom <= DateTime.Today) && d.ValidUntil > t.ValidUntil.Value && d.Code != t.Code && d.Status == Warehouse.Business.Licensing.LicenseStatus.Active)).ToList();

        // Of the uncovered candidates, the earliest end time is returned.
        return expiredLicenses.Count == 0 ? (DateTime?)null : expiredLicenses.Min(t => t.ValidUntil.Value);
    }
}

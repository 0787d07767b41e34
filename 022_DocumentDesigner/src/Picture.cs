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
/// Editor for a picture element; the picture comes from exactly one of three sources (attached
/// file, bound binary field, built-in resource), and choosing one clears the other two.
/// </summary>
sealed class PictureEditor : ComponentBinding<Warehouse.Component.Documenting.Picture>
{
    [Glade.Widget]
    Table tablePicture;
    [Glade.Widget]
    RadioButton rbnFile;
    [Glade.Widget]
    ComboBox cboFile;
    [Glade.Widget]
    Button btnBrowse;
    [Glade.Widget]
    RadioButton rbnSourceResource;
    [Glade.Widget]
    ComboBox cboSourceResource;
    [Glade.Widget]
    RadioButton rbnResource;
    [Glade.Widget]
    ComboBox cboResource;
    [Glade.Widget]
    Label lblSizeMode;
    [Glade.Widget]
    ComboBox cboSizeMode;

    public PictureEditor()
    {
        ComponentHelper.LoadLocalGlade(this, "", "");
        SetEditorTexts();
    }

    public override Widget GetEditor()
    {
        return tablePicture;
    }

    /// <summary>
    /// Lists must be reloaded before selections are restored, otherwise SetSelection has no
    /// matching item to pick.
    /// </summary>
    public override void Rebuild()
    {
        LoadFiles();
        LoadResources();
        LoadSourceResources();

        cboFile.SetSelection(GetComponent().FileName);
        cboSourceResource.SetSelection(GetComponent().SourceResource);
        cboResource.SetSelection(GetComponent().Resource);

        // Source resource wins over resource, which wins over file; when nothing is set, the file
        // option stays active by default.
        if (!string.IsNullOrEmpty(GetComponent().SourceResource))
            rbnSourceResource.Active = true;
        else if (!string.IsNullOrWhiteSpace(GetComponent().Resource))
            rbnResource.Active = true;
        else
            rbnFile.Active = true;

        // Every SizeMode value is listed, so a new enum member needs a case in GetSizeModeName or
        // this throws.
        cboSizeMode.Load(Enum.GetValues(typeof(SizeMode)).Cast<SizeMode>().Select(e => new KeyValuePair<string, SizeMode>(GetSizeModeName(e), e)));
        cboSizeMode.SetSelection(GetComponent().SizeMode);
    }

    static string GetSizeModeName(SizeMode e)
    {
        switch (e)
        {
            case SizeMode.Fit: return Translator.GetString("Fit");
            case SizeMode.FitBest: return Translator.GetString("Fit Best");
            case SizeMode.Normal: return Translator.GetString("Normal");
            case SizeMode.Stretch: return Translator.GetString("Stretch");
            // Reached only if SizeMode gains a value not named above.
            default: throw new ArgumentOutOfRangeException("e");
        }
    }

    void SetEditorTexts()
    {
        rbnFile.Label = Translator.GetString("File");
        rbnSourceResource.Label = Translator.GetString("Source resource");
        rbnResource.Label = Translator.GetString("Resource");

        btnBrowse.Label = "_Browse";
        lblSizeMode.SetText(Translator.GetString("Size Mode"));
    }

    /// <summary>
    /// Copies the chosen image into the owning form's attachments, keyed by file name without
    /// folder, then selects it.
    /// </summary>
    void AttachFile(string filePath)
    {
        string fileName = Path.GetFileName(filePath);
        // A picture may sit inside a section, so the owning form is found through the section's
        // parent; with no form there is nowhere to store the file.
        var root = GetComponent().TopMost;
        var form = root as Form;
        if (form == null && root is Section)
            form = ((Section)root).ParentForm;
        if (form == null)
            return;

        // if file already exists, ask the user whether to overwrite it
        if (form.Attachments.Any(e => e.Key == fileName)
            && Message.ShowDialog(Translator.GetString("File already exists"), string.Empty, string.Format(Translator.GetString("File '{0}' already exists.\n'Yes' to overwrite\n'No' to save as a new file(suffixed with timestamp)"), fileName), MessageIcon.Question, MessageButtons.YesNo, false) != MessageResponse.Yes)
            return;

        FormAttachment attachment;
        try
        {
            // Decoding happens before the list is touched, so an unreadable image leaves the
            // attachments unchanged.
            attachment = Picture.GetAttachment(filePath, new PixbufBitmap());
        }
        catch (Exception e)
        {
            MessageError.ShowDialog(string.Format(Translator.GetString("Failed to attach file '{0}'.\nPlease make sure that it is a valid bitmap format."), fileName), Warehouse.Data.ErrorSeverity.Error, e, MessageButtons.Ok);
            return;
        }

        // Replaces in place when the name already exists so the list never holds two attachments
        // with the same key.
        int attachmentIndex = form.Attachments.FindIndex(e => e.Key == fileName);
        if (attachmentIndex >= 0)
            form.Attachments[attachmentIndex] = attachment;
        else
            form.Attachments.Add(attachment);

        // Reloaded so the new file name is present in the combo before it is selected.
        LoadFiles();
        cboFile.SetSelection(fileName);
    }

    /// <summary>
    /// The empty key stays first as the "[Clear]" entry; attachments follow sorted by name.
    /// </summary>
    void LoadFiles()
    {
        var items = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(string.Empty, Translator.GetString("[Clear]")) };

        var root = GetComponent().TopMost;
        var form = root as Form;
        if (form == null && root is Section)
            form = ((Section)root).ParentForm;

        if (form != null)
            items.AddRange(form.Attachments.Select(e => new KeyValuePair<string, string>(e.Key, e.Key)).OrderBy(e => e.Key));
        cboFile.Load(items);
        cboFile.SetEllipsize(EllipsizeMode.End);
    }

    void LoadResources()
    {
        var items = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(string.Empty, Translator.GetString("[Clear]")) };
        // Resource keys may be ';'-separated paths; only the last segment is shown, e.g.
        // "a;b;logo" displays as "logo".
        items.AddRange(Picture.ResourceSources
            .Select(e => new KeyValuePair<string, string>(e, e.Split(';').Length > 1 ? e.Split(';').Last() : e))
            .OrderBy(e => e.Value));
        cboResource.Load(items);
        cboResource.SetEllipsize(EllipsizeMode.End);
    }

    void LoadSourceResources()
    {
        List<KeyValuePair<string, string>> sources, columns;
        // Only fields of binary data type are offered; the columns list is not used here.
        BuildFieldOptions(out sources, out columns, FormMemberType.BinaryData);

        cboSourceResource.Load(sources);
        cboSourceResource.SetEllipsize(EllipsizeMode.End);
    }

    #region EventHandlers

    /// <summary>
    /// Clearing the selection only stores the empty value; the other sources are reset only when a
    /// real value is picked.
    /// </summary>
    void cboFile_Changed(object sender, EventArgs e)
    {
        GetComponent().FileName = (string)cboFile.GetSelectedValue();
        if (string.IsNullOrWhiteSpace(GetComponent().FileName))
            return;

        rbnFile.Active = true;
        cboSourceResource.SetSelection(string.Empty);
        cboResource.SetSelection(string.Empty);
    }

    void cboSourceResource_Changed(object sender, EventArgs e)
    {
        GetComponent().SourceResource = (string)cboSourceResource.GetSelectedValue();
        if (string.IsNullOrWhiteSpace(GetComponent().SourceResource))
            return;

        rbnSourceResource.Active = true;
        cboFile.SetSelection(string.Empty);
        cboResource.SetSelection(string.Empty);
    }

    void cboResource_Changed(object sender, EventArgs e)
    {
        GetComponent().Resource = (string)cboResource.GetSelectedValue();
        if (string.IsNullOrWhiteSpace(GetComponent().Resource))
            return;

        rbnResource.Active = true;
        cboFile.SetSelection(string.Empty);
        cboSourceResource.SetSelection(string.Empty);
    }

    void btnBrowse_Clicked(object sender, EventArgs e)
    {
        var filterText = new FileChooserFilter
                             {
                                 Name = Translator.GetString("Bitmaps"),
                                 FileMasks = Warehouse.Presentation.FormHelper.GetAllSupportedPictureExtensions().Select(extension => string.Format("*{0}", extension)).ToArray()
                             };
        string photoPath;
        if (Warehouse.Presentation.PresentationDomain.OSIntegration.ChooseFileForOpen(Translator.GetString("Choose Picture"), string.Empty, out photoPath, filterText))
            AttachFile(photoPath);
    }

    void cboSizeMode_Changed(object sender, EventArgs e)
    {
        GetComponent().SizeMode = (SizeMode)cboSizeMode.GetSelectedValue();
    }

    #endregion
}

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

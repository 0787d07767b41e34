/*
 * Asks the user to confirm restoring a backup file and collects the target database name plus the
 * replace and switch choices, which callers read through the properties after the dialog responds.
 * InitializeForm fills the summary from the backup manifest, proposes a name, connects the name
 * entry, the replace check box and both buttons, and validates once so the first state is right.
 * Validate alone decides whether the name is acceptable: it asks the provider whether the database
 * exists, shows or hides the replace option, lets BackupRestorer reject the restore by throwing,
 * and enables the Restore button only when no error remains.
 */
using System;
using System.IO;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Backup;
using Warehouse.Component;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
    /// <summary>
    /// Dialog that confirms restoring a backup: it shows the backup content, proposes a name
    /// for the restored database and offers to switch to it once it is restored.
    /// </summary>
    public class BackupRestoreConfirm : DialogBase
    {
        #region Widgets

        #pragma warning disable 649
        [Builder.Object] Dialog dlgBackupRestore;
        [Builder.Object] Label lblRestoreSummary;
        [Builder.Object] Label lblRestoreName;
        [Builder.Object] Entry txtRestoreName;
        [Builder.Object] Label lblRestoreNameError;
        [Builder.Object] CheckButton chkRestoreReplace;
        [Builder.Object] CheckButton chkRestoreSwitch;
        [Builder.Object] Label lblRestoreNote;
        [Builder.Object] Button btnRestoreOK;
        [Builder.Object] Button btnRestoreCancel;
        #pragma warning restore 649

        #endregion

        /// <summary>
        /// The backup being restored; its Manifest supplies the summary text, the suggested name
        /// and the restorability check in Validate.
        /// </summary>
        private readonly BackupFileInfo backup;

        #region IDialog Members

        public override Dialog DialogControl { get { return dlgBackupRestore; } }

        #endregion

        #region Properties

        /// <summary>The name the backup will be restored into.</summary>
        public string DatabaseName { get { return txtRestoreName.Text.Trim(); } }

        /// <summary>True when the restored database should become the active database.</summary>
        public bool SwitchToRestored { get { return chkRestoreSwitch.Active; } }

        /// <summary>True when the current database should be replaced by the restored one.</summary>
        public bool Replace { get { return chkRestoreReplace.Visible && chkRestoreReplace.Active; } }

        #endregion

        public BackupRestoreConfirm (BackupFileInfo backup) : base ()
        {
            // Stored before Initialize because InitializeForm reads backup.Manifest.
            this.backup = backup;
            Initialize ();
        }

        protected override void InitializeForm ()
        {
            FormHelper.LoadGlade (this, "Dialogs.BackupManager.ui", "dlgBackupRestore");

            btnRestoreOK.SetChildImage (FormHelper.LoadImage ("Ok.png", 24, 24));
            btnRestoreCancel.SetChildImage (FormHelper.LoadImage ("Cancel.png", 24, 24));

            base.InitializeForm ();

            InitializeFormStrings ();

            BackupManifest manifest = backup.Manifest;

            // File name in bold, then one translated line; both parts are markup-escaped, so a
            // name containing & or < cannot break the label markup.
            lblRestoreSummary.Markup = string.Format ("<b>{0}</b>\n{1}",
                GLib.Markup.EscapeText (Path.GetFileName (backup.Path)),
                GLib.Markup.EscapeText (string.Format (Translator.GetString ("Database \"{0}\" ({1}) of {2}, {3} tables and {4} rows."),
                manifest.Database, manifest.Engine, manifest.CreatedAt.ToString ("g", System.Globalization.CultureInfo.CurrentCulture),
                manifest.Tables.Count, manifest.TotalRows.ToString ("N0", System.Globalization.CultureInfo.CurrentCulture))));

            DataProvider provider = BusinessDomain.DataAccessProvider;

            // Providers that prefer restoring in place get the current database name with replace
            // already checked, so the first Validate shows the replace note instead of the
            // "already exists" error when that database exists.
            if (provider.PrefersRestoreInPlace)
            {
                txtRestoreName.Text = provider.Database;
                chkRestoreReplace.Active = true;
            }
            else
                txtRestoreName.Text = BackupService.SuggestDatabaseName (manifest);

            // Every edit of the name and every toggle of replace re-runs Validate, which keeps the
            // replace box visibility, the message and the Restore button in step with the input.
            txtRestoreName.Changed += (sender, args) => Validate ();
            chkRestoreReplace.Toggled += (sender, args) => Validate ();
            // OK and Enter in the entry both validate again before responding, so a name that
            // became invalid since the last check never closes the dialog with OK.
            btnRestoreOK.Clicked += (sender, args) => { if (Validate ()) dlgBackupRestore.Respond ((ResponseType)ResponseCode_OK); };
            btnRestoreCancel.Clicked += (sender, args) => dlgBackupRestore.Respond ((ResponseType)ResponseCode_Cancel);
            txtRestoreName.Activated += (sender, args) => { if (Validate ()) dlgBackupRestore.Respond ((ResponseType)ResponseCode_OK); };

            // Sets the initial replace box visibility, message and button state for the proposed
            // name.
            Validate ();
        }

        protected override void InitializeFormStrings ()
        {
            dlgBackupRestore.Title = Translator.GetString ("Restore Backup");

            lblRestoreName.SetText (Translator.GetString ("Restore into the new database:"));
            chkRestoreSwitch.Label = Translator.GetString ("Open the restored database when done");
            chkRestoreReplace.Label = Translator.GetString ("Replace the existing database");
            lblRestoreNote.Markup = "<small>" + GLib.Markup.EscapeText (Translator.GetString (
                "Before replacing an existing database a backup of it is saved in the backup folder, so it can always be restored as it was.")) + "</small>";

            btnRestoreOK.SetChildLabelText (Translator.GetString ("Restore"));
            btnRestoreCancel.SetChildLabelText (Translator.GetString ("Cancel"));
        }

        /// <summary>Validates the entered database name and shows a message when it is invalid.</summary>
        private bool Validate ()
        {
            string error = null;
            string note = null;
            string name = DatabaseName;
            DataProvider provider = BusinessDomain.DataAccessProvider;
            bool exists = false;

            try
            {
                // An invalid name skips the existence query, so exists stays false and the replace
                // box is hidden.
                exists = DataProvider.IsValidDatabaseName (name) && provider.CheckDatabaseExists (name);
                chkRestoreReplace.Visible = exists;

                // Reports a backup that cannot go into this name by throwing; the catch turns the
                // exception message into the shown error.
                BackupRestorer.CheckRestorable (provider, backup.Manifest, name, exists);

                // An existing name passes only when replace is checked, and then yields a warning
                // note instead of an error.
                if (exists && chkRestoreReplace.Active)
                    note = string.Format (Translator.GetString (
                        "The database \"{0}\" will be replaced. A backup of it is saved first in the backup folder."), name);
                else if (exists)
                    error = string.Format (Translator.GetString ("A database named \"{0}\" already exists."), name);
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            // Errors are shown in red and notes in orange, and the label is cleared when neither
            // applies.
            if (error != null)
                lblRestoreNameError.Markup = "<span foreground=\"#c0392b\">" + GLib.Markup.EscapeText (error) + "</span>";
            else if (note != null)
                lblRestoreNameError.Markup = "<span foreground=\"#d35400\">" + GLib.Markup.EscapeText (note) + "</span>";
            else
                lblRestoreNameError.Markup = string.Empty;

            // Only errors disable Restore; a replace note still lets the user go on.
            btnRestoreOK.Sensitive = error == null;
            return error == null;
        }
    }
}

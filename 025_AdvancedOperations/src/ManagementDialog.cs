/*
 * Deletes all data up to a chosen date, optionally copying that period into a new database first.
 * InitializeForm loads the layout, sets defaults and wires the toggles that show or hide option
 * panels. btnOK_Clicked checks owner rights, the date and the archive name, then locks the inputs
 * and runs the optional copy through DatabaseCloner and the deletion through PeriodCloser. Their
 * progress callbacks push updates to the bar and label through ComponentHelper.Invoke. A
 * ManualResetEvent shared by btnOK_Clicked and btnCancel_Clicked carries cancellation: while it is
 * non-null, Cancel signals it; otherwise Cancel closes the dialog.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Mono.Addins;
using Glade;
using Gtk;
using Gdk;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using Key = Gdk.Key;

internal sealed class ManagementDialog : DialogBase
{
    [Widget]
    private Dialog dlgDeletePeriod;
    [Widget]
    private Alignment algWarning;
    [Widget]
    private Label lblDate;
    [Widget]
    private Entry txtDate;
    [Widget]
    private Button btnDate;
    [Widget]
    private CheckButton chkCopyTheDeletedPeriod;
    [Widget]
    private Alignment algCopyTheDeletedPeriod;
    [Widget]
    private Label lblCopyDatabaseName;
    [Widget]
    private Entry txtCopyDatabaseName;
    [Widget]
    private CheckButton chkRemoveEditPermissionsToNonOwners;
    [Widget]
    private Alignment algRemoveEditPermissionsToNonOwnersWarning;
    [Widget]
    private CheckButton chkKeepUnpaidDocuments;
    [Widget]
    private Label lblProgressTitle;
    [Widget]
    private ProgressBar pgbDeletion;
    [Widget]
    private Button btnOK;
    [Widget]
    private Button btnCancel;

    #region General Functions

    /// <summary>
    /// Non-null only while a copy or deletion runs, so btnCancel_Clicked uses it to decide between
    /// signalling the running job and closing the dialog.
    /// </summary>
    private ManualResetEvent cancelCurrentOperation = null;

    public ManagementDialog()
    {
        this.Initialize();
    }

    public override string HelpFile { get { return "DeletePeriod.htm"; } }

    public override Dialog DialogControl { get { return this.dlgDeletePeriod; } }

    /// <summary>
    /// Returning false means this dialog's settings are not saved between uses.
    /// </summary>
    protected override bool SaveDialogSettings { get { return false; } }

    protected override void InitializeForm()
    {
        ComponentHelper.LoadLocalGlade(this, AdvancedOperationsAddin.Name, "dlgDeletePeriod");
        // The progress is set through the bar's adjustment, which a bar loaded from a layout has not.
        this.pgbDeletion.Adjustment = new Adjustment(0, 0, 100, 1, 10, 0);

        this.btnOK.SetChildImage(FormHelper.LoadImage("OK"));
        this.btnCancel.SetChildImage(FormHelper.LoadImage("Cancel"));
        this.dlgDeletePeriod.Icon = FormHelper.LoadImage("Remove").Pixbuf;

        this.txtDate.Changed += new EventHandler(this.txtDate_Changed);
        // The Changed handler is attached before this default is set, so setting it also fills the
        // archive database name from the default date's year.
        this.txtDate.Text = BusinessDomain.GetFormattedDate(BusinessDomain.Today.AddYears(-1));

        // Attaches the date-picking behaviour to the entry and its button, tied to the
        // InventoryDate field.
        ChooseFieldHelper.AttachHandlers(this.txtDate, this.btnDate, DataField.InventoryDate, null, null);

        base.InitializeForm();

        InitializeFormStrings();

        this.chkCopyTheDeletedPeriod.Toggled += new EventHandler(this.chkCopyTheDeletedPeriod_Toggled);
        // Called once by hand so the copy panel's visibility matches the check box's initial state
        // before any toggle happens.
        this.chkCopyTheDeletedPeriod_Toggled(null, EventArgs.Empty);

        this.chkRemoveEditPermissionsToNonOwners.Toggled += new EventHandler(this.chkRemoveEditPermissionsToNonOwners_Toggled);
    }

    private void txtDate_Changed(object o, EventArgs e)
    {
        DateTime value = BusinessDomain.GetDateValue(this.txtDate.Text);

        // MinValue is treated as an unreadable date; the archive name then keeps its previous text
        // instead of being rebuilt from a bad value.
        if (value == DateTime.MinValue) return;

        // The suggested archive name is the current database name, an underscore and the
        // four-digit year of the date, so database X with a date in year Y gives "X_Y".
        this.txtCopyDatabaseName.Text = BusinessDomain.DataAccessProvider.Database + "_" + value.ToString("yyyy");
    }

    private void chkCopyTheDeletedPeriod_Toggled(object o, EventArgs e)
    {
        this.algCopyTheDeletedPeriod.Visible = this.chkCopyTheDeletedPeriod.Active;
        // Requesting a tiny size makes GTK shrink the window to its minimum size, so it contracts
        // when the panel is hidden.
        this.dlgDeletePeriod.Resize(10, 10);
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        // The bold warning label is built in code and placed inside the empty algWarning
        // alignment; Show is needed because added children start hidden.
        WrapLabel label = new WrapLabel { Markup = new PangoStyle { Bold = true, Text = Translator.GetString("Irreversible database operations ahead. Before using this feature, please contact support and make sure this database is fully backed up.") } };

        label.Show();
        this.algWarning.Add(label);

        this.btnOK.SetChildLabelText(Translator.GetString("_Delete Period"));
        this.btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
        this.dlgDeletePeriod.Title = Translator.GetString("Delete Period");

        this.lblDate.SetText(Translator.GetString("Date:"));
        this.chkKeepUnpaidDocuments.Label = Translator.GetString("Delete APICs/CPIVs even if they're unpaid");
        this.lblProgressTitle.SetText(string.Empty);

        this.chkCopyTheDeletedPeriod.Label = Translator.GetString("Copy the deleted period into a new database");
        this.lblCopyDatabaseName.SetText(Translator.GetString("Database name:"));

        this.chkRemoveEditPermissionsToNonOwners.Label = Translator.GetString("Remove edit permissions to non-owners");
        // A second label is made the same way for the edit-permissions warning, whose container is
        // shown or hidden by that check box.
        label = new WrapLabel { Markup = new PangoStyle { Color = Colors.Red, Text = Translator.GetString("This will remove edit permissions only in data-entry screens, not in administrative screens such as users, devices, preferences or currencies.") } };

        label.Show();
        this.algRemoveEditPermissionsToNonOwnersWarning.Add(label);
    }

    #endregion
    #region Control Event Handlers

    /// <summary>
    /// Validates in order (owner rights, date, archive name when copying) and stops at the first
    /// failure, focusing the field at fault. It then runs the optional copy and the deletion on
    /// this handler, keeping the UI responsive through the ProcessUIEvents callback.
    /// </summary>
    private void btnOK_Clicked(object o, EventArgs e)
    {
        #region Check For Data Errors

        //validate user permission
        if (!BusinessDomain.LoggedInUser.UserLevel.IsOwner)
        {
            MessageError.ShowDialog(Translator.GetString("Only users with owner privileges are allowed to delete periods."), ErrorSeverity.Warning, null, MessageButtons.OK);
            return;
        }

        //validate date
        DateTime date = BusinessDomain.GetDateValue(this.txtDate.Text);

        if(date == DateTime.MinValue)
        {
            MessageError.ShowDialog(Translator.GetString("Please enter a valid date to proceed."), ErrorSeverity.Error, null, MessageButtons.OK);
            this.txtDate.GrabFocus();
            this.txtDate.SelectRegion(0, this.txtDate.Text.Length);
            return;
        }

        //validate archive database name
        if(this.chkCopyTheDeletedPeriod.Active)
        {
            // The name is trimmed here and again where the copy options are built, so both use the
            // same value.
            string databaseName = this.txtCopyDatabaseName.Text.Trim();

            if(databaseName.Length == 0)
            {
                MessageError.ShowDialog(Translator.GetString("Please enter a valid archive database name."), "CopyDatabaseName", ErrorSeverity.Warning);
                this.txtCopyDatabaseName.GrabFocus();
                return;
            }

            if(!DataProvider.IsValidDatabaseName(databaseName))
            {
                MessageError.ShowDialog(Translator.GetString("The name you entered is not a valid database name."), "CopyDatabaseName", ErrorSeverity.Warning);
                this.txtCopyDatabaseName.GrabFocus();
                return;
            }

            // The copy must go into a new database; an existing name is refused so nothing is
            // copied into it.
            if(BusinessDomain.DataAccessProvider.CheckDatabaseExists(databaseName))
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("A database named '{0}' already exists. Please enter a different name you want to copy the deleted period in."), databaseName), "CopyDatabaseName", ErrorSeverity.Warning);
                this.txtCopyDatabaseName.GrabFocus();
                return;
            }
        }
        #endregion
        #region Delete Now

        try
        {
            // Inputs are locked and OK hidden so settings cannot change mid-run; the finally block
            // below restores them.
            this.txtDate.Sensitive = false;
            this.btnDate.Sensitive = false;
            this.chkKeepUnpaidDocuments.Sensitive = false;
            this.chkCopyTheDeletedPeriod.Sensitive = false;
            this.txtCopyDatabaseName.Sensitive = false;
            this.chkRemoveEditPermissionsToNonOwners.Sensitive = false;

            this.btnOK.Visible = false;
            this.btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
            // A fresh unsignalled event for each run; from here on, Cancel signals it instead of
            // closing the dialog.
            this.cancelCurrentOperation = new ManualResetEvent(false);

            try
            {
                if(this.chkCopyTheDeletedPeriod.Active)
                {
                    BusinessDomain.FeedbackProvider.TrackEvent("ImportExport", "DeletePeriodAndCopy_Perform");
                    ApplicationLogEntry.AddNewWithWorkstation(Translator.GetString("Period deletion with copying it beforehand performed."));

                    SyncOptions options = new SyncOptions();

                    // The copy takes every table up to the chosen date, with the trimmed archive
                    // name passed to SetServerName and the edit-permissions check box state passed
                    // to SetIsIncremental.
                    options.SetSelectedTables(SyncOptions.GetAllTables());
                    options.SetServerName(this.txtCopyDatabaseName.Text.Trim());
                    options.SetToDate(date);
                    options.SetIsIncremental(this.chkRemoveEditPermissionsToNonOwners.Active);

                    DatabaseCloner databaseCloner = new DatabaseCloner(options);

                    this.lblProgressTitle.SetText(Translator.GetString("Exporting data..."));

                    // A false result means the copy did not finish, so the deletion is skipped and
                    // the finally block restores the dialog.
                    if(!databaseCloner.RunCopyInBackground(ReportExportExport_OnPartitionBegin, DataExport_OnEntityExport, ComponentHelper.ProcessUIEvents))
                    {
                        MessageError.ShowDialog(Translator.GetString("Exporting stopped."), ErrorSeverity.Warning, null, MessageButtons.OK);
                        return;
                    }
                    else if(this.cancelCurrentOperation.WaitOne(1)) //operation was cancelled
                    {
                        ApplicationLogEntry.AddNewWithWorkstation(Translator.GetString("Period deletion has been cancelled."));

                        this.pgbDeletion.Adjustment.Value = 100;
                        this.pgbDeletion.Text = Translator.GetString("Cancelled");
                        return;
                    }
                }

                BusinessDomain.FeedbackProvider.TrackEvent("ImportExport", "DeletePeriod_Perform");

                ApplicationLogEntry.AddNewWithWorkstation(string.Format(Translator.GetString("Period deletion has been started up to {0}."), BusinessDomain.GetFormattedDate(date)));

                // The chosen date and the state of the unpaid-documents check box are passed in;
                // the other arguments are fixed.
                PeriodCloser periodCloser = new PeriodCloser(date, true, this.chkKeepUnpaidDocuments.Active, false, false);

                // The same method name serves as two callbacks; overload resolution picks the
                // one-string version or the number-and-message version to match each delegate
                // parameter.
                periodCloser.RunClosing(this.cancelCurrentOperation, DeletePeriod_OnProgressChanged, DeletePeriod_OnProgressChanged, ComponentHelper.ProcessUIEvents, () => { }, () => { });

                // The event's state after RunClosing returns decides whether the log records a
                // cancellation or a success.
                ApplicationLogEntry.AddNewWithWorkstation(this.cancelCurrentOperation.WaitOne(1) ? Translator.GetString("Period deletion has been cancelled.") : Translator.GetString("Period has been deleted successfully."));
            }
            catch(Exception ex)
            {
                MessageError.ShowDialog(Translator.GetString("Period deletion could not be completed."), ErrorSeverity.Warning, ex, MessageButtons.OK);
            }
            finally
            {
                // Clearing the event makes the next Cancel press close the dialog rather than
                // signal a finished job.
                this.cancelCurrentOperation = null;

                this.lblProgressTitle.SetText(string.Empty);
                this.txtDate.Sensitive = true;
                this.btnDate.Sensitive = true;
                this.chkKeepUnpaidDocuments.Sensitive = true;
                this.chkCopyTheDeletedPeriod.Sensitive = true;
                this.txtCopyDatabaseName.Sensitive = true;
                this.chkRemoveEditPermissionsToNonOwners.Sensitive = true;

                this.btnOK.Visible = true;
                this.btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
                this.btnCancel.Sensitive = true;
            }
        }
        catch(Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            MessageError.ShowDialog(Translator.GetString("Period could not be deleted."), ErrorSeverity.Warning, null, MessageButtons.OK);
            this.btnOK.Sensitive = this.btnCancel.Sensitive = true;
        }
        #endregion
    }

    /// <summary>
    /// While a job runs, the button signals cancellation and is disabled with a "Cancelling" label
    /// until the finally block in btnOK_Clicked restores it.
    /// </summary>
    private void btnCancel_Clicked(object o, EventArgs e)
    {
        if(this.cancelCurrentOperation != null)
        {
            this.cancelCurrentOperation.Set();
            this.btnCancel.SetChildLabelText(Translator.GetString("_Cancelling ..."));
            this.btnCancel.Sensitive = false;
        }
        else
        {
            this.dlgDeletePeriod.Respond(ResponseType.Cancel);
        }
    }

    private void chkRemoveEditPermissionsToNonOwners_Toggled(object o, EventArgs e)
    {
        this.algRemoveEditPermissionsToNonOwnersWarning.Visible = this.chkRemoveEditPermissionsToNonOwners.Active;
        this.dlgDeletePeriod.Resize(10, 10);
    }
    #endregion

    /// <summary>
    /// The bar shows the share of tables already finished: table 3 of 10 gives (2 × 100) / 10 = 20,
    /// and the first table gives 0. The cast makes the division floating-point, so 2 of 3 gives
    /// 66.67, not 66.
    /// </summary>
    private void ReportExportExport_OnPartitionBegin(int currentTable, int tableCount)
    {
        ComponentHelper.Invoke(() => this.pgbDeletion.Adjustment.Value = (double)((currentTable - 1) * 100) / tableCount, false, false);
    }

    private void DataExport_OnEntityExport(double progressPercentage, string message)
    {
        // The bar's text shows the copy job's message followed by its formatted percentage.
        ComponentHelper.Invoke(() => this.pgbDeletion.Text = message + " " + Percent.ToString(progressPercentage) + "%", false, false);
    }

    private void DeletePeriod_OnProgressChanged(string tableDescription)
    {
        string txt = tableDescription;
        // The description is copied into a local that the lambda reads when the UI-thread update
        // runs.
        ComponentHelper.Invoke(() => this.lblProgressTitle.SetText(txt), true, true);
    }

    /// <summary>
    /// The deletion job's progress value is written straight into the bar's 0–100 adjustment, and
    /// its message becomes the bar text.
    /// </summary>
    private void DeletePeriod_OnProgressChanged(double processSize, string message)
    {
        double psto = processSize;
        string txt = message;
        ComponentHelper.Invoke(() =>
        {
            this.pgbDeletion.Adjustment.Value = psto;
            this.pgbDeletion.Text = txt;

        }, true, true);
    }
}

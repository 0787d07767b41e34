/*
 * Creates a new local database set up for syncing, filling in the user-interface hooks of the
 * SyncOperationBase sync flow. BeginSync creates the progress dialog that the other hooks use to
 * show messages, progress callbacks and pulses, and ReleaseLock disposes of it. Confirmation,
 * replica choice and error reporting use modal dialogs. The database itself is created in
 * ReportSyncStart, and provisioning goes through the adapter in ConfigureAdapter.
 */
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System;

using Warehouse.Sync.Common;
using ResponseType = Gtk.ResponseType;

[Mono.Addins.Extension("/Warehouse/Business/DatabaseCreator")]
internal sealed class ProgressDatabaseCreator : SyncOperationBase, IDatabaseCreator
{
    /// <summary>
    /// Assigned only in BeginSync; every hook except the two ShowError overloads dereferences it
    /// without a null check, so those hooks need BeginSync to have run first.
    /// </summary>
    private MessageProgress _progressDialog;

    protected override void ReleaseLock()
    {
        _progressDialog.Dispose();
    }

    protected override void PrepareSync()
    {
        _progressDialog.Message = Translator.GetString("Remove old database file...");
    }

    protected override void ReportSyncStart(string dbFile)
    {
        _progressDialog.Message = string.Format(Translator.GetString("Create database {0}..."), dbFile);
        // Builds the database with basic information, feeding its progress into the open dialog.
        BusinessDomain.CreateDatabase(dbFile, CreateDatabaseType.WithBasicInformation, _progressDialog.ProgressCallback);
    }

    /// <summary>
    /// The null-conditional Hide lets errors be shown even if BeginSync never created the dialog.
    /// </summary>
    protected override void ShowError()
    {
        _progressDialog?.Hide();
        MessageError.ShowDialog(Translator.GetString("Fail to connect to server"), ErrorSeverity.Error);
    }

    protected override void ShowError(string message)
    {
        _progressDialog?.Hide();
        MessageError.ShowDialog(message, ErrorSeverity.Error);
    }

    protected override void BeginSync()
    {
        // The dialog has no stop button (last argument false), and its two icons are set on the
        // dialog window.
        _progressDialog = new MessageProgress(StringResources.GetString(-1678076878), Translator.GetString("Configure Local..."), null, false);
        _progressDialog.DialogControl.IconList = new[] { FormHelper.LoadLocalImage("warehouse_sync_48").Pixbuf, FormHelper.LoadLocalImage("warehouse_database_32").Pixbuf };

        _progressDialog.Show();
    }

    protected override void FillRequest(ServiceResponse response)
    {
        response.AddProgressHandler(OnProgress);
    }

    /// <summary>
    /// Success shows an informational message and failure a warning; the usage event is tracked in
    /// both cases.
    /// </summary>
    protected override void OnSyncCompleted(bool success)
    {
        if (success)
        {
            MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678076741)), ErrorSeverity.Information);
        }
        else
        {
            MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678077141)), ErrorSeverity.Warning);
        }

        BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678076878), StringResources.GetString(-1678077329), null);
    }

    /// <summary>
    /// Only an explicit Yes confirms; closing the dialog or answering No returns false. The finally
    /// block disposes of the message on every path.
    /// </summary>
    protected override bool Confirm(string message)
    {
        var response = new Message(StringResources.GetString(-1678076878), null, message, "warehouse_database_32");
        
        try
        {
            response.DialogControl.IconList = new[] { FormHelper.LoadLocalImage("warehouse_sync_48").Pixbuf, FormHelper.LoadLocalImage("warehouse_database_32").Pixbuf };
            response.Buttons = MessageButtons.YesNo;
            if ((ResponseType)response.Run() != ResponseType.Yes) return false;
        }
        finally { ((IDisposable)response).Dispose(); }

        return true;
    }

    protected override void SelectReplica(UserProfileDescription profileScanResult, out GroupDescription replicatingGroup, out ReplicaDescription serviceReplicaDescription)
    {
        using (var dialog = new SyncGroupChooseDialog(profileScanResult))
        {
            // On cancel, both out values are null, which is how the caller learns that no replica
            // was chosen.
            if ((ResponseType)dialog.Run() != ResponseType.Ok)
            {
                replicatingGroup = null;
                serviceReplicaDescription = null;

                return;
            }

            replicatingGroup = dialog.GetSelectedGroup();
            serviceReplicaDescription = dialog.GetReplicaSettings();
        }
    }

    /// <summary>
    /// The cast throws InvalidCastException if the adapter does not also implement
    /// ISyncProvisioner.
    /// </summary>
    protected override void ConfigureAdapter(IClientManagingAdapter adapter, int daysLimit, int clientDbLimitDays, bool allowEditOldRecords, Guid clientReplicaId)
    {
        ((ISyncProvisioner)adapter).Provision(daysLimit, clientDbLimitDays, allowEditOldRecords, _progressDialog.ProgressCallback, clientReplicaId);
    }

    protected override bool ConfirmOptimize()
    {
        return ClientSessionHelper.WaitForCompletion(_progressDialog, false);
    }

    /// <summary>
    /// Each progress event from the service response only pulses the dialog, since it carries no
    /// completion amount.
    /// </summary>
    private void OnProgress(object sender, EventArgs e)
    {
        _progressDialog.PulseCallback();
    }
}

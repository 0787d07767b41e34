/*
 * Dialog that changes which replica manages a location, either for this location only or for every
 * group location sharing its current managing replica. InitializeForm fills the replica combo and,
 * depending on configuration and sync state, locks the scope choice, sets the currentLocation flag
 * and shows warnings. btnOK_Click then does one of two things. When the flag is set, it only
 * writes log entries and cancels. Otherwise it calls the client adapter for each affected
 * location, copies the new replica id onto the in-memory descriptions and answers Ok.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.EventLog;
using Warehouse.Data;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync;
using Warehouse.Sync.Common;

internal sealed class LocationEditDialog : DialogBase {
    private readonly LocationDescription location;
    private readonly GroupDescription group;
    /// <summary>
    /// Set in InitializeForm when the location is managed by a replica other than the one
    /// GetReplicaId2 returns and sync is not running; it makes OK log the change instead of
    /// applying it.
    /// </summary>
    private bool currentLocation;

    [Widget]
    private Dialog dlgLocationEdit;
    [Widget]
    private Button btnOK;
    [Widget]
    private Button btnCancel;
    [Widget]
    private RadioButton rbnLocation;
    [Widget]
    private RadioButton rbnAllLocations;
    [Widget]
    private Entry txtLocation;
    [Widget]
    private Label lblManagingReplica;
    [Widget]
    private ComboBox cboManagingReplica;
    [Widget]
    private Alignment algWarning;

    public LocationEditDialog(LocationDescription location, GroupDescription group) {
        this.location = location;
        this.group = group;
        Initialize();
    }

    public override Dialog DialogControl => dlgLocationEdit;

    protected override bool SaveDialogSettings => false;

    protected override void InitializeForm() {
        ComponentHelper.LoadLocalGlade(this, "LocationEditForm");

        dlgLocationEdit.Icon = FormHelper.LoadImage("editimage.png").Pixbuf;

        btnOK.SetChildImage(FormHelper.LoadImage("okimage.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("cancelimage.png"));

        dlgLocationEdit.Realized += delegate { txtLocation.GrabFocus(); };
        btnOK.Clicked += btnOK_Click;
        btnCancel.Clicked += btnCancel_Click;

        base.InitializeForm();
        InitializeFormStrings();

        // Preselects the location's current managing replica; entries show the replica Name and
        // carry its Id, which btnOK_Click reads back as a Guid.
        cboManagingReplica.Load(group.Replicas, "Name", "Id", location.ManagedByReplicaId);

        txtLocation.Text = location.Name;

        List<string> labelTexts = new List<string>();
        // Without per-location document numbers and with sync stopped, the scope is forced to all
        // locations and the single-location option is disabled.
        if (!BusinessDomain.AppConfiguration.DocumentNumbersPerLocation && !SyncManager.IsRunning()) {
            labelTexts.Add(string.Format(Translator.GetString("{0} cannot be changed in single location mode!"), Translator.GetString("This setting")));
            rbnAllLocations.Active = true;
            rbnLocation.Sensitive = false;
        }
        else
            rbnLocation.Active = true;

        if (location.ManagedByReplicaId != SyncManager.GetReplicaId2() && !SyncManager.IsRunning()) {
            labelTexts.Add(Translator.GetString("If you change the 'managing replica' the location data will be reloaded from the new replica!"));
            currentLocation = true;
        }

        // The warning label is added only when at least one message was collected; when both apply
        // they are joined on separate lines.
        if (labelTexts.Count == 0)
            return;

        var label = new WrapLabel() {Markup = new PangoStyle() {Color = Colors.DarkOrange, Text = string.Join("\n", labelTexts)}};
        label.Show();
        algWarning.Add(label);
    }

    protected override void InitializeFormStrings() {
        base.InitializeFormStrings();

        dlgLocationEdit.Title = Translator.GetString("Edit location");
        rbnLocation.Label = Translator.GetString("This _location only");

        var replica = group.Replicas.FirstOrDefault(d => d.Id == location.ManagedByReplicaId);
        // Falls back to "unknown replica" when the current managing replica id matches none of the
        // group's replicas.
        rbnAllLocations.Label = string.Format(Translator.GetString("All _locations (including {0})"), replica?.Name ?? Translator.GetString("unknown replica"));

        lblManagingReplica.SetText(Translator.GetString("_Managing replica:"));

        btnOK.SetChildLabelText(Translator.GetString("_OK"));
        btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
    }

    private void btnOK_Click(object sender, EventArgs e) {
        var id = (Guid) cboManagingReplica.GetSelectedValue();

        var clientAdapter = ClientSessionHelper.GetClientAdapter(null);
        // Editing is refused when the change set fetched with these arguments holds any entry from
        // a table other than sysSyncConflict.
        if (clientAdapter.GetChangeSet(1, 1000).Any(a => a.Table != "sysSyncConflict")) {
            MessageError.ShowDialog(Translator.GetString("Sync must not have any pending conflicts for location to be edited!"));
            return;
        }

        if (rbnAllLocations.Active) {
            // Nothing is changed here: one log entry is written for each group location sharing
            // the current managing replica, and the dialog answers Cancel.
            if (currentLocation) {
                foreach (var replicaLocation in group.Locations)
                    if (replicaLocation.ManagedByReplicaId == location.ManagedByReplicaId)
                        InternalLogEntry.AddNew(
                            string.Format($"Changed managed replica for location '{replicaLocation.Id.ToString(CultureInfo.InvariantCulture)}' to '{id}'"));
                DialogControl.Respond(ResponseType.Cancel);
                return;
            }

            // Copied before the loop because location may itself be in group.Locations and have
            // its id overwritten, which would change the filter midway.
            var managingReplicaId = location.ManagedByReplicaId;
            using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted)) {
                foreach (var replicaLocation in group.Locations)
                    if (replicaLocation.ManagedByReplicaId == managingReplicaId) {
                        clientAdapter.SetManagingReplicaForLocation(replicaLocation.Id, id);
                        replicaLocation.ManagedByReplicaId = id;
                    }

                // Reached only after every adapter call in the loop returned; all locations
                // sharing the old managing replica are switched inside this one ReadCommitted
                // transaction.
                transaction.Complete();
            }
        }
        else {
            if (currentLocation) {
                InternalLogEntry.AddNew(String.Format($"Changed managed replica for location '{location.Id.ToString(CultureInfo.InvariantCulture)}' to '{id}'"));
                DialogControl.Respond(ResponseType.Cancel);
                return;
            }

            clientAdapter.SetManagingReplicaForLocation(location.Id, id);
            // The in-memory description is updated after the adapter call, so callers see the new
            // id once the dialog answers Ok.
            location.ManagedByReplicaId = id;
        }

        DialogControl.Respond(ResponseType.Ok);
    }

    private void btnCancel_Click(object sender, EventArgs e) => DialogControl.Respond(ResponseType.Cancel);
}

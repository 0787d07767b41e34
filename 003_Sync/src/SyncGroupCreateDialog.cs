/*
 * Collects a database name and a group name and sets up sync for this computer along one of two
 * paths. When combining with "join existing" chosen, btnAdd_Click requires an Owner-level user, a
 * confirmation and a sync login, then creates the database with ProgressDatabaseCreator and
 * records success for IsGroupCreated. Otherwise it asks the service for provisioning headers,
 * provisions the local client adapter with values read from them, marks the replica initialized,
 * starts and pauses sync and asks for a restart. The main dialog is hidden while work runs and
 * shown again after most failures so the user can retry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync;
using Warehouse.Sync.Common;

internal sealed class SyncGroupCreateDialog : DialogBase {
    /// <summary>
    /// When false, the join/create choice is hidden and OK always takes the provisioning path.
    /// </summary>
    private readonly bool combining;

    [Widget]
    private Dialog dlgSyncGroupCreate;
    [Widget]
    private Button btnAdd;
    [Widget]
    private Button btnCancel;
    [Widget]
    private Alignment algJoinCreate;
    [Widget]
    private RadioButton rbnJoinExisting;
    [Widget]
    private RadioButton rbnCreateNew;
    [Widget]
    private Label lblDatabase;
    [Widget]
    private Entry txtDatabase;
    [Widget]
    private Alignment algDatabase;
    [Widget]
    private WrapLabel wlbDatabase;
    [Widget]
    private Label lblGroup;
    [Widget]
    private Entry txtGroup;
    [Widget]
    private Alignment algGroup;
    [Widget]
    private WrapLabel wlbGroup;

    /// <summary>
    /// Set only after ProgressDatabaseCreator succeeds; the provisioning path answers Ok without
    /// setting it, so IsGroupCreated stays false there.
    /// </summary>
    private bool secondaryProvisioned;

    public SyncGroupCreateDialog(bool combining) {
        this.combining = combining;
        Initialize();
    }

    public override Dialog DialogControl => dlgSyncGroupCreate;

    protected override bool SaveDialogSettings => false;

    public bool IsGroupCreated() => secondaryProvisioned;

    protected override void InitializeForm() {
        ComponentHelper.LoadLocalGlade(this, "SyncGroupCreateForm");

        btnAdd.SetChildImage(FormHelper.LoadImage("okimage.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("cancelimage.png"));

        dlgSyncGroupCreate.Realized += (o, a) => txtGroup.GrabFocus();
        btnAdd.Clicked += btnAdd_Click;
        btnCancel.Clicked += btnCancel_Click;

        base.InitializeForm();
        InitializeFormStrings();

        algJoinCreate.Visible = combining;
        rbnJoinExisting.Toggled += radioButtonsToggled;

        // Called once directly so group field visibility matches the initial radio state before
        // any toggle happens.
        radioButtonsToggled(null, null);
    }

    protected override void InitializeFormStrings() {
        base.InitializeFormStrings();

        dlgSyncGroupCreate.Title = Translator.GetString("Create sync group");
        rbnJoinExisting.Label = Translator.GetString("Join an existing sync group");
        rbnCreateNew.Label = Translator.GetString("Create a new sync group");

        var groupTooltip = Translator.GetString("This is the name under which this computer will be represented in the group. Other computers will see this name.");
        lblGroup.SetText(Translator.GetString("_Group:"));
        wlbGroup = new WrapLabel() {Markup = new PangoStyle() {Italic = true, Size = PangoStyle.TextSize.Small, Text = groupTooltip}};

        wlbGroup.Show();
        algGroup.Add(wlbGroup);

        // Defaults the group name to the saved company's name when it is non-blank, otherwise to
        // the logged-in user's company, or empty when that is null.
        var companyInstance = CompanyRecord.Default;
        if (companyInstance.IsSaved && !string.IsNullOrWhiteSpace(companyInstance.Name))
            txtGroup.Text = companyInstance.Name;
        else
            txtGroup.Text = ClientConfiguration.LoggedInUserCompany ?? string.Empty;

        txtGroup.TooltipText = groupTooltip;

        var databaseTooltip = Translator.GetString("This is the database name that will be used for new sync groups. Other computers created new sync groups will see this name.");
        lblDatabase.SetText(Translator.GetString("Database name:"));
        wlbDatabase = new WrapLabel() {Markup = new PangoStyle() {Italic = true, Size = PangoStyle.TextSize.Small, Text = databaseTooltip}};

        wlbDatabase.Show();
        algDatabase.Add(wlbDatabase);

        txtDatabase.Text = BusinessDomain.AppConfiguration.DbDatabase;
        txtDatabase.TooltipText = databaseTooltip;

        btnAdd.SetChildLabelText(Translator.GetString("_OK"));
        btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
    }

    private void radioButtonsToggled(object sender, EventArgs e) {
        // Group fields are shown when not combining or when "create new" is selected, and hidden
        // only when joining an existing group.
        var processExisting = rbnCreateNew.Active || !combining;

        lblGroup.Visible = processExisting;
        txtGroup.Visible = processExisting;
        algGroup.Visible = processExisting;

        // Requesting a tiny size lets GTK shrink the window to fit the smaller set of visible
        // widgets.
        dlgSyncGroupCreate.Resize(10, 10);
    }

    private void btnAdd_Click(object sender, EventArgs e) {
        if (ValidateValues() == false)
            return;
        // Hidden so the message, question and login dialogs that follow stand alone; early returns
        // below show it again or send a response.
        dlgSyncGroupCreate.Hide();

        if (combining && rbnJoinExisting.Active) {
            if (BusinessDomain.LoggedInUser.UserLevel.IsOwner == false) {
                MessageError.ShowDialog(Translator.GetString("Only users with 'Owner' level may create sync groups!"));
                dlgSyncGroupCreate.Show();
                return;
            }

            if (Message.ShowQuestionDialog(Translator.GetString("Are you really sure you want to create sync group?"), Translator.GetString("All sync groups for company Database will be deleted and current sync group will be added to it!"), string.Empty, "customquestion.png") != ResponseType.Yes) {
                dlgSyncGroupCreate.Show();
                return;
            }

            using (var dlg = UserLoginBase.Create(UserLoginBase.LoginAction.Sync)) {
                if (dlg.Run() != ResponseType.Ok) {
                    dlgSyncGroupCreate.Show();
                    return;
                }
            }

            // On success the flag behind IsGroupCreated is set and the dialog answers Ok; on
            // failure the dialog reappears for another try.
            if (new ProgressDatabaseCreator().Create(txtDatabase.Text, true)) {
                secondaryProvisioned = true;
                dlgSyncGroupCreate.Respond(ResponseType.Ok);
            }
            else
                dlgSyncGroupCreate.Show();
            return;
        }

        var progressDialog = new MessageProgress("SeldaNex Sync", Translator.GetString("Syncing..."), "warehouseicon.png", true);
        Dictionary<string, string> values = null;

        try {
            progressDialog.Show();

            var provisionFacade = new ServiceResponse();
            provisionFacade.AddProgressHandler((o, a) => progressDialog.PulseCallback());
            // Sends the database and group names to the service and waits for the provisioning
            // info, pulsing the progress bar while it runs.
            provisionFacade.Execute(provisionFacade.CreateClient().GetProvisionInfo,
                new Dictionary<string, string> {{"databaseName", txtDatabase.Text}, {"newLocationName", txtGroup.Text}},
                true);

            // A null result counts as failure; the headers are read only after this check passes.
            if (provisionFacade.GetResult() == null) {
                progressDialog.Hide();
                MessageError.ShowDialog(Translator.GetString("Could not create sync group."), ErrorSeverity.Error);
                dlgSyncGroupCreate.Show();
                return;
            }

            values = provisionFacade.GetHeaders();

            string result = null;
            // Null headers or the presence of this key both count as failure; with null headers
            // result stays null and the generic error below is shown.
            if (values == null || values.TryGetValue(StringResources.GetString(-1678057495), out result)) {
                progressDialog.Hide();

                // These two results go to IsUserRegistered and the dialog reappears, while the
                // existing-database result cancels the dialog instead.
                if (result == StringResources.GetString(-1678068044) || result == StringResources.GetString(-1678068051)) {
                    ClientSessionHelper.IsUserRegistered(result);
                    dlgSyncGroupCreate.Show();
                    return;
                }

                if (result == StringResources.GetString(-1678058764)) {
                    MessageError.ShowDialog(Translator.GetString("Database with this name already exists!"));
                    dlgSyncGroupCreate.Respond(ResponseType.Cancel);
                    return;
                }

                MessageError.ShowDialog(Translator.GetString("Could not create sync group."), ErrorSeverity.Error);
                dlgSyncGroupCreate.Show();
                return;
            }

            progressDialog.PulseCallback();
            var adapter = ClientSessionHelper.GetClientAdapter(null);

            int transferLimit;
            // This key and the others read with the indexer must be in the headers; an unparsable
            // value falls back to 1 here and to 100 for the package size, e.g. "abc" gives
            // transferLimit 1.
            if (!int.TryParse(values[StringResources.GetString(-1678074255)], out transferLimit))
                transferLimit = 1;

            int packageSize;
            if (!int.TryParse(values[StringResources.GetString(-1678074266)], out packageSize))
                packageSize = 100;

            var delayTrigger = false;
            // delayTrigger stays false unless the key exists and its value parses as true; a
            // failed TryParse also yields false.
            if(values.ContainsKey(StringResources.GetString(-1678057717))) 
                Boolean.TryParse(values[StringResources.GetString(-1678057717)], out delayTrigger);

            Guid guidid;
            Guid.TryParse(values[StringResources.GetString(-1678061497)], out guidid);
            progressDialog.Message = Translator.GetString("Performing initial provisioning...");
            try {
                // Progress reports from the adapter drive the progress bar; the parsed id goes in
                // as the last argument.
                adapter.Provision(transferLimit, packageSize, delayTrigger,
                    progress => progressDialog.ProgressCallback(progress), guidid);
            }
            catch (TriggerCommandDeniedException ex) {
                HandleProvisionException(Translator.GetString("Could not create triggers!"), progressDialog, ex, values);
                return;
            }
            catch (DropCommandDeniedException ex) {
                HandleProvisionException(Translator.GetString("Could not drop triggers!"), progressDialog, ex, values);
                return;
            }
            catch (Exception ex) {
                HandleProvisionException(Translator.GetString("Error creating sync group!"), progressDialog, ex, values);
                return;
            }

            // Runs only after Provision returned without throwing.
            adapter.SetReplicaInitialized(true);
        }
        finally {
            // Disposes the progress dialog on every exit from the try block, including the early
            // returns and the exception handlers.
            progressDialog?.Dispose();
        }

        // Sync is started and immediately paused, then the restart notice is shown before the
        // dialog answers Ok.
        SyncManager.StartSync();
        SyncManager.PauseSync();
        using (var dlg = new MessageError(Translator.GetString("You must close and restart SeldaNex now."), ErrorSeverity.Information, null)) {
            dlg.DialogControl.Icon = FormHelper.LoadLocalImage("warehouseicon.png").Pixbuf;
            dlg.Run();
        }
        dlgSyncGroupCreate.Respond(ResponseType.Ok);
    }

    /// <summary>
    /// Hides the progress window, reports the error and shows the create dialog again, then asks
    /// the service to remove provisioning using one header value from the earlier response.
    /// </summary>
    private void HandleProvisionException(string message, MessageProgress dlg, Exception ex, Dictionary<string, string> values) {
        dlg.Hide();
        MessageError.ShowDialog(message, ErrorSeverity.Error, ex);
        dlgSyncGroupCreate.Show();
        dlg.Message = Translator.GetString("Cleaning sync scope...");
        var facade = new ServiceResponse();
        facade.AddProgressHandler((o, a) => dlg.PulseCallback());
        // values must still hold this key; the call runs through a new ServiceResponse whose
        // progress pulses the hidden progress window.
        facade.Execute(facade.CreateClient().RemoveProvisioning, new Dictionary<string, string> {{StringResources.GetString(-1678077782), values[StringResources.GetString(-1678077782)]}}, true);
    }

    private bool ValidateValues() {
        if (string.IsNullOrWhiteSpace(txtDatabase.Text)) {
            MessageError.ShowDialog(Translator.GetString("Please type in a valid database name to be used for this sync group."));
            txtDatabase.GrabFocus();
            return false;
        }

        // The group name is required only when combining with "create new" selected; outside
        // combining mode a blank group name passes.
        if (string.IsNullOrWhiteSpace(txtGroup.Text) && combining && rbnCreateNew.Active) {
            MessageError.ShowDialog(Translator.GetString("Please supply the location name which will be created in the group!"));
            txtGroup.GrabFocus();
            return false;
        }

        return true;
    }

    private void btnCancel_Click(object sender, EventArgs e) => dlgSyncGroupCreate.Respond(ResponseType.Cancel);
}

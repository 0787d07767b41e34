/*
 * Builds a settings dialog for the access control system from a Glade definition, fills it from
 * AccessControlConfiguration.Addin, and writes the edited values back when OK is pressed.
 * InitializeForm loads the widgets and icons, sets translated strings, loads the stored settings
 * and then wires the events. The enable checkbox decides whether the address and interval fields
 * can be edited, through handleChkEnableToggled. On OK, validation runs first; the configuration
 * is then saved and the access control monitor is started or stopped to match the enable flag
 * before the dialog responds with Ok.
 */
using Glade;
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class AccessControlManagerSetupDialog : DialogBase {
    [Widget]
    private Gtk.Dialog dlgAccessControlManagerSetup;
    [Widget]
    private Gtk.Button btnOK, btnCancel;
    [Widget]
    private Gtk.CheckButton chkEnable;
    [Widget]
    private Gtk.Label lblLogicalAddress, lblScanInterval;
    [Widget]
    private Gtk.Entry txtLogicalAddress;
    [Widget]
    private Gtk.ComboBox cboScanInterval;
    [Widget]
    private Gtk.Alignment algDescription;

    public AccessControlManagerSetupDialog() {
        Initialize();
    }

    public override Gtk.Dialog DialogControl => dlgAccessControlManagerSetup;

    protected override void InitializeForm() {
        // Every widget access below depends on this load having filled the [Widget] fields, so it
        // has to stay first.
        this.LoadLocalGlade("Warehouse.AdvancedOperations", "Warehouse.AdvancedOperations.guih@AdvancedOperations3");
        dlgAccessControlManagerSetup.Icon = FormHelper.LoadImage("Warehouse.16.Extensions.png").Pixbuf;
        btnOK.SetChildImage(FormHelper.LoadImage("Warehouse.24.Ok.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("Warehouse.24.Cancel.png"));
        base.InitializeForm();
        InitializeFormStrings();
        // LoadSettings runs after the strings are set and subscribes Toggled itself, so it should
        // run only once per dialog or the handler is attached twice.
        LoadSettings();
        dlgAccessControlManagerSetup.Shown += handleDlgAccessControlManagerSetupShown;
        btnOK.Clicked += handleBtnOkClicked;
        btnCancel.Clicked += (o, e) => dlgAccessControlManagerSetup.Respond(Gtk.ResponseType.Cancel);
    }

    protected override void InitializeFormStrings() {
        base.InitializeFormStrings();
        dlgAccessControlManagerSetup.Title = Translator.GetString("Access control system");
        chkEnable.Label = Translator.GetString("Enable access control system");
        lblLogicalAddress.SetText(Translator.GetString("Access control system logical address:"));
        lblScanInterval.SetText(Translator.GetString("Active card scan interval:"));
        var lblExample = Translator.GetString("Example");
        // Builds an italic wrapping hint with two examples: 12345 targets all devices with that
        // logical address, and 0 targets all devices in the system.
        var description = new WrapLabel() {
            Markup = new PangoStyle() {
                Italic = true,
                Text = string.Format("{2}\n• {1} 12345 - {0}\n• {1} 0 - {3}",
                    Translator.GetString("all devices within system with 12345 LA."),
                    Translator.GetString("@Sentinel Version"),
                    string.Format(Translator.GetString("{0}:"), lblExample),
                    Translator.GetString("all devices within system (0 could be treated as a wildcard LA)."))
            }
        };
        description.Show();
        algDescription.Add(description);
        btnOK.SetChildLabelText(Translator.GetString("_OK"));
        btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
    }

    protected void LoadSettings() {
        chkEnable.Active = AccessControlConfiguration.Addin.AccessControlManagerEnabled;
        // Subscribing after Active is assigned keeps the stored value from firing the handler; the
        // explicit call at the end of this method applies the initial sensitivity instead.
        chkEnable.Toggled += handleChkEnableToggled;
        txtLogicalAddress.Text = $"{AccessControlConfiguration.Addin.AccessControlManagerLogicalAddress}";
        // Keys are intervals in seconds (600 is shown as 10 min, 43200 as 12 hours); the stored
        // poll interval selects the matching entry.
        cboScanInterval.Load(new Dictionary<int, string> {
            { 600, string.Format(Translator.GetString("{0} min"), 10) },
            { 1800, string.Format(Translator.GetString("{0} min"), 30) },
            { 3600, string.Format(Translator.GetString("{0} hour"), 1) },
            { 10800,string.Format(Translator.GetString("{0} hours"), 3) },
            { 21600,string.Format(Translator.GetString("{0} hours"), 6) },
            { 43200,string.Format(Translator.GetString("{0} hours"), 12) }
        }, "Key", "Value", AccessControlConfiguration.Addin.AccessControlManagerPollInterval);
        handleChkEnableToggled(null, null);
    }

    private void handleChkEnableToggled(object sender, EventArgs e) {
        var isActive = chkEnable.Active;
        lblLogicalAddress.Sensitive = isActive;
        txtLogicalAddress.Sensitive = isActive;
        lblScanInterval.Sensitive = isActive;
        cboScanInterval.Sensitive = isActive;
    }

    /// <summary>
    /// On failure it shows an error, moves focus to the address field and returns false; the
    /// emptiness check applies only while the system is enabled, but the numeric check runs
    /// whatever the checkbox state.
    /// </summary>
    private bool validateForm() {
        if (chkEnable.Active && string.IsNullOrWhiteSpace(txtLogicalAddress.Text)) {
            MessageError.ShowDialog(Translator.GetString("Logical address field is empty!"), ErrorSeverity.Error, null, MessageButtons.Ok);
            txtLogicalAddress.GrabFocus();
            return false;
        }
        double logicalAddress = 0;
        // Only success matters here; the parsed value is thrown away and the text is parsed again
        // when saving.
        if (!Number.TryParseExpression(txtLogicalAddress.Text, out logicalAddress)) {
            MessageError.ShowDialog(Translator.GetString("Logical address must be a number!"), ErrorSeverity.Error, null, MessageButtons.Ok);
            txtLogicalAddress.GrabFocus();
            return false;
        }
        return true;
    }

    private void handleBtnOkClicked(object sender, EventArgs e) {
        if (!validateForm()) {
            return;
        }
        AccessControlConfiguration.Addin.AccessControlManagerEnabled = chkEnable.Active;
        // The cast truncates the expression result toward zero, so an entry of 12.7 is stored as
        // 12.
        AccessControlConfiguration.Addin.AccessControlManagerLogicalAddress = (long)Number.ParseExpression(txtLogicalAddress.Text);
        // The selected combo key, in seconds, becomes the poll interval.
        AccessControlConfiguration.Addin.AccessControlManagerPollInterval = (int)cboScanInterval.GetSelectedValue();
        // The monitor follows the saved flag at once, so the change takes effect without
        // restarting.
        if (AccessControlConfiguration.Addin.AccessControlManagerEnabled) {
            AccessControlMonitor.Start(false);
        } else {
            AccessControlMonitor.Stop();
        }
        dlgAccessControlManagerSetup.Respond(Gtk.ResponseType.Ok);
    }

    private void handleDlgAccessControlManagerSetupShown(object sender, EventArgs e) => chkEnable.GrabFocus();
}

/*
 * Dialog for adding a user to a sync group, or for changing an existing member's access level. A
 * null initial user means adding. That choice drives the title, the preselected level, whether the
 * name can be edited, which widget gets focus and which service call OK makes. OK validates the
 * name, sends the request and maps known error codes to messages. It closes with Ok only when the
 * call succeeds. GetAccessDescription rebuilds the chosen user and level from the widgets.
 */
using Gtk;
using Glade;
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Resources;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;

internal sealed class SyncUserEditDialog : DialogBase
{
    /// <summary>
    /// A null value means the dialog adds a new user, and a non-null value means it edits this
    /// user.
    /// </summary>
    private readonly AccessDescription? _initialUser;

    private readonly Guid _groupId;

    /// <summary>
    /// The Widget fields are bound by name from the Glade layout loaded in InitializeForm, so they
    /// are null before that.
    /// </summary>
    [Widget]
    private Gtk.Dialog dlgSyncUserEditAdd;
    [Widget]
    private Gtk.Button btnOK;
    [Widget]
    private Gtk.Button btnCancel;
    [Widget]
    private Gtk.Label lblUser;
    [Widget]
    private Gtk.Entry txtUser;
    [Widget]
    private Gtk.Label lblAccess;
    [Widget]
    private Gtk.ComboBox cboAccess;

    public SyncUserEditDialog(AccessDescription? initialUser, Guid groupId)
    {
        _initialUser = initialUser;
        _groupId = groupId;
        // Both fields are assigned before Initialize(), because the form setup reads _initialUser.
        Initialize();
    }

    public override Gtk.Dialog DialogControl
    {
        get { return this.dlgSyncUserEditAdd; }
    }

    protected override void InitializeForm()
    {
        // The layout must load first, since every following line uses its widgets.
        ComponentHelper.LoadLocalGlade(this, GladeNames.SyncUserEditAddDialog);

        this.dlgSyncUserEditAdd.Icon = FormHelper.LoadImage(ImageResourceNames.DocumentManufacture).Pixbuf;

        this.btnOK.SetChildImage(FormHelper.LoadImage(ImageResourceNames.ButtonOK));
        this.btnCancel.SetChildImage(FormHelper.LoadImage(ImageResourceNames.ButtonCancel));

        this.dlgSyncUserEditAdd.Realized += this.dlgSyncUserEditAdd_Realized;
        this.dlgSyncUserEditAdd.Mapped += dlgSyncUserEditAdd_Mapped;
        this.btnOK.Clicked += this.btnOK_Clicked;
        this.btnCancel.Clicked += this.btnCancel_Clicked;

        base.InitializeForm();
        this.InitializeFormStrings();

        // When editing, the name is locked because the request identifies the user by it. A new
        // user defaults to ReadWrite.
        if (_initialUser != null)
        {
            this.cboAccess.Load(AccessDescription.GetAllAccessLevels(), "Description", "Level", _initialUser.Level);
            this.txtUser.Text = _initialUser.UserName;
            this.txtUser.Sensitive = false;
        }
        else
        {
            this.cboAccess.Load(AccessDescription.GetAllAccessLevels(), "Description", "Level", GroupAccessLevel.ReadWrite);
        }
    }

    private void dlgSyncUserEditAdd_Mapped(object? sender, EventArgs e)
    {
    }

    private void dlgSyncUserEditAdd_Realized(object? sender, EventArgs e)
    {
        // Focus goes to the first control the user can change: the level when editing, the name
        // when adding.
        if (_initialUser != null) this.cboAccess.GrabFocus();
        else this.txtUser.GrabFocus();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        this.dlgSyncUserEditAdd.Title = _initialUser != null ? Translator.GetString("Edit user") : Translator.GetString("Add user");

        this.lblUser.SetText(Translator.GetString("User"));
        this.lblAccess.SetText(Translator.GetString("Access"));

        this.btnOK.SetChildLabelText(Translator.GetString("OK"));
        this.btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
    }

    private void btnOK_Clicked(object? sender, EventArgs e)
    {
        string? result;
        string userName = this.txtUser.Text;
        // The selected level is read before validation, so an empty name is rejected only after
        // this cast.
        var level = (GroupAccessLevel)this.cboAccess.GetSelectedValue();

        if (string.IsNullOrWhiteSpace(userName))
        {
            MessageError.ShowDialog(Translator.GetString("Empty user selected."));

            return;
        }

        // The level is sent as the enum member's name, and the group id in Guid's default string
        // format.
        Dictionary<string, string> request = new Dictionary<string, string>()
        {
            { "userName", userName },
            { "level", level.ToString() },
            { "groupId", _groupId.ToString() },
        };

        bool failed;
        // Both branches send the same request; only the service method differs.
        if (_initialUser != null)
        {
            var response = new ServiceResponse();
            response.Execute(response.CreateClient().EditGroupUser, request, true);
            failed = response.HasFailed();
            result = response.ExtractErrorMessage();
        }
        else
        {
            var response = new ServiceResponse();
            response.Execute(response.CreateClient().AddGroupUser, request, true);
            failed = response.HasFailed();
            result = response.ExtractErrorMessage();
        }

        // Each known code shows its own message and returns. "$ErrorMessage$" is passed to
        // ClientSessionHelper.IsUserRegistered instead. On every error path the dialog stays open,
        // so the user can retry.
        if (result != null)
        {
            switch (result)
            {
                case "InvalidDataException":
                    MessageError.ShowDialog(Translator.GetString("Failed to modify user. Please try again later."));
                    return;
                case "UserNotFound":
                    MessageError.ShowDialog(Translator.GetString("User with specified email address not found. Please make sure the email address is correct and that user has been registered using this email."));
                    return;
                case "$ErrorMessage$":
                    ClientSessionHelper.IsUserRegistered(result);
                    return;
            }
        }

        // Any other error text, or a failure with no text, falls back to the generic message.
        if (result != null || failed)
        {
            MessageError.ShowDialog(Translator.GetString("Failed to modify user. Please try again later."));
            return;
        }

        this.dlgSyncUserEditAdd.Respond(ResponseType.Ok);
    }

    private void btnCancel_Clicked(object? sender, EventArgs e)
    {
        this.dlgSyncUserEditAdd.Respond(ResponseType.Cancel);
    }

    public AccessDescription GetAccessDescription()
    {
        // The user and level come from the widgets' current state, not from the request that was
        // sent.
        GroupAccessLevel level = (GroupAccessLevel)(this.cboAccess.GetSelectedValue()!);

        return new AccessDescription { Level = level, UserName = this.txtUser.Text };
    }
}

/*
 * Modal dialog that asks for a name, loaded from the dialogs.glade file. The combo entry is filled
 * with the existing names and starts with the initial name. OK is refused while the trimmed text
 * is empty. A caller reads the result through GetEnteredName after an Ok response.
 */
using System;
using System.Collections.Generic;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class EnterNameDialog : Warehouse.Presentation.Dialogs.DialogBase
{

    private readonly string initialName;

    private readonly IEnumerable<string> existingNames;

	[Widget]
	private Dialog dlgEnterName;

	[Widget]
	private Label lblName;

	[Widget]
	private ComboBoxEntry cbeName;

	[Widget]
	private Button btnOK;

	[Widget]
	private Button btnCancel;

	public EnterNameDialog(string entityName, IEnumerable<string> entities)
	{
        initialName = entityName;
        existingNames = entities;

		Initialize();
	}
    public override Dialog DialogControl
    {
        get
        {
            return dlgEnterName;
        }
    }
    public string GetEnteredName()
    {
        // Leading and trailing spaces are removed, matching the check in btnOK_Clicked.
        return cbeName.Entry.Text.Trim();
    }
    protected override void InitializeForm()
    {
        // The Glade file must be loaded before base initialization and before any widget field
        // below is used.
        ComponentHelper.LoadLocalGlade(this, "dialogs.glade", "dlgEnterName");
        base.InitializeForm();
        GtkExtensions.SetChildImage(btnOK, FormHelper.LoadImage("dialog-apply"), null);
        GtkExtensions.SetChildImage(btnCancel, FormHelper.LoadImage("dialog-close"), null);

        this.InitializeFormStrings();

        // The existing names go into the drop-down list, and the entry then starts with the
        // initial name, which may be null or empty.
        cbeName.Load(existingNames, string.Empty, string.Empty, false);
        cbeName.Entry.Text = initialName;
    }
    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgEnterName.Title = Translator.GetString("Enter name");
        lblName.SetText(Translator.GetString("Name"));
        btnOK.SetChildLabelText(Translator.GetString("_OK"), false);
        btnCancel.SetChildLabelText(Translator.GetString("gtk-cancel"), false);
    }
    private void btnOK_Clicked(object sender, EventArgs e)
    {
        // Text made only of spaces counts as empty. Focus returns to the combo and the dialog
        // stays open.
        if (string.IsNullOrEmpty(cbeName.Entry.Text.Trim()))
        {
            MessageError.ShowDialog(Translator.GetString("No name was given. Please enter name."), ErrorSeverity.Error, null, MessageButtons.OK);
            cbeName.GrabFocus();
            return;
        }
        dlgEnterName.Respond(ResponseType.Ok);
    }
    private void btnCancel_Clicked(object sender, EventArgs e)
    {
        dlgEnterName.Respond(ResponseType.Cancel);
    }
}

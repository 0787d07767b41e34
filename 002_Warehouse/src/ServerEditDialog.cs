/*
 * Wraps ServerSettingsPanel in an add/edit dialog for one server, where a null entity means a new
 * server and sets the title. OK closes the dialog only when the panel's Validate2 passes.
 * CommitEntity then builds the entity from the panel, saves it and returns the saved result.
 */
using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Server;

internal sealed class ServerEditDialog : EditNew
{
    private readonly ServerSettingsPanel editControl;

    public ServerEditDialog(ServerEntity entity)
    {
        var editControl = new ServerSettingsPanel(entity);
        // The name row is shown, so the name can be edited here.
        editControl.SetNameRowVisible(true);

        this.editControl = editControl;
        editControl.Show();

        algContents.Add(editControl);

        dlgEditNew.WidthRequest = 450;
        dlgEditNew.Title = entity != null
                               ? Translator.GetString(StringResolver.Lookup(-1335699891))
                               : Translator.GetString(StringResolver.Lookup(-1335699876));
    }

    protected override void InitializeForm()
    {
        base.InitializeForm();
        dlgEditNew.Icon = FormHelper.LoadLocalImage(StringResolver.Lookup(-1335700484)).Pixbuf;
    }

    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        if(!editControl.Validate2())
        {
            return;
        }

        base.btnOK_Clicked(sender, e);
    }

    /// <summary>
    /// ServerChooseDialog calls this after OK and uses the returned Id as the new selection.
    /// </summary>
    public ServerEntity CommitEntity() => editControl.CollectEntity().CommitChanges();
}

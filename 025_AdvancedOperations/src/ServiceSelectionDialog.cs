/*
 * Dialog that lets the user choose a service id from a supplied map. The current configured
 * ServiceId is preselected, and the chosen value is stored back in the configuration when OK is
 * pressed.
 */
using Gtk;
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using System.Collections.Generic;
using System.Linq;

internal sealed class ServiceSelectionDialog : EditNew
{
    private readonly ComboBox cmb_sIds;

    public ServiceSelectionDialog(
        Dictionary<string, string> dicSIds
        )
    {
        dlgEditNew.Title = Translator.GetString("Preferences");

        var label = new Label(Translator.GetString("ServiceId", "Service Id:"))
        {

        };
        cmb_sIds = new ComboBox
        {

        };

        // Entries are listed in key order.
        cmb_sIds.Load(dicSIds.OrderBy(x => x.Key).ToList(), "Key", "Value", HotelLinkConfiguration.Addin.ServiceId);

        var hbox = new HBox()
        {
            Spacing = 4
        };

        hbox.PackStart(label, false, true, 0);
        hbox.PackStart(cmb_sIds, true, true, 0);

        var box = new VBox();
        box.PackStart(hbox, false, true, 20);

        // A 400-pixel-wide, 1-pixel-high label sets the dialog's minimum width.
        box.PackStart(new Label
        {
            WidthRequest = 400,
            HeightRequest = 1
        }, false, false, 0);

        box.ShowAll();
        algContents.Add(box);
    }

    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        // The selection is stored before the base OK handling runs.
        HotelLinkConfiguration.Addin.ServiceId = cmb_sIds.GetSelectedValue<string>();

        base.btnOK_Clicked(sender, e);
    }
}

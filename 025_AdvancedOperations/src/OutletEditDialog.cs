/*
 * Asks the user to pick an outlet from a combo box sorted by key, with the configured outlet
 * preselected. On OK the selection is saved to the configuration before the base OK handling runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

internal sealed class OutletEditDialog : EditNew
{
	private readonly ComboBox cboOutlet;

	public OutletEditDialog(Dictionary<string, string> outlets)
	{
		dlgEditNew.Title = "Set outlet";

		var lblOutlet = new Label("_Outlet:");
		cboOutlet = new ComboBox();
		cboOutlet.Load(outlets.OrderBy(x => x.Key).ToList(), "", null, HotelLinkConfiguration.Addin.OutletId);

		HBox hboxContent = new HBox() { Spacing = 4 };
		hboxContent.PackStart(lblOutlet, false, true, 0);
		hboxContent.PackStart(cboOutlet, true, true, 0);

		VBox content = new VBox();
		content.PackStart(hboxContent, false, true, 20);
		// This invisible label, 400 wide and 1 high, sets the minimum width of the dialog.
		content.PackStart(new Label { WidthRequest = 400, HeightRequest = 1 }, false, false, 0);
		content.ShowAll();
		((Container)algContents).Add(content);
	}

	protected override void btnOK_Clicked(object o, EventArgs a)
	{
		// The outlet is stored before the base handler runs, so the configuration is already
		// updated when the dialog closes.
		HotelLinkConfiguration.Addin.OutletId = cboOutlet.GetSelectedValue<string>();

		base.btnOK_Clicked(o, a);
	}
}

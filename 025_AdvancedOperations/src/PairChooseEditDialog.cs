/*
 * Opens the item chooser titled for booking extras, with new, import and export hidden. It accepts
 * only when exactly two items are selected.
 */
using System;
using System.Text;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class PairChooseEditDialog : ChooseEditItem
{
	public PairChooseEditDialog()
		: base(true) 
	{
		dlgChooseEdit.Title = Translator.GetString("Choose Booking Extra");

		btnNew.Visible = false;
		btnImport.Visible = false;
		btnExport.Visible = false;
	}

	protected override void btnOK_Clicked(object sender, EventArgs e)
	{
		// Fewer or more than two selections show an error and keep the dialog open. The base OK
		// handling runs only for a pair.
		if (SelectedItems.Length != 2)
		{
			MessageError.ShowDialog(Translator.GetString("You must select Booking Extra Number and Value"), "1.8.26", ErrorSeverity.Error, null);
			return;
		}

		base.btnOK_Clicked(sender, e);
	}
}

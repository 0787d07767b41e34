using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Picks the kinds of operations the last-operations tabs list: one check box a kind of
/// operation made with a partner, the given ones checked. OK answers with at least one.
/// </summary>
sealed class ChooseOperationTypes : DialogBase
{
	static readonly OperationType [] partnerOperations = {
		OperationType.Purchase, OperationType.Sale, OperationType.Invoice, OperationType.Return, OperationType.PurchaseReturn,
		OperationType.CreditNote, OperationType.DebitNote, OperationType.SalesOrder, OperationType.PurchaseOrder, OperationType.Offer,
		OperationType.ProformaInvoice, OperationType.Consignment, OperationType.ConsignmentSale, OperationType.ConsignmentReturn,
		OperationType.WarrantyCard, OperationType.Booking
	};

	readonly Dialog dlgChooseOperationTypes;
	readonly Dictionary<OperationType, CheckButton> checks = new Dictionary<OperationType, CheckButton> ();

	public override Dialog DialogControl
	{
		get { return dlgChooseOperationTypes; }
	}

	/// <summary>The kinds checked.</summary>
	public OperationType [] Selected
	{
		get { return checks.Where (check => check.Value.Active).Select (check => check.Key).ToArray (); }
	}

	public ChooseOperationTypes (OperationType [] selected)
	{
		dlgChooseOperationTypes = new Dialog { Name = "dlgChooseOperationTypes", Title = Translator.GetString ("Operation types"), BorderWidth = 6 };
		foreach (OperationType type in partnerOperations.Union (selected)) {
			var check = new CheckButton (Translator.GetOperationTypeGlobalName (type)) { Name = "chk" + type, Active = selected.Contains (type) };
			checks [type] = check;
			dlgChooseOperationTypes.VBox.PackStart (check, false, false, 0);
		}
		dlgChooseOperationTypes.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel).Name = "btnCancel";
		var btnOK = new Button (Translator.GetString ("OK")) { Name = "btnOK" };
		btnOK.Clicked += (sender, e) => {
			if (Selected.Length > 0)
				dlgChooseOperationTypes.Respond (ResponseType.Ok);
		};
		dlgChooseOperationTypes.ActionArea.PackStart (btnOK);
		dlgChooseOperationTypes.VBox.ShowAll ();
		dlgChooseOperationTypes.ActionArea.ShowAll ();
		Initialize ();
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// The dialog a document (invoice, debit or credit note) is issued or reprinted in: its number,
/// date and recipient, its lines and the print options. Confirming saves a new document (with
/// an operation handed in unsaved) and prints it as the options say; a document already saved
/// is only printed again.
/// </summary>
internal abstract class InvoiceDialogBase : DialogBase
{
	protected readonly InvoiceBase document;
	protected readonly InvoiceBase detailsDocument;
	protected readonly List<Operation> operations;
	protected readonly bool previewOnly;
	/// <summary>The operation the cash receipt and the printed form are made from; the document's own when none is set.</summary>
	protected Operation docxOperation;
	/// <summary>The lines of a document that is already saved, shown for it to be printed again; null for a new one.</summary>
	protected Widget InvoicePreviewDialog;

	protected Dialog dlgInvoice;
	protected Entry txtNumber;
	protected Entry txtDate;
	protected Label lblRecipient;
	protected Label lblTotal;
	protected ListView grid;
	protected Button btnOK;
	protected Button btnCancel;
	protected InvoicePrintOptions printOptions;

	public override Dialog DialogControl => dlgInvoice;

	/// <summary>The document in the dialog (its number and date as the user left them).</summary>
	public InvoiceBase Document => document;

	protected InvoiceDialogBase (InvoiceBase document, IEnumerable<Operation> operations, bool previewOnly)
	{
		this.document = detailsDocument = document;
		this.operations = (operations ?? document.GetAllOperations ()).ToList ();
		this.previewOnly = previewOnly;
		Initialize ();
	}

	/// <summary>Whether the confirm button prints the saved document again instead of issuing a new one.</summary>
	protected virtual bool MainStartImpl => InvoicePreviewDialog != null;

	protected virtual bool HasOperations => operations.Count > 0;

	/// <summary>Whether the document is on the sales side, where a cash receipt may be printed with it.</summary>
	protected virtual bool CanAddSales => true;

	/// <summary>Whether the operations hold one a cash receipt can be printed for.</summary>
	protected virtual bool HasSales => false;

	protected virtual Image LoadTitleImage ()
	{
		return null;
	}

	protected virtual string GetDialogName ()
	{
		return Translator.GetString ("Print");
	}

	protected abstract void UpdateTitle ();

	/// <summary>Asked before the document is saved and printed; false keeps the dialog open.</summary>
	protected virtual bool ConfirmFinalize (FinalizeAction action)
	{
		return true;
	}

	protected override void InitializeForm ()
	{
		dlgInvoice = new Dialog { Name = "dlgInvoice", BorderWidth = 6 };
		var hboTop = new HBox (false, 6);
		Image icon = LoadTitleImage ();
		if (icon != null)
			hboTop.PackStart (icon, false, false, 0);
		var tblHeader = new Table (3, 2, false) { ColumnSpacing = 6, RowSpacing = 4 };
		txtNumber = new Entry { Name = "txtNumber", Text = document.Number > 0 ? document.Number.ToString () : string.Empty };
		txtDate = new Entry { Name = "txtDate", Text = BusinessDomain.GetFormattedDate (document.Date == DateTime.MinValue ? BusinessDomain.Today : document.Date) };
		lblRecipient = new Label { Xalign = 0, Text = document.RecipientName ?? document.Recipient };
		AttachRow (tblHeader, 0, Translator.GetString ("Number"), txtNumber);
		AttachRow (tblHeader, 1, Translator.GetString ("Date"), txtDate);
		AttachRow (tblHeader, 2, Translator.GetString ("Recipient"), lblRecipient);
		hboTop.PackStart (tblHeader, true, true, 0);

		var columns = new ColumnController ();
		columns.Add (new Column (Translator.GetString ("Item"), "ItemName", 0.4, "ItemName"));
		columns.Add (new Column (Translator.GetString ("Qtty"), new CellTextQuantity ("Quantity"), 0.1, "Quantity"));
		columns.Add (new Column (Translator.GetString ("Price"), new CellTextCurrency ("Price"), 0.1, "Price"));
		columns.Add (new Column (Translator.GetString ("Amount"), new CellTextCurrency ("Total"), 0.1, "Total"));
		grid = new ListView { Name = "grid", ColumnController = columns, Model = new Warehouse.Data.Model.BindingListModel<InvoiceDetail> (document.Details) };
		var scroll = new ScrolledWindow { grid };
		scroll.HeightRequest = 200;
		lblTotal = new Label { Xalign = 1, Text = Currency.ToString (document.TotalPlusVat, document.TotalsPriceType) };
		if (document.Id >= 0)
			InvoicePreviewDialog = scroll;

		printOptions = new InvoicePrintOptions (document.GetType ());
		if (!HasSales)
			printOptions.SetCashReceiptVisible (false);
		Partner partner = document.PartnerId.HasValue ? Partner.GetById (document.PartnerId.Value) : null;
		printOptions.ApplyPartnerDefaults (partner);

		dlgInvoice.VBox.Spacing = 6;
		dlgInvoice.VBox.PackStart (hboTop, false, true, 0);
		dlgInvoice.VBox.PackStart (scroll, true, true, 0);
		dlgInvoice.VBox.PackStart (lblTotal, false, true, 0);
		dlgInvoice.VBox.PackStart (printOptions, false, true, 0);
		dlgInvoice.VBox.ShowAll ();
		txtNumber.Sensitive = txtDate.Sensitive = !MainStartImpl && !previewOnly;

		btnCancel = (Button) dlgInvoice.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel);
		btnOK = new Button (string.Empty) { Name = "btnOK" };
		btnOK.Clicked += btnOK_Clicked;
		dlgInvoice.ActionArea.PackStart (btnOK, false, false, 0);
		dlgInvoice.ActionArea.ShowAll ();
		base.InitializeForm ();
		InitializeFormStrings ();
	}

	static void AttachRow (Table table, uint row, string label, Widget value)
	{
		table.Attach (new Label (label) { Xalign = 0 }, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
		table.Attach (value, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
	}

	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		InitializeDialog ();
	}

	/// <summary>Names the dialog and its confirm button after what it holds; the button waits for an operation to be issued for.</summary>
	protected void InitializeDialog ()
	{
		UpdateTitle ();
		btnOK.Label = GetDialogName ();
		btnOK.Sensitive = HasOperations || MainStartImpl;
	}

	void btnOK_Clicked (object sender, EventArgs e)
	{
		if (Finalize ())
			dlgInvoice.Respond (ResponseType.Ok);
	}

	/// <summary>
	/// Saves a new document under the number and date typed (its unsaved operation with it) and
	/// prints and exports it as the options say; a saved one is only printed and exported again.
	/// False when the number or date is not valid, the subclass declines or the saving failed.
	/// </summary>
	public bool Finalize ()
	{
		FinalizeAction action = MainStartImpl || previewOnly ? FinalizeAction.None : FinalizeAction.SaveInvoice;
		if (action == FinalizeAction.SaveInvoice) {
			if (!long.TryParse (txtNumber.Text, out long number) || number <= 0) {
				MessageError.ShowDialog (Translator.GetString ("Invalid invoice number!"));
				return false;
			}
			DateTime date = BusinessDomain.GetDateValue (txtDate.Text);
			if (date == DateTime.MinValue) {
				MessageError.ShowDialog (Translator.GetString ("The selected invoice date is not valid!"));
				return false;
			}
			document.Number = number;
			document.Date = date;
		}
		if (!ConfirmFinalize (action))
			return false;

		if (!printOptions.FinalizeInvoice (document, action, CanAddSales, docxOperation ?? document.GetOperation ()))
			return false;

		printOptions.PrintInvoice (document, () => { }, null, null);
		printOptions.ExportInvoice (document, () => { });
		return true;
	}
}

/*
 * Shows received debit notes in a chooser dialog built on the shared operation chooser, which
 * supplies its own icons, help page, titles, columns, preview and annul prompts. GetEntities loads
 * the list from the current filter, sorts it and stores that filter under queryStateKey. The
 * focused grid row is mapped back to a document id, and totals for a selection are recomputed in
 * the chosen currency.
 */
using System;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Forms;
using System.Linq;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Reporting;
using Warehouse.AdvancedOperations.Business.Documents;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Data.Model;
using Warehouse.Presentation.Preview;


sealed class DebitNoteChoiceDialog : ChooseOperationBase<DebitNoteDocument> {

	public DebitNoteChoiceDialog (DocumentChoiceType choiceType) : base (choiceType, OperationType.DebitNote) { }

	public override long? SelectedItemId
            {
                get
                {
                    // A negative or out-of-range focus, such as -1 when nothing is focused or the
                    // list is empty, gives null. Otherwise the focused row's COL_DOC_NUMBER value
                    // is returned as the id.
                    return grid.FocusedRow >= 0 && grid.FocusedRow < entities.Count ?
                        (long) entities[grid.FocusedRow, COL_DOC_NUMBER] : (long?) null;
                }
            }


	#region ChooseDocumentBase

	#region Form Initialization

	protected override Gtk.Image GetSmallIcon () {
		return FormHelper.LoadLocalImage ("Warehouse.AdvancedOperations.DebitNote.png");
	}

	protected override Gtk.Image GetIcon () {
		return FormHelper.LoadLocalImage ("Warehouse.AdvancedOperations.DebitNotes.png");
	}

	public override string HelpFile {
		get { return "Warehouse.AdvancedOperations.DebitNotes.htm"; }
	}

	public override string EditPermissionKey
	{
		// The key is the DebitNote resource string with ".Edit" appended, so it changes whenever
		// that resource changes.
		get { return Warehouse.AdvancedOperations.Resources.Strings.DebitNote + ".Edit"; }
	}

	protected override void InitializeFormStrings () {
		base.InitializeFormStrings();
		// Management mode gets the management title, and every other choice type gets the accept
		// title.
		dlgChoose.Title = choiceType == DocumentChoiceType.Management ?
			Translator.GetString ("DIALOG_TITLE_DEBITNOTES_MANAGEMENT") :
			Translator.GetString ("DIALOG_TITLE_DEBITNOTES_ACCEPT");
	}

	protected override ReportFilterDateRange GetDateRangeFilter () {
		return new ReportFilterDateRange (true, true, DataFilterLabel.IssueDate, DataField.DocumentDate);
	}

	#endregion

	#region Preview

	protected override bool GetPreviewVisible ()
	{
		// The getter and setter read and write the same Addin flag, so both share one setting.
		return Addin.ShowDebitNotesPreview;
	}

	protected override void SetPreviewVisible (bool value)
	{
		Addin.ShowDebitNotesPreview = value;
	}

	protected override PreviewOperation GetPreviewWidget ()
	{
		return new DebitNotePreview ();
	}

	#endregion

	#region Values

	protected override void AddNumberColumn (ColumnController columns) {
		// The cell shows the COL_DOC_NUMBER value, while the column is tied to COL_NUMBER, which
		// is the key GetEntities filters and sorts on.
		columns.Add(new Column (Translator.GetString ("COLUMN_TITLE_NUMBER"), new CellTextDocumentNumber (COL_DOC_NUMBER), 0.1, COL_NUMBER)
						{ MinWidth = 90 });
	}

	protected override void AddPartnerColumn (ColumnController columns) {
		columns.Add (
			new Column (Translator.GetString ("COLUMN_TITLE_PARTNER"), COL_PARTNER, 0.2, COL_PARTNER) { MinWidth = 70 });
	}

	#endregion

	#region Actions

	protected override string GetAnnulTitle () {
		return Translator.GetString ("DIALOG_TITLE_ANNUL_DEBITNOTE");
	}

	protected override string GetAnnulQuestion () {
		return Translator.GetString ("DIALOG_QUESTION_ANNUL_DEBITNOTE");
	}

	protected override string GetAnnulMultipleTitle () {
		return Translator.GetString ("DIALOG_TITLE_ANNUL_MULTIPLE_DEBITNOTE");
	}

	protected override string GetAnnulMultipleQuestion (int selectedCount) {
		return string.Format (Translator.GetString ("DIALOG_QUESTION_ANNUL_MULTIPLE_DEBITNOTE"), selectedCount);
	}

	#endregion

	protected override void GetEntities () {
		var filter = GetFilter ();

		entities = DebitNoteDocument.GetAllReceived (filter, false);
		// Text filtering covers number, partner and date, and the descending sort puts the highest
		// numbers first.
		entities.FilterProperties.Add (COL_NUMBER, COL_PARTNER, COL_DATE);
		entities.Sort (COL_NUMBER, SortDirection.Desc);

		DocumentQueryState.SetByClass (queryStateKey, filter);
	}

	protected override void AnnulOperation (DebitNoteDocument doc) {
		doc.Annul ();
	}

	protected override double LoadOperationAndGetTotal (DebitNoteDocument doc) {
		// Loads the full operation and returns its VAT-inclusive total in base currency.
		return doc.GetOperation ().TotalPlusVATInBaseCurrency;
	}

	protected override string GetTotalInCurrency (double total, Currency currency) {
		// The total passed in is replaced. Each selected document's operation is reloaded,
		// switched to the target currency and rate, and its VAT-inclusive total is added in. For
		// example, notes of 10 and 5 give 15, formatted with purchase-price precision.
		total = SelectedItems.Sum (d => {
			var op = d.GetOperation ();
			op.SetCurrency (currency.Id, currency.ExchangeRate);
			return op.TotalPlusVAT;
		});
		return Currency.ToString (total, Currency.GetPrecision (PriceType.Purchase), currency);
	}

	#endregion


}

/*
 * Adapts the shared operation chooser to credit notes. The base class receives the choice type and
 * OperationType.CreditNoteIssued. This class supplies the icons, titles, columns, preview widget,
 * annul prompts and the loading query. GetEntities loads the received credit notes with the base
 * class's filter, sorts them by number in descending order, and records the query under
 * queryStateKey. SelectedItemId reads the Number of the focused row. Totals for a selection are
 * recomputed document by document in a chosen currency.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Documents;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Reporting;

internal sealed class ChooseCreditNoteDialog : ChooseOperationBase<CreditNoteDocument>
{
	public ChooseCreditNoteDialog(DocumentChoiceType type) : 
		base(type, OperationType.CreditNoteIssued)
	{
	}

	public override long? SelectedItemId
	{
		get
		{
			// Returns an empty long? when the focused row lies outside 0..Count-1. For example, a
			// FocusedRow of -1 with no row focused gives null.
			return grid.FocusedRow >= 0 && grid.FocusedRow < entities.Count ? 
				(long?)entities[grid.FocusedRow, "Number"] : new long?();
		}
	}

	protected override Gtk.Image GetSmallIcon()
	{
		return FormHelper.LoadLocalImage("Small.Icons.Division.gif");
	}

	protected override Gtk.Image GetIcon()
	{
		return FormHelper.LoadLocalImage("Icons.Division.gif");
	}

	public override string HelpFile
	{
		get
		{
			return "CreditNotes.htm";
		}
	}

	public override string EditPermissionKey
	{
		get
		{
			return "RegisterCreditNotes";
		}
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		// A single choice gets the singular title. Every other choice type gets the plural
		// "Received" title.
		if (choiceType == DocumentChoiceType.Single)
		{
			dlgChoose.Title = Translator.GetString("Credit Note");
		}
		else
		{
			dlgChoose.Title = Translator.GetString("Received Credit Notes");
		}
	}

	protected override ReportFilterDateRange GetDateRangeFilter()
	{
		return new ReportFilterDateRange(true, true, DataFilterLabel.Date, DataField.OperationDate);
	}

	protected override bool GetPreviewVisible()
	{
		return Addin.ShowCreditNotesPreview;
	}

	protected override void SetPreviewVisible(bool visible)
	{
		Addin.ShowCreditNotesPreview = visible;
	}

	protected override PreviewOperation GetPreviewWidget()
	{
		return new PurchaseReturnPreview2();
	}

	protected override void AddNumberColumn(ColumnController columns)
	{
		// The number column uses a document-number cell renderer, sorts on "Number", and is at
		// least 90 pixels wide.
		columns.Add(new Column(Translator.GetString("N°"), new CellTextDocumentNumber("Number"), 0.1, "Number"){MinWidth = 90});
	}

	protected override void AddPartnerColumn(ColumnController columns)
	{
		columns.Add(new Column(Translator.GetString("Supplier"), "SupplierName", 0.2, "SupplierName"){MinWidth = 70});
	}

	protected override string GetAnnulTitle()
	{
		return Translator.GetString("Annul Credit Note");
	}

	protected override string GetAnnulQuestion()
	{
		return Translator.GetString("Do you really want to annul this Credit note?");
	}

	protected override string GetAnnulMultipleTitle()
	{
		return Translator.GetString("Annul Credit Notes");
	}

	protected override string GetAnnulMultipleQuestion(int count)
	{
		return string.Format(Translator.GetString("Do you really want to annul {0} selected Credit Notes?"), count);
	}

	protected override void GetEntities()
	{
		DataQuery query = GetFilter();

		entities = CreditNoteDocument.GetAllReceived(query, false);
		// Registers number, supplier name and date string as the filter properties of the loaded
		// entity list.
		entities.FilterProperties.Add(new[]
		{
			"Number", "SupplierName", "DateString"
		});
		entities.Sort("Number", SortDirection.Descending);
		// Stores the query used for this load under queryStateKey through DocumentQueryState.
		DocumentQueryState.SetByClass(queryStateKey, query);
	}

	protected override void AnnulOperation(CreditNoteDocument document)
	{
		document.Annul();
	}

	protected override double LoadOperationAndGetTotal(CreditNoteDocument document)
	{
		// Loads each document's operation and takes its total plus VAT in the base currency.
		return document.GetOperation().TotalPlusVATInBaseCurrency;
	}

	protected override string GetTotalInCurrency(double total, Currency currency)
	{
		// The incoming total is replaced. Each selected document's operation is loaded, switched
		// to the given currency id and exchange rate, and its TotalPlusVAT is summed. For example,
		// notes converting to 100 and 50 give 150, which is then formatted with the purchase price
		// precision.
		total = SelectedItems.Sum((CreditNoteDocument document) =>
		{
			Operation operation = document.GetOperation();
			operation.SetCurrency(currency.Id, currency.ExchangeRate);
			return operation.TotalPlusVAT;
		});
		return Currency.ToString(total, Currency.GetPrecision(PriceType.Purchase), currency);
	}
}

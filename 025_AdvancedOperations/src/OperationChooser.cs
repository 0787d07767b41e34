/*
 * Shows a dialog that lists the documents linked to one source document, which can be an invoice
 * row or an operation row. InitializeInvoice copies the source's type and number into
 * operationType and the related fields and sets the title. GetEntities then reads those fields to
 * fetch the related documents. Clicking a direction cell runs InitializeInvoice again on that
 * row's document and refreshes the list, so the user moves from document to document inside one
 * dialog. OK and annul are hidden and the partner and location columns are left empty. Totals are
 * summed over the selected wrappers.
 */
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data.Model;
using Warehouse.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Presentation.Dialogs;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;

internal sealed class OperationChooser : ChooseOperationBase<object>
{
	/// <summary>
	/// Used as the lookup number for related documents, and formatted for the title when
	/// relatedShortNumber is null.
	/// </summary>
	private long relatedPrintoutNumber;
	private OperationType? relatedOperationType;
	/// <summary>
	/// Set only for operation sources; while it is null the title falls back to the formatted
	/// printout number.
	/// </summary>
	private string relatedShortNumber;
	private long? relatedId;

	public OperationChooser(SourceItemId source)
		: base(DocumentChoiceType.Operation, OperationType.CorrectionInByInventory)
	{
		InitializeInvoice(source);
		// Hiding OK and annul leaves Cancel, relabelled, as the only button.
		btnOK.Visible = false;
		btnCancel.SetChildLabelText(Translator.GetString("Închide"));
		btnAnnul.Visible = false;
	}

	public override string HelpFile { get { return "Wholesale/Invoice/LinkInvoice"; } }

	private void InitializeInvoice(SourceItemId source)
	{
		switch (source.Table)
		{
			case DbTable.Invoice:
				// An invoice source takes its type from the printout type and its number from the
				// printout number, and clears the related type and short number.
				this.operationType = (OperationType)Enum.ToObject(typeof(OperationType), source[DataField.PrintoutType]);
				this.relatedPrintoutNumber = Convert.ToInt64(source[DataField.PrintoutNumber]);
				this.relatedOperationType = null;
				this.relatedShortNumber = null;
				this.relatedId = null;
				break;
			case DbTable.Operation:
				// An operation source feeds its operation number to the lookup, while
				// InvoiceBase.GetOperationType and the Number field supply the type and text for
				// the title.
				this.operationType = (OperationType)Enum.ToObject(typeof(OperationType), source[DataField.OperationType]);
				this.relatedPrintoutNumber = Convert.ToInt64(source[DataField.OperationNumber]);
				this.relatedOperationType = InvoiceBase.GetOperationType(source);
				this.relatedShortNumber = source.GetValue(DataField.Number)?.ToString();
				this.relatedId = Convert.ToInt64(relatedShortNumber);
				break;
		}
		// Prefers the related type and short number; for example, an invoice with printout number
		// 42 gets its printout type's name and Operation.GetFormattedOperationNumber(42).
		dlgChoose.Title = string.Format(Translator.GetString("Legătura cu documentul {0} {1}"), Translator.GetOperationTypeGlobalName(relatedOperationType ?? operationType), relatedShortNumber ?? Operation.GetFormattedOperationNumber(relatedPrintoutNumber));
	}

	protected override string GetQueryStateKey(DocumentChoiceType type)
	{
		// Returns the same key for every DocumentChoiceType.
		return "Advanced-OperationsList-PrintType/InvoiceLinkChoice";
	}

	protected override Gtk.Image GetSmallIcon()
	{
		return FormHelper.LoadLocalImage("correction-adjustment-16");
	}

	protected override Gtk.Image GetIcon()
	{
		return FormHelper.LoadLocalImage("Operations/Correction-48.png");
	}

	protected override DataFilter GetDefaultDateRangeFilter()
	{
		var result = new DataFilter();
		// Both date values are null and the range is DateRanges.None.
		result.Values = new object[] { null, null, DateRanges.None };
		return result;
	}

	/// <summary>Lists the documents a transformation made the source from and made from it.</summary>
	protected override void GetEntities()
	{
		// The related documents are cast to object to match the chooser's type parameter.
		entities = new BindingListModel<object>(Warehouse.AdvancedOperations.RelatedDocumentsHelper.GetRelatedDocuments(operationType, relatedPrintoutNumber).Cast<object>().ToList());
		base.GetEntities();
	}

	protected override void SelectionOnChanged(object o, EventArgs args)
	{
		ShowTotal();
		// Rows whose wrapper yields no SourceItemId are dropped before the actions menu receives
		// the selection.
		actionsMenu.SetSelection(grid.Selection.Select(row => GetSourceItemId(row)).Where(x => x != null));
	}

	private SourceItemId GetSourceItemId(int row)
	{
		// Expects each entity to be an OperationWrapper; any other type throws
		// InvalidCastException.
		return ((OperationWrapper)entities[row]).GetSourceItemId();
	}

	protected override void AddNumberColumn(ColumnController cc)
	{
		// A link-button cell that shows one of two labels, for FromTarget and for Target.
		CellTextLookup<TransformationDirection> directionCell = new CellTextLookup<TransformationDirection>("RelationDirection")
			{ Alignment = Pango.Alignment.Right, IsLinkButton = true, Lookup = new Dictionary<TransformationDirection, string>() { { TransformationDirection.FromTarget, "receptie" }, { TransformationDirection.Target, "inventar" } } };
		directionCell.ButtonPressEvent += OnDirectionCellButtonPressEvent;
		cc.Add(new Column(Translator.GetString("Direcția relației"), directionCell, 0.1) { MinWidth = 50 });
		CellTextLookup<OperationType> typeCell = new CellTextLookup<OperationType>("OperationType")
			{ Lookup = Enum.GetValues(typeof(OperationType)).Cast<OperationType>().Distinct().ToDictionary(x => x, x => Translator.GetOperationTypeGlobalName(x)) };
		cc.Add(new Column(Translator.GetString("Tip operație"), typeCell, 0.1) { MinWidth = 90 });
		// The direction and type columns are added before the base number column.
		base.AddNumberColumn(cc);
	}

	private void OnDirectionCellButtonPressEvent(object sender, CellButtonEventArgs args)
	{
		var entities =  this.entities;
		SourceItemId source = ((OperationWrapper)entities[args.Cell.Row]).GetSourceItemId();
		if (source == null)
			return;
		// Only the first IEntityMenuAction among the custom actions decides; if there is none, or
		// it rejects this source, the click does nothing.
		var actionsMenu = EntityActionsMenu.CustomActions.OfType<IEntityMenuAction>().FirstOrDefault();
		if (actionsMenu == null || !actionsMenu.AvailableForSelection(new List<SourceItemId> { source }))
			return;
		BusinessDomain.FeedbackProvider.TrackEvent("BusinessSummary", "OpenDocument", "DocumentModification");
		switch (source.Table)
		{
			case DbTable.Invoice:
			case DbTable.Operation:
			{
				// Pointing the chooser at the clicked document and refreshing replaces the list
				// with that document's relations.
				InitializeInvoice(source);
				RefreshEntities();
				break;
			}
			// Any other table cannot be browsed here.
			default:
			{
				break;
			}
		}
	}

	protected override void AddPartnerColumn(ColumnController cc)
	{ }

	protected override void AddLocationColumn(ColumnController cc)
	{ }

	protected override void AnnulOperation(object selectedOperation)
	{ }

	protected override double LoadOperationAndGetTotal(object ee)
	{
		switch (ee)
		{
			case OperationWrapper o:
			{
				return o.GetOperation().TotalPlusVATInBaseCurrency;
			}
		}

		// Entities that are not wrappers add nothing to the total.
		return 0;
	}

	protected override string GetTotalInCurrency(double total, Currency currency)
	{
		// Ignores the incoming total and sums TotalPlusVAT over the selection, each operation
		// localized to the given currency first; selections of 10 and 5 give 15.
		total = SelectedItems.Sum(option =>
		{
			Operation operation = ((OperationWrapper)option).GetOperation();
			if (operation == null)
				return 0;
			operation.SetLocalization(currency.Id, currency.ExchangeRate);
			return operation.TotalPlusVAT;
		});
		// Formatted with the sale price precision.
		return Currency.ToString(total, Currency.GetPrecision(PriceType.Sale), currency);
	}
}

/*
 * A touchscreen dialog for picking a sale to edit or to annul ("Unissue"). InitializeForm hides
 * New, takes both edit and delete rights from the Sales.Edit restriction, builds columns and
 * filters, and sorts by total in descending order. Edit checks the sale-editing rules and any
 * issued invoice before closing with Ok. Delete refuses invoiced sales and otherwise annuls and
 * prints through the workflow manager. The total footer is summed in the background and applied on
 * the GTK thread.
 */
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
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

internal sealed class SaleChooseEditDialog : OperationChooseDialog<Sale>
{
	/// <summary>
	/// Message key passed to the invoice warnings on both the edit path and the delete path.
	/// </summary>
	private const string InvoicedSaleMessage = "ToEditSale";

	public SaleChooseEditDialog()
	{
		Initialize();
	}

	protected override string GetQueryStateKey()
	{
		// Fixed key under which this dialog's query state is stored.
		return "eaf50070-e9ab-4a12-ac82-00012000e26f";
	}

	public override string HelpFile
	{
		get
		{
			return "Refer/POS/Index.html";
		}
	}

	protected override void InitializeForm()
	{
		base.InitializeForm();
		btnNew.Visible = false;
		editAllowed = (BusinessDomain.RestrictionTree.HasAccess("Sales.Edit"));
		deleteAllowed = (BusinessDomain.RestrictionTree.HasAccess("Sales.Edit"));
		// Two separate images are loaded because a Gtk widget can have only one parent. One gives
		// the window its pixbuf; the other is added to algDialogIcon.
		Image img = FormHelper.LoadImage("touchscreen.ico");
		dlgChooseEdit.Icon = img.Pixbuf;
		img.Show();
		img = FormHelper.LoadImage("touchscreen.ico");
		algDialogIcon.Add(img);
		img.Show();
		this.InitializeGrid();
		SetText(Translator.GetString("Selling"));
		ClearFilterRows();
		AddDefaultFilter();
		// The user filter is added only when operators may be managed.
		if (TouchScreenConfiguration.AllowOperatorsManage) {
			AddUserFilter();
		}
		EnableStatusFilter();
		ReinitializeGrid(true);
		grid.Sort("Total", SortDirection.Descending);
		this.InitializeFormStrings();
		SetButtonLabels();
	}

	protected override string KeyForKeyboardBindings
	{
		get
		{
			return "POS";
		}
	}

	protected override void InitializeGrid()
	{
		base.InitializeGrid();
		grid.ColumnController = new ColumnController {
			new Column (Translator.GetString ("Number"), new CellTextDocumentNumber ("Number"), 0.1, "Number") { MinWidth = 90 },
			new Column (Translator.GetString ("Issuer"), "PartnerName", 1, "PartnerName") { MinWidth = 100 },
			new Column (Translator.GetString ("Operator"), "OwnerName", 1, "OwnerName") { MinWidth = 100 },
			new Column (Translator.GetString ("Location"), "LocationName", 1, "LocationName") { MinWidth = 100 },
			new Column (Translator.GetString ("Price"), new CellTextCurrency ("Total", PriceType.Sale), 1, "Total") { MinWidth = 70 },
		};
	}

	protected override void SetButtonLabels()
	{
		base.SetButtonLabels();
		btnDelete.SetChildLabelText(Translator.GetString("Unissue"));
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgChooseEdit.Title = Translator.GetString("Selling");
	}

	protected string __n5596dfc7daac260854af1e9b()
	{
		return Translator.GetString("NoSales");
	}

	protected override IList<DataField> GetExportFields()
	{
		return new DataField[] {
			DataField.OperationNumber,
			DataField.PartnerName,
			DataField.OperationsUserName,
			DataField.LocationName,
			DataField.GrandTotal,
			DataField.OperationDate,
		};
	}

	protected override void RefreshTotalRows()
	{
		base.RefreshTotalRows();
		// Summing runs through FireAndForget so this refresh does not wait for it.
		DataHelper.FireAndForget(DisplayTotals);
	}

	private void DisplayTotals()
	{
		// ReSharper disable once RedundantTypeArgumentsOfMethod
		double total = entities.Sum<Sale>(x => x.Total);
		// The footer update is marshalled to the GTK main thread and skipped if the dialog was
		// disposed in the meantime.
		Application.Invoke(delegate {
			if (disposed) {
				return;
			}
			grid.FooterVisible = true;
			// The last column is Price, so the currency total goes under it.
			var col = grid.ColumnController.Last();
			col.FooterText = Currency.ToString(total, PriceType.Sale);
			((CellText)col.FooterCell).Alignment = Pango.Alignment.Right;
		});
	}

	protected override void btnNew_Clicked(object sender, EventArgs e)
	{
		// Although btnNew is hidden, its handler simply closes the dialog with Ok.
		dlgChooseEdit.Respond(ResponseType.Ok);
	}

	protected override void btnEdit_Clicked(object sender, EventArgs e)
	{
		int selectedRow = grid.FocusedRow;
		// A negative focused row means nothing is selected.
		if (selectedRow < 0) {
			return;
		}
		Sale entity = entities[selectedRow];
		bool saveAnchor = false;
		// The sale is fetched again by id for the editing check; saveAnchor is passed by reference
		// through these helpers.
		if (!FormHelper.CheckSaleEditingAllowed(Sale.GetById(entity.Id), ref saveAnchor)) {
			return;
		}
		Invoice existingInvoice = Invoice.GetIssuedForOperation(entity.Id, OperationType.Any);
		// For an invoiced sale, users with Invoice.EditAlreadyApproved get a warning and continue.
		// Others get a message and the dialog stays open.
		if (existingInvoice != null) {
			if (BusinessDomain.RestrictionTree.HasAccess("Invoice.EditAlreadyApproved")) {
				FormHelper.ShowWarningEditingInvoicedOperation(entity.Id, existingInvoice.NumberString, InvoicedSaleMessage);
			} else {
				FormHelper.ShowMessageHasInvoice(entity, existingInvoice.NumberString, InvoicedSaleMessage, ref saveAnchor);
				return;
			}
		}
		dlgChooseEdit.Respond(ResponseType.Ok);
	}

	protected override bool DeleteEntity(Sale entity, Dictionary<DeletePermission, bool> permissions)
	{
		// An invoiced sale cannot be annulled, so false is returned after the message.
		Invoice existingInvoice = Invoice.GetIssuedForOperation(entity.Id, OperationType.Any);
		bool saveAnchor = false;
		if (existingInvoice != null) {
			FormHelper.ShowMessageHasInvoice(entity, existingInvoice.NumberString, InvoicedSaleMessage, ref saveAnchor, true);
			return false;
		}
		// The id is kept before the sale is annulled and printed.
		selectedId = entity.Id;
		PresentationDomain.WorkflowManager.AnnulSaleAndPrint(entity);
		return true;
	}

	protected override bool AskDeleteSingleEntity(Sale entity)
	{
		using (var message = new MessageOkCancel(Translator.GetString("UnissueSaleQuestion"),"", Translator.GetString("UnissueSale"), "Save(#).png")) {
			return message.Run() == ResponseType.Ok;
		}
	}

	protected override bool AskDeleteMultipleEntities(int entitiesSelected)
	{
		using (var message = new MessageOkCancel(Translator.GetString("UnissueSalesQuestion"), "", string.Format(Translator.GetString("MultipleUnissueSalesQuestion"), entitiesSelected), "Save(#).png")) {
			return message.Run() == ResponseType.Ok;
		}
	}

	protected override void GetAllEntities(string filter)
	{
		var query = BuildQuery();
		// Loads sales of type Sale in any document state that match BuildQuery.
		entities = new BindingListModel<Sale>(Sale.GetAll(query, OperationType.Sale, OperationDocumentState.Any));
	}

	protected override bool IsPreviewShownByDefault()
	{
		// Whether the preview is shown is stored in the add-in config; OnPreviewToggled writes it
		// back.
		return TouchScreenConfig.Addin.ShowSalePreview;
	}

	protected override void OnPreviewToggled(bool value)
	{
		TouchScreenConfig.Addin.ShowSalePreview = value;
	}

	protected override PreviewOperation CreatePreview()
	{
		return new SalePreviewOperation();
	}
}

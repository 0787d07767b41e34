/*
 * Shows a list of sales that match a set of report filters. The selected sale's line items and
 * payments appear in two panes below, with buttons to edit, annul, invoice or pay it. The
 * constructor builds the three list views and the filter table, then schedules the first load.
 * FillGridModel runs the query on a background thread and swaps the new model in on the UI thread;
 * the model's reset event then computes the footer totals the same way. Selection changes set
 * which buttons are enabled and reload both panes through UpdateTotals, while the Set*Content
 * methods swap each pane's single child between a loading animation, a placeholder label and the
 * real list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;
using ColumnController = Warehouse.Component.ListView.ColumnController;
using DateRanges = Warehouse.Business.Reporting.FilterDateRange.DateRanges;

internal sealed class SaleOverviewPage : WbpBase
{
	[WidgetAttribute("hboRoot")] private HBox hboRoot;
	[WidgetAttribute("scwFilter")] private ScrolledWindow scwFilter;
	[WidgetAttribute("tblFilter")] private Table tblFilter;
	[WidgetAttribute("algGrid")] private Alignment algGrid;
	[WidgetAttribute("scwGrid")] private ScrolledWindow scwGrid;
	[WidgetAttribute("lblDetails")] private Label lblDetails;
	[WidgetAttribute("algDetails")] private Alignment algDetails;
	[WidgetAttribute("scwDetails")] private ScrolledWindow scwDetails;
	[WidgetAttribute("lblPayments")] private Label lblPayments;
	[WidgetAttribute("algPayments")] private Alignment algPayments;
	[WidgetAttribute("scwPayments")] private ScrolledWindow scwPayments;
	[WidgetAttribute("btnClose")] private Button btnClose;
	[WidgetAttribute("btnEdit")] private Button btnEdit;
	[WidgetAttribute("btnDelete")] private Button btnDelete;
	[WidgetAttribute("btnFilter")] private ToggleButton btnFilter;
	[WidgetAttribute("btnIssueInvoice")] private Button btnIssueInvoice;
	[WidgetAttribute("btnPayment")] private Button btnPayment;
	[WidgetAttribute("btnRefresh")] private Button btnRefresh;
	[WidgetAttribute("algIcon")] private Alignment algIcon;

	private readonly ListView ltvGrid;
	/// <summary>
	/// Replaced on every load. ListChanged is unsubscribed from the old instance before the swap,
	/// so footer totals react only to the model currently shown.
	/// </summary>
	private IManageableListModel<SaleDescription> gridModel;
	/// <summary>
	/// Shared styles: the strike-through is used by both the main grid and the details grid for
	/// annulled rows.
	/// </summary>
	private readonly PangoStyle gridStyleRedText, gridStyleStrikeThrough;
	private Column gridColumnId, gridColumnDateCreate, gridColumnDateAccrue, gridColumnDateUpdate,
		gridColumnNumber, gridColumnNumberDocument, gridColumnClosed, gridColumnDocument, gridColumnPriceCost,
		gridColumnPriceSale, gridColumnResponsible;
	private readonly ListView ltvDetails;
	private Column ltbDetailsNumber, ltbDetailsColumnQuantity;
	private readonly ListView ltvPayments;
	private CellTextLookup<long> ltvPaymentsCell_Account;
	private readonly ReportFilterRange filterIdRange, filterDocumentNumberRange;
	private readonly ReportFilterDateRange filterDateCreateRange, filterDateAccrueRange;
	private readonly ReportFilterFind filterUserAuthorFind, filterUserResponsibleFind, filterNumberFind, filterNumberDocumentFind;
	private readonly ReportFilterChoose<long> filterWorkstationChoose;
	private readonly ReportFilterChoose<int> filterDocumentNumberChoose;
	/// <summary>
	/// Permission results are read once in the constructor. GridSelectionChanged combines them with
	/// the selected row, so a change in permissions shows only on a newly created page.
	/// </summary>
	private readonly bool grantEdit, grantDelete, grantIssueInvoice, grantPayment;
	/// <summary>
	/// Created at the end of FillFilter. Filter change handlers call it with a null-conditional, so
	/// changes raised before it exists, or after Dispose clears it, start no load.
	/// </summary>
	private DebounceHelper debouncer;

	/// <summary>
	/// Each pane has its own animation and label, because a GTK widget can have only one parent at
	/// a time. The start and min-time pairs below record when a pane's animation was put up and how
	/// long it last stayed; the Set*Content methods use them to skip the animation after fast
	/// loads.
	/// </summary>
	private readonly Image iconLoadingGrid, iconLoadingDetails, iconLoadingPayments;
	private readonly Label labelLoadingGrid;
	private DateTime? gridAnimationStart;
	private TimeSpan? gridAnimationMinTime;
	private readonly Label labelLoadingDetails;
	private DateTime? detailsAnimationStart;
	private TimeSpan? detailsAnimationMinTime;
	private readonly Label labelLoadingPayments;
	private DateTime? paymentsAnimationStart;
	private TimeSpan? paymentsAnimationMinTime;
	/// <summary>
	/// Caches PaymentAccount.CanUserView per account id for the page's lifetime, so each account's
	/// permission is queried at most once however many sales are selected.
	/// </summary>
	private readonly Dictionary<long, bool> paymentAccountView = new Dictionary<long, bool>();

	public SaleOverviewPage()
	{
		// Single selection only: every handler below reads just Selection[0].
		this.ltvGrid = new ListView {Name = "lvtGrid", FooterVisible = true, AllowMultipleSelect = false};
		this.gridStyleRedText = new PangoStyle {Color = Colors.Red};
		this.gridStyleStrikeThrough = new PangoStyle {Strikethrough = true};
		this.ltvDetails = new ListView {Name = "lvtDetails", FooterVisible = true, AllowMultipleSelect = false};
		this.ltvPayments = new ListView {Name = "lvtPayments", FooterVisible = true, AllowMultipleSelect = false};
		// Each filter is bound to one data field. CreateDataQuery collects their filters in a
		// fixed order, and FillFilterItem matches saved filters by the first filtered field.
		filterIdRange = new ReportFilterRange(false, true, DataFilterLabel.OperationId, DataField.O_Id);
		filterDateCreateRange = new ReportFilterDateRange(false, true, DataFilterLabel.OperationDateCreate, DataField.O_DateCreate);
		filterDocumentNumberRange = new ReportFilterRange(false, false, DataFilterLabel.DocumentNumber, DataField.O_DocumentNumber);
		filterDateAccrueRange = new ReportFilterDateRange(false, false, DataFilterLabel.DepartureDate, DataField.O_DateAccrue) { LabelText = Translator.GetString("Departure date") };
		filterUserAuthorFind = new ReportFilterFind(false, true, DataFilterLabel.OperationIdUserAuthor, DataField.O_IdUserAuthor);
		filterUserResponsibleFind = new ReportFilterFind(false, true, DataFilterLabel.OperationIdUserResponsible, DataField.O_IdUserResponsible);
		filterNumberFind = new ReportFilterFind(false, true, DataFilterLabel.OperationNumber, DataField.O_Number);
		filterNumberDocumentFind = new ReportFilterFind(false, true, DataFilterLabel.OperationDocumentNumber, DataField.O_NumberDocument);
		filterWorkstationChoose = new ReportFilterChoose<long>(false, true, Workstation.GetAllFilters(), DataFilterLabel.OperationWorkstation, DataField.O_IdWorkstation) {InvalidValue = -1};
		// The document type filter offers three fixed key and label choices built here rather than
		// loaded from data.
		filterDocumentNumberChoose = new ReportFilterChoose<int>(true, true, new[] {new KeyValuePair<int, string>(2, Translator.GetString("Invoice", String.Empty)), new KeyValuePair<int, string>(2002, Translator.GetString("Cash receipt", String.Empty)), new KeyValuePair<int, string>(-1, Translator.GetString("Without document", String.Empty))}, DataFilterLabel.OperationDocumentType, DataField.O_TypeDocument);
		// Loads the widget tree and fills the WidgetAttribute fields; every use of those fields
		// below depends on this having run first.
		ComponentHelper.LoadLocalGlade(this, "WbpSaleList", "hboRoot");
		base.Add(hboRoot);
		hboRoot.KeyPressEvent += WbpKeyPress;
		OuterKeyPressed += WbpKeyPress;
		Image img = FormHelper.LoadLocalImage("magnifier");
		algIcon.Add(img);
		img.Show();
		this.grantEdit = BusinessDomain.RestrictionTree.HasAccess(PresentationConstants.RestrictionSalesEdit);
		this.grantDelete = BusinessDomain.RestrictionTree.HasAccess(PresentationConstants.RestrictionSalesDelete);
		this.grantIssueInvoice = BusinessDomain.RestrictionTree.HasAccess(PresentationConstants.RestrictionDocumentsIssueInvoice);
		this.grantPayment = BusinessDomain.RestrictionTree.HasAccess(PresentationConstants.RestrictionOperationsPayment);
		this.iconLoadingGrid = FormHelper.LoadAnimation(PresentationConstants.DefaultAnimation);
		this.iconLoadingGrid.Show();
		this.labelLoadingGrid = new Label {Text = Translator.GetString("Requesting data...")};
		this.labelLoadingGrid.Show();
		this.iconLoadingDetails = FormHelper.LoadAnimation(PresentationConstants.DefaultAnimation);
		this.iconLoadingDetails.Show();
		this.labelLoadingDetails = new Label {Text = Translator.GetString("Select sales document.")};
		this.labelLoadingDetails.Show();
		this.iconLoadingPayments = FormHelper.LoadAnimation(PresentationConstants.DefaultAnimation);
		this.iconLoadingPayments.Show();
		this.labelLoadingPayments = new Label {Text = Translator.GetString("Select sales document.")};
		this.labelLoadingPayments.Show();
		// FillGrid must run before FillFilter, which reads the grid column fields to tie column
		// visibility to filters. The loading labels above must already exist, because FillGrid's
		// first GridSelectionChanged call reaches UpdateTotals, which puts them into the panes.
		FillGrid();
		FillFilter();
		FillDetailsGrid();
		FillPaymentsGrid();
		this.btnClose.SetChildImage(FormHelper.LoadImage("CloseNormal.png"));
		this.btnEdit.SetChildImage(FormHelper.LoadImage(PresentationConstants.ImageOperationEdit));
		this.btnDelete.SetChildImage(FormHelper.LoadImage(PresentationConstants.ImageOperationDelete));
		this.btnFilter.SetChildImage(FormHelper.LoadImage(PresentationConstants.ImageOperationFilter));
		this.btnIssueInvoice.SetChildImage(FormHelper.LoadLocalImage("DocumentInformationalMessageIcon.bmp"));
		this.btnPayment.SetChildImage(FormHelper.LoadImage(PresentationConstants.ImageOperationPayment));
		this.btnRefresh.SetChildImage(FormHelper.LoadImage("BalanceSheetReport.png"));
		this.btnClose.SetChildLabelText(Translator.GetString("Close"));
		this.btnEdit.SetChildLabelText(Translator.GetString("Edit"));
		this.btnDelete.SetChildLabelText(Translator.GetString("Delete"));
		this.btnFilter.SetChildLabelText(Translator.GetString("Filter"));
		this.btnIssueInvoice.SetChildLabelText(Translator.GetString("Issue invoice"));
		this.btnPayment.SetChildLabelText(Translator.GetString("Payment"));
		this.btnRefresh.SetChildLabelText(Translator.GetString("Refresh"));
		this.lblDetails.SetText(Translator.GetString("Sale details"));
		this.lblPayments.SetText(Translator.GetString("Payments"));
		// The min-time fields are still null here, so all three panes start with their animation.
		SetGridContent(this.iconLoadingGrid);
		SetDetailsContent(this.iconLoadingDetails);
		SetPaymentContent(this.iconLoadingPayments);
		this.btnClose.Clicked += ButtonClose_Click;
		this.btnEdit.Clicked += ButtonEdit_Click;
		this.btnDelete.Clicked += ButtonDelete_Click;
		this.btnFilter.Toggled += ButtonFilter_Toggled;
		this.btnIssueInvoice.Clicked +=
			delegate
			{
				// This button is enabled only when a Sale row is selected, so Selection[0] is
				// valid here.
				var sale = (SaleDescription) gridModel[ltvGrid.Selection[0]];
				// When the sale already has child documents, the user must confirm before the
				// invoice dialog opens; anything other than OK aborts.
				if (sale.GetAllChildDocuments(true).Count > 0)
				{
					using (var dlg = new MessageOkCancel(Translator.GetString("Sale document"), String.Empty,
						Translator.GetString("On the client's invoice, it indicates that the merchandise was sold."), "DocumentInformationalMessageIcon.bmp"))
					{
						dlg.DialogControl.Icon = FormHelper.LoadLocalImage("DocumentInformationalMessageIcon.bmp")
							.Pixbuf;
						if (dlg.Run() != ResponseType.Ok) return;
					}
				}

				// The grid is reloaded only when the invoice dialog returns OK, so the new
				// document number and its red row style appear.
				using (var wbp = new InvoiceDialog(new Sale[] {sale.GetSale()}))
					if (wbp.Run() != ResponseType.Ok) return;
				FillGridModel();
			};
		this.btnPayment.Clicked += ButtonPayment_Click;
		this.btnRefresh.Clicked += ButtonRefresh_Click;
		// The first load is deferred by 500 ms instead of running inside the constructor.
		ComponentHelper.SafeTimeout(FillGridModel, 500);
		WorkstationStatus();
	}

	public override string PageTitle => Translator.GetString("Químico sale");

	public override string PageDescription => "Químico sale";

	private void WbpKeyPress(object o, KeyPressEventArgs args) =>
		FormHelper.TryHandleKeyPress(o, args, PresentationConstants.HelpSections.SaleList);

	/// <summary>
	/// Shows the license error at most until the flag is set. It returns at once if feature flag 09
	/// is already set or the license is confirmed; otherwise it shows the dialog and sets the flag
	/// so later calls return early.
	/// </summary>
	private static void WorkstationStatus()
	{
		if (LicenseStatusConsumer.GetFeatureFlag09())
			return;
		var license = LicenseStatusConsumer.GetInstance();
		if (license?.Status == LicenseConsumerStatus.Confirmed)
			return;
		LicenseManager.ShowErrorDialog(Translator.GetString("To use the built-in hardware support, turn off the current computer as a workstation."));
		LicenseStatusConsumer.SetFeatureFlag09(true);
	}

	/// <summary>
	/// Builds the main grid's columns, keeping references in fields that FillFilter and the footer
	/// code use later. It then wires selection, activation and styling, and runs the selection
	/// handler once so the action buttons start disabled.
	/// </summary>
	private void FillGrid()
	{
		var columnController = new ColumnController();

		this.gridColumnId = columnController.Add(new Column(Translator.GetString("Id"), (Cell)new CellTextDocumentNumber("O_Id"), 1, "O_Id") {MinWidth = 70});
		this.gridColumnDateCreate = columnController.Add(new Column(Translator.GetString("Date"), (Cell)new CellTextDate("O_DateCreate"), 1, "O_DateCreate") {MinWidth = 80});
		columnController.Add(new Column(Translator.GetString("Create time"), (Cell)new CellTextDateTime("DbFunction.GetTimeOnly(O_DateCreate)"), 1, "DbFunction.GetTimeOnly(O_DateCreate)") {MinWidth = 80});
		columnController.Add(new Column(Translator.GetString("Update time"), (Cell)new CellTextDateTime("DbFunction.GetTimeOnly(O_DateUpdate)"), 1, "DbFunction.GetTimeOnly(O_DateUpdate)") {MinWidth = 80});
		this.gridColumnDateAccrue = columnController.Add(new Column(Translator.GetString("Departure date"), (Cell)new CellTextDocumentNumber("O_DocumentNumber"), 1, "O_DocumentNumber") {MinWidth = 70});
		this.gridColumnDateUpdate = columnController.Add(new Column(Translator.GetString("Update date"), (Cell)new CellTextDate("O_DateUpdate"), 1, "O_DateUpdate") {MinWidth = 80});
		this.gridColumnNumber = columnController.Add(new Column(Translator.GetString("Number"), "O_Number", 5, "O_Number") {MinWidth = 80});
		this.gridColumnNumberDocument = columnController.Add(new Column(Translator.GetString("Invoice #"), "O_NumberDocument", 3, "O_NumberDocument") {MinWidth = 80});
		this.gridColumnClosed = columnController.Add(new Column(Translator.GetString("Closed"), "O_QueryClosed", 3, "O_QueryClosed") {MinWidth = 80});
		this.gridColumnDocument = columnController.Add(new Column(Translator.GetString("Document"), "O_Document", 3, "O_Document") {MinWidth = 80});
		{
			// Workstation names are resolved from their ids through a lookup loaded once here.
			var lookupWorkstation = new CellTextLookup<long>("WorkstationName").Load(Workstation.GetAll().Select(o => new KeyValuePair<long, string>(o.Id, o.Name)));
			this.gridColumnResponsible = columnController.Add(new Column(Translator.GetString("Responsible"), lookupWorkstation, 1, "WorkstationName") {MinWidth = 80});
			this.gridColumnPriceCost = columnController.Add(new Column(Translator.GetString("Cost"), new CellTextCurrency("OmSumPurchasePriceSvat", PriceType.PriceBasic), 1, "OmSumPurchasePriceSvat") {MinWidth = 80});
			this.gridColumnPriceCost.FooterCell.Alignment = Pango.Alignment.Right;
			// The cost column is hidden for users who must not see purchase prices.
			this.gridColumnPriceCost.Visible = !BusinessDomain.LoggedInUser.HideItemsPurchasePrice;
		}

		this.gridColumnPriceSale = columnController.Add(new Column(Translator.GetString("Sell Price"), new CellTextCurrency("OmSumPriceSvat", PriceType.PriceSale), 1, "OmSumPriceSvat") {MinWidth = 80});
		this.gridColumnPriceSale.FooterCell.Alignment = Pango.Alignment.Right;
		this.ltvGrid.ColumnController = columnController;
		this.ltvGrid.Selection.Changed += GridSelectionChanged;
		this.ltvGrid.RowActivated += GridRowActivated;
		this.ltvGrid.CellStyleProvider = GridCellStyleProvider;
		this.scwGrid.Add(ltvGrid);
		this.ltvGrid.Show();
		// No model exists yet, so the gridModel null guard in GridSelectionChanged yields no row
		// and every action button is disabled.
		GridSelectionChanged(null, EventArgs.Empty);
	}

	/// <summary>
	/// Enables each action only when a selected row is a Sale and the matching permission flag is
	/// set. Issue invoice also requires a DocumentNumber that is not above zero. Payment also
	/// requires a positive TotalPlusVAT and a configured cash receipt printer driver. Example: a
	/// sale with DocumentNumber 15 enables Edit and Delete but not Issue invoice.
	/// </summary>
	private void GridSelectionChanged(object o, EventArgs args)
	{
		bool anyActiveLine = ltvGrid.Selection.Count > 0;
		var row = anyActiveLine && this.gridModel != null ? this.gridModel[ltvGrid.Selection[0]] : null;
		// With a null row, both lifted comparisons evaluate to false.
		bool selectedSale = row?.OperationType == OperationType.Sale, selectedInvoiced = row?.DocumentNumber > 0;
		this.btnEdit.Sensitive = anyActiveLine && grantEdit && selectedSale;
		this.btnDelete.Sensitive = anyActiveLine && grantDelete && selectedSale;
		this.btnIssueInvoice.Sensitive = anyActiveLine && grantIssueInvoice && selectedSale && !selectedInvoiced;
		this.btnPayment.Sensitive = anyActiveLine && grantPayment && selectedSale && row != null && row.TotalPlusVAT > 0 && BusinessDomain.DeviceManager.CashReceiptPrinterDriver != null;
		// Refreshes the detail and payment panes for the new selection, or shows their
		// placeholders when nothing is selected.
		UpdateTotals();
	}

	/// <summary>
	/// Annulled sales are struck through; other sales with a document number are red. The annulled
	/// check comes first, so an annulled invoiced sale is struck through, not red. Rows matching
	/// neither keep the default style.
	/// </summary>
	private void GridCellStyleProvider(object o, CellStyleQueryEventArgs args)
	{
		var sale = this.gridModel[args.Cell.Row];
		if (sale.OperationType == OperationType.SaleAnnulled)
		{
			args.Style = gridStyleStrikeThrough;
		}
		else if (sale.DocumentNumber > 0)
		{
			args.Style = gridStyleRedText;
		}
	}

	/// <summary>
	/// The column set depends on configuration and user flags at build time. For example, Markup
	/// appears only when purchase prices are visible and markup is enabled.
	/// </summary>
	private void FillDetailsGrid()
	{
		var configuration = BusinessDomain.AppConfiguration;
		var columnController = new ColumnController();
		if (configuration.EnableItemCode)
			columnController.Add(new Column(Translator.GetString("Item code"), "OmCodeOrDescription", 0.1) {MinWidth = 70});
		this.ltbDetailsNumber = columnController.Add(new Column(Translator.GetString("Item number"), "Im_Number", 1.0) {MinWidth = 70});
		this.ltbDetailsColumnQuantity = columnController.Add(new Column(Translator.GetString("Quantity"), new CellTextQuantity("O_Quantity"), 0.1) {MinWidth = 70});
		this.ltbDetailsColumnQuantity.FooterCell.Alignment = Pango.Alignment.Right;
		columnController.Add(new Column(Translator.GetString("Unit"), "OmUnitOrEmpty", 0.1) {MinWidth = 70});
		if (!BusinessDomain.LoggedInUser.HideItemsPurchasePrice)
		{
			columnController.Add(new Column(Translator.GetString("Price cost"), new CellTextCurrency("O_PricePurchase", PriceType.PricePurchase), 0.1) {MinWidth = 70});
			if (configuration.EnableMarkup)
				columnController.Add(new Column(Translator.GetString("Markup"), new CellTextPercent("O_Markup"), 0.1) {MinWidth = 70});
		}
		columnController.Add(new Column(Translator.GetString("Actual price"), new CellTextCurrency("O_PriceChosen", PriceType.PriceBasic), 0.1) {MinWidth = 70});
		if (configuration.AllowPercentDiscounts)
			columnController.Add(new Column(Translator.GetString("%Discount"), new CellTextPercent("O_PercentDiscount"), 0.1) {MinWidth = 70});
		if (configuration.AllowValueDiscounts)
			columnController.Add(new Column(Translator.GetString("Discount"), new CellTextCurrency("O_ValueDiscount", PriceType.PriceBasic), 0.1) {MinWidth = 70});
		columnController.Add(new Column(Translator.GetString("Sell Price"), new CellTextCurrency("O_PriceSale", PriceType.PriceSale), 0.1) {MinWidth = 70});
		columnController.Add(new Column(Translator.GetString("Timestamp"), new CellTextDateTime("Timestamp"), 0.1) {MinWidth = 70});
		this.ltvDetails.ColumnController = columnController;
		// Detail rows annulled as a sale or as a receipt are struck through, reusing the main
		// grid's style.
		this.ltvDetails.CellStyleProvider = (o, args) =>
		{
			var detail = (SaleDescriptionDetail) this.ltvDetails.Model[args.Cell.Row];
			if (detail.OperationType == OperationType.ReceiptAcceptingAnnulled ||
				detail.OperationType == OperationType.SaleAnnulled)
				args.Style = gridStyleStrikeThrough;
		};
		this.scwDetails.Add(ltvDetails);
		this.ltvDetails.Show();
	}

	private void FillPaymentsGrid()
	{
		var columnControllerPayments = new ColumnController();

		// Maps payment type ids to their names, so the Type column shows names instead of ids.
		var lookup = new CellTextLookup<long>("PyOperationType");
		foreach (var paymentType in PaymentType.GetAll())
		{
			lookup.Lookup.Add(paymentType.Id, paymentType.Name);
		}
		columnControllerPayments.Add(new Column(Translator.GetString("Type"), lookup, 1) { MinWidth = 70 });
		columnControllerPayments.Add(new Column(Translator.GetString("Sell Price"), new CellTextCurrency("PY_Amount", PriceType.PriceSale), 0.1) { MinWidth = 70 });
		columnControllerPayments.Add(new Column(Translator.GetString("Number"), "PY_Number", 0.1) { MinWidth = 70 });
		columnControllerPayments.Add(new Column(Translator.GetString("Date"), new CellTextDate("PY_DateCreated"), 0.1) { MinWidth = 70 });

		// The account lookup is kept in a field so UpdateTotals can reload account names on every
		// selection.
		var paymentAccounts = this.ltvPaymentsCell_Account = new CellTextLookup<long>("PA_Name");
		paymentAccounts.Load(PaymentAccount.GetAllowedToView().Select(o => new KeyValuePair<long, string>(o.Id, o.Name)));
		columnControllerPayments.Add(new Column(Translator.GetString("Account"), paymentAccounts, 1, "PA_Name") { MinWidth = 80 });

		this.ltvPayments.ColumnController = columnControllerPayments;
		this.scwPayments.Add(ltvPayments);
		this.ltvPayments.Show();
	}

	/// <summary>
	/// Restores the last saved query for this page class, if one exists, and gives each filter its
	/// matching saved filter.
	/// </summary>
	private void FillFilter()
	{
		var query = default(DataQuery);
		DocumentQueryState.TryGetByClass(PresentationConstants.QueryStateSale, out query);

		FillFilterItem(filterIdRange, query, this.gridColumnId);
		FillFilterItem(filterDateCreateRange, query, this.gridColumnDateCreate);
		// The creation date filter is then set to today whatever the saved value was, so the page
		// opens on today's sales.
		filterDateCreateRange.SetFilter(DateTime.Today, DateTime.Today, DateRanges.Today);
		FillFilterItem(filterDocumentNumberRange, query, this.gridColumnDateAccrue);
		FillFilterItem(filterDateAccrueRange, query, this.gridColumnDateUpdate);
		FillFilterItem(filterUserAuthorFind, query, this.gridColumnNumber);
		FillFilterItem(filterUserResponsibleFind, query, this.gridColumnNumberDocument);
		FillFilterItem(filterNumberFind, query, this.gridColumnClosed);
		FillFilterItem(filterNumberDocumentFind, query, this.gridColumnDocument);
		FillFilterItem(filterWorkstationChoose, query, this.gridColumnResponsible);
		// A null column means this filter's visibility toggle is tied to no grid column.
		FillFilterItem(filterDocumentNumberChoose, query, null);
		this.tblFilter.ShowAll();

		// Created last, so the filter setup above, including SetFilter, triggers no load. Later
		// filter changes are debounced into a FillGridModel call after a 500 ms delay.
		this.debouncer = new GtkDebounceHelper(FillGridModel, 500);
	}

	/// <summary>
	/// Appends the filter's label and entry as a new table row at index NRows, so rows appear in
	/// call order.
	/// </summary>
	private void FillFilterItem(ReportFilterBase f, DataQuery query, Column column)
	{
		uint index = this.tblFilter.NRows;
		this.tblFilter.Attach((Widget) f.LabelWidget, 0, 1, index, index + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		this.tblFilter.Attach((Widget) f.EntryWidget, 1, 2, index, index + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		// Matching uses only the first filtered field. A saved query with no filter on that field
		// leaves the filter at its defaults.
		var field = f.FilteredFields[0];
		var dataFilter = (query != null) ? query.Filters.FirstOrDefault(o => o.FilteredFields.Contains(field)) : null;
		if (dataFilter != null)
			f.SetDataFilter(dataFilter);
		f.FilterChanged +=
			(o, args) => { this.debouncer?.Signal(); };
		if (column == null) return;
		column.Visible = f.ColumnVisible;
		// Toggling visibility also saves the current query, so the column choice is kept in the
		// saved query state.
		f.ColumnVisibilityToggled +=
			(o, args) =>
			{
				column.Visible = f.ColumnVisible;
				DocumentQueryState.SetByClass(PresentationConstants.QueryStateSale, CreateDataQuery());
			};
	}

	/// <summary>
	/// Shows all three loading panes, builds the query, then loads on a background thread and hands
	/// the result back to the UI thread.
	/// </summary>
	private void FillGridModel()
	{
		SetGridContent(this.iconLoadingGrid);
		SetDetailsContent(this.iconLoadingDetails);
		SetPaymentContent(this.iconLoadingPayments);
		// Built before leaving the UI thread, because it reads the filter widgets.
		var query = this.CreateDataQuery();
		DataHelper.FireAndForget(Work);

		void Work()
		{
			IManageableListModel<SaleDescription> model;
			try
			{
				// The query state is saved before the load, so it is stored even if GetAll then
				// throws.
				DocumentQueryState.SetByClass(PresentationConstants.QueryStateSale, query);
				model = SaleDescription.GetAll(query);
				// The model is handed over on the UI thread, since that step touches widgets.
				ComponentHelper.Invoke(Run, false);
			}
			catch (Exception e)
			{
				// Errors go to GLib's unhandled exception handler as non-terminating. Run is never
				// called, so the panes keep their loading content.
				GLib.ExceptionManager.RaiseUnhandledException(e, false);
			}
			return;

			void Run()
			{
				if (this.gridModel != null) this.gridModel.ListChanged -= this.ListChanged;
				this.gridModel = model;
				this.gridModel.ListChanged += this.ListChanged;
				this.ltvGrid.Model = (IListModel)this.gridModel;
				// An empty result clears the selection and shows the grid's placeholder label
				// instead of the list.
				if (this.gridModel.Count == 0)
				{
					this.ltvGrid.Selection.Clear();
					SetGridContent(this.labelLoadingGrid);
				}
				else
				{
					// The selection survives reloads when still in range; otherwise it is clamped
					// to the last row, and with no selection the first row is chosen. Example:
					// selection at row 12 and a new model of 5 rows selects row 4.
					if (this.ltvGrid.Selection.Count == 0)
					{
						this.ltvGrid.Selection.Select(0);
					}
					else if (this.ltvGrid.Selection[0] >= this.gridModel.Count)
					{
						this.ltvGrid.Selection.Select(this.gridModel.Count - 1);
					}

					SetGridContent(this.scwGrid);
				}

				// Placeholder footers stay until ListChanged computes the totals for the new
				// model.
				this.gridColumnId.FooterText = "---";
				this.gridColumnPriceCost.FooterText = "---";
				this.gridColumnPriceSale.FooterText = "---";
				// Called directly so the panes refresh even when the selected index did not
				// change.
				UpdateTotals();
			}
		}
	}

	/// <summary>
	/// Recomputes footers only for reset notifications with a non-negative NewIndex. Sums run off
	/// the UI thread and are written back through Invoke. The Cost footer shows the sum of Profit
	/// and the Sell Price footer the sum of TotalDB, both formatted as PriceBasic.
	/// </summary>
	private void ListChanged(object o, ListChangedEventArgs e)
	{
		if (e.ListChangedType != ListChangedType.Reset || e.NewIndex < 0) return;
		DataHelper.FireAndForget(
			() =>
			{
				try
				{
					string totalPriceCost = Currency.ToString(this.gridModel.Sum(s => s.Profit), PriceType.PriceBasic), totalPriceSale = Currency.ToString(this.gridModel.Sum(s => s.TotalDB), PriceType.PriceBasic);
					ComponentHelper.Invoke(
						() =>
						{
							this.gridColumnId.FooterText = this.gridModel.Count.ToString();
							this.gridColumnPriceCost.FooterText = totalPriceCost;
							this.gridColumnPriceSale.FooterText = totalPriceSale;
						}, false);
				}
				catch (Exception exception)
				{
					GLib.ExceptionManager.RaiseUnhandledException(exception, false);
				}
			});
	}

	/// <summary>
	/// One filter per control, always in the same order, combined by ReportProvider. The same query
	/// is used both for loading and for the saved state.
	/// </summary>
	private DataQuery CreateDataQuery()
	{
		var dataFilters = new[]
		{
			this.filterIdRange.GetDataFilter(), this.filterDateCreateRange.GetDataFilter(),
			this.filterDocumentNumberRange.GetDataFilter(),
			filterDateAccrueRange.GetDataFilter(), this.filterUserAuthorFind.GetDataFilter(),
			this.filterUserResponsibleFind.GetDataFilter(), this.filterNumberFind.GetDataFilter(),
			this.filterNumberDocumentFind.GetDataFilter(), this.filterWorkstationChoose.GetDataFilter(),
			this.filterDocumentNumberChoose.GetDataFilter()
		};
		return ReportProvider.CreateDataQuery(dataFilters);
	}

	/// <summary>
	/// With no selection, both panes show their placeholder label. Otherwise it loads the sale's
	/// details synchronously on the UI thread, binds details and payments, and sets the detail
	/// footers to the line count and total quantity.
	/// </summary>
	private void UpdateTotals()
	{
		if (this.ltvGrid.Selection.Count == 0)
		{
			SetDetailsContent(this.labelLoadingDetails);
			SetPaymentContent(this.labelLoadingPayments);
		}
		else
		{
			var sale = (SaleDescription)this.gridModel[this.ltvGrid.Selection[0]];
			sale.LoadDetails(true, null);
			var totalQuantity = Quantity.ToString(sale.Details.Sum(o => o.Quantity));

			// Fiscal payments are fetched only while the sale's payment list is empty, so
			// reselecting the same sale object does not query again.
			if (sale.Payments.Count == 0)
			{
				sale.Payments.AddRange(Payment.GetForOperation(sale, PaymentMode.Fiscal));
			}

			this.ltvDetails.Model = new BindingListModel<SaleDescriptionDetail>(sale.Details);
			this.ltbDetailsNumber.FooterText = sale.Details.Count.ToString();
			this.ltbDetailsColumnQuantity.FooterText = totalQuantity;

			// Account names are reloaded on each selection, so the lookup follows the accounts
			// currently allowed to view.
			ltvPaymentsCell_Account.Load(PaymentAccount.GetAllowedToView().Select(o => new KeyValuePair<long, string>(o.Id, o.Name)));
			var binding = new BindingListModel<Payment>(sale.Payments);
			// Maps each payment whose account the user may not view to null; any other item passes
			// through unchanged.
			binding.Adjustment = o =>
			{
				if (!(o is Payment payment))
					return o;
				if (!paymentAccountView.TryGetValue(payment.PaymentAccountId, out var can))
				{
					can = PaymentAccount.CanUserView(payment.PaymentAccountId);
					paymentAccountView.Add(payment.PaymentAccountId, can);
				}

				return can ? o : null;
			};
			this.ltvPayments.Model = binding;
			SetDetailsContent(this.scwDetails);
			SetPaymentContent(this.scwPayments);
		}
	}

	/// <summary>
	/// Swaps the grid pane's single child. A request for the loading animation records a start time
	/// but returns without showing it if the last animation lasted under 1000 ms, so fast reloads
	/// keep the old content instead of flashing. Any other widget ends the timing. Example: the
	/// last load took 300 ms, so the next animation request only records a start, and the next
	/// shown list stores the new duration.
	/// </summary>
	private void SetGridContent(Widget widget)
	{
		if (widget == this.iconLoadingGrid)
		{
			this.gridAnimationStart = DateTime.Now;
			if (this.gridAnimationMinTime != null && this.gridAnimationMinTime < TimeSpan.FromMilliseconds(1000))
				return;
		}
		else if (this.gridAnimationStart != null)
		{
			this.gridAnimationMinTime = DateTime.Now - this.gridAnimationStart;
			this.gridAnimationStart = null;
		}

		// Adds a child only when needed; asking again for the widget already shown does nothing.
		if (this.algGrid.Children.Length == 0)
		{
			this.algGrid.Add(widget);
		}
		else if (this.algGrid.Children[0] != widget)
		{
			// The current child is removed first, because an Alignment holds a single child.
			this.algGrid.Remove(this.algGrid.Children[0]);
			this.algGrid.Add(widget);
		}
	}

	/// <summary>
	/// Same timing and swap logic as SetGridContent, using the details fields, so each pane decides
	/// on its own whether to skip the animation.
	/// </summary>
	private void SetDetailsContent(Widget widget)
	{
		if (widget == this.iconLoadingDetails)
		{
			this.detailsAnimationStart = DateTime.Now;
			if (this.detailsAnimationMinTime != null && this.detailsAnimationMinTime < TimeSpan.FromMilliseconds(1000))
				return;
		}
		else if (this.detailsAnimationStart != null)
		{
			this.detailsAnimationMinTime = DateTime.Now - this.detailsAnimationStart;
			this.detailsAnimationStart = null;
		}

		if (this.algDetails.Children.Length == 0)
		{
			this.algDetails.Add(widget);
		}
		else if (this.algDetails.Children[0] != widget)
		{
			this.algDetails.Remove(this.algDetails.Children[0]);
			this.algDetails.Add(widget);
		}
	}

	/// <summary>
	/// Same timing and swap logic as SetGridContent, using the payment fields.
	/// </summary>
	private void SetPaymentContent(Widget widget)
	{
		if (widget == this.iconLoadingPayments)
		{
			this.paymentsAnimationStart = DateTime.Now;
			if (this.paymentsAnimationMinTime != null && this.paymentsAnimationMinTime < TimeSpan.FromMilliseconds(1000))
				return;
		}
		else if (this.paymentsAnimationStart != null)
		{
			this.paymentsAnimationMinTime = DateTime.Now - this.paymentsAnimationStart;
			this.paymentsAnimationStart = null;
		}

		if (this.algPayments.Children.Length == 0)
		{
			this.algPayments.Add(widget);
		}
		else if (this.algPayments.Children[0] != widget)
		{
			this.algPayments.Remove(this.algPayments.Children[0]);
			this.algPayments.Add(widget);
		}
	}

	/// <summary>
	/// Requires a confirmed license, then opens the selected sale in a WbpSale page, read-only when
	/// the checks below require it.
	/// </summary>
	private void ButtonEdit_Click(object o, EventArgs args)
	{
		var license = LicenseStatusConsumer.GetInstance();
		if (license == null || license.Status != LicenseConsumerStatus.Confirmed)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("Editing sales is not available with the current license."));
			return;
		}
		var operation = (SaleDescription)this.gridModel[this.ltvGrid.Selection[0]];
		bool isReadOnly = false;
		// Returns only when editing is refused without a read-only fallback; if the check sets
		// isReadOnly, the sale still opens, read-only.
		if (!FormHelper.CheckSaleEditingAllowed(operation, ref isReadOnly) && !isReadOnly)
			return;

		if (!isReadOnly)
		{
			// Invoice checks run only for an editable open. Users allowed to edit invoiced sales
			// get a warning; others get a message that may switch the page to read-only through
			// the ref parameter.
			var invoices = operation.GetAllChildDocuments(true).Where(d => d.Type == DocumentType.Invoice).ToList();
			if (invoices.Count > 0)
			{
				if (BusinessDomain.RestrictionTree.HasAccess(PresentationConstants.RestrictionSalesEditWithInvoice))
				{
					FormHelper.ShowWarningEditingInvoicedOperation(operation.Id, invoices[0].Number, "Edit sale document");
				}
				else
				{
					FormHelper.ShowMessageHasInvoice(operation, invoices[0].Number, "Edit sale document", ref isReadOnly, false, DocumentChoiceType.Sale, null);
				}
			}
		}

		try
		{
			// An OperationNotFoundException is caught, and the page stays as it is with no error
			// shown.
			PresentationDomain.MainForm.AddNewPage(new WbpSale(operation.Id).SetReadOnly(isReadOnly), false);
		}
		catch (OperationNotFoundException)
		{
			return;
		}
	}

	/// <summary>
	/// Requires a confirmed license. Invoiced sales are never annulled here: the has-invoice
	/// message is shown and the method returns.
	/// </summary>
	private void ButtonDelete_Click(object o, EventArgs args)
	{
		var license = LicenseStatusConsumer.GetInstance();
		if (license == null || license.Status != LicenseConsumerStatus.Confirmed)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("Deleting sales is not available with the current license."));
			return;
		}
		var operation = (SaleDescription)this.gridModel[this.ltvGrid.Selection[0]];
		var invoices = operation.GetAllChildDocuments(true).Where(d => d.Type == DocumentType.Invoice).ToList();
		bool isReadOnly = false;
		if (invoices.Count > 0)
		{
			FormHelper.ShowMessageHasInvoice(operation, invoices[0].Number, "Delete sale document", ref isReadOnly, true, DocumentChoiceType.Sale, null);
			return;
		}
		var response = Message.ShowDialog(Translator.GetString("Delete sale"), String.Empty, Translator.GetString("Are you sure want to delete this document?"), "DocumentInformationalMessageIcon.bmp", MessageButtons.YesNoWarningDefaultYes);
		if (response != ResponseType.Yes) return;
		// The sale is annulled through the workflow manager rather than removed directly, then the
		// grid is reloaded to reflect the change.
		PresentationDomain.WorkflowManager.AnnulSaleAndPrint(operation.GetSale());
		FillGridModel();
	}

	/// <summary>
	/// The filter pane's visibility follows the toggle state, and the button label switches between
	/// two texts.
	/// </summary>
	private void ButtonFilter_Toggled(object o, EventArgs args)
	{
		this.scwFilter.Visible = this.btnFilter.Active;
		this.btnFilter.SetChildLabelText(this.btnFilter.Active
			? Translator.GetString("Filter")
			: Translator.GetString("Hide filter"));
	}

	/// <summary>
	/// Identifies the sale to the entity editor by its operation type and id on the Sales table.
	/// The grid is not reloaded afterwards.
	/// </summary>
	private void ButtonPayment_Click(object o, EventArgs args)
	{
		var operation = (SaleDescription)this.gridModel[this.ltvGrid.Selection[0]];
		var payment = new SourceItemId(DbTable.Sales)
		{
			{DataField.OperationType, operation.OperationType}, {DataField.OperationId, operation.Id}
		};
		EntityEditor.OpenEntityForEdit(payment);
	}

	private void GridRowActivated(object o, Warehouse.Data.RowActivatedArgs args)
	{
		// Activating a row reuses Edit only when Edit is enabled, so the same permission and
		// row-type rules apply.
		if (this.btnEdit.Sensitive) this.btnEdit.Click();
	}

	public override void Dispose()
	{
		// Disposes the debouncer and clears the field, so later filter signals through the
		// null-conditional call do nothing.
		this.debouncer.Dispose();
		this.debouncer = null;
		base.Dispose();
	}

	private void ButtonClose_Click(object o, EventArgs args) => base.RequestClose();

	/// <summary>
	/// Reloads with the current filter values.
	/// </summary>
	private void ButtonRefresh_Click(object o, EventArgs args) => FillGridModel();
}

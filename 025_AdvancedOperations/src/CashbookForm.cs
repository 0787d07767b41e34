/*
 * Shows a cashbook as two grids: a filterable list of payments with income and expense totals and
 * a balance equation in the footer, and a summary of totals grouped by the toggled fields. Filter
 * widgets in a side table build a DataQuery. A change is debounced by 500 ms and then goes to
 * OnReportStateChanged. That method hands a DataLoader to DataHelper.FireAndForget, and the loader
 * posts payments and balances back through ComponentHelper.Invoke. UpdateReport refreshes the
 * summary the same way, either chained after a grid load or on its own. Toolbar handlers check the
 * license, open dialogs to create, edit, delete, transfer, audit or print payments, and most of
 * them reload both grids after committing. A dictionary keyed by payment account id caches view
 * permission, and both grids use it to hide rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using GLib;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Reporting;
using Warehouse.Presentation.Dialogs;

internal sealed class CashbookForm : WbpBase
{
    #region Ui Management

    [Widget]
    private HBox hboRoot;
    [Widget]
    private ScrolledWindow scwFilter;
    [Widget]
    private Table tblFilter;
    [Widget]
    private Alignment algGrid;
    [Widget]
    private ScrolledWindow scwGrid;
    [Widget]
    private ToggleButton btnFilter;
    [Widget]
    private Label lblCurrentBalances;
    [Widget]
    private ToggleButton btnGroupByPaymentAccount;
    [Widget]
    private ToggleButton btnGroupByTurnoverType;
    [Widget]
    private ToggleButton btnGroupByPaymentType;
    [Widget]
    private ToggleButton btnGroupByLocation;
    [Widget]
    private Alignment algSummary;
    [Widget]
    private ScrolledWindow scwSummary;
    [Widget]
    private Button btnDocument;
    [Widget]
    private Button btnClose;
    [Widget]
    private Button btnNew;
    [Widget]
    private Button btnEdit;
    [Widget]
    private Button btnDelete;
    [Widget]
    private Button btnCashOrder;
    [Widget]
    private Button btnTransfer;
    [Widget]
    private Button btnMoneyAudit;
    [Widget]
    private Button btnRefresh;
    [Widget]
    private Button btnExport;
    [Widget]
    private Alignment algIcon;

    /// <summary>
    /// The payments grid allows single selection only, so handlers read just the first selected
    /// index. Its footer row carries the income and expense totals and the balance text placed by
    /// SetFooterAmounts.
    /// </summary>
    private readonly ListView _listViewPayments = new ListView
        {
            Name = StringResolver.ResolveString(-1290936580),
            FooterVisible = true,
            AllowMultipleSelect = false
        };
    /// <summary>
    /// Set by DataLoader.LoadPayments to whether the query just loaded already involved payment
    /// number or payment date. The toggle handler in InitializeFilterColumnToggle reads it to skip
    /// needless reloads.
    /// </summary>
    private bool _ignoreColumnVisibilityToggle;
    /// <summary>
    /// Replaced on every grid load. The selection indexes in the payments grid refer to this list,
    /// so handlers bound-check them against Count before indexing.
    /// </summary>
    private IManageableListModel<Payment> _bindingListPayments;
    private Column _colDocumentNumber;
    private Column _colDocumentDate;
    private Column _colOperationType;
    private Column _colPaymentNumber;
    private Column _colPaymentDate;
    private Column _colPartnerName;
    private Column _colPartnerPosition;
    private Column _colLocation;
    private Column _colDocumentRemarks;
    private Column _colPaymentTurnoverTypeId;
    private Column _colPaymentTypeId;
    private Column _colPaymentAccountId;
    private Column _colIncome;
    private Column _colExpense;

    /// <summary>
    /// The summary grid is filled by UpdateReportAsync from PaymentAccountSummary rows. It is
    /// independent of the filter pane.
    /// </summary>
    private readonly ListView _listViewSummary = new ListView
        {
            Name = StringResolver.ResolveString(-1291012295),
            FooterVisible = true,
            AllowMultipleSelect = false
        };
    private Column _colPaymentAccountIdSummary;
    private Column _colPaymentAccountTurnoverTypeSummary;
    private Column _colPaymentTypeSummary;
    private Column _colLocationSummary;
    private Column _colIncomeSummary;
    private Column _colExpenseSummary;
    private Column _colBalanceSummary;

    public CashbookForm()
    {
        // Must run before anything else here, because the [Widget] fields used below are only set
        // once the Glade layout is loaded into this instance.
        ComponentHelper.LoadLocalGlade(this, StringResolver.ResolveString(-1291012336), StringResolver.ResolveString(-1291012946));
        Add(hboRoot);
        // Escape closes the page from either the root box or the outer key handler. Other keys go
        // to FormHelper.TryHandleKeyPress.
        hboRoot.KeyPressEvent += OnKeyPressJustHandled;
        OuterKeyPressed += OnKeyPressJustHandled;

        var tempImage = FormHelper.LoadImage(StringResolver.ResolveString(-1290973596));
        algIcon.Add(tempImage);
        tempImage.Show();

        // New, Transfer and Money audit depend only on access rights, so their sensitivity is set
        // once. Edit and delete rights are kept in flags because those buttons also need a
        // selection (see OnPaymentSelectionChanged).
        btnNew.Sensitive = BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291007483));
        _allowToEdit = BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291007388));
        _allowToDelete = BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291007420));
        btnTransfer.Sensitive = BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291007066));
        btnMoneyAudit.Sensitive = BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291007102));
        // Two separate animation images are loaded, one for the grid pane and one for the summary
        // pane, because a GTK widget can sit in only one container at a time.
        _animationTimer = FormHelper.LoadAnimation(StringResolver.ResolveString(-1290988646));
        _animationTimer.Show();
        _animationProcess = FormHelper.LoadAnimation(StringResolver.ResolveString(-1290988646));
        _animationProcess.Show();

        // The order matters. The payment columns must exist before InitializeFilter, since
        // InitializeFilterPart binds each filter to its column and skips the binding when the
        // column is null. The summary control comes last and attaches its toggle handlers only
        // after restoring button states.
        CreateListViewPaymentsControl();
        InitializeFilter();
        CreateListViewSummaryControl();

        btnClose.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290942871)));
        btnDocument.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290965334)));
        btnExport.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1291012932)));
        btnNew.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1291021025)));
        btnEdit.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290987802)));
        btnDelete.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1291021655)));
        btnFilter.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1291012987)));
        btnCashOrder.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1291012882)));
        btnTransfer.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1291016948)));
        btnMoneyAudit.SetChildImage(FormHelper.LoadLocalImage(StringResolver.ResolveString(-1291012879)));
        btnRefresh.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290989867)));

        btnClose.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290944216)));
        btnDocument.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290965326)));
        btnExport.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291008782)));
        btnNew.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290939193), StringResolver.ResolveString(-1291008440)));
        btnEdit.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290944164)));
        btnDelete.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290941117)));
        btnFilter.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291013061)));
        btnCashOrder.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291013114)));
        btnTransfer.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291008426)));
        btnMoneyAudit.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291008091)));
        btnRefresh.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290989881)));
        lblCurrentBalances.SetText(Translator.GetString(StringResolver.ResolveString(-1291013097)));
        btnGroupByPaymentAccount.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291012994)));
        btnGroupByTurnoverType.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291013027)));
        btnGroupByPaymentType.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291012702)));
        btnGroupByLocation.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1291012730)));

        // The first load also refreshes the summary. It runs before the button handlers are
        // attached, which does not matter because it only reads filter state.
        OnReportStateChanged(true);

        btnClose.Clicked += (o, args) => RequestClose();
        // Prints the payment grid with the filter and balance text from GetFilterSummary, then
        // previews the summary grid as a second report.
        btnDocument.Clicked += (o, args) =>
        {
            var reportDocument = new Report { ReportName = Translator.GetString(StringResolver.ResolveString(-1291008392)) };
            reportDocument.Date = BusinessDomain.Now;
            reportDocument.FilterSummary = GetFilterSummary();
            reportDocument.SetReportDetails(_listViewPayments.ToDataTable(true));
            FormHelper.PrintPreviewObject(reportDocument);
            PrintSummary(_listViewSummary);
        };
        btnExport.Clicked += OnBtnExportClicked;
        btnNew.Clicked += OnBtnNew;
        btnEdit.Clicked += OnBtnEdit;
        btnDelete.Clicked += OnBtnDelete;
        btnFilter.Toggled += OnBtnFilterToggled;
        btnCashOrder.Clicked += OnBtnCashOrder;
        btnTransfer.Clicked += OnBtnTransfer;
        btnMoneyAudit.Clicked += OnBtnMoneyAudit;
        btnRefresh.Clicked += OnBtnRefreshClicked;

        // Runs after the whole UI is built, so the license dialog appears over a complete page.
        WarnListViewNotAvailable();
    }

    /// <summary>
    /// The same translated title is used for the printed report and the export name.
    /// </summary>
    public override string PageTitle { get { return Translator.GetString(StringResolver.ResolveString(-1291008392)); } }
    public override string PageDescription { get { return StringResolver.ResolveString(-1291012626); } }

    private void OnBtnExportClicked(object o, EventArgs args)
    {
        // Summary columns are not included
        var table = _listViewPayments.ToDataTable(false);

        // Insert a visible footer if it was visible and application has rows
        if (_listViewPayments.FooterVisible && table.Rows.Count > 0 &&
            _colFooterForeground != null && !string.IsNullOrEmpty(_colFooterForeground.FooterText))
        {
            // Put the footer text in the first text field of the last row
            var destinationRow = table.Rows[table.Rows.Count - 1];
            // Scans left to right and writes only into the first string-typed column. If the table
            // has no string column, the footer text is dropped from the export.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (table.Columns[i].DataType == typeof (string))
                {
                    // Replaces the last row's value in that column. For example, if column 0 is a
                    // date and column 1 is a string, the last row's column 1 value becomes the
                    // balance text.
                    destinationRow[i] = _colFooterForeground.FooterText;
                    break;
                }
            }
        }

        // Output a table with headers and footers, when available
        var exchange = new DataExchangeSet(Translator.GetString(StringResolver.ResolveString(-1291008392)), table, _listViewPayments.FooterVisible, null, null,  null);
        FormHelper.ExportData<object>(new FileNameFormat(StringResolver.ResolveString(-1290956825)), Translator.GetString(StringResolver.ResolveString(-1291008392)), exchange);
    }

    private void OnKeyPressJustHandled(object o, KeyPressEventArgs args)
    {
        if (args.Event.Key == Gdk.Key.Escape)
        {
            RequestClose();
        }
        else
        {
            FormHelper.TryHandleKeyPress(o, args, StringResolver.ResolveString(-1291012620));
        }
    }

    #endregion

    /// <summary>
    /// Shows the license error at most once. It stops early if feature flag 09 is already set or
    /// the license is active, and it sets the flag right after showing the dialog so later pages
    /// stay silent.
    /// </summary>
    static void WarnListViewNotAvailable()
    {
        if (LicenseStatusConsumer.GetFeatureFlag09())
        {
            return;
        }

        var licenseWrapper = LicenseStatusConsumer.GetInstance();
        if (licenseWrapper != null && licenseWrapper.Status == LicenseConsumerStatus.Active)
        {
            return;
        }

        LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291012672)));
        LicenseStatusConsumer.SetFeatureFlag09(true);
    }

    #region Filter Pane

    /// <summary>
    /// The twelve filters below appear in the filter table in the order InitializeFilter attaches
    /// them. GetReportState and GetFilterSummary list them in the same order.
    /// </summary>
    private readonly ReportFilterRange _filterRangeDocumentNumber = new ReportFilterRange(false, true, DataFilterLabel.LocalDocumentNumber, DataField.DocumentNumberLocal);
    private readonly ReportFilterDateRange _filterDateRangeDate = new ReportFilterDateRange(false, true, DataFilterLabel.DocumentDate, DataField.DocumentDate);
    private readonly ReportFilterChoose<int> _filterChooseOperationType = new ReportFilterChoose<int>(false, true, Operation.GetAllWithPaymentFilters(), DataFilterLabel.OperationType, DataField.OperationType);

    /// <summary>
    /// Payment number and payment date are the two filters checked by IsPassingAnyFilter. Toggling
    /// their columns can trigger a reload through InitializeFilterColumnToggle.
    /// </summary>
    private readonly ReportFilterRange _filterRangePaymentNumber = new ReportFilterRange(false, false, DataFilterLabel.PaymentNumber, DataField.PaymentNumber);        
    private readonly ReportFilterDateRange _filterDateRangePaymentDate = new ReportFilterDateRange(false, false, DataFilterLabel.PaymentDate, DataField.PaymentDate) { LabelText = Translator.GetString(StringResolver.ResolveString(-1291012341)) };
    private readonly ReportFilterFind _filterFindPartner = new ReportFilterFind(false, true, DataFilterLabel.Partner, DataField.PartnerName);
    private readonly ReportFilterFind _filterFindPosition = new ReportFilterFind(false, true, DataFilterLabel.PartnerPosition, DataField.PartnerPosition);
    private readonly ReportFilterFind _filterFindLocation = new ReportFilterFind(false, true, DataFilterLabel.Location, DataField.LocationName);
    private readonly ReportFilterFind _filterFindDocumentRemarks = new ReportFilterFind(false, true, DataFilterLabel.DocumentRemarks, DataField.DocumentRemarks);
    /// <summary>
    /// The three lookup choosers set InvalidValue to -1.
    /// </summary>
    private readonly ReportFilterChoose<long> _filterChoosePaymentTurnoverTypeId = new ReportFilterChoose<long>(false, false, TurnoverType.GetAllFilters(), DataFilterLabel.TurnoverType, DataField.TurnoverTypeId) { InvalidValue = -1 };
    private readonly ReportFilterChoose<long> _filterChoosePaymentTypeId = new ReportFilterChoose<long>(false, false, PaymentType.GetAllFilters(), DataFilterLabel.PaymentType, DataField.PaymentTypeId) { InvalidValue = -1 };
    private readonly ReportFilterChoose<long> _filterChoosePaymentAccountId = new ReportFilterChoose<long>(false, false, PaymentAccount.GetAllFilters(), DataFilterLabel.PaymentCashBox, DataField.PaymentAccountId) { InvalidValue = -1};

    /// <summary>
    /// Read-only after construction. OnPaymentSelectionChanged combines them with "has a selection"
    /// to set the edit, delete and cash order buttons.
    /// </summary>
    private readonly bool _allowToEdit;
    private readonly bool _allowToDelete;

    /// <summary>
    /// Created at the end of InitializeFilter. Dispose sets it to null, and DataLoader checks for
    /// that null to discard results that arrive after the page has closed.
    /// </summary>
    private DebounceHelper _reportRefreshIfNeeded;
    /// <summary>
    /// Shared cache for PaymentAllowToAccess (payment grid rows) and
    /// CanUserViewCashBookEntryPaymentAccount (summary rows). Each account id is looked up through
    /// PaymentAccount.CanUserView at most once for this form.
    /// </summary>
    private readonly Dictionary<long, bool> _userCanViewCashBookEntryPaymentAccounts = new Dictionary<long, bool>();

    /// <summary>
    /// The column whose footer currently holds the spanning balance text. SetFooterAmounts resets
    /// its span and text before choosing a new one, because column visibility may have changed in
    /// between.
    /// </summary>
    private Column _colFooterForeground;
    /// <summary>
    /// These four hold the values from the last applied grid load. GetFilterSummary reprints them
    /// for the report header, so they reflect the last load, not filter edits still waiting in the
    /// debouncer.
    /// </summary>
    private DateTime? _dateFrom;
    private double _balanceBeforeSelectedDateRange;
    private double _balanceFilteredTotal;
    private double _balanceTotal;

    private readonly Image _animationTimer;
    /// <summary>
    /// Start time of the current grid load, or null when no load is in progress.
    /// </summary>
    private DateTime? _gridLoadStarted;
    /// <summary>
    /// Duration of the last completed grid load. ShowInGrid uses it to skip the animation when the
    /// last load was quick.
    /// </summary>
    private TimeSpan? _gridLoadDuration;
    private readonly Image _animationProcess;
    /// <summary>
    /// The summary pane's counterparts of the grid timing fields, used the same way by
    /// ShowInSummary.
    /// </summary>
    private DateTime? _summaryLoadStarted;
    private TimeSpan? _summaryLoadDuration;

    #endregion

    #region Initialization

    private void InitializeFilter()
    {
        DataQuery query = null;
        // If no query was stored for this class, query stays null and every filter keeps its
        // default.
        DocumentQueryState.TryGetByClass(StringResolver.ResolveString(-1291012310), out query);
        InitializeFilterPart(_filterRangeDocumentNumber, query, _colDocumentNumber);
        InitializeFilterPart(_filterDateRangeDate, query, _colDocumentDate);
        InitializeFilterPart(_filterChooseOperationType, query, _colOperationType);
        InitializeFilterPart(_filterRangePaymentNumber, query, _colPaymentNumber);
        InitializeFilterPart(_filterDateRangePaymentDate, query, _colPaymentDate);
        InitializeFilterPart(_filterFindPartner, query, _colPartnerName);
        InitializeFilterPart(_filterFindPosition, query, _colPartnerPosition);
        InitializeFilterPart(_filterFindLocation, query, _colLocation);
        InitializeFilterPart(_filterFindDocumentRemarks, query, _colDocumentRemarks);
        InitializeFilterPart(_filterChoosePaymentTurnoverTypeId, query, _colPaymentTurnoverTypeId);
        InitializeFilterPart(_filterChoosePaymentTypeId, query, _colPaymentTypeId);
        InitializeFilterPart(_filterChoosePaymentAccountId, query, _colPaymentAccountId);
        tblFilter.ShowAll();

        // Only the payment number and payment date filters get the reload-on-toggle handler. The
        // other columns are just shown or hidden without refetching.
        InitializeFilterColumnToggle(_filterRangePaymentNumber);
        InitializeFilterColumnToggle(_filterDateRangePaymentDate);

        // Filter edits reload only the payment grid (refreshSummary false), because
        // UpdateReportAsync builds the summary from the grouping buttons alone, not from the
        // filter query.
        _reportRefreshIfNeeded = new GtkDebounceHelper(() =>
        {
            OnReportStateChanged(false);
        }, 500d);
    }

    /// <summary>
    /// Adds a report control to the reporting pane, and also stores the related column that should be toggled when
    /// the visibility is changed. Optionally, loads a stored filter state.
    /// </summary>
    private void InitializeFilterPart(ReportFilterBase report, DataQuery state, Column column)
    {
        // NRows is used as the next free row, so each call appends a label and entry pair below
        // the previous one.
        var rowNumber = tblFilter.NRows;
        tblFilter.Attach(report.LabelWidget, 0, 1, rowNumber, rowNumber + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        tblFilter.Attach(report.EntryWidget, 1, 2, rowNumber, rowNumber + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        // Populate the filter with values stored in application state
        DbField fieldFilter = report.FilteredFields[0];
        var outFilter = state != null
                            ? state.Filters.FirstOrDefault(item => item.FilteredFields.Contains(fieldFilter))
                            : null;
        if (outFilter != null)
        {
            report.SetDataFilter(outFilter);
        }

        // The lambda reads _reportRefreshIfNeeded when the event fires, not when it is attached.
        // This is why it works even though the debouncer is created after these calls.
        report.FilterChanged += (sender, args) => _reportRefreshIfNeeded.Signal();

        if (column == null)
        {
            return;
        }

        // Sets the initial visibility from the filter, which may come from restored state, and
        // keeps it in sync afterwards. Each toggle also saves the whole filter state.
        column.Visible = report.ColumnVisible;
        report.ColumnVisibilityToggled += (sender, args) =>
            {
                column.Visible = report.ColumnVisible;
                DocumentQueryState.SetByClass(StringResolver.ResolveString(-1291012310), GetReportState());
            };
    }

    /// <summary>
    /// Reflows the grid as needed when toggling between hidden and visible
    /// </summary>
    private void InitializeFilterColumnToggle(ReportFilterBase report)
    {
        // This handler is attached after the one from InitializeFilterPart, so the column is
        // already updated. Example: if the last load had no payment filters, the ignore flag is
        // false, and turning on the payment date column makes IsPassingAnyFilter true, so a reload
        // follows. Turning it off again does not reload, because that load set the ignore flag to
        // true.
        report.ColumnVisibilityToggled += (sender, args) =>
            {
                if (!_ignoreColumnVisibilityToggle && IsPassingAnyFilter())
                {
                    _reportRefreshIfNeeded.Signal();
                }
            };
    }

    private void CreateListViewPaymentsControl()
    {
        var controller = new ColumnController();
        // Maps operation type numbers to translated names for the operation type column. Enum
        // values of zero or below are left out.
        var turnoverTypeFilters = new CellTextLookup<Int32>(StringResolver.ResolveString(-1290948176));
        foreach (OperationType operationType in Enum.GetValues(typeof(OperationType)))
        {
            if ((Int32)operationType > 0)
            {
                turnoverTypeFilters.Lookup.Add((Int32)operationType, Translator.GetOperationTypeGlobalName(operationType));
            }
        }

        _colDocumentNumber = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290997479)), new CellTextDocumentNumber(StringResolver.ResolveString(-1291013433)), 1.0, StringResolver.ResolveString(-1291013433)) { MinWidth = 70 });
        _colDocumentDate = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290933161)), new CellTextDate(StringResolver.ResolveString(-1290933161)), 1.0, StringResolver.ResolveString(-1290933161)) { MinWidth = 80 });
        _colOperationType = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290948196)), turnoverTypeFilters, 1.0, StringResolver.ResolveString(-1290948176)) { MinWidth = 70 });
        _colPaymentNumber = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290953745)), new CellTextDocumentNumber(StringResolver.ResolveString(-1291013423)), 1.0, StringResolver.ResolveString(-1291013433)) { MinWidth = 70 });
        _colPaymentDate = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013570)), new CellTextDate(StringResolver.ResolveString(-1291013622)), 1.0, StringResolver.ResolveString(-1290933161)) { MinWidth = 80 });
        _colPartnerName = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290956418)), StringResolver.ResolveString(-1290956436), 5.0, StringResolver.ResolveString(-1290956436)) { MinWidth = 80 });
        _colPartnerPosition = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290951600)), StringResolver.ResolveString(-1290951600), 5.0, StringResolver.ResolveString(-1290951600)) { MinWidth = 80 });
        _colLocation = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290940784)), StringResolver.ResolveString(-1290961388), 3.0, StringResolver.ResolveString(-1290961388)) { MinWidth = 80 });
        _colDocumentRemarks = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290992398)), StringResolver.ResolveString(-1291013611), 3.0, StringResolver.ResolveString(-1291013611)) { MinWidth = 80 });
        // The turnover type column shows CashbookType names, keyed by id, for the values in that
        // column.
        var lookup1 = new CellTextLookup<long>(StringResolver.ResolveString(-1291013532));
        lookup1.Load(CashbookType.GetAll().Select(o => new KeyValuePair<long, string>(o.Id, o.Name)));
        _colPaymentTurnoverTypeId = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013519)), lookup1, 2.0, StringResolver.ResolveString(-1291013532)) { MinWidth = 80 });
        var lookup2 = new CellTextLookup<long>(StringResolver.ResolveString(-1290991959));
        lookup2.Load(PaymentType.GetAll().Select(o => new KeyValuePair<long, string>(o.Id, o.Name)));
        _colPaymentTypeId = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013539)), lookup2, 2.0, StringResolver.ResolveString(-1290991959)) { MinWidth = 80 });
        // Only accounts the user may view are loaded. An id outside this set has no name entry in
        // the lookup.
        var lookup3 = new CellTextLookup<long>(StringResolver.ResolveString(-1291013208));
        lookup3.Load(PaymentAccount.GetAllowedToView().Select(o => new KeyValuePair<long, string>(o.Id, o.Name)));
        _colPaymentAccountId = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013193)), lookup3, 2.0, StringResolver.ResolveString(-1291013208)) { MinWidth = 80 });
        // Income and expense columns are built first and added later, so their footer cells can be
        // right-aligned before they join the controller.
        var incomeCell = new CellTextCurrency(StringResolver.ResolveString(-1291013219), PriceType.Income);
        _colIncome = new Column(Translator.GetString(StringResolver.ResolveString(-1291013219)), incomeCell, 1.0, StringResolver.ResolveString(-1291013219)) { MinWidth = 80 };
        _colIncome.FooterCell.Alignment = Pango.Alignment.Right;
        controller.Add(_colIncome);
        var expenseCell = new CellTextCurrency(StringResolver.ResolveString(-1291013230), PriceType.Income);
        _colExpense = new Column(Translator.GetString(StringResolver.ResolveString(-1291013230)), expenseCell, 1.0, StringResolver.ResolveString(-1291013230)) { MinWidth = 80 };
        _colExpense.FooterCell.Alignment = Pango.Alignment.Right;
        controller.Add(_colExpense);
        _listViewPayments.ColumnController = controller;
        _listViewPayments.Selection.Changed += OnPaymentSelectionChanged;
        // Double-click or Enter on a row acts as Edit, but only when the Edit button is enabled.
        _listViewPayments.RowActivated += (sender, args) =>
            {
                if (btnEdit.Sensitive)
                {
                    btnEdit.Click();
                }
            };
        scwGrid.Add(_listViewPayments);
        _listViewPayments.Show();
    }

    private void CreateListViewSummaryControl()
    {
        var controller = new ColumnController();
        // The four grouping columns are shown or hidden to match the grouping buttons. The summary
        // rows themselves come from PaymentAccountSummary.GetAll with the same flags.
        _colPaymentAccountIdSummary = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013193)), StringResolver.ResolveString(-1291013152), 0.1, StringResolver.ResolveString(-1291013152)) { MinWidth = 80 });
        _colPaymentAccountTurnoverTypeSummary = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013519)), StringResolver.ResolveString(-1291013175), 0.1, StringResolver.ResolveString(-1291013175)) { MinWidth = 80 });
        _colPaymentTypeSummary = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013539)), StringResolver.ResolveString(-1291013168), 0.1, StringResolver.ResolveString(-1291013168)) { MinWidth = 80 });
        _colLocationSummary = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290940784)), StringResolver.ResolveString(-1290961388), 0.1, StringResolver.ResolveString(-1290961388)) { MinWidth = 80 });
        _colIncomeSummary = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013219)), new CellTextCurrency(StringResolver.ResolveString(-1291013219), PriceType.Income), 0.1) { MinWidth = 80 });
        _colIncomeSummary.FooterCell.Alignment = Pango.Alignment.Right;
        _colExpenseSummary = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1291013230)), new CellTextCurrency(StringResolver.ResolveString(-1291013230), PriceType.Income), 0.1) { MinWidth = 80 });
        _colExpenseSummary.FooterCell.Alignment = Pango.Alignment.Right;
        _colBalanceSummary = controller.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290997053)), new CellTextCurrency(StringResolver.ResolveString(-1290997053), PriceType.Income), 0.1) { MinWidth = 80 });
        _colBalanceSummary.FooterCell.Alignment = Pango.Alignment.Right;
        _listViewSummary.ColumnController = controller;
        scwSummary.Add(_listViewSummary);
        _listViewSummary.Show();

        // Load last state
        var state = Configuration.Addin;
        _colPaymentAccountIdSummary.Visible = state.CashbookSummaryGroupByPaymentAccount;
        _colPaymentAccountTurnoverTypeSummary.Visible = state.CashbookSummaryGroupByTurnoverType;
        _colPaymentTypeSummary.Visible = state.CashbookSummaryGroupByPaymentType;
        _colLocationSummary.Visible = state.CashbookSummaryGroupByLocation;
        btnGroupByPaymentAccount.Active = state.CashbookSummaryGroupByPaymentAccount;
        btnGroupByTurnoverType.Active = state.CashbookSummaryGroupByTurnoverType;
        btnGroupByPaymentType.Active = state.CashbookSummaryGroupByPaymentType;
        btnGroupByLocation.Active = state.CashbookSummaryGroupByLocation;

        // Bind user controls and state
        btnGroupByPaymentAccount.Toggled += OnBtnGroupByPaymentAccounttoggled;
        btnGroupByTurnoverType.Toggled += OnBtnGroupByPaymentAccounttoggled;
        btnGroupByPaymentType.Toggled += OnBtnGroupByPaymentAccounttoggled;
        btnGroupByLocation.Toggled += OnBtnGroupByPaymentAccounttoggled;
    }

    #endregion

    /// <summary>
    /// Called by the debouncer (summary false), by the refresh button, and by the constructor and
    /// dialog commits (summary true). It builds a DataLoader and hands it off through
    /// FireAndForget.
    /// </summary>
    void OnReportStateChanged(bool refreshSummary)
    {
        var loader = new DataLoader(this, refreshSummary);
        // The grid animation may be skipped if the last load was quick. The summary animation is
        // started only when the summary will also reload.
        ShowInGrid(_animationTimer);
        if (loader.refreshSummary)
        {
            ShowInSummary(_animationProcess);
        }
        // The query and the balance date are read from the widgets here, before the hand-off, so
        // the loader works from a snapshot of the filter state.
        loader.query = GetReportState();
        // The opening balance date is the first value of the document date filter, and only if it
        // is a DateTime. An empty or open-start range gives null, and the footer then shows only
        // the total.
        DataFilter dateFilter = _filterDateRangeDate.GetDataFilter();
        loader.balanceDate = dateFilter.Values.Length != 0 && dateFilter.Values[0] is DateTime
            ? (DateTime) dateFilter.Values[0]
            : (DateTime?) null;
        DataHelper.FireAndForget(loader.LoadPayments);
    }

    /// <summary>
    /// Used as the payment list's Adjustment. Returning null for an account the user cannot view
    /// removes that payment. The result is cached per account id.
    /// </summary>
    Payment PaymentAllowToAccess(Payment item)
    {
        bool allowed;
        if (!_userCanViewCashBookEntryPaymentAccounts.TryGetValue(item.PaymentAccountId, out allowed))
        {
            allowed = PaymentAccount.CanUserView(item.PaymentAccountId);
            _userCanViewCashBookEntryPaymentAccounts.Add(item.PaymentAccountId, allowed);
        }

        return allowed ? item : null;
    }

    /// <summary>
    /// Called after a grid load. It puts the balance text into the footer of the first visible
    /// column, spanning all visible columns before Income.
    /// </summary>
    void SetFooterAmounts(DateTime? reportDateFrom, double balanceBeforeDateFrom, double balanceFiltered, double balanceTotal)
    {
        // Reset the cell that held the previous footer
        if (_colFooterForeground != null)
        {
            _colFooterForeground.FooterCell.ColumnSpan = 1;
            _colFooterForeground.FooterText = string.Empty;
        }

        // Find first visible column, count visible columns before the amounts
        Column colFirstVisible = null;
        int columnSpan = 0;

        // Iterates the columns in controller order and stops at the Income column. Example:
        // Number, Date and Partner are visible and Location is hidden. Then Number is the first
        // visible column and columnSpan is 3.
        foreach (var col in _listViewPayments.ColumnController)
        {
            if (col == _colIncome)
            {
                break; // stop as soon as the amount columns begin
            }

            if (!col.Visible)
            {
                continue; // not a visible column
            }

            if (colFirstVisible == null)
            {
                colFirstVisible = col;
            }

            columnSpan++;
        }

        // If every column before Income is hidden, no footer text is set and _colFooterForeground
        // keeps the column that was reset above.
        if (colFirstVisible == null)
        {
            return; // No visible columns
        }

        colFirstVisible.FooterCell.ColumnSpan = Math.Max(1, columnSpan);

        // Show the full equation if a date is applied
        if (reportDateFrom.HasValue)
        {
            // Zero or positive period amounts get a resolved prefix string. Negative amounts are
            // formatted without it. GetFilterSummary repeats this logic and must stay in step.
            string balanceFilteredText = balanceFiltered >= 0 
                ? (StringResolver.ResolveString(-1290936049) + Currency.ToString(balanceFiltered))
                : Currency.ToString(balanceFiltered);

            // Builds the opening, period and closing equation. Example: opening 100, period -30,
            // total 70.
            colFirstVisible.FooterText =
                string.Format(StringResolver.ResolveString(-1291013314),
                    Translator.GetString(StringResolver.ResolveString(-1291013353)),
                    Currency.ToString(balanceBeforeDateFrom),
                    Translator.GetString(StringResolver.ResolveString(-1291013250)),
                    balanceFilteredText,
                    Translator.GetString(StringResolver.ResolveString(-1291013299)),
                    Currency.ToString(balanceTotal)
                );
        }

            // Show only the total when no date is applied
        else
        {
            // Without a date only the total is shown, because no opening balance was computed.
            colFirstVisible.FooterText = string.Format(StringResolver.ResolveString(-1291013286),
                Translator.GetString(StringResolver.ResolveString(-1291013299)), Currency.ToString(balanceTotal));
        }

        _colFooterForeground = colFirstVisible;
    }

    /// <summary>
    /// Opens the cash order's print dialog and previews the resulting document. Payments without
    /// a turnover type print nothing.
    /// </summary>
    static void ImportOperation(Payment payment)
    {
        if (payment.TurnoverType == null)
        {
            return;
        }

        // This version's turnover types have no transfer base types (the debit cash order's), so
        // every payment of a turnover type prints on the credit cash order.
        using (var form = new CreditCashOrderDialog(payment))
        {
            if ((int)form.Run() == (Int32)ResponseType.Ok)
            {
                FormHelper.PrintPreviewObject(form.GetDocument());
            }
        }
    }

    /// <summary>
    /// Static helper that prints any list view as a report dated now. Unlike the payments report,
    /// it carries no filter summary.
    /// </summary>
    private static void PrintSummary(ListView view)
    {
        var reportDocument = new Report { ReportName = Translator.GetString(StringResolver.ResolveString(-1291008392)) };
        reportDocument.Date = BusinessDomain.Now;
        reportDocument.SetReportDetails(view.ToDataTable(true));
        FormHelper.PrintPreviewObject(reportDocument);
    }

    /// <summary>
    /// The order here is the order of filters in the stored query, and the same twelve filters are
    /// listed in GetFilterSummary. A new filter must be added here, there, and in InitializeFilter.
    /// </summary>
    private DataQuery GetReportState()
    {
        return new DataQuery(new DataFilter[]
                             {
                                 _filterRangeDocumentNumber.GetDataFilter(),
                                 _filterDateRangeDate.GetDataFilter(),
                                 _filterChooseOperationType.GetDataFilter(),
                                 _filterRangePaymentNumber.GetDataFilter(),
                                 _filterDateRangePaymentDate.GetDataFilter(),
                                 _filterFindPartner.GetDataFilter(),
                                 _filterFindPosition.GetDataFilter(),
                                 _filterFindLocation.GetDataFilter(),
                                 _filterFindDocumentRemarks.GetDataFilter(),
                                 _filterChoosePaymentTurnoverTypeId.GetDataFilter(),
                                 _filterChoosePaymentTypeId.GetDataFilter(),
                                 _filterChoosePaymentAccountId.GetDataFilter()
                             });
    }

    /// <summary>
    /// True when any filter on payment number or payment date is valid or has its column shown.
    /// With no argument it checks the current widget state.
    /// </summary>
    private bool IsPassingAnyFilter(DataQuery query = null)
    {
        if (query == null)
        {
            query = GetReportState();
        }

        // IsValid or ShowColumns are enough, so a payment filter with only its column shown still
        // counts.
        return query.Filters.Any(filter => (filter.IsValid || filter.ShowColumns) && filter.FilteredFields.Any(item =>
                            item.IsIn(new DbField[] { DataField.PaymentNumber, DataField.PaymentDate })));
    }

    /// <summary>
    /// Puts a widget into the grid pane and times the loads. Passing the animation marks a start,
    /// and passing anything else ends the timing. Example: if the last load took 400 ms, the next
    /// start returns early and the old grid stays visible instead of flashing the animation.
    /// </summary>
    private void ShowInGrid(Widget widget)
    {
        if (widget == _animationTimer)
        {
            _gridLoadStarted = DateTime.Now;
            // Skip the animation when the last load was quick
            if (_gridLoadDuration.HasValue && _gridLoadDuration.Value < TimeSpan.FromMilliseconds(1000d))
            {
                return;
            }
        }
        else if (_gridLoadStarted.HasValue)
        {
            _gridLoadDuration = DateTime.Now - _gridLoadStarted.Value;
            _gridLoadStarted = null;
        }

        // A child is swapped only when it differs from the current one, so re-showing the same
        // widget does nothing.
        if (algGrid.Children.Length != 0)
        {
            if (algGrid.Children[0] != widget)
            {
                algGrid.Remove(algGrid.Children[0]);
                algGrid.Add(widget);
            }
        }
        else
        {
            algGrid.Add(widget);
        }
    }

    /// <summary>
    /// Same timing and swap logic as ShowInGrid, for the summary pane. The null guards let it run
    /// safely after the pane is gone or when no widget is passed.
    /// </summary>
    private void ShowInSummary(Widget widget)
    {
        if (algSummary == null || widget == null)
        {
            return;
        }

        if (widget == _animationProcess)
        {
            _summaryLoadStarted = DateTime.Now;
            // Skip the animation when the last load was quick
            if (_summaryLoadDuration.HasValue && _summaryLoadDuration.Value < TimeSpan.FromMilliseconds(1000d))
            {
                return;
            }
        }
        else if (_summaryLoadStarted.HasValue)
        {
            _summaryLoadDuration = DateTime.Now - _summaryLoadStarted.Value;
            _summaryLoadStarted = null;
        }

        if (algSummary.Children.Length != 0)
        {
            if (algSummary.Children[0] != widget)
            {
                algSummary.Remove(algSummary.Children[0]);
                algSummary.Add(widget);
            }
        }
        else
        {
            algSummary.Add(widget);
        }
    }

    /// <summary>
    /// Handles all four grouping buttons. It syncs column visibility, saves the flags to
    /// configuration, and reloads only the summary.
    /// </summary>
    private void OnBtnGroupByPaymentAccounttoggled(object sender, EventArgs e)
    {
        // Show or hide each column as requested
        _colPaymentAccountIdSummary.Visible = btnGroupByPaymentAccount.Active;
        _colPaymentAccountTurnoverTypeSummary.Visible = btnGroupByTurnoverType.Active;
        _colPaymentTypeSummary.Visible = btnGroupByPaymentType.Active;
        _colLocationSummary.Visible = btnGroupByLocation.Active;

        // Save state
        var state = Configuration.Addin;
        state.CashbookSummaryGroupByPaymentAccount = btnGroupByPaymentAccount.Active;
        state.CashbookSummaryGroupByTurnoverType = btnGroupByTurnoverType.Active;
        state.CashbookSummaryGroupByPaymentType = btnGroupByPaymentType.Active;
        state.CashbookSummaryGroupByLocation = btnGroupByLocation.Active;

        // Reload summary
        UpdateReport();
    }

    /// <summary>
    /// Builds the report header text: the balance line from the last load, then a line listing
    /// active filters. The lines are joined with a resolved separator.
    /// </summary>
    string GetFilterSummary()
    {
        var result = new List<string>();

        // Keep identical to footer computation in SetFooterAmounts
        if (_dateFrom.HasValue)
        {
            string balanceFilteredText = _balanceFilteredTotal >= 0
                ? (StringResolver.ResolveString(-1290936049) + Currency.ToString(_balanceFilteredTotal))
                : Currency.ToString(_balanceFilteredTotal);

            result.Add(string.Format(StringResolver.ResolveString(-1291013314),
                    Translator.GetString(StringResolver.ResolveString(-1291013353)),
                    Currency.ToString(_balanceBeforeSelectedDateRange),
                    Translator.GetString(StringResolver.ResolveString(-1291013250)),
                    balanceFilteredText,
                    Translator.GetString(StringResolver.ResolveString(-1291013299)),
                    Currency.ToString(_balanceTotal)));
        }
        else
        {
            result.Add(string.Format(StringResolver.ResolveString(-1291013286),
                    Translator.GetString(StringResolver.ResolveString(-1291013299)), Currency.ToString(_balanceTotal)));
        }

        // List out filters with non-empty filters (empty filters don't have anything to show)
        var widgets = new ReportFilterBase[]
                          {
                              _filterRangeDocumentNumber,
                              _filterDateRangeDate,
                              _filterChooseOperationType,
                              _filterRangePaymentNumber,
                              _filterDateRangePaymentDate,
                              _filterFindPartner,
                              _filterFindPosition,
                              _filterFindLocation,
                              _filterFindDocumentRemarks,
                              _filterChoosePaymentTurnoverTypeId,
                              _filterChoosePaymentTypeId,
                              _filterChoosePaymentAccountId
                          };

        var otherFilters = new List<string>();
        foreach (var widget in widgets)
        {
            // Only valid filters with a non-blank explanation are listed. Their label, if any, is
            // prefixed with a resolved separator.
            if (widget.GetDataFilter().IsValid)
            {
                string filter = widget.GetExplanation();
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    string label = widget.GetFilterLabel();
                    otherFilters.Add(string.IsNullOrWhiteSpace(label) ? filter : label + StringResolver.ResolveString(-1290933214) + filter);
                }
            }
        }
        if (otherFilters.Count > 0)
            {
            result.Add(Translator.GetString(StringResolver.ResolveString(-1290928210)) + StringResolver.ResolveString(-1290976466) + string.Join(StringResolver.ResolveString(-1290972025), otherFilters));
        }

        return string.Join(StringResolver.ResolveString(-1290930387), result);
    }

    /// <summary>
    /// Shows or hides the filter pane and swaps the button label between two translated texts
    /// according to the new state.
    /// </summary>
    private void OnBtnFilterToggled(object sender, EventArgs args)
    {
        scwFilter.Visible = btnFilter.Active;
        btnFilter.SetChildLabelText(btnFilter.Active ? Translator.GetString(StringResolver.ResolveString(-1291013061)) : Translator.GetString(StringResolver.ResolveString(-1291013667)));
    }

    /// <summary>
    /// Each action handler checks the license status first. A missing or inactive license shows a
    /// specific error and does nothing else.
    /// </summary>
    private void OnBtnNew(object sender, EventArgs args)
    {
        var state = LicenseStatusConsumer.GetInstance();
        if (state == null || state.Status != LicenseConsumerStatus.Active)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291013975)));
            return;
        }

        using (var form = new CashBookPaymentDialog())
        {
            if ((Int32)form.Run() == (Int32)ResponseType.Ok)
            {
                var entry = form.GetPayment();
                // A positive Sign commits a money receipt. Zero or negative commits a money
                // expense.
                entry.CommitAdvance(entry.Sign > 0 ? OperationType.MoneyReceipt : OperationType.MoneyExpense);
                // The reload is started before the optional cash order print, so the grid
                // refreshes while the print dialog is open.
                OnReportStateChanged(true);
                if (form.GetPrintCashOrder())
                {
                    ImportOperation(entry);
                }
            }
        }
    }

    private void OnBtnEdit(object sender, EventArgs args)
    {
        var state = LicenseStatusConsumer.GetInstance();
        if (state == null || state.Status != LicenseConsumerStatus.Active)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291013938)));
            return;
        }

        // The selection is bound-checked against the current list, because it may hold an index
        // from an earlier, longer model.
        var item =
            _listViewPayments.Selection.Where(i => i >= 0 && i < _bindingListPayments.Count).Select(
                i => _bindingListPayments[i]).FirstOrDefault();
        if (item == null)
        {
            return; // Nothing is selected
        }

        using (var form = new CashBookPaymentDialog(item))
        {
            if ((Int32)form.Run() == (Int32)ResponseType.Ok)
            {
                // The dialog's payment is committed, not the grid item, and the same payment is
                // passed to the cash order print.
                form.GetPayment().CommitChanges(false);
                OnReportStateChanged(true);
                if (form.GetPrintCashOrder())
                {
                    ImportOperation(form.GetPayment());
                }
            }
        }
    }

    private void OnBtnDelete(object sender, EventArgs args)
    {
        var state = LicenseStatusConsumer.GetInstance();
        if (state == null || state.Status != LicenseConsumerStatus.Active)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291014128)));
            return;
        }

        // The confirmation comes before the selection lookup. Deletion goes ahead only when the
        // dialog result equals ResponseType.Yes.
        var sure = Message.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1291013708)), string.Empty,
                                            Translator.GetString(StringResolver.ResolveString(-1291013735)),
                                            StringResolver.ResolveString(-1290936915),
                                            MessageButtons.Delete | MessageButtons.Cancel, MessageButtons.Cancel, 0, false);
        if ((Int32)sure != (Int32)ResponseType.Yes)
        {
            return;
        }
        var entry = _listViewPayments.Selection.Where(i => i >= 0 && i < _bindingListPayments.Count)
            .Select(i => _bindingListPayments[i]).FirstOrDefault();
        if (entry == null)
        {
            return; // Nothing is selected
        }

        // After deleting, both grids reload. DataLoader then moves the selection to the new last
        // row if the old index is now out of range.
        entry.Delete();
        OnReportStateChanged(true);
    }

    private void OnBtnCashOrder(object sender, EventArgs args)
    {
        var state = LicenseStatusConsumer.GetInstance();
        if (state == null || state.Status != LicenseConsumerStatus.Active)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291013848)));
            return;
        }

        // Uses the same bounded selection lookup as Edit. The button is also disabled for audit
        // payments by OnPaymentSelectionChanged.
        var item =
            _listViewPayments.Selection.Where(i => i >= 0 && i < _bindingListPayments.Count).Select(
                i => _bindingListPayments[i]).FirstOrDefault();
        if (item == null)
        {
            return; // Nothing possible to print, so don't try
        }

        ImportOperation(item);
    }

    private void OnBtnTransfer(object sender, EventArgs e)
    {
        var state = LicenseStatusConsumer.GetInstance();
        if (state == null || state.Status != LicenseConsumerStatus.Active)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291013809)));
            return;
        }

        using (var form = new CashBookTransferDialog())
        {
            if ((Int32)form.Run() == (Int32)ResponseType.Ok)
            {
                // A transfer is two payments: an expense from the source is committed first, then
                // a receipt into the destination. Both are reloaded and both cash orders are
                // printed when the dialog asks for it.
                form.GetSourcePayment().CommitAdvance(OperationType.MoneyExpense);
                form.GetDestinationPayment().CommitAdvance(OperationType.MoneyReceipt);
                OnReportStateChanged(true);
                if (form.ShouldPrintCashOrder())
                {
                    ImportOperation(form.GetSourcePayment());
                    ImportOperation(form.GetDestinationPayment());
                }
            }
        }
    }

    private void OnBtnMoneyAudit(object sender, EventArgs e)
    {
        var state = LicenseStatusConsumer.GetInstance();
        if (state == null || state.Status != LicenseConsumerStatus.Active)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString(StringResolver.ResolveString(-1291010413)));
            return;
        }

        using (var form = new NewMoneyAuditDialog())
        {
            if ((Int32)form.Run() == (Int32)ResponseType.Ok)
            {
                // An audit with a zero difference commits nothing and skips the reload and the
                // print.
                if (Number.IsZero(form.GetPayment().Quantity)) // Inspected balance is same as book balance, so nothing to do
                {
                    return;
                }
                form.GetPayment().CommitAdvance(OperationType.CashAudit);
                OnReportStateChanged(true);
                if (form.ShouldPrintCashOrder())
                {
                    ImportOperation(form.GetPayment());
                }
            }
        }
    }

    /// <summary>
    /// Setting the debouncer to null after disposing it is the signal DataLoader's UI callback
    /// checks before touching the page.
    /// </summary>
    public override void Dispose()
    {
        this._reportRefreshIfNeeded.Dispose();
        this._reportRefreshIfNeeded = null;
        base.Dispose();
    }

    void OnBtnRefreshClicked(object sender, EventArgs args)
    {
        OnReportStateChanged(true);
    }

    /// <summary>
    /// Edit, delete and cash order need a selection and the matching rights. Cash order reuses the
    /// edit right and also checks the operation type of the first selected payment.
    /// </summary>
    void OnPaymentSelectionChanged(object sender, EventArgs e)
    {
        // The cash order button stays off for audit payments.
        var enabled = _listViewPayments.Selection.Count > 0;
        btnEdit.Sensitive = enabled && _allowToEdit;
        btnDelete.Sensitive = enabled && _allowToDelete;
        btnCashOrder.Sensitive = enabled && _allowToEdit &&
                                 _bindingListPayments[_listViewPayments.Selection[0]].OperationType != OperationType.CashAudit;
    }

    #region ReportWorker class

    /// <summary>
    /// Loads the payments on a worker thread with stored state and applies the results on the GTK thread,
    /// discarding them if the parent was disposed meanwhile
    /// </summary>
    private class DataLoader
    {
        /// <summary>
        /// Set by OnReportStateChanged before the hand-off, so the loader never reads the filter
        /// widgets itself.
        /// </summary>
        public DataQuery query;
        public DateTime? balanceDate;

        /// <summary>
        /// When true, a summary reload (UpdateReport) is chained after the grid results are
        /// applied.
        /// </summary>
        public readonly bool refreshSummary;
        readonly CashbookForm owner;

        public DataLoader(CashbookForm owner, bool refreshSummary)
        {
            this.owner = owner;
            this.refreshSummary = refreshSummary;
        }

        /// <summary>
        /// Saves the query as this class's stored state, fetches payments and computes the totals.
        /// The UI updates are posted back through ComponentHelper.Invoke. Exceptions on either side
        /// go to ExceptionManager instead of escaping.
        /// </summary>
        public void LoadPayments()
        {
            try
            {
                // Process on non-UI thread
                DocumentQueryState.SetByClass(StringResolver.ResolveString(-1291012310), query);
                // Records whether this query already covers payment fields, which the column
                // toggle handler uses to avoid reloading again.
                owner._ignoreColumnVisibilityToggle = owner.IsPassingAnyFilter(query);
                var payments = Payment.GetAll(query);
                // The adjustment hides payments on accounts the user cannot view. The sums below
                // are computed on the adjusted list.
                payments.Adjustment = owner.PaymentAllowToAccess;
                double incomeTotal =
                    Currency.Round(payments.Sum(o => o.Income), PriceType.Income);
                double expenseTotal =
                    Currency.Round(payments.Sum(o => o.Expense), PriceType.Expense);
                double openingAmount = 0;
                if (balanceDate.HasValue)
                {
                    // Example: opening 100, income 50, expense 80. The period amount is -30 and
                    // the closing amount is 70. Without a balance date the opening amount stays 0,
                    // so closing equals the period amount.
                    openingAmount = BusinessDomain.DataAccessProvider.GetPaymentBalanceBeforeDate(
                        balanceDate.Value, query);
                }
                double periodAmount = incomeTotal - expenseTotal;
                double closingAmount = openingAmount + periodAmount;
                // Send response to GTK thread
                ComponentHelper.Invoke(() =>
                {
                    try
                    {
                        if (owner._reportRefreshIfNeeded == null) // Parent has closed (Dispose dropped its debouncer), discard this thread's results
                        {
                            return;
                        }

                        owner._bindingListPayments = payments;
                        owner._listViewPayments.Model = owner._bindingListPayments;

                        // Keep selection when returning, best effort
                        if (owner._bindingListPayments.Count == 0)
                        {
                            owner._listViewPayments.Selection.Clear();
                        }
                        else if (owner._listViewPayments.Selection.Count == 0)
                        {
                            owner._listViewPayments.Selection.Select(0);
                        }
                        else if (owner._listViewPayments.Selection[0] >=
                                 owner._bindingListPayments.Count)
                        {
                            owner._listViewPayments.Selection.Select(owner._bindingListPayments.Count - 1);
                        }

                        // The cached balance fields are updated together with the footer, so
                        // GetFilterSummary prints the same numbers as the screen.
                        owner._colIncome.FooterValue = incomeTotal;
                        owner._colIncome.FooterText = Currency.ToString(incomeTotal);
                        owner._colExpense.FooterValue = expenseTotal;
                        owner._colExpense.FooterText = Currency.ToString(expenseTotal, PriceType.Expense);
                        owner._dateFrom = balanceDate;
                        owner._balanceBeforeSelectedDateRange = openingAmount;
                        owner._balanceFilteredTotal = periodAmount;
                        owner._balanceTotal = closingAmount;
                        owner.SetFooterAmounts(balanceDate, openingAmount, periodAmount, closingAmount);
                        // Showing the grid replaces the animation and ends the load timing in
                        // ShowInGrid.
                        owner.ShowInGrid(owner.scwGrid);
                        if (refreshSummary)
                        {
                            owner.UpdateReport();
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.RaiseUnhandledException(e, false);
                    }
                }, false, false);
            }
            catch (Exception e)
            {
                ExceptionManager.RaiseUnhandledException(e, false);
            }
        }
    }

    #endregion

    /// <summary>
    /// Shows the summary animation, which may be skipped if the last load was quick, and starts the
    /// summary load through FireAndForget.
    /// </summary>
    private void UpdateReport()
    {
        ShowInSummary(_animationProcess);
        DataHelper.FireAndForget(UpdateReportAsync);
    }

    private void UpdateReportAsync()
    {

        try
        {
            // The summary depends only on the four grouping flags, not on the filter query.
            var summaries = PaymentAccountSummary.GetAll(
                btnGroupByPaymentAccount.Active,
                btnGroupByTurnoverType.Active,
                btnGroupByPaymentType.Active,
                btnGroupByLocation.Active);
            // Rows are filtered by viewable account only when grouping by payment account. Other
            // groupings keep every row.
            if (btnGroupByPaymentAccount.Active)
            {
                summaries = summaries.Where(
                    o => this.CanUserViewCashBookEntryPaymentAccount(o.PaymentAccountId)).ToList();
            }

            // Totals are summed over the rows that remain after filtering and rounded by price
            // type. The balance is rounded with the income price type.
            double totalIncome = Currency.Round(summaries.Sum(o => o.Income), PriceType.Income);
            double totalExpense = Currency.Round(summaries.Sum(o => o.Expense), PriceType.Expense);
            double balance = Currency.Round(summaries.Sum(o => o.Balance), PriceType.Income);

            ComponentHelper.Invoke(() =>
            {
                // Discards the results if the page was disposed or the summary widgets are gone by
                // the time the callback runs.
                if (this.disposed || this._listViewSummary == null || this.algSummary == null)
                {
                    return;
                }

                this._listViewSummary.Model = new BindingListModel<PaymentAccountSummary>(summaries);
                this._colIncomeSummary.FooterValue = totalIncome;
                this._colIncomeSummary.FooterText = Currency.ToString(totalIncome);
                this._colExpenseSummary.FooterValue = totalExpense;
                this._colExpenseSummary.FooterText = Currency.ToString(totalExpense, PriceType.Expense);
                this._colBalanceSummary.FooterValue = balance;
                this._colBalanceSummary.FooterText = Currency.ToString(balance);
                this.ShowInSummary(this.scwSummary);
            }, false, false);
        }
        catch (Exception e)
        {
            ExceptionManager.RaiseUnhandledException(e, false);
        }
    }

    /// <summary>
    /// Same cached check as PaymentAllowToAccess, sharing one dictionary, but it returns the
    /// permission instead of the item.
    /// </summary>
    private bool CanUserViewCashBookEntryPaymentAccount(long o)
    {
        bool allowed;
        if (!this._userCanViewCashBookEntryPaymentAccounts.TryGetValue(o, out allowed))
        {
            allowed = PaymentAccount.CanUserView(o);
            this._userCanViewCashBookEntryPaymentAccounts.Add(o, allowed);
        }

        return allowed;
    }
}

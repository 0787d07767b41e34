/*
 * Shows a dialog where the user picks which document and operation groups to send to an accounting
 * exporter add-in, each group with its own pair of date filters, and then runs the export.
 * InitializeForm finds the exporter that matches the saved configuration. It builds a range filter
 * and a date-range filter for every group into queryTableFilters, restores their last saved values
 * and hides the groups the exporter cannot handle. Changes to the filters on the main documents
 * table and on the operations table are copied into the matching filters of their subgroups. On OK
 * the checked groups become an AccountingFilters object, the selections are saved as defaults,
 * file or folder settings are asked for when the exporter needs them, and Export is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gdk;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Listing;
using Warehouse.Presentation.Reporting;

namespace Warehouse.Exchange.Accounting
{
    /// <summary>
    /// Dialog for export to accounting program.
    /// </summary>
    class ExportToAccounting : DialogBase
    {
        #region Glade widgets

        /// <summary>
        /// Fields marked with Widget are filled from the Glade layout loaded by
        /// ComponentHelper.LoadLocalGlade, matched by field name, so they stay null until
        /// InitializeForm has made that call.
        /// </summary>
        [Widget]
        private Dialog dlgAccountingExport;
        [Widget]
        private Table tblMain;
        [Widget]
        private Label lblProgram;
        [Widget]
        private Label lblProgramName;
        [Widget]
        private Button btnChange;
        [Widget]
        private Label lblDocuments;
        [Widget]
        private Table tblDocuments;
        [Widget]
        private CheckButton chkIssuedInvoices;
        [Widget]
        private Label lblIssuedInvoices;
        [Widget]
        private Table tblIssuedInvoices;
        [Widget]
        private CheckButton chkReceivedInvoices;
        [Widget]
        private Expander expReceivedInvoices;
        [Widget]
        private Label lblReceivedInvoices;
        [Widget]
        private Table tblReceivedInvoices;
        [Widget]
        private CheckButton chkCreditNotes;
        [Widget]
        private Label lblCreditNotes;
        [Widget]
        private Table tblCreditNotes;
        [Widget]
        private CheckButton chkReceivedCreditNotes;
        [Widget]
        private Expander expReceivedCreditNotes;
        [Widget]
        private Label lblReceivedCreditNotes;
        [Widget]
        private Table tblReceivedCreditNotes;
        [Widget]
        private CheckButton chkDebitNotes;
        [Widget]
        private Label lblDebitNotes;
        [Widget]
        private Table tblDebitNotes;
        [Widget]
        private CheckButton chkReceivedDebitNotes;
        [Widget]
        private Expander expReceivedDebitNotes;
        [Widget]
        private Label lblReceivedDebitNotes;
        [Widget]
        private Table tblReceivedDebitNotes;
        [Widget]
        private Frame frmOperations;
        [Widget]
        private Label lblOperations;
        [Widget]
        private Table tblOperations;
        [Widget]
        private CheckButton chkUninvoicedSales;
        [Widget]
        private Expander expUninvoicedSales;
        [Widget]
        private Label lblUninvoicedSales;
        [Widget]
        private Table tblUninvoicedSales;
        [Widget]
        private CheckButton chkCashFlowStatement;
        [Widget]
        private Expander expCashFlowStatement;
        [Widget]
        private Label lblCashFlowStatement;
        [Widget]
        private Table tblCashFlowStatement;
        [Widget]
        private CheckButton chkExportPayments;
        [Widget]
        private Expander expPayments;
        [Widget]
        private Label lblPayments;
        [Widget]
        private Table tblPayments;
        [Widget]
        private CheckButton chkPaymentTypeCash;
        [Widget]
        private CheckButton chkPaymentTypeBank;
        [Widget]
        private CheckButton chkPaymentTypeCard;
        [Widget]
        private CheckButton chkPaymentTypeCoupon;
        [Widget]
        private Button btnItemsGroupMapping;
        [Widget]
        private Button btnOK;
        [Widget]
        private Button btnCancel;

        #endregion

        /// <summary>
        /// Customer and document search filter on row 2 of the main documents table. Its value is
        /// added to every exported group's filter list when valid, and it is saved on its own under
        /// FilterLabelsCash.Type.
        /// </summary>
        private ReportFilterFind reportFilterDocuments;
        /// <summary>
        /// Exporter add-in chosen in InitializeForm. Its Can and Uses flags decide which groups are
        /// shown and how export settings are gathered.
        /// </summary>
        private IAccountingExporter accountingExporter;
        /// <summary>
        /// Maps each group key to exactly two filters: index 0 is the ReportFilterRange on the
        /// issued or plain date, and index 1 is the ReportFilterDateRange on the expiration or
        /// special date. The propagation handlers, SaveDefaultSelection and btnOK_Clicked all rely
        /// on this order.
        /// </summary>
        private readonly Dictionary<string, List<ReportFilterBase>> queryTableFilters = new Dictionary<string, List<ReportFilterBase>>();

        public ExportToAccounting()
        {
            Initialize();
        }

        #region Protected methods

        /// <remarks/>
        protected override void InitializeForm()
        {
            //Load Glade form components
            ComponentHelper.LoadLocalGlade(this, GetType().FullName);

            //Load current accounting configuration
            var configuration = AccountingConfiguration.Addin;
            // Takes the first add-in registered at the accounting export path whose ExchangeId
            // equals the configured program. If none matches, a default exporter is created, so
            // accountingExporter is never null after this line.
            accountingExporter = AddinManager.GetExtensionObjects<IAccountingExporter>("/Warehouse/Business/AccountingExport")
                               .FirstOrDefault(a => a.ExchangeId == configuration.AccountingProgram)
                              ?? new AccountingExporterTelbebexDelta();
            //Set accounting program name
            lblProgramName.SetText(accountingExporter.ExchangeType);

            //Check invoices are checked by default
            chkIssuedInvoices.Active = configuration.CheckIssuedInvoices;
            chkReceivedInvoices.Active = configuration.CheckReceivedInvoices;
            //Check credit notes are checked by default
            chkCreditNotes.Active = configuration.CheckCreditNotes;
            chkReceivedCreditNotes.Active = configuration.CheckReceivedCreditNotes;
            //Check debit notes are checked by default
            chkDebitNotes.Active = configuration.CheckDebitNotes;
            chkReceivedDebitNotes.Active = configuration.CheckReceivedDebitNotes;
            //Check sales are checked by default
            chkUninvoicedSales.Active = configuration.CheckUninvoicedSales;
            //Check cash flow statement is checked by default
            chkCashFlowStatement.Active = configuration.CheckCashFlowStatement;
            //Check payments are checked by default
            chkExportPayments.Active = configuration.CheckExportPayments;
            // The handler is attached and then called once directly, so the payments expander's
            // sensitivity matches the restored check state from the start. The null sender is
            // harmless because the handler only reads the check button field.
            chkExportPayments.Toggled += chkExportPaymentsToggled;
            chkExportPaymentsToggled(null, EventArgs.Empty);

            //Create and attach document filters
            AttachDocumentsQueryTable(tblDocuments, null, true, FilterLabelsCash.Type);
            // AttachDocumentsQueryTable has already put the two date filters on rows 0 and 1 of
            // the main documents table, so this search filter goes on row 2.
            reportFilterDocuments = new ReportFilterFind(true, true, DataFilterLabel.Document, DataField.Customer);
            tblDocuments.Attach(reportFilterDocuments.Label, 0, 1, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
            tblDocuments.Attach(reportFilterDocuments.EntryWidget, 1, 2, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 1);

            //Restore local document filter if found
            DataQuery query = null;
            // Only the first stored filter is used; a saved query with no filters leaves the
            // search empty.
            if (DocumentQueryState.TryGetByClass(FilterLabelsCash.Type, out query) && query.Filters.Count > 0)
            {
                reportFilterDocuments.SetDataFilter(query.Filters[0]);
            }
            // Document groups pass hasExpiration true, so their filters work on issued and
            // expiration dates. Each key may be attached only once, because
            // AttachDocumentsQueryTable adds it to the dictionary with Add.
            AttachDocumentsQueryTable(tblIssuedInvoices, lblIssuedInvoices, true, FilterLabels.TypeInvoicingIssued);
            AttachDocumentsQueryTable(tblReceivedInvoices, lblReceivedInvoices, true, FilterLabels.TypeInvoicingReceived);
            AttachDocumentsQueryTable(tblCreditNotes, lblCreditNotes, true, FilterLabels.TypeRevisal);
            AttachDocumentsQueryTable(tblReceivedCreditNotes, lblReceivedCreditNotes, true, FilterLabels.TypeRevisalReceived);
            AttachDocumentsQueryTable(tblDebitNotes, lblDebitNotes, true, FilterLabels.TypeDebitNote);
            AttachDocumentsQueryTable(tblReceivedDebitNotes, lblReceivedDebitNotes, true, FilterLabels.TypeDebitNoteReceived);
            // The operations table and the sale and cash flow groups pass false and filter on
            // plain and special date ranges. Like the main documents table, the operations table
            // gets no summary label.
            AttachDocumentsQueryTable(tblOperations, null, false, FilterLabels.TypeOperation);
            AttachDocumentsQueryTable(tblUninvoicedSales, lblUninvoicedSales, false, FilterLabels.TypeSale);
            AttachDocumentsQueryTable(tblCashFlowStatement, lblCashFlowStatement, false, FilterLabels.TypeCashFlow);

            //Check payment types are checked by default
            chkPaymentTypeCash.Active = configuration.CheckExportPaymentsCash;
            chkPaymentTypeBank.Active = configuration.CheckExportPaymentsBank;
            chkPaymentTypeCard.Active = configuration.CheckExportPaymentsCard;
            chkPaymentTypeCoupon.Active = configuration.CheckExportPaymentsCoupon;
            chkPaymentTypeCash.Toggled += paymentTypeChkToggled;
            chkPaymentTypeBank.Toggled += paymentTypeChkToggled;
            chkPaymentTypeCard.Toggled += paymentTypeChkToggled;
            chkPaymentTypeCoupon.Toggled += paymentTypeChkToggled;

            // ShowAll runs before the capability checks below. Widgets hidden afterwards stay
            // hidden, while ShowAll would make any earlier-hidden child visible again.
            tblMain.ShowAll();

            //Configure visibility and activation according to plugin's capabilities
            if (!accountingExporter.CanExportReceivedInvoices)
            {
                // Unchecking before hiding ensures that SaveDefaultSelection and btnOK_Clicked
                // never pick up a group the exporter cannot handle, even if the saved
                // configuration had it checked.
                chkReceivedInvoices.Active = false;
                chkReceivedInvoices.Visible = false;
                expReceivedInvoices.Visible = false;
            }
            if (!accountingExporter.CanExportReceivedCreditNotes)
            {
                chkReceivedCreditNotes.Active = false;
                chkReceivedCreditNotes.Visible = false;
                expReceivedCreditNotes.Visible = false;
            }
            if (!accountingExporter.CanExportReceivedDebitNotes)
            {
                chkReceivedDebitNotes.Active = false;
                chkReceivedDebitNotes.Visible = false;
                expReceivedDebitNotes.Visible = false;
            }
            if (!accountingExporter.CanExportUninvoicedSales)
            {
                chkUninvoicedSales.Active = false;
                chkUninvoicedSales.Visible = false;
                expUninvoicedSales.Visible = false;
            }
            if (!accountingExporter.CanExportCashFlowStatement)
            {
                chkCashFlowStatement.Active = false;
                chkCashFlowStatement.Visible = false;
                expCashFlowStatement.Visible = false;
            }
            if (!accountingExporter.CanExportPayments)
            {
                chkExportPayments.Active = false;
                chkExportPayments.Visible = false;
                expPayments.Visible = false;
            }
            // The whole operations frame is hidden only when all three operation groups are
            // unsupported.
            if (!accountingExporter.CanExportUninvoicedSales && !accountingExporter.CanExportCashFlowStatement && !accountingExporter.CanExportPayments)
            {
                frmOperations.Visible = false;
            }

            //Setup Items group mapping button
            btnItemsGroupMapping.Visible = accountingExporter.UsesItemsGroupMapping;
            // The mapping button is wired whether or not it is shown, but it can only be clicked
            // when the exporter reports UsesItemsGroupMapping.
            btnItemsGroupMapping.Clicked += btnItemsGroupMapping_Clicked;

            //Chack for changes on the main filters (table on the left)
            queryTableFilters[FilterLabelsCash.Type][0].FilterChanged += mainDateRangeChanged;
            // These handlers, like the one above, are attached only now because they look up other
            // groups' keys in queryTableFilters, and those keys exist only after every
            // AttachDocumentsQueryTable call. This one copies the main table's date range filter
            // (index 1) into index 1 of all six document groups.
            queryTableFilters[FilterLabelsCash.Type][1].FilterChanged += (s, e) =>
            {
                DataFilter filter = ((ReportFilterDateRange)s).GetDataFilter();
                queryTableFilters[FilterLabels.TypeInvoicingReceived][1].SetDataFilter(filter);
                queryTableFilters[FilterLabels.TypeInvoicingIssued][1].SetDataFilter(filter);
                queryTableFilters[FilterLabels.TypeRevisal][1].SetDataFilter(filter);
                queryTableFilters[FilterLabels.TypeRevisalReceived][1].SetDataFilter(filter);
                queryTableFilters[FilterLabels.TypeDebitNote][1].SetDataFilter(filter);
                queryTableFilters[FilterLabels.TypeDebitNoteReceived][1].SetDataFilter(filter);
            };
            //Check for change on the sub filters (table on the rigth) for operations tab
            queryTableFilters[FilterLabels.TypeOperation][0].FilterChanged += (s, e) =>
            {
                // The operations table's range filter (index 0) is pushed into index 0 of the sale
                // and cash flow groups. The cast matches the ReportFilterRange stored at index 0.
                DataFilter filter = ((ReportFilterRange)s).GetDataFilter();
                queryTableFilters[FilterLabels.TypeSale][0].SetDataFilter(filter);
                queryTableFilters[FilterLabels.TypeCashFlow][0].SetDataFilter(filter);
            };
            // The operations table's date range filter (index 1) is forwarded the same way, to
            // index 1 of sale and cash flow.
            queryTableFilters[FilterLabels.TypeOperation][1].FilterChanged += operationsDateRangeChanged;

            //Setup dialog icon
            dlgAccountingExport.IconList = new[] {
                FormHelper.LoadImage("engineIcons.sys_analysis.png").Pixbuf,
                FormHelper.LoadImage("engineIcons.user_preferences.png").Pixbuf
            };

            //Set images for buttons
            btnOK.SetChildImage(FormHelper.LoadImage("buttonIcons.approved.png"));
            btnCancel.SetChildImage(FormHelper.LoadImage("buttonIcons.editundo.png"));

            // Strings are set after the base initialization. InitializeFormStrings also refreshes
            // the payments summary, which reads the payment check labels that method assigns.
            base.InitializeForm();
            InitializeFormStrings();
        }

        /// <summary>
        /// Keeps the payments expander usable only while payments export is checked, and collapses
        /// it on uncheck so its options are not left open while disabled.
        /// </summary>
        private void chkExportPaymentsToggled(object sender, EventArgs e)
        {
            expPayments.Sensitive = chkExportPayments.Active;
            if (!chkExportPayments.Active)
            {
                expPayments.Expanded = false;
            }
        }

        /// <summary>
        /// Lets the user edit the accounting category to items group mapping. The map, loaded
        /// together with its config entry, is passed to the editor, and that same object is
        /// serialized back only after an Ok response.
        /// </summary>
        private void btnItemsGroupMapping_Clicked(object sender, EventArgs e)
        {
            //Load saved mapping
            AccountingCategoryItemMap map = AccountingConfiguration.Addin.GetAccountingCategoryItemsGroupMap(out CustomConfig config);

            EditNewItemGroupToFreeAccountingCategoryMap dialog = new EditNewItemGroupToFreeAccountingCategoryMap(map);
            try
            {
                // Any response other than Ok, such as closing the window, returns without saving;
                // the finally block still disposes the dialog.
                if ((ResponseType)dialog.Run() != ResponseType.Ok)
                {
                    return;
                }
            }
            finally
            {
                dialog.Dispose();
            }
            //Serialize saved map to configuration
            if (config.SetJsonData(map))
            {
                // Changes are committed only when SetJsonData reports success.
                config.CommitChanges();
            }
        }

        /// <summary>
        /// Copies the main documents table's range filter (index 0) into index 0 of the six
        /// document groups, so the issued, received, credit and debit note filters follow the main
        /// date choice.
        /// </summary>
        private void mainDateRangeChanged(object sender, EventArgs e)
        {
            DataFilter filter = ((ReportFilterRange)sender).GetDataFilter();
            queryTableFilters[FilterLabels.TypeInvoicingReceived][0].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeInvoicingIssued][0].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeRevisal][0].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeRevisalReceived][0].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeDebitNote][0].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeDebitNoteReceived][0].SetDataFilter(filter);
        }

        /// <summary>
        /// Same copy as mainDateRangeChanged, but for index 1, the expiration date range of the six
        /// document groups.
        /// </summary>
        private void documentsDateRangeChanged(object sender, EventArgs e)
        {
            DataFilter filter = ((ReportFilterDateRange)sender).GetDataFilter();
            queryTableFilters[FilterLabels.TypeInvoicingReceived][1].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeInvoicingIssued][1].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeRevisal][1].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeRevisalReceived][1].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeDebitNote][1].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeDebitNoteReceived][1].SetDataFilter(filter);
        }

        /// <summary>
        /// Copies a range filter into index 0 of the sale and cash flow groups, the same work as
        /// the lambda on the operations table's range filter.
        /// </summary>
        private void operationsDateRangeSaleChanged(object sender, EventArgs e)
        {
            DataFilter filter = ((ReportFilterRange)sender).GetDataFilter();
            queryTableFilters[FilterLabels.TypeSale][0].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeCashFlow][0].SetDataFilter(filter);
        }

        /// <summary>
        /// Copies the operations table's date range filter into index 1 of the sale and cash flow
        /// groups. InitializeForm attaches it to that filter's FilterChanged event.
        /// </summary>
        private void operationsDateRangeChanged(object sender, EventArgs e)
        {
            DataFilter filter = ((ReportFilterDateRange)sender).GetDataFilter();
            queryTableFilters[FilterLabels.TypeSale][1].SetDataFilter(filter);
            queryTableFilters[FilterLabels.TypeCashFlow][1].SetDataFilter(filter);
        }

        /// <summary>
        /// Adds a range filter on row 0 and a date range filter on row 1 of tblFilter, restores
        /// both from the state saved under "HasExpiration" plus key, and registers them in
        /// queryTableFilters under key. When hasExpiration is true the filters use issued and
        /// expiration dates; when false they use the plain date and the special date range. If
        /// lblSummary is given, it shows a text summary of the second filter.
        /// </summary>
        private void AttachDocumentsQueryTable(Table tblFilter, Label lblSummary, bool hasExpiration, string key)
        {
            // Base row; both filters are placed relative to it, at rows i and i + 1.
            uint i = 0;
            //Create data filter from the LocalApp, if exists
            DataQuery query = null;
            // When no saved state exists, query is set back to null and both restore steps below
            // are skipped.
            if (!DocumentQueryState.TryGetByClass(string.Concat("HasExpiration", key), out query))
            {
                query = null;
            }
            //Add date range components for 'emision'
            ReportFilterRange reportFilterDates = new ReportFilterRange(true, true, hasExpiration ? DataFilterLabel.StartIssuedDate : DataFilterLabel.StartDate, hasExpiration ? DataField.IssuedDate : DataField.Date);
            tblFilter.Attach(reportFilterDates.Label, 0, 1, i, i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
            tblFilter.Attach(reportFilterDates.EntryWidget, 1, 2, i, i + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);

            //Restore local data filter if found
            if (query != null && query.Filters.Count > 0)
            {
                reportFilterDates.SetDataFilter(query.Filters[0]);
            }
            // The key is stored on the entry widget so SaveDefaultSelection can rebuild the same
            // state name when saving.
            reportFilterDates.EntryWidget.Data["localDataFilterKey"] = key;

            //Add date range components for 'vencimiento'
            ReportFilterDateRange reportFilterExpirationDates = new ReportFilterDateRange(true, true, hasExpiration ? DataFilterLabel.StartExpirationDate : DataFilterLabel.StartDateRangeSpecial, hasExpiration ? DataField.ExpirationDate : DataField.DateRangeSpecial);
            tblFilter.Attach(reportFilterExpirationDates.Label, 0, 1, i + 1, i + 2, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
            tblFilter.Attach(reportFilterExpirationDates.EntryWidget, 1, 2, i + 1, i + 2, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
            // The summary is filled once now and again on every change of the date range filter.
            // Tables not inside an Expander get no summary.
            ExportToAccounting.VerifyAndMarkInvalidValueRanges(tblFilter, lblSummary, reportFilterExpirationDates);
            reportFilterExpirationDates.FilterChanged += (object sender, EventArgs e) => 
                ExportToAccounting.VerifyAndMarkInvalidValueRanges(tblFilter, lblSummary, reportFilterExpirationDates);

            //Restore local data filter if found
            if (query != null && query.Filters.Count > 1)
            {
                // Saved filters are restored by position, so the stored query must hold the range
                // filter first and the date range second, the order SaveDefaultSelection writes.
                reportFilterExpirationDates.SetDataFilter(query.Filters[1]);
            }

            //Create range filters and add handlers for changes
            List<ReportFilterBase> filterList = new List<ReportFilterBase>
            {
                reportFilterDates,
                reportFilterExpirationDates
            };

            //Add filter to global filter list
            queryTableFilters.Add(key, filterList);
        }

        /// <summary>
        /// Summarizes a date range filter in lblSummary according to which ends are set. A missing
        /// start counts as DateTime.MinValue and a missing end as DateTime.MaxValue, which gives
        /// four cases: neither set, start only, end only, or both.
        /// </summary>
        private static void VerifyAndMarkInvalidValueRanges(Widget tblFilter, Label lblSummary, ReportFilterBase reportFilterExpirationDates)
        {
            // Calls for a table outside an Expander, or without a label, change nothing.
            if (!(tblFilter.Parent is Expander) || lblSummary == null)
            {
                return;
            }
            DataFilter filter = reportFilterExpirationDates.GetDataFilter();
            // Values[0] is the start and Values[1] the end. A value that is null or not a DateTime
            // falls back to the open bound.
            DateTime minValue = (filter.Values[0] as DateTime?) ?? DateTime.MinValue;
            DateTime maxValue = (filter.Values[1] as DateTime?) ?? DateTime.MaxValue;
            if (minValue == DateTime.MinValue && maxValue == DateTime.MaxValue)
            {
                lblSummary.Text = Translator.GetString("Without date filter");
                return;
            }
            else if (maxValue == DateTime.MaxValue)
            {
                // Example: with a start date set and the end empty, maxValue stays
                // DateTime.MaxValue and only the start date appears, in the from-only format.
                lblSummary.Text = string.Format(Translator.GetString("Desde: {0}", "Filter_StartExpirationDate*"), BusinessDomain.GetFormattedDate(minValue));
                return;
            }
            else if (minValue == DateTime.MinValue)
            {
                // End only: minValue stayed DateTime.MinValue, so only the end date is shown.
                lblSummary.Text = string.Format(Translator.GetString("Hasta: {0}", "Filter_StartExpirationDate*"), BusinessDomain.GetFormattedDate(maxValue));
                return;
            }
            // Both ends set: both dates appear in one string, start first.
            lblSummary.Text = string.Format(Translator.GetString("Desde: {0} Hasta: {1}", "Filter_StartExpirationDate*"), BusinessDomain.GetFormattedDate(minValue), BusinessDomain.GetFormattedDate(maxValue));
        }

        /// <summary>
        /// Rebuilds the payments summary from the labels of the checked payment type boxes, always
        /// in the order cash, bank, card, coupon. For example, with cash and card checked it shows
        /// those two labels joined by ", ".
        /// </summary>
        private void paymentTypeChkToggled(object sender, EventArgs e)
        {
            var filterLabel = new List<string>();
            if (chkPaymentTypeCash.Active)
            {
                filterLabel.Add(chkPaymentTypeCash.Label);
            }
            if (chkPaymentTypeBank.Active)
            {
                filterLabel.Add(chkPaymentTypeBank.Label);
            }
            if (chkPaymentTypeCard.Active)
            {
                filterLabel.Add(chkPaymentTypeCard.Label);
            }
            if (chkPaymentTypeCoupon.Active)
            {
                filterLabel.Add(chkPaymentTypeCoupon.Label);
            }

            // With nothing checked, the summary reads a translated "All" rather than staying
            // empty.
            if (filterLabel.Count == 0)
            {
                filterLabel.Add(Translator.GetString("All", "UnitOfMeasurement*"));
            }
            lblPayments.SetText(string.Join(", ", filterLabel));
        }

        /// <remarks/>
        protected override void InitializeFormStrings()
        {
            // Base strings come first, then the dialog's own labels.
            base.InitializeFormStrings();

            //Set form legends and text
            dlgAccountingExport.Title = Translator.GetString("Export to accounting system");
            lblProgram.SetText(Translator.GetString("Accounting system:"));
            btnChange.SetChildLabelText(Translator.GetString("_Change"));
            lblDocuments.SetText(Translator.GetString("Documents"));
            lblOperations.SetText(Translator.GetString("Operations"));
            chkIssuedInvoices.Label = Translator.GetString("Issued invoices");
            chkReceivedInvoices.Label = Translator.GetString("Received invoices");
            chkReceivedCreditNotes.Label = Translator.GetString("Received credit notes");
            chkCreditNotes.Label = Translator.GetString("Credit notes");
            chkDebitNotes.Label = Translator.GetString("Debit notes");
            chkReceivedDebitNotes.Label = Translator.GetString("Received debit notes");
            chkUninvoicedSales.Label = Translator.GetString("Sales");
            chkCashFlowStatement.Label = Translator.GetString("Payment and collection");
            chkExportPayments.Label = Translator.GetString("Payments");
            chkPaymentTypeCash.Label = PaymentType.GetBasePaymentTypeName(BasePaymentType.Cash);
            chkPaymentTypeBank.Label = PaymentType.GetBasePaymentTypeName(BasePaymentType.Bank);
            chkPaymentTypeCard.Label = PaymentType.GetBasePaymentTypeName(BasePaymentType.Card);
            chkPaymentTypeCoupon.Label = PaymentType.GetBasePaymentTypeName(BasePaymentType.Coupon);
            // Called after the four payment labels are set, because it builds the summary text
            // from them.
            paymentTypeChkToggled(null, EventArgs.Empty);
            btnItemsGroupMapping.SetChildLabelText(Translator.GetString("Accounting category and Items Group mapping"));

            //Set buttons text
            btnOK.SetChildLabelText(Translator.GetString("_Accept"));
            btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
        }

        /// <summary>
        /// Saves the export selections as defaults.
        /// </summary>
        void SaveDefaultSelection()
        {
            //Save form filters selection
            foreach (KeyValuePair<string, List<ReportFilterBase>> kpValuePair in queryTableFilters)
            {
                // Each group is saved as a two-filter query, range first and date range second,
                // matching the positions AttachDocumentsQueryTable restores from.
                DataQuery localQuery = new DataQuery(new[] { kpValuePair.Value[0].GetDataFilter(), kpValuePair.Value[1].GetDataFilter() });
                // The state name is "HasExpiration" followed by the key stored on the row-0 entry
                // widget, which equals the dictionary key.
                DocumentQueryState.SetByClass(string.Format("HasExpiration{0}", kpValuePair.Value[0].EntryWidget.Data["localDataFilterKey"]), localQuery);
            }
            // The search filter is saved separately under FilterLabelsCash.Type, where
            // InitializeForm reads it back.
            DataQuery query = new DataQuery(new[] { reportFilterDocuments.GetDataFilter() });
            DocumentQueryState.SetByClass(FilterLabelsCash.Type, query);

            //Save accounting configuration with checks selection
            var configuration = AccountingConfiguration.Addin;
            // Check states are written to the configuration object. Groups the exporter cannot
            // handle were unchecked and hidden in InitializeForm, so they are saved as unchecked.
            configuration.CheckIssuedInvoices = chkIssuedInvoices.Active;
            configuration.CheckReceivedInvoices = chkReceivedInvoices.Active;
            configuration.CheckCreditNotes = chkCreditNotes.Active;
            configuration.CheckReceivedCreditNotes = chkReceivedCreditNotes.Active;
            configuration.CheckDebitNotes = chkDebitNotes.Active;
            configuration.CheckReceivedDebitNotes = chkReceivedDebitNotes.Active;
            configuration.CheckUninvoicedSales = chkUninvoicedSales.Active;
            configuration.CheckCashFlowStatement = chkCashFlowStatement.Active;
            configuration.CheckExportPayments = chkExportPayments.Active;
            configuration.CheckExportPaymentsCash = chkPaymentTypeCash.Active;
            configuration.CheckExportPaymentsBank = chkPaymentTypeBank.Active;
            configuration.CheckExportPaymentsCard = chkPaymentTypeCard.Active;
            configuration.CheckExportPaymentsCoupon = chkPaymentTypeCoupon.Active;
        }
        #endregion

        #region event handlers
        public override Dialog DialogControl
        {
            get { return dlgAccountingExport; }
        }

        public override string HelpFile
        {
            get { return "=bookkeeping"; }
        }

        /// <summary>
        /// This dialog returns false here; its choices are stored through SaveDefaultSelection
        /// instead.
        /// </summary>
        protected override bool SaveDialogSettings
        {
            get { return false; }
        }

        /// <summary>
        /// Requires the EditAccountingConfig permission; without it a warning is shown and the
        /// dialog stays open. On Yes the dialog closes with Apply, a response distinct from Ok and
        /// Cancel; any other answer leaves it open.
        /// </summary>
        protected void btnChange_Clicked(object sender, EventArgs e)
        {
            if (!BusinessDomain.RestrictionTree.HasAccess("EditAccountingConfig"))
            {
                MessageError.ShowDialog(Translator.GetString("You don't have authorization to perform this task."), ErrorSeverity.IsWarning);
                return;
            }

            //Create buttons for messagebox
            Message altMessage = new Message(string.Empty,
                                             string.Empty,
                                             Translator.GetString("Would you like to change the exchange engagement or modify it?"),
                                             "configuration.internetexchange.png");
            // The message box is disposed in finally whatever the answer.
            try
            {
                //Set exchange connection buttons
                altMessage.Buttons = MessageButtons.Yes | MessageButtons.No;
                //Show Dialog
                if ((ResponseType)altMessage.Run() == ResponseType.Yes)
                {
                    dlgAccountingExport.Respond(ResponseType.Apply);
                }
            }
            finally
            {
                altMessage.Dispose();
            }
        }

        /// <summary>
        /// On collapse, waits 150 ms and then requests a 10x10 size, so the window shrinks back
        /// toward what its remaining content needs. Returning false from the timeout stops it after
        /// a single run.
        /// </summary>
        protected void expander_Activate(object sender, EventArgs e)
        {
            // On collapse
            if (!((Expander)sender).Expanded)
            {
                GLib.Timeout.Add(150, delegate
                {
                    dlgAccountingExport.Resize(10, 10);
                    return false;
                });
            }
        }

        /// <summary>
        /// Enables or disables the widget that follows the toggled check button in its parent, so
        /// each group check controls its own filter area. Sales and cash flow are kept exclusive:
        /// checking one unchecks the other, and because that other button is then being unchecked,
        /// its branch does not fire back.
        /// </summary>
        protected void chkGroup_Toggled(object sender, EventArgs e)
        {
            ToggleButton button = (ToggleButton)sender;
            List<Widget> widgets = new List<Widget>(((Container)button.Parent).Children);
            // Needs the controlled widget to sit right after the check button in the parent's
            // children list.
            widgets[widgets.IndexOf(button) + 1].Sensitive = button.Active;
            if (button == chkUninvoicedSales && button.Active)
            {
                chkCashFlowStatement.Active = !button.Active;
            }
            if (button == chkCashFlowStatement && button.Active)
            {
                chkUninvoicedSales.Active = !button.Active;
            }
        }

        /// <summary>
        /// Builds an AccountingFilters object from the checked groups, saves the selections,
        /// gathers export settings suited to the exporter, and runs the export, showing any error
        /// in a message dialog. Cancelling the file or folder step returns with the dialog still
        /// open; otherwise it closes with Ok after the export attempt.
        /// </summary>
        protected void btnOK_Clicked(object sender, EventArgs e)
        {
            //Verify at least one option is checked
            if (!(chkIssuedInvoices.Active || chkReceivedInvoices.Active || chkCreditNotes.Active || chkReceivedCreditNotes.Active || chkDebitNotes.Active || chkReceivedDebitNotes.Active || chkUninvoicedSales.Active || chkCashFlowStatement.Active))
            {
                // At least one document or operation group must be checked; the payments check
                // alone does not pass this test.
                MessageError.ShowDialog("You need to select at least one option to export.", ErrorSeverity.IsWarning);
                chkReceivedInvoices.GrabFocus();
                return;
            }

            //Set filters according to selections
            AccountingFilters filters = new AccountingFilters();

            //Add documents find filter
            DataFilter tableFilters = reportFilterDocuments.GetDataFilter();
            // Each checked group gets its two date filters in queryTableFilters order, plus the
            // search filter when it is valid. For example, issued invoices with a valid search get
            // three filters, and without one they get two.
            if (chkIssuedInvoices.Active)
            {
                filters.ExportIssuedInvoices = true;
                List<DataFilter> invoicesFilter = queryTableFilters[FilterLabels.TypeInvoicingIssued].Select(rp => rp.GetDataFilter()).ToList();
                if (tableFilters.IsValid)
                {
                    invoicesFilter.Add(tableFilters);
                }
                filters.IssuedInvoicesFilter = invoicesFilter;
            }
            if (chkReceivedInvoices.Active)
            {
                filters.ExportReceivedInvoices = true;
                List<DataFilter> receivedInvoicesFilter = queryTableFilters[FilterLabels.TypeInvoicingReceived].Select(rp => rp.GetDataFilter()).ToList();
                if (tableFilters.IsValid)
                {
                    receivedInvoicesFilter.Add(tableFilters);
                }
                filters.ReceivedInvoicesFilter = receivedInvoicesFilter;
            }
            if (chkCreditNotes.Active)
            {
                filters.ExportCreditNotes = true;
                List<DataFilter> creditNotesFilter = queryTableFilters[FilterLabels.TypeRevisal].Select(rp => rp.GetDataFilter()).ToList();
                if (tableFilters.IsValid)
                {
                    creditNotesFilter.Add(tableFilters);
                }
                filters.CreditNotesFilter = creditNotesFilter;
            }
            if (chkReceivedCreditNotes.Active)
            {
                filters.ExportReceivedCreditNotes = true;
                List<DataFilter> receivedCreditNotesFilter = queryTableFilters[FilterLabels.TypeRevisalReceived].Select(rp => rp.GetDataFilter()).ToList();
                if (tableFilters.IsValid)
                {
                    receivedCreditNotesFilter.Add(tableFilters);
                }
                filters.ReceivedCreditNotesFilter = receivedCreditNotesFilter;
            }
            if (chkDebitNotes.Active)
            {
                filters.ExportDebitNotes = true;
                List<DataFilter> debitNotesFilter = queryTableFilters[FilterLabels.TypeDebitNote].Select(rp => rp.GetDataFilter()).ToList();
                if (tableFilters.IsValid)
                {
                    debitNotesFilter.Add(tableFilters);
                }
                filters.DebitNotesFilter = debitNotesFilter;
            }
            if (chkReceivedDebitNotes.Active)
            {
                filters.ExportReceivedDebitNotes = true;
                List<DataFilter> receivedDebitNotesFilter = queryTableFilters[FilterLabels.TypeDebitNoteReceived].Select(rp => rp.GetDataFilter()).ToList();
                if (tableFilters.IsValid)
                {
                    receivedDebitNotesFilter.Add(tableFilters);
                }
                filters.ReceivedDebitNotesFilter = receivedDebitNotesFilter;
            }
            //Configure which Operations export: Sales or CashFlow
            if (chkUninvoicedSales.Active)
            {
                filters.ExportUnInvoicedSales = true;
                List<DataFilter> salesFilter = queryTableFilters[FilterLabels.TypeSale].Select(rp => rp.GetDataFilter()).ToList();
                if (tableFilters.IsValid)
                {
                    salesFilter.Add(tableFilters);
                }
                filters.SalesFilter = salesFilter;
            }
            else if (chkCashFlowStatement.Active)
            {
                // Cash flow goes through the same ExportUnInvoicedSales flag and SalesFilter slot
                // as sales, using the cash flow group's filters. The else-if picks sales first if
                // both were checked.
                filters.ExportUnInvoicedSales = true;
                List<DataFilter> cashFlowFilter = queryTableFilters[FilterLabels.TypeCashFlow].Select(rp => rp.GetDataFilter()).ToList();
                if (tableFilters.IsValid)
                {
                    cashFlowFilter.Add(tableFilters);
                }
                filters.SalesFilter = cashFlowFilter;
            }
            // Set apart from the branch above, so this flag is true exactly when cash flow is
            // checked and tells the exporter which kind SalesFilter holds.
            filters.ExportCashFlowStatement = chkCashFlowStatement.Active;
            //Payments
            filters.ExportPayments = chkExportPayments.Active;
            // The payment type flags are copied as they stand, whether or not payments export is
            // checked.
            filters.ExportPaymentsCash = chkPaymentTypeCash.Active;
            filters.ExportPaymentsBank = chkPaymentTypeBank.Active;
            filters.ExportPaymentsCard = chkPaymentTypeCard.Active;
            filters.ExportPaymentsCoupon = chkPaymentTypeCoupon.Active;

            //Save current selection as local preferences
            SaveDefaultSelection();

            //Get settings using a dialog
            ExportSettings settings;
            // Selections were saved just before this point, so they are kept even if the user
            // cancels the file or folder step. File-based exporters get the ExportObjects dialog
            // built from the exporter's default file format, folder-based ones get a folder
            // chooser starting at the last export folder, and others get empty settings.
            if (accountingExporter.UsesFile)
            {
                ExportObjects dialog = new ExportObjects(typeof(object), new FileNameFormat(accountingExporter.DefaultFileFormat), accountingExporter);
                try
                {
                    if ((ResponseType)dialog.Run() != ResponseType.Ok)
                    {
                        return;
                    }
                    settings = dialog.GetSettings();
                }
                finally
                {
                    dialog.Dispose();
                }
            }
            else if (accountingExporter.UsesFolder)
            {
                string selectedFolder = null;
                // A false return means the chooser was cancelled, and the method leaves without
                // exporting.
                if (!PresentationDomain.OSIntegration.ChooseFolder(Translator.GetString("Export folder"),
                                                                   AccountingConfiguration.Addin.LastExportFolder,
                                                                   ref selectedFolder))
                {
                    return;
                }
                settings = new ExportSettings { FolderName = selectedFolder };
            }
            else
            {
                settings = new ExportSettings();
            }

            //Track which exchanger was choosen
            BusinessDomain.FeedbackProvider.TrackEvent("AccountingExport", accountingExporter.ExchangeId);

            //Track email if exists into settings
            if (!String.IsNullOrWhiteSpace(settings.Email))
            {
                // A second event is tracked only when the settings carry a non-blank email.
                BusinessDomain.FeedbackProvider.TrackEvent("AccountingExportByEmail", accountingExporter.ExchangeId);
            }


            // Exceptions from Export are shown as warnings. License limits show their own message,
            // IO errors name settings.FileName, and anything else gets a generic text; the general
            // catch has to stay last.
            try
            {
                accountingExporter.Export(settings, filters);
            }
            catch (LicenseLimitationException ex)
            {
                MessageError.ShowDialog(ex.Message, ErrorSeverity.IsWarning, ex);
            }
            catch (System.IO.IOException ex)
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("The file named '{0}' could not be created. Please verify if it is not opened by another program or used by another process."), settings.FileName), ErrorSeverity.IsWarning, ex);
            }
            catch (Exception ex)
            {
                MessageError.ShowDialog(Translator.GetString("An unexpected error occurred while trying to export."), ErrorSeverity.IsWarning, ex);
            }

            // Reached both after a successful export and after any handled error.
            dlgAccountingExport.Respond(ResponseType.Ok);
        }

        protected void btnCancel_Clicked(object sender, EventArgs e)
        {
            dlgAccountingExport.Respond(ResponseType.Cancel);
        }
        #endregion
    }
}

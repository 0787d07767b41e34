using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// What one export to an accounting program takes: which kinds of documents and payments are
	/// chosen on the export page, and the filters each chosen kind of document is read with.
	/// </summary>
	public class AccountingFilters
	{
		public bool ExportIssuedInvoices { get; set; }
		public bool ExportReceivedInvoices { get; set; }
		public bool ExportCreditNotes { get; set; }
		public bool ExportReceivedCreditNotes { get; set; }
		public bool ExportDebitNotes { get; set; }
		public bool ExportReceivedDebitNotes { get; set; }
		public bool ExportUnInvoicedSales { get; set; }
		public bool ExportCashFlowStatement { get; set; }
		public bool ExportPayments { get; set; }
		public bool ExportPaymentsCash { get; set; }
		public bool ExportPaymentsBank { get; set; }
		public bool ExportPaymentsCard { get; set; }
		public bool ExportPaymentsCoupon { get; set; }

		public List<DataFilter> IssuedInvoicesFilter { get; set; }
		public List<DataFilter> ReceivedInvoicesFilter { get; set; }
		public List<DataFilter> CreditNotesFilter { get; set; }
		public List<DataFilter> ReceivedCreditNotesFilter { get; set; }
		public List<DataFilter> DebitNotesFilter { get; set; }
		public List<DataFilter> ReceivedDebitNotesFilter { get; set; }
		/// <summary>The uninvoiced sales' filters, or the cash flow statement's when that is exported instead.</summary>
		public List<DataFilter> SalesFilter { get; set; }
	}
}

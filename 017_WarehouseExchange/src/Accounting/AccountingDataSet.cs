/*
 * Loads the document lists selected by an AccountingFilters object and adjusts their VAT totals.
 * Load fills each list property only when its export flag is set and leaves it null otherwise. It
 * then runs TaxedTotalCorrection over every list except the uninvoiced sales.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Exchange.Accounting
{
	internal class AccountingDataSet
	{
		/// <summary>
		/// Read on each Load call, so changes made to the filters object after construction affect
		/// the next load.
		/// </summary>
		private readonly AccountingFilters _filters;
		public AccountingDataSet(AccountingFilters filters)
		{
			_filters = filters;
		}

		/// <summary>
		/// Every list property stays null until Load runs, and stays null afterwards for any
		/// category whose export flag is off, so readers must test for null.
		/// </summary>
		public IManageableListModel<Invoice> ReceivedInvoices { get { return _receivedInvoices; } }
		private IManageableListModel<Invoice> _receivedInvoices;

		public IManageableListModel<Invoice> IssuedInvoices { get { return _issuedInvoices; } }
		private IManageableListModel<Invoice> _issuedInvoices;

		public LazyListModel<Sale> UnInvoicedSales { get { return _unInvoicedSales; } }
		private LazyListModel<Sale> _unInvoicedSales;

		public IManageableListModel<CreditNoteDocument> CreditNotes { get { return _creditNotes; } }
		private IManageableListModel<CreditNoteDocument> _creditNotes;

		public IManageableListModel<CreditNoteDocument> ReceivedCreditNotes { get { return _receivedCreditNotes; } }
		private IManageableListModel<CreditNoteDocument> _receivedCreditNotes;

		public IManageableListModel<DebitNoteDocument> DebitNotes { get { return _debitNotes; } }
		private IManageableListModel<DebitNoteDocument> _debitNotes;

		public IManageableListModel<DebitNoteDocument> ReceivedDebitNotes { get { return _receivedDebitNotes; } }
		private IManageableListModel<DebitNoteDocument> _receivedDebitNotes;

		/// <summary>
		/// onlyFullyPaidUnInvoicedSales reaches only the uninvoiced-sales query; every other query
		/// gets true as its second argument.
		/// </summary>
		public void Load(bool onlyFullyPaidUnInvoicedSales) {
			_receivedInvoices = _filters.ExportReceivedInvoices
				? Invoice.GetAllReceived(new DataQuery(_filters.ReceivedInvoicesFilter?.ToArray()), true)
				: null;
			_issuedInvoices = _filters.ExportIssuedInvoices
				? Invoice.GetAllIssued(new DataQuery(_filters.IssuedInvoicesFilter?.ToArray()), true)
				: null;
			_unInvoicedSales = _filters.ExportUnInvoicedSales
				? Sale.GetAllUnInvoiced(new DataQuery(_filters.SalesFilter?.ToArray()), onlyFullyPaidUnInvoicedSales)
				: null;
			_creditNotes = _filters.ExportCreditNotes
				? CreditNoteDocument.GetAllIssued(new DataQuery(_filters.CreditNotesFilter?.ToArray()), true)
				: null;
			_receivedCreditNotes = _filters.ExportReceivedCreditNotes
				? CreditNoteDocument.GetAllReceived(new DataQuery(_filters.ReceivedCreditNotesFilter?.ToArray()), true)
				: null;
			_debitNotes = _filters.ExportDebitNotes
				? DebitNoteDocument.GetAllIssued(new DataQuery(_filters.DebitNotesFilter?.ToArray()), true)
				: null;
			_receivedDebitNotes = _filters.ExportReceivedDebitNotes
				? DebitNoteDocument.GetAllReceived(new DataQuery(_filters.ReceivedDebitNotesFilter?.ToArray()), true)
				: null;
			// Runs after all lists are fetched. Null lists are skipped inside the method, and the
			// uninvoiced sales list is not passed.
			TaxedTotalCorrection(_receivedInvoices);
			TaxedTotalCorrection(_issuedInvoices);
			TaxedTotalCorrection(_creditNotes);
			TaxedTotalCorrection(_receivedCreditNotes);
			TaxedTotalCorrection(_debitNotes);
			TaxedTotalCorrection(_receivedDebitNotes);
		}

		private static void TaxedTotalCorrection<T>(IEnumerable<T> data) where T : Receipt
		{
			if (data == null)
				return;
			// Changes the objects in place, so running this twice on the same objects with
			// VATIncluded on would subtract Vat twice.
			foreach (var datum in data)
			{
				// With VATIncluded on, Total 120 and Vat 20, TotalPlusVat becomes 120 and Total
				// becomes 100. With it off, Total 100 and Vat 20 give TotalPlusVat 120 and Total
				// stays 100. The copy must come before the subtraction, or TotalPlusVat would
				// receive the net amount.
				if (BusinessDomain.AppConfiguration.VATIncluded)
				{
					datum.TotalPlusVat = datum.Total;
					datum.Total -= datum.Vat;
				}
				else
					datum.TotalPlusVat = datum.Total + datum.Vat;
			}
		}
	}
}

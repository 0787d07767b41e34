/*
 * Writes accounting documents to a pipe-separated text file in code page 1251, one line per
 * document detail. Export loads the filtered data and walks issued invoices, debit notes, credit
 * notes and received invoices, in that order. Each document goes through ExportInvoice, which
 * builds one 43-field record for the whole document and then, for each detail, overwrites the item
 * fields and writes the record as a line. A flag passed by reference across all documents controls
 * line breaks and decides whether the finished file is kept. Without a valid license, at most ten
 * documents are exported before a license exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Data;
using Warehouse.Exchange.Exchangers;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Licensing;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Documents;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// Registers the class with Mono.Addins as an extension at this path, so the add-in system can
	/// find it as an accounting exporter.
	/// </summary>
	[Mono.Addins.Extension("/Warehouse/Business/AccountingExport")]
	class AccountingExporterPlusMinus : ExchangerBase, IAccountingExporter
	{
		// The file's format: its fields, number separators and the names of item kinds and VAT groups.
		private const string FIELD_SEPARATOR = "|";
		private const string NUMBERS_SEPARATOR = ".";
		private const string EXPORT_IMPORT_EXTENSION = "export.txt";
		private const string TREE_PATH_SEPARATOR = "/";
		private const string DEFAULT_CURRENCY_NAME = "BGN";
		private const string VAT_GROUP_NAME = "DDS";
		private const string VAT_GROUP_NAME_A = "A";
		private const string VAT_GROUP_NAME_FORMAT = "00";
		private const string ITEM_TYPE_DEFAULT = "Stoka";
		private const string ITEM_TYPE_NON_INVENTORY = "Usluga";
		private const string ITEM_TYPE_DISCOUNT = "Otstapka";

		/// <summary>
		/// Gives "." as the decimal separator and no grouping, so with the "0.###" pattern
		/// 1234.5678 is written as "1234.568".
		/// </summary>
		private readonly NumberFormatInfo fInvariantNumberFormat = new NumberFormatInfo { NumberDecimalSeparator = NUMBERS_SEPARATOR, NumberGroupSeparator = String.Empty };
		
		public AccountingExporterPlusMinus()
		{
		}
		
		public override string ExchangeId
		{
			get { return "TXT_CONVERT"; }
		}
		
		public override string ExchangeType
		{
			get { return "TXT_CONVERT"; }
		}
		
		public override string[] FileMasks
		{
			get { return new[] { "txt" }; }
		}
		
		public override string DefaultFileExtension
		{
			get { return FileMasks[0]; }
		}

		/// <summary>
		/// Of the Can* capability flags, only this one is true. Issued invoices and both kinds of
		/// note are still written when their filters ask for them.
		/// </summary>
		public bool CanExportReceivedInvoices
		{
			get { return true; }
		}
		
		public bool CanExportReceivedCreditNotes
		{
			get { return false; }
		}
		
		public bool CanExportReceivedDebitNotes
		{
			get { return false; }
		}
		
		public bool CanExportCashFlowStatement
		{
			get { return false; }
		}
		
		public bool CanExportPayments
		{
			get { return false; }
		}
		
		public bool CanExportUninvoicedSales
		{
			get { return false; }
		}
		
		public bool UsesItemsGroupMapping
		{
			get { return false; }
		}
		
		public bool UsesAccountNumbers
		{
			get { return false; }
		}		
		
		public string DefaultFileFormat
		{
			get { return EXPORT_IMPORT_EXTENSION; }
		}
		
		public IList<string> Versions
		{
			// Returns a new empty list on every call.
			get { return new List<string>(); }
		}
		
		public override bool AllowExportedFileOpen
		{
			get { return false; }
		}
		
		public void Export(ExportSettings settings, AccountingFilters filters)
		{
			var dataSet = new AccountingDataSet(filters);
			dataSet.Load(true);
			
			DisplayLicenseLimitationWarning();
			
			var consumer = LicenseConsumer.Current;
			// With no license consumer, or with one whose status is not Valid, the run is capped.
			var isExportLimited = consumer == null || (consumer.Status != LicenseConsumerStatus.Valid);
			
			int exportCounter = 0;
			bool limitHasBeenReached = false;
			bool hasWrittenAny = false;

			var encoding = Encoding.GetEncoding(1251);
			
			// The file is opened with append false, so any existing file with this name is
			// overwritten.
			using (var w = new StreamWriter(settings.FileName, false, encoding)) {
				if (filters.ExportIssuedInvoices) {
					var issuedInvoices = dataSet.IssuedInvoices;
					foreach (var invoice in issuedInvoices) {
						if (isExportLimited) {
							// One counter is shared by all four loops. Values 0 to 9 pass, so ten
							// documents are written and the eleventh stops the run. A later loop
							// starts with the counter already at 10 or more, so its first document
							// also stops it.
							if (exportCounter++ >= 10) {
								limitHasBeenReached = true;
								break;
							}
						}
						// The record gets every operation of the invoice for its payment sum, but
						// the detail lines come only from the Sale operation.
						var op = invoice.GetOperation<Sale, SaleDetail>();
						ExportInvoice(invoice, invoice.GetAllOperations().ToArray(), op.Details.Cast<OperationDetail>().ToArray(),
						              w, "Prod", ref hasWrittenAny);
					}
				}
				
				if (filters.ExportDebitNotes && !limitHasBeenReached) {
					var debitNotes = dataSet.DebitNotes;
					foreach (var invoice in debitNotes) {
						if (isExportLimited) {
							if (exportCounter++ >= 10) {
								limitHasBeenReached = true;
								break;
							}
						}

						// Each note is loaded again by its operation number and passed as the only
						// operation, so cash payments are summed for that note alone.
						var debitnote = DebitNote.GetById(invoice.OperationNumber);
						ExportInvoice(invoice, new[] { debitnote }, debitnote.Details.Cast<OperationDetail>().ToArray(),
						              w, "PlusA", ref hasWrittenAny);
					}
				}
				if (filters.ExportCreditNotes && !limitHasBeenReached) {
					var creditNotes = dataSet.CreditNotes;
					foreach (var invoice in creditNotes) {
						if (isExportLimited) {
							if (exportCounter++ >= 10) {
								limitHasBeenReached = true;
								break;
							}
						}

						var creditnote = CreditNote.GetById(invoice.OperationNumber);
						ExportInvoice(invoice, new[] { creditnote }, creditnote.Details.Cast<OperationDetail>().ToArray(),
						              w, "MinusA", ref hasWrittenAny);
					}
				}

				if (filters.ExportReceivedInvoices) {
					var receivedInvoices = dataSet.ReceivedInvoices;
					foreach (var invoice in receivedInvoices) {
						if (isExportLimited) {
							if (exportCounter++ >= 10) {
								limitHasBeenReached = true;
								break;
							}
						}
						var op = invoice.GetOperation<Purchase, PurchaseDetail>();
						ExportInvoice(invoice, invoice.GetAllOperations().ToArray(), op.Details.Cast<OperationDetail>().ToArray(),
						              w, "Priob", ref hasWrittenAny);
					}
				}
			}
			// If no line was written, which includes the case where every document was skipped,
			// the empty file created by the writer is deleted. This happens only after the using
			// block has closed the file.
			if (!hasWrittenAny) {
				if (File.Exists(settings.FileName)) {
					File.Delete(settings.FileName);
				}
			}
			
			// The exception comes after the file is closed, so any lines written before the limit
			// stay in the file.
			if (limitHasBeenReached) {
				throw new LicenseLimitationException(
					String.Format(Translator.GetString("Exported file does not contain invoices.\n\nThe trial version of {0} has the following limitations:"),
					              DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}
		
		/// <summary>
		/// Used as the Str.Filter predicate for names and groups. It returns false for quotes,
		/// slashes, backslash, ampersand and line breaks.
		/// </summary>
		private static bool CharFilterHelper(char ch)
		{
			return ch != '"' && ch != '\'' && ch != '/' && ch != '\\' && ch != '&' && ch != '\r' && ch != '\n';
		}

		private void ExportInvoice(InvoiceBase invoice, Operation[] operations, OperationDetail[] opDetails,
		                           StreamWriter w, string exportType, ref bool hasWrittenAny)
		{
			// A document with no operation, no partner or no location is skipped without writing
			// anything.
			if (operations == null || operations.Length == 0)
				return;

			var op = operations[0];
			var partner = Partner.Cache.GetById(invoice.PartnerId ?? op.PartnerId);
			if (partner == null)
				return;
			var location = Location.Cache.GetById(op.LocationId);
			if (location == null)
				return;

			// Every index is filled before the first line is written. Fields 0 to 6 and 16 to 42
			// stay the same on every line of a document, while 7 to 15 and 21 to 23 change per
			// detail.
			var data = new string[43];
			data[0] = exportType;
			data[1] = invoice.Date.ToString("dd.MM.yyyy");
			data[2] = Operation.GetFormattedOperationNumber(invoice.Number, 10);
			data[3] = Str.Filter(partner.Name ?? String.Empty, CharFilterHelper);
			data[4] = partner.Bulstat ?? String.Empty;
			// Whitespace is removed from the tax number, and the other characters are kept.
			data[5] = Str.Filter(partner.TaxNumber ?? String.Empty, ch => !Char.IsWhiteSpace(ch));
			data[6] = Str.Filter(location.Name ?? String.Empty, CharFilterHelper);
			data[20] = String.Empty;
			#region SALE_TYPE
			// The default stays when the payment type is not found. In that case field 20 stays
			// empty as well.
			data[17] = "Prod";
			var pType = PaymentType.Cache.GetById(invoice.PaymentMethod);
			if (pType != null) {
				switch (pType.BaseType) {
					case BasePaymentType.Bank:
					case BasePaymentType.BankTicket:
						data[17] = "PlusA"; // The Payment Method is "bank"
						break;
					case BasePaymentType.Card:
						data[17] = "Priob"; // The Payment Method is "Card"
						break;
					default:
						// Only payment types other than bank, bank ticket and card reach this
						// branch. Cash payments of every given operation are summed, so amounts of
						// 30 and 12.5 give "42.5".
						double cashAmountSum = operations.Sum(
							operation => Payment.GetForOperation(operation, PaymentMode.Cash).Sum(cash => cash.Quantity));
						data[20] = cashAmountSum.ToString("0.###", fInvariantNumberFormat);
						break;
				}
			}
			#endregion
			data[18] = invoice.TotalPlusVat.ToString("0.###", fInvariantNumberFormat);
			data[19] = invoice.Vat.ToString("0.###", fInvariantNumberFormat);
			data[24] = String.Empty;
			data[25] = String.Empty;
			data[26] = String.Empty;
			data[27] = invoice.Reason;
			data[28] = String.Empty;
			data[29] = String.Empty;
			data[30] = String.Empty;
			data[31] = String.Empty;
			data[32] = String.Empty;
			data[33] = String.Empty;
			data[34] = String.Empty;
			data[35] = String.Empty;
			data[36] = String.Empty;
			data[37] = String.Empty;
			data[38] = String.Empty;
			data[39] = String.Empty;
			data[40] = String.Empty;
			data[41] = String.Empty;
			data[42] = String.Empty;
			#region FILL_OSN20_AND_OSN0
			// Net amounts, price times quantity, are summed per VAT rate. The rate is cut to an
			// integer, so 9.5 falls into group 9.
			var vatGroups = new Dictionary<int, double>();
			double totalWithoutVAT = 0;
			foreach (var detail in opDetails) {
				var group = detail.VatGroup;
				double tmp = detail.PriceOutWithoutVAT * detail.Quantity;
				int vatValue = (int)group.VatValue;
				if (vatGroups.ContainsKey(vatValue)) {
					vatGroups[vatValue] += tmp;
				} else {
					vatGroups.Add(vatValue, tmp);
				}
				totalWithoutVAT += tmp;
			}
			// This is the share of the total that the item sum lacks, taken as a fraction of the
			// item sum. With a total of 120 and items summing to 100 it is 20/100, 0.2, and a
			// 100 group becomes 120. A zero item sum gives 0, which avoids dividing by zero.
			double percent = Number.IsZero(totalWithoutVAT) ? 0 : (invoice.Total - totalWithoutVAT) / totalWithoutVAT;
			// Only rates 20, 9 and 0 have a field of their own. Amounts at any other rate are
			// counted in the scale factor but not written.
			foreach (var kvp in vatGroups) {
				double tmp = Currency.Round((1 + percent) * kvp.Value, invoice.TotalsPriceType);
				switch (kvp.Key) {
					case 20:
						data[25] = tmp.ToString("0.###", fInvariantNumberFormat);
						break;
					case 0:
						data[40] = tmp.ToString("0.###", fInvariantNumberFormat);
						break;
					case 9:
						data[26] = tmp.ToString("0.###", fInvariantNumberFormat);
						break;
				}
			}
			#endregion
			#region FILL_VAT_GROUP
			// When both 20 and 9 are present, the group is "A". Otherwise the first key the
			// dictionary yields is padded to two digits, so a single rate of 9 gives "DDS09".
			if (vatGroups.ContainsKey(20) && vatGroups.ContainsKey(9)) {
				data[16] = VAT_GROUP_NAME_A;
			} else if (vatGroups.Count > 0) {
				data[16] = VAT_GROUP_NAME + vatGroups.First().Key.ToString(VAT_GROUP_NAME_FORMAT, CultureInfo.InvariantCulture);
			} else {
				data[16] = String.Empty;
			}
			#endregion
			// Details whose item is not in the cache write no line. If every item is missing, the
			// document adds nothing to the file.
			foreach (var detail in opDetails) {
				var item = Item.Cache.GetById(detail.ItemId);
				if (item == null) {
					continue;
				}
				
				if (item.IsDiscount) {
					data[7] = ITEM_TYPE_DISCOUNT;
				} else if (item.IsNonInventory) {
					data[7] = ITEM_TYPE_NON_INVENTORY;
				} else {
					data[7] = ITEM_TYPE_DEFAULT;
				}
				var groupName = item.GroupName;
				int separatorIndex = groupName.IndexOf(TREE_PATH_SEPARATOR);
				// The name is split at the first separator, so "Food/Dairy/Milk" gives group
				// "Food" and sub-group "Dairy/Milk". A name starting with the separator is kept
				// whole as the group.
				var group = separatorIndex > 0 ? groupName.Substring(0, separatorIndex) : groupName;
				data[8] = Str.Filter(group, CharFilterHelper);
				var subGroup = separatorIndex > 0 ? groupName.Substring(separatorIndex + 1) : String.Empty;
				data[9] = Str.Filter(subGroup, CharFilterHelper);
				data[10] = Str.Filter(detail.ItemName ?? String.Empty, CharFilterHelper);
				data[11] = detail.ItemCode;
				data[12] = detail.MUnitName;
				// Quantity uses the invariant culture but not the three-decimal pattern, so it is
				// written with full precision.
				data[13] = detail.Quantity.ToString(CultureInfo.InvariantCulture);
				data[14] = detail.PriceInWithoutVAT.ToString("0.###", fInvariantNumberFormat);
				data[15] = detail.TotalWithoutVAT.ToString("0.###", fInvariantNumberFormat);
				data[21] = detail.PriceOutWithoutVAT.ToString("0.###", fInvariantNumberFormat);
				var currency = Currency.Cache.GetById(detail.CurrencyId);
				// A missing currency, or one with a blank name, is written with the default name.
				// Its rate is written only when the currency was found.
				data[22] = String.IsNullOrWhiteSpace(currency?.Name) ? DEFAULT_CURRENCY_NAME : currency.Name;
				data[23] = currency?.ExchangeRate.ToString("0.###", fInvariantNumberFormat) ?? String.Empty; // if no currency is set, its value should be "no value"
				// The line break is written before each line except the first in the file, so the
				// file does not end with a newline.
				if (hasWrittenAny) {
					w.WriteLine();
				}
				
				w.Write(string.Join(FIELD_SEPARATOR, data));
				hasWrittenAny = true;
			}
		}
	}
}

/*
 * Writes the accounting documents selected by the filters into a semicolon-separated CSV file
 * encoded as windows-1251, one line per document. Export loads an AccountingDataSet, merges issued
 * invoices, debit notes and credit notes sorted by number, then does the same for received ones.
 * It hands each document, with its operations and detail rows, to WriteDocument. WriteDocument
 * builds and appends the line and sets a shared flag once something has been written. Export then
 * uses that flag to delete a file left empty, and a shared counter caps unlicensed runs.
 */
using Mono.Addins;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Operations;
using Warehouse.Exchange.Exchangers;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// Mono.Addins registers this class at the accounting-export extension path, so it is found as
	/// an extension and not constructed directly by name.
	/// </summary>
	[Extension("/Warehouse/Business/AccountingExport")]
	class AccountingExporterRival : ExchangerBase, IAccountingExporter
	{
		public override string ExchangeId => "AccountingExporterRival";

		public override string ExchangeType => "AccountingExporterRival";

		public override string[] FileMasks => new string[] { "*.csv" };

		/// <summary>
		/// The first mask "*.csv" with its leading '*' trimmed gives ".csv".
		/// </summary>
		public override string DefaultFileExtension => FileMasks.First().TrimStart('*');

		public bool CanExportReceivedInvoices => true;

		public bool CanExportReceivedCreditNotes => true;

		public bool CanExportReceivedDebitNotes => true;

		public bool CanExportCashFlowStatement => false;

		public bool CanExportPayments => false;

		public bool CanExportUninvoicedSales => false;

		public bool UsesItemsGroupMapping => false;

		public bool UsesAccountNumbers => false;

		public string DefaultFileFormat => "Standart";

		/// <summary>
		/// A new empty list is built on every read, so callers never see any versions.
		/// </summary>
		public System.Collections.Generic.IList<string> Versions => new System.Collections.Generic.List<string>();

		public override bool AllowExportedFileOpen => false;

		/// <summary>
		/// Amounts are written with a comma as decimal separator and no grouping, whatever the
		/// current culture.
		/// </summary>
		private readonly System.Globalization.NumberFormatInfo numberFormat = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," , NumberGroupSeparator = string.Empty };

		public AccountingExporterRival()
		{
		}

		/// <summary>
		/// Any document kind whose filter flag is off, or whose dataset collection is null, is
		/// skipped.
		/// </summary>
		public void Export(ExportSettings settings, AccountingFilters filters)
		{
			var accountingDataSet = new AccountingDataSet(filters);
			accountingDataSet.Load(true);

			DisplayLicenseLimitationWarning();

			// Without a valid license, one counter shared by both loops limits the run to 10
			// documents in total.
			bool limitExports = LicenseConsumer.Current == null || LicenseConsumer.Current.Status != LicenseConsumerStatus.Valid;
			int maxExports = 0;
			bool limitReached = false;
			const string accountTemplate3 = "5020000000";
			var encoding = Encoding.GetEncoding("windows-1251");
			bool hasExports = false;

			using (var sw = new StreamWriter(settings.FileName, false, encoding))
			{
				var issued = new System.Collections.Generic.List<InvoiceBase>();

				if (filters.ExportIssuedInvoices && accountingDataSet.IssuedInvoices != null)
					issued.AddRange(accountingDataSet.IssuedInvoices);

				if (filters.ExportDebitNotes && accountingDataSet.DebitNotes != null)
					issued.AddRange(accountingDataSet.DebitNotes);

				if (filters.ExportCreditNotes && accountingDataSet.CreditNotes != null)
					issued.AddRange(accountingDataSet.CreditNotes);

				issued = issued.OrderBy(x => x.Number).ToList();

				foreach (var document in issued)
				{
					// maxExports is compared before it is incremented: documents 1 to 10 see 0 to
					// 9 and pass, and the 11th sees 10 and stops the loop.
					if (limitExports && maxExports++ >= 10)
					{
						limitReached = true;
						break;
					}

					if (document.DocumentType == DocumentType.Invoice)
					{
						var invoice = (Invoice)document;
						var sale = invoice.GetOperation<Sale, SaleDetail>();
						// The invoice's own operations go in as the operation list, while the
						// detail rows come from its Sale operation only.
						WriteDocument(invoice, invoice.GetAllOperations().ToArray(), sale.Details.Cast<OperationDetail>().ToArray(), sw, "4532000020", false, false, ref hasExports);
					}
					else if (document.DocumentType == DocumentType.DebitNote)
					{
						DebitNote debitNote = DebitNote.GetById(document.OperationNumber);
						WriteDocument(document, new[] { debitNote }, debitNote.Details.Cast<OperationDetail>().ToArray(), sw, "5530074085", false, false, ref hasExports);
					}
					else if (document.DocumentType == DocumentType.CreditNote)
					{
						CreditNote creditNote = CreditNote.GetById(document.OperationNumber);
						// Credit notes pass isCreditInvoice true, so WriteDocument writes their
						// amounts as negatives.
						WriteDocument(document, new[] { creditNote }, creditNote.Details.Cast<OperationDetail>().ToArray(), sw, accountTemplate3, true, false, ref hasExports);
					}
				}

				var received = new System.Collections.Generic.List<InvoiceBase>();

				if (filters.ExportReceivedInvoices && accountingDataSet.ReceivedInvoices != null)
					received.AddRange(accountingDataSet.ReceivedInvoices);

				if (filters.ExportReceivedCreditNotes && accountingDataSet.ReceivedCreditNotes != null)
					received.AddRange(accountingDataSet.ReceivedCreditNotes);

				if (filters.ExportReceivedDebitNotes && accountingDataSet.ReceivedDebitNotes != null)
					received.AddRange(accountingDataSet.ReceivedDebitNotes);

				received = received.OrderBy(x => x.Number).ToList();

				foreach (var document in received)
				{
					// If the issued loop already hit the cap, no received document is written.
					if (limitReached)
						break;

					if (limitExports && maxExports++ >= 10)
					{
						limitReached = true;
						break;
					}

					if (document.DocumentType == DocumentType.Invoice)
					{
						var invoice = (Invoice)document;
						var purchase = invoice.GetOperation<Purchase, PurchaseDetail>();
						// Received documents pass isReceivedDocument true, which changes only the
						// last column.
						WriteDocument(invoice, invoice.GetAllOperations().ToArray(), purchase.Details.Cast<OperationDetail>().ToArray(), sw, "4532000020", false, true, ref hasExports);
					}
					else if (document.DocumentType == DocumentType.DebitNote)
					{
						Purchase purchase = Purchase.GetById(document.OperationNumber);
						WriteDocument(document, new[] { purchase }, purchase.Details.Cast<OperationDetail>().ToArray(), sw, "5530074085", false, true, ref hasExports);
					}
					else if (document.DocumentType == DocumentType.CreditNote)
					{
						PurchaseReturn purchaseReturn = PurchaseReturn.GetById(document.OperationNumber);
						WriteDocument(document, new[] { purchaseReturn }, purchaseReturn.Details.Cast<OperationDetail>().ToArray(), sw, accountTemplate3, true, true, ref hasExports);
					}
				}
			}

			// This runs after the using block has closed the writer, so the file is no longer held
			// open. A file with no lines, for example because every document was skipped, is
			// removed.
			if (!hasExports && File.Exists(settings.FileName))
				File.Delete(settings.FileName);

			// The exception is raised only after the capped file has been written and closed, so
			// the first 10 lines stay on disk.
			if (limitReached)
				throw new LicenseLimitationException(string.Format(Translator.GetString("Използвали сте пробния режим на програмния продукт {0} и не можете да експортирате повече от 10 документи с една операция!\n\nЗа продължаване ползването на {0} поръчайте лизинг за използване на продукта."), DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon());
		}

		/// <summary>
		/// Appends one line for the document and sets hasExports. It writes nothing and leaves
		/// hasExports unchanged when there are no operations or no partner is found.
		/// </summary>
		private void WriteDocument(InvoiceBase invoice, Operation[] operations, OperationDetail[] items, StreamWriter sw, string operationCode, bool isCreditInvoice, bool isReceivedDocument, ref bool hasExports)
		{
			if (operations == null || operations.Length == 0)
				return;

			Operation operation = operations[0];
			// The partner comes from the invoice, and from the first operation only when the
			// invoice has no PartnerId.
			Partner partner = Partner.Cache.GetById(invoice.PartnerId ?? operation.PartnerId);

			if (partner == null)
				return;

			double totalNetAmount = 0.0, totalNetAmountNonInventory = 0.0;
			double vatPercent = 20.0;

			foreach (OperationDetail detail in items)
			{
				Item item = Item.Cache.GetById(detail.ItemId);
				double totalNet = detail.TotalWithoutVAT;

				// Details whose item is not found in the cache count toward the inventory total.
				if (item != null && item.IsNonInventory)
					totalNetAmountNonInventory += totalNet;
				else
					totalNetAmount += totalNet;

				// vatPercent changes only while it still equals 20, so the first detail rate other
				// than 20 is kept. With rates 20, 9, 7 it ends at 9, and a missing VatGroup fixes
				// it at 0. With no details it stays 20.
				if (Number.IsEqualTo(vatPercent, 20.0))
					vatPercent = (detail.VatGroup?.VatValue ?? 0);
			}

			string accountNumber;
			if (Number.IsEqualTo(vatPercent, 20.0))
				accountNumber = "4532000020";
			else if (Number.IsEqualTo(vatPercent, 7.0))
				accountNumber = "5530074085";
			else
				accountNumber = "5020000000";

			string documentOperationCode = "4532000020";

			// Card, bank transfer and EPay payments switch the second column. Any other type, or a
			// payment type not found in the cache, keeps the default.
			var paymentMethod = PaymentType.Cache.GetById(invoice.PaymentMethod);
			if (paymentMethod != null)
			{
				switch (paymentMethod.BaseType)
				{
					case BasePaymentType.None:
					case BasePaymentType.Cash:
					case BasePaymentType.Check:
					case BasePaymentType.OrderForPayment:
					case BasePaymentType.Compensation:
						break;
					case BasePaymentType.Card:
					case BasePaymentType.BankTransfer:
					case BasePaymentType.EPay:
						documentOperationCode = "5530074085";
						break;
				}
			}

			// Credit Invoices are with minus signs
			int multiplier = isCreditInvoice ? -1 : 1;
			double finalTotalNetAmount = multiplier * totalNetAmount;
			double finalTotalNetAmountNonInventory = multiplier * totalNetAmountNonInventory;

			// VAT is taken from the invoice total, not summed from the detail rows.
			double finalTotalVat = multiplier * invoice.Vat;
			// The line has 13 columns. An amount of 1234.5 is written as "1234,50", or "-1234,50"
			// on a credit document.
			string[] columns = new string[] {
				operationCode,
				documentOperationCode,
				accountNumber,
				Operation.GetFormattedOperationNumber(invoice.Number),
				invoice.Date.ToString("yyyy-MM-dd"),
				finalTotalNetAmount.ToString("#####0.00", numberFormat),
				finalTotalNetAmountNonInventory.ToString("#####0.00", numberFormat),
				finalTotalVat.ToString("#####0.00", numberFormat),
				partner.Bulstat ?? string.Empty,
				partner.TaxNumber ?? string.Empty,
				Str.Filter(partner.Name ?? string.Empty, delegate(char ch) { return ch != '^' && ch != ';' && ch != '\r' && ch != '\n'; }),
				Str.Filter(partner.City ?? string.Empty, delegate(char ch) { return ch != '^' && ch != ';' && ch != '\r' && ch != '\n'; }),
				isReceivedDocument ? "получен" : "издаден"
			};

			// A newline goes before every line except the first, so the file does not end with a
			// newline.
			if (hasExports)
				sw.WriteLine();

			sw.Write(string.Join(";", columns));
			hasExports = true;
		}
	}
}

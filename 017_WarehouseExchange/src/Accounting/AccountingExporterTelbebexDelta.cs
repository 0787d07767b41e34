/*
 * Writes accounting documents to a text file for the Telbebex Delta Pro program, one line per
 * record. Export loads an AccountingDataSet from the filters and then goes through these groups in
 * order: received and issued invoices, either a cash flow statement or uninvoiced sales, then
 * debit notes and credit notes, each group gated by its filter flag. WriteInvoice, WriteSale and
 * WriteCashFlowStatement each write one record and ask GetTypeParameters for the type label, sign,
 * payment label, VAT group and subtype. Invoices and sales then pass their cash-mode payments to
 * WritePayments, which adds a line for each payment the filters allow. Without a valid license the
 * run stops after ten documents and throws once the file is written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using Mono.Addins;

using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Exchange.Exchangers;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// Exporter to "Telbebex Delta Pro" software.
	/// </summary>
	[Extension("/Warehouse/Business/AccountingExport")]
	class AccountingExporterTelbebexDelta : TextDataExchanger, IAccountingExporter
	{
		#region Constants

		/// <summary>
		/// Exchanger's unique id.
		/// </summary>
		public const string EXCHANGE_ID = @"Telbebex Delta Pro";

		#endregion
		#region Members

		/// <summary>
		/// ExchangeId and ExchangeType both return the same text as EXCHANGE_ID.
		/// </summary>
		public override string ExchangeId { get { return "Telbebex Delta Pro"; } }
		public override string ExchangeType { get { return "Telbebex Delta Pro"; } }
		public bool CanExportReceivedInvoices { get { return true; } }
		public bool CanExportReceivedCreditNotes { get { return false; } }
		public bool CanExportReceivedDebitNotes { get { return false; } }
		public bool CanExportCashFlowStatement { get { return true; } }
		public bool CanExportPayments { get { return true; } }
		public bool CanExportUninvoicedSales { get { return true; } }
		public bool UsesItemsGroupMapping { get { return false; } }
		public bool UsesAccountNumbers { get { return false; } }
		public string DefaultFileFormat { get { return @"*.TXT"; } }
		/// <summary>
		/// A new empty list is built on each read, so no versions are offered.
		/// </summary>
		public System.Collections.Generic.IList<string> Versions { get { return new System.Collections.Generic.List<string>(); } }
		public override bool AllowExportedFileOpen { get { return false; } }
		public override bool AllowFileFormat { get { return false; } }

		#endregion
		#region Functions

		/// <summary>
		/// Exports accounting data using custom filters.
		/// </summary>
		/// <param name="settings">Export settings.</param>
		/// <param name="filters">Accounting data filters.</param>
		public void Export(ExportSettings settings, AccountingFilters filters)
		{
			// totalCount is shared by every document loop below, so the trial limit of ten applies
			// to all sections combined, not to each section.
			var totalCount = 0;
			var limitationReached = false;

			// loads accounting data
			var accounting = new AccountingDataSet(filters);
			accounting.Load(true);

			// the purpose of the code below is to ensure the end user will be notified for any license limitations that are imposed on this data exchanger
			// no matter what the license status is
			ExchangerBase.DisplayLicenseLimitationWarning();
			var licenseConsumer = LicenseConsumer.Current;
			// A missing license consumer counts as limited, just like any status other than Valid.
			var isLimited = (licenseConsumer == null) || (licenseConsumer.Status != LicenseConsumerStatus.Valid);

			// exports data as text records
			using (var writer = new StreamWriter(settings.FileName, false, Encoding.GetEncoding(@"windows-1251")))
			{
				// The writer overwrites any existing file and encodes text as windows-1251. The
				// blocks below append their records in this fixed order.
				if (filters.ExportReceivedInvoices)
					foreach (Invoice invoice in accounting.ReceivedInvoices)
					{
						if (isLimited)
						{
							// The post-increment compares the old value: documents one to ten see
							// 0 to 9 and are written, and the eleventh sees 10 and stops the loop.
							// The counter is already past ten after that, so the first document of
							// every later section also breaks. Payment lines are not counted.
							if (totalCount++ >= 10) { limitationReached = true; break; }
						}
						// Only invoices get FillDetails before writing, each passed as a
						// one-element array. Debit and credit notes are written as they were
						// loaded.
						invoice.FillDetails(new[] { invoice });
						WriteInvoice(invoice, DocumentType.None, filters, writer);
					}

				if (filters.ExportIssuedInvoices)
					foreach (Invoice invoice in accounting.IssuedInvoices)
					{
						if (isLimited)
						{
							if (totalCount++ >= 10) { limitationReached = true; break; }
						}
						invoice.FillDetails(new[] { invoice });
						WriteInvoice(invoice, DocumentType.None, filters, writer);
					}

				// The cash flow statement and uninvoiced sales exclude each other. With both flags
				// set, only the statement is written, and it does not count toward the trial
				// limit.
				if (filters.ExportCashFlowStatement)
					WriteCashFlowStatement(filters.SalesFilter, writer);
				else
					if (filters.ExportUnInvoicedSales)
						foreach (Sale sale in accounting.UnInvoicedSales)
						{
							if (isLimited)
							{
								if (totalCount++ >= 10) { limitationReached = true; break; }
							}
							WriteSale(sale, accounting, filters, writer);
						}

				if (filters.ExportDebitNotes)
					foreach (DebitNoteDocument invoice in accounting.DebitNotes)
					{
						if (isLimited)
						{
							if (totalCount++ >= 10) { limitationReached = true; break; }
						}
						// The DocumentType passed here decides the labels and sign in
						// GetTypeParameters: debit notes keep positive amounts, while credit notes
						// below get -1.
						WriteInvoice(invoice, DocumentType.OtherIncomeAccrued, filters, writer);
					}

				if (filters.ExportCreditNotes)
					foreach (CreditNoteDocument invoice in accounting.CreditNotes)
					{
						if (isLimited)
						{
							if (totalCount++ >= 10) { limitationReached = true; break; }
						}
						WriteInvoice(invoice, DocumentType.OtherExpensesAccrued, filters, writer);
					}
			}

			// process the exported files
			ExchangerBase.ProcessExportedFiles(settings, new[] { settings.FileName });

			// the purpose of the code below is to warn the end user about the license limitations this data exchanger has imposed
			if (limitationReached)
				throw new LicenseLimitationException(string.Format(Translator.GetString("Data exchanger has exported a limited number of entities from the requested set.\r\n\r\nYou are working with the limited, trial version of {0}.", null), DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon());
		}

		/// <summary>
		/// Writes one record: VAT group, date, number, type label, signed total with VAT, subtype,
		/// party details, tax and recipient numbers, bank, payment label, description, and the
		/// signed VAT that ends the line.
		/// </summary>
		private void WriteInvoice(InvoiceBase invoice, DocumentType type, AccountingFilters filters, StreamWriter writer)
		{
			Partner partner = null;

			// Debit notes map to OtherIncomeAccrued and credit notes to OtherExpensesAccrued; only
			// the latter gets signFactor -1, which negates the total and VAT written below.
			GetTypeParameters((int)type, invoice.OperationType, out string typeText, out int signFactor, out string paymentText, out int vatGroup, out int docSubtype);

			writer.Write(string.Format("\"{0}\"", vatGroup));
			writer.Write(invoice.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\",");
			writer.Write(invoice.NumberString + "\",");
			writer.Write(typeText + "\",");

			var partyVatValue = invoice.TotalPlusVat;
			// Name, liable person, city and address come from the cached partner when the invoice
			// has a PartnerId. Each field falls back to the invoice's own recipient field when the
			// partner or that property is null.
			if (invoice.PartnerId != null)
				partner = Partner.Cache.GetById(invoice.PartnerId.Value);

			// signFactor is 1 or -1, so the total keeps its sign or flips; InvariantCulture keeps a dot
			// as the decimal separator whatever the user's locale.
			writer.Write((partyVatValue * signFactor).ToString("#0.00", CultureInfo.InvariantCulture) + "\",");
			writer.Write(string.Format("\"{0}\"", docSubtype));

			writer.Write((partner?.Name2 ?? invoice.RecipientName) + "\",");
			writer.Write((partner?.LiablePerson2 ?? invoice.RecipientLiablePerson) + "\",");
			writer.Write((partner?.City2 ?? invoice.RecipientCity) + "\",");
			writer.Write((partner?.Address2 ?? invoice.RecipientAddress) + "\",");

			// Tax number, recipient number and bank always come from the invoice, even when a
			// partner was found.
			writer.Write(invoice.RecipientTaxNumber + "\",");
			writer.Write(invoice.RecipientNumber + "\",");
			writer.Write(invoice.RecipientBank + ", " + invoice.RecipientBankAccount + "\",");

			writer.Write(paymentText + "\",");
			writer.Write(invoice.Description + "\",");
			writer.WriteLine((invoice.Vat * signFactor).ToString("#0.00", CultureInfo.InvariantCulture));

			// write payments
			if (filters.ExportPayments)
			{
				// Every operation of the invoice contributes its cash-mode payments. The document
				// type is passed on, so credit note payments are negated as well.
				WritePayments(invoice.GetAllOperations().SelectMany(x => Payment.GetForOperation(x, PaymentMode.Cash)),
					(int)type, invoice.NumberString, invoice.Description,
					filters, writer);
			}
		}

		/// <summary>
		/// Uses type -1, so the record is labelled "Sale" with payment "PARX" unless the operation
		/// is a purchase. Unlike invoices, all party data comes from the partner cache with no
		/// fallback, and amounts are never negated.
		/// </summary>
		private static void WriteSale(Sale sale, AccountingDataSet accounting, AccountingFilters filters, StreamWriter writer)
		{
			GetTypeParameters(-1, sale.OperationType, out var sTypeText, out var shFlag, out var sPaymentText, out var iVatGroup, out var docSubtype);

			writer.Write(string.Format("\"{0}\"", iVatGroup));
			writer.Write(sale.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\",");
			// This formatted number is also reused as the document number on the sale's payment
			// lines.
			var number = Operation.GetFormattedOperationNumber(sale.Id);
			writer.Write(number + "\",");
			writer.Write(sTypeText + "\",");
			// When the configuration says prices include VAT, Total is already gross; otherwise
			// VAT is added. For example, Total 100 and VAT 20 give 120.00.
			var partyVatValue = BusinessDomain.AppConfiguration.VATIncluded ? sale.Total : sale.Total + sale.VAT;
			writer.Write(partyVatValue.ToString("#0.00", CultureInfo.InvariantCulture) + "\",");
			writer.Write(string.Format("\"{0}\"", docSubtype));
			var partner = Partner.Cache.GetById(sale.PartnerId);
			writer.Write(partner.Name2 + "\",");
			writer.Write(partner.LiablePerson2 + "\",");
			writer.Write(partner.City2 + "\",");
			writer.Write(partner.Address2 + "\",");

			writer.Write(partner.TaxNumber + "\",");
			writer.Write(partner.Bulstat + "\",");
			writer.Write(partner.BankName + ", " + partner.BankAccount + "\",");

			writer.Write(sPaymentText + "\",");
			writer.Write(sale.Note + "\",");
			writer.WriteLine(sale.VAT.ToString("#0.00", CultureInfo.InvariantCulture));

			if (filters.ExportPayments)
			{
				WritePayments(Payment.GetForOperation(sale, PaymentMode.Cash), -1, number,
					sale.Note,
					filters, writer);
			}
		}

		/// <summary>
		/// Writes cash flow statement to the output file.
		/// </summary>
		private static void WriteCashFlowStatement(System.Collections.Generic.IEnumerable<DataFilter> filters, StreamWriter writer)
		{
			// update filters
			var dataFilters = filters
				.Select(f => new DataFilter(f.Logic, f.FilteredFields.Contains(DataField.OperationsCategory) ? new DbField[] { DataField.Subcategory } : f.FilteredFields) { Values = f.Values, IsValid = f.IsValid })
				.ToArray();

			// calculate cash flow income
			var income = Sale.GetCashIncome(new DataQuery(dataFilters));

			// determine date
			var date = dataFilters
				.Where(x => (x.Values.Length > 1) && (x.Values[1] is DateTime))
				.Select(x => (DateTime)x.Values[1])
				.FirstOrDefault();
			// The date is the second value of the first filter that holds at least two values with
			// a DateTime in second place. If no filter matches, FirstOrDefault yields
			// DateTime.MinValue and today is used instead.
			if (date == DateTime.MinValue)
				date = DateTime.Today;

			// export
			GetTypeParameters(-1, OperationType.Sale, out var typeText, out _, out _, out _, out var docSubtype);

			// The record starts with the fixed "FDOC" field. Income was computed with any
			// OperationsCategory filter switched to Subcategory, keeping that filter's logic,
			// values and validity.
			writer.Write(@"""FDOC"",");
			writer.Write(date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\",");
			// The document number is the month then the year, zero-padded to ten characters. March
			// 2024 gives "32024", which becomes "0000032024"; December 2024 gives "0000122024".
			writer.Write((date.Month.ToString(System.Globalization.CultureInfo.InvariantCulture) + date.Year.ToString()).PadLeft(10, '0') + "\",");
			writer.Write(typeText + "\",");
			// Income is written with four decimals, unlike the two used for invoice and sale
			// totals.
			writer.Write(income.ToString("#0.0000", CultureInfo.InvariantCulture) + "\",");
			writer.Write(string.Format("\"{0}\"", docSubtype));

			// The party is always the cached partner with id 1.
			var partner = Partner.Cache.GetById(1);

			writer.Write(partner.Name2 + "\",");
			writer.Write(partner.LiablePerson2 + "\",");
			writer.Write(partner.City2 + "\",");
			writer.Write(partner.Address2 + "\",");
			// The tax number, payment label and note fields are written empty, and the line ends
			// without a VAT amount.
			writer.Write(@""",");
			writer.Write(partner.Bulstat + "\",");
			writer.Write(partner.BankName + ", " + partner.BankAccount + "\",");
			writer.Write(@""",");
			writer.Write(@""",");
			writer.WriteLine(@"""");
		}

		/// <summary>
		/// Fills the default values for the parameters that serve as values to data tags.
		/// </summary>
		/// <param name="docType">Document type.</param>
		/// <param name="operationType">Operation type.</param>
		/// <param name="typeText">Type - Operation value.</param>
		/// <param name="signFactor">A flag denoteing whether "Total" should be included or excluded.</param>
		/// <param name="paymentText">Forma Plashtane - Payment method value.</param>
		/// <param name="vatGroup">Document VAT group value.</param>
		/// <param name="docSubtype">Operation subtype value.</param>
		private static void GetTypeParameters(int docType, OperationType operationType, out string typeText, out int signFactor, out string paymentText, out int vatGroup, out int docSubtype)
		{
			// Defaults fit a sale or issued document: signFactor 1, VAT group 2, subtype 16. A docType
			// outside the listed cases keeps these with an empty typeText and payment text "NA".
			signFactor = 1;
			vatGroup = 2;
			docSubtype = 16;
			typeText = string.Empty;
			paymentText = "NA";

			// A docType of -1 is what WriteSale and WriteCashFlowStatement pass for sales. The
			// other cases compare against DocumentType values.
			switch (docType)
			{
				case -1:
					typeText = "Sale";
					paymentText = "PARX";
					break;

				case (int)DocumentType.None:
					typeText = "Invoice";
					break;

				case (int)DocumentType.OtherIncomeAccrued:
					typeText = "Debit Note";
					paymentText = "COFF";
					break;

				case (int)DocumentType.OtherExpensesAccrued:
					typeText = "Credit Note";
					paymentText = "CRED";
					signFactor = -1;
					break;
			}

			// This check runs after the switch, so a purchase replaces whatever payment label the
			// case chose. For example, a purchase credit note gets "Other", VAT group 1 and
			// subtype 12, but keeps signFactor -1.
			if (operationType == OperationType.Purchase)
			{
				vatGroup = 1;
				docSubtype = 12;
				paymentText = "Other";
			}
		}

		/// <summary>
		/// Exports payments.
		/// </summary>
		/// <param name="operationNumber">Unified number of the document for which payments are exported</param>
		/// <param name="operationNote">Operation note.</param>
		private static void WritePayments(
			System.Collections.Generic.IEnumerable<Payment> payments, int cashDocTypeFlag,
			string operationNumber, string operationNote,
			AccountingFilters filters, StreamWriter writer)
		{
			// Each payment looks up its own partner by payment.PartnerId, which may differ from
			// the document's party.
			foreach (var payment in payments)
			{
				var partner = Partner.Cache.GetById(payment.PartnerId);

				// Only the type label and sign are taken here; the payment label comes from the
				// base type below.
				GetTypeParameters(cashDocTypeFlag, payment.OperationType, out var typeText, out var tFlag, out _, out _, out _);

				// The first field is 9 for purchase payments and 10 for any other operation type.
				var dType = payment.OperationType == OperationType.Purchase ? 9 : 10;

				string paymentText = null;
				// Any base type other than Bank, Card or Coupon is treated as cash. A kind whose
				// filter is off is skipped by continue before anything is written.
				switch (payment.Type.BaseType)
				{
					case BasePaymentType.Bank:
						if (!filters.ExportPaymentsBank)
							continue;
						paymentText = "Bank";
						break;

					case BasePaymentType.Card:
						if (!filters.ExportPaymentsCard)
							continue;
						paymentText = "Card";
						break;

					case BasePaymentType.Coupon:
						if (!filters.ExportPaymentsCoupon)
							continue;
						paymentText = "Coupon";
						break;

					default:
						if (!filters.ExportPaymentsCash)
							continue;
						paymentText = "Cash";
						break;
				}

				writer.Write(string.Format("\"{0}\"", dType));
				writer.Write(payment.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\",");
				writer.Write(operationNumber + "\",");
				writer.Write(typeText + "\",");
				// The payment quantity is scaled by the document sign, so 25 on a credit note
				// payment is written as -25.0000.
				writer.Write((payment.Quantity * tFlag).ToString("#0.0000", CultureInfo.InvariantCulture) + "\",");
				// The subtype is fixed at 0 and the closing VAT field at 0.00 for every payment
				// line.
				writer.Write("\"0\"");
				writer.Write(partner.Name2 + "\",");
				writer.Write(partner.LiablePerson2 + "\",");
				writer.Write(partner.City2 + "\",");
				writer.Write(partner.Address2 + "\",");
				writer.Write(partner.TaxNumber + "\",");
				writer.Write(partner.Bulstat + "\",");
				writer.Write(partner.BankName + ", " + partner.BankAccount + "\",");
				writer.Write(paymentText + "\",");
				writer.Write(operationNote + "\",");
				writer.WriteLine("0.00");
			}
		}

		#endregion
	}
}

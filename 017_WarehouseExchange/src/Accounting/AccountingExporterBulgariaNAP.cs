/*
 * Exports the selected issued and received invoices, credit notes and debit notes as three
 * fixed-width text files. The files use the windows-1251 encoding and go into the folder of the
 * chosen export file: one line per VAT page of each sale, one line per VAT page of each purchase,
 * and a single summary line. Export loads the data and splits each document into taxed and untaxed
 * pages with GetVATPages. It writes each page with WriteSalesRecord or WritePurchaseRecord and
 * adds it to running totals, which it then passes to WriteDeclaration. FitText and FormatAmount
 * pad every field to its width. The VAT number helpers decide how a partner's number is printed
 * and which column an untaxed sale goes into.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Exchange.Exchangers;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Accounting
{
	[Extension("/Warehouse/Business/AccountingExport")]
	internal partial class AccountingExporterBulgariaNAP : TextDataExchanger, IAccountingExporter, IDataExchanger
	{
		/// <summary>
		/// ExchangeId returns the same literal, so the two must be changed together.
		/// </summary>
		public const string EXCHANGE_ID = "Bulgarian НАП (VAT Files)";

		public AccountingExporterBulgariaNAP() { }

		public override string ExchangeId => "Bulgarian НАП (VAT Files)";

		public override string ExchangeType => "Accounting";

		/// <summary>
		/// These flags and the format properties tell the host which document kinds and options
		/// this exporter supports; only the three received-document kinds are switched on here.
		/// </summary>
		public bool CanExportReceivedInvoices => true;

		public bool CanExportReceivedCreditNotes => true;

		public bool CanExportReceivedDebitNotes => true;

		public bool CanExportCashFlowStatement => false;

		public bool CanExportPayments => false;

		public bool CanExportUninvoicedSales => false;

		public bool UsesItemsGroupMapping => false;

		public bool UsesAccountNumbers => false;

		public string DefaultFileFormat => "VAT";

		/// <summary>
		/// A new empty list is returned on every read, so callers get no versions to choose from
		/// and cannot share the list.
		/// </summary>
		public IList<string> Versions => new List<string>();

		public override bool AllowExportedFileOpen => false;

		public override bool AllowFileFormat => false;

		/// <summary>
		/// Only the directory of settings.FileName is used; the three file names are fixed, and any
		/// existing files with those names are overwritten.
		/// </summary>
		public void Export(ExportSettings settings, AccountingFilters filters)
		{
			AccountingDataSet dataSet = new AccountingDataSet(filters);
			dataSet.Load(true);
			ExchangerBase.DisplayLicenseLimitationWarning();
			LicenseConsumer consumer = LicenseConsumer.Current;
			// With no license consumer or an invalid status, each ledger is capped at ten lines
			// below.
			bool limited = consumer == null || consumer.Status != LicenseConsumerStatus.Valid;
			int salesCount = 0;
			int purchasesCount = 0;
			// The period string is computed once and repeated in every record and the summary, so
			// all three files agree on it.
			string period = hd(filters);
			string companyVatNumber = CompanyRecord.Default.Bulstat ?? string.Empty;
			// The same encoding is passed to all three writers so the Cyrillic text is written
			// consistently in each file.
			Encoding encoding = Encoding.GetEncoding("windows-1251");
			string folder = Path.GetDirectoryName(settings.FileName) ?? string.Empty;
			string salesPath = Path.Combine(folder, "Справка за ДДС.txt");
			string purchasesPath = Path.Combine(folder, "ДДС Покупки.txt");
			string declarationPath = Path.Combine(folder, "ДДС Продажби.txt");
			// The writers are nested so all three files are flushed and closed before
			// ProcessExportedFiles runs below.
			using (StreamWriter salesWriter = new StreamWriter(salesPath, false, encoding))
			{
				using (StreamWriter purchasesWriter = new StreamWriter(purchasesPath, false, encoding))
				{
					using (StreamWriter declarationWriter = new StreamWriter(declarationPath, false, encoding))
					{
						List<InvoiceBase> sales = new List<InvoiceBase>();
						if (filters.ExportIssuedInvoices && dataSet.IssuedInvoices != null)
						{
							sales.AddRange(dataSet.IssuedInvoices);
						}
						if (filters.ExportCreditNotes && dataSet.CreditNotes != null)
						{
							sales.AddRange(dataSet.CreditNotes);
						}
						if (filters.ExportDebitNotes && dataSet.DebitNotes != null)
						{
							sales.AddRange(dataSet.DebitNotes);
						}
						// Issued invoices, credit notes and debit notes are merged and sorted by
						// Number, so different document types interleave and the running line
						// number follows that order.
						sales = sales.OrderBy((InvoiceBase invoice) => invoice.Number).ToList();
						decimal salesTaxedBase = 0m;
						decimal salesVat = 0m;
						decimal salesOtherBase = 0m;
						decimal salesForeignBase = 0m;
						decimal salesDomesticUntaxedBase = 0m;
						decimal purchasesTaxedBase = 0m;
						decimal purchasesVat = 0m;
						foreach (InvoiceBase invoice in sales)
						{
							// Credit notes get a negative sign, so their base and VAT reduce the
							// totals; invoices and debit notes stay positive.
							int sign = ((invoice.DocumentType == DocumentType.CreditNote) ? (-1) : 1);
							List<VatPage> pages = GetVATPages(invoice, sign);
							Partner partner = null;
							if (invoice.PartnerId.HasValue)
							{
								partner = Partner.Cache.GetById(invoice.PartnerId.Value);
							}
							string partnerVatNumber = partner?.Bulstat ?? invoice.RecipientTaxNumber ?? string.Empty;
							foreach (VatPage page in pages)
							{
								// The break only leaves this document's page loop, but every later
								// document also breaks at once, so salesCount stays at ten and the
								// totals cover only the lines actually written.
								if (limited && salesCount >= 10)
								{
									break;
								}
								salesCount++;
								WriteSalesRecord(invoice, period, salesCount, companyVatNumber, salesWriter, page);
								// The classification matches the column choice in
								// WriteSalesRecord, so the summary totals equal the sums of the
								// matching record columns. The foreign and Bulgarian tests never
								// both hold for one number.
								if (page.IsTaxed)
								{
									salesTaxedBase += page.Base;
									salesVat += page.Vat;
								}
								else if (IsForeignVatNumber(partnerVatNumber))
								{
									salesForeignBase += page.Base;
								}
								else if (IsBulgarianVatNumber(partnerVatNumber))
								{
									salesDomesticUntaxedBase += page.Base;
								}
								else
								{
									salesOtherBase += page.Base;
								}
							}
						}
						List<InvoiceBase> purchases = new List<InvoiceBase>();
						if (filters.ExportReceivedInvoices && dataSet.ReceivedInvoices != null)
						{
							purchases.AddRange(dataSet.ReceivedInvoices);
						}
						if (filters.ExportReceivedCreditNotes && dataSet.ReceivedCreditNotes != null)
						{
							purchases.AddRange(dataSet.ReceivedCreditNotes);
						}
						if (filters.ExportReceivedDebitNotes && dataSet.ReceivedDebitNotes != null)
						{
							purchases.AddRange(dataSet.ReceivedDebitNotes);
						}
						purchases = purchases.OrderBy((InvoiceBase invoice) => invoice.Number).ToList();
						decimal purchasesOtherBase = 0m;
						foreach (InvoiceBase invoice in purchases)
						{
							// Purchases use the same sign and ten-line cap as sales, but all their
							// untaxed pages go into a single total.
							int sign = ((invoice.DocumentType == DocumentType.CreditNote) ? (-1) : 1);
							foreach (VatPage page in GetVATPages(invoice, sign))
							{
								if (limited && purchasesCount >= 10)
								{
									break;
								}
								purchasesCount++;
								WritePurchaseRecord(invoice, period, purchasesCount, companyVatNumber, purchasesWriter, page);
								if (page.IsTaxed)
								{
									purchasesTaxedBase += page.Base;
									purchasesVat += page.Vat;
								}
								else
								{
									purchasesOtherBase += page.Base;
								}
							}
						}
						// The counts passed here are page lines, not documents, so one invoice
						// with taxed and untaxed lines counts twice.
						WriteDeclaration(period, companyVatNumber, salesCount, purchasesCount, salesTaxedBase, salesVat, salesOtherBase, salesForeignBase, salesDomesticUntaxedBase, purchasesTaxedBase, purchasesVat, purchasesOtherBase, declarationWriter);
					}
				}
			}
			// The files are handed on before the limit check, so a limited export still produces
			// its truncated files.
			ExchangerBase.ProcessExportedFiles(settings, new string[] { salesPath, purchasesPath, declarationPath });
			// The check uses >= 10, so a limited export with exactly ten lines in either ledger
			// also throws, even if nothing was left out.
			if (limited && (salesCount >= 10 || purchasesCount >= 10))
			{
				throw new LicenseLimitationException(string.Format(Translator.GetString("Unlicensed version is limited to {0} documents."), DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}

		/// <summary>
		/// A document yields at most two pages from its details: one taxed and one untaxed. If
		/// neither appears, it yields one page built from the document totals.
		/// </summary>
		private List<VatPage> GetVATPages(InvoiceBase invoice, int sign)
		{
			List<VatPage> pages = new List<VatPage>();
			try
			{
				// Any exception from this call is swallowed, so the method goes on with whatever
				// Details already holds.
				invoice.GetAllOperations();
			}
			catch
			{
			}
			if (invoice.Details.Count > 0)
			{
				decimal taxedBase = 0m;
				decimal taxedVat = 0m;
				decimal untaxedBase = 0m;
				foreach (InvoiceDetail detail in invoice.Details)
				{
					// A detail counts as taxed only if its own VAT is non-zero and its item's VAT
					// group has a positive rate; a missing item or group makes it untaxed.
					double vatRate = detail.Vat == 0d ? 0d : (detail.Item?.GetVATGroup()?.VatValue ?? 0d);
					if (vatRate > 0d)
					{
						taxedBase += (decimal)detail.Total;
						taxedVat += (decimal)detail.Vat;
					}
					else
					{
						untaxedBase += (decimal)detail.Total;
					}
				}
				// The taxed VAT sum only decides whether the page exists. Page VAT is recomputed
				// as 20% of the rounded base, e.g. base 123.456 becomes 123.46 with VAT 24.69, or
				// -123.46 and -24.69 for a credit note.
				if (taxedBase != decimal.Zero || taxedVat != decimal.Zero)
				{
					pages.Add(new VatPage
					{
						Base = Math.Round(taxedBase, 2) * (decimal)sign,
						Vat = Math.Round(Math.Round(taxedBase, 2) * 0.20m, 2) * (decimal)sign,
						IsTaxed = true
					});
				}
				if (untaxedBase != decimal.Zero)
				{
					pages.Add(new VatPage
					{
						Base = Math.Round(untaxedBase, 2) * (decimal)sign,
						Vat = decimal.Zero,
						IsTaxed = false
					});
				}
			}
			// This also covers details that all sum to zero. For example, TotalPlusVat 120 and Vat
			// 20 give base 100.00, taxed, with VAT 20.00.
			if (pages.Count == 0)
			{
				decimal amount = Math.Round((decimal)(invoice.TotalPlusVat - invoice.Vat), 2) * (decimal)sign;
				// The test is on the unsigned invoice VAT, so a credit note with positive VAT is
				// still taxed and its VAT comes out negative from the signed amount.
				bool isTaxed = (decimal)invoice.Vat > decimal.Zero;
				pages.Add(new VatPage
				{
					Base = amount,
					Vat = (isTaxed ? Math.Round(amount * 0.20m, 2) : decimal.Zero),
					IsTaxed = isTaxed
				});
			}
			return pages;
		}

		/// <summary>
		/// The period (yyyyMM) the ledgers are for: the month of the first date the chosen
		/// documents' filters start at, else the current month.
		/// </summary>
		private static string hd(AccountingFilters filters)
		{
			// The filters are searched in the order issued, received, credit notes, debit notes.
			// The first valid filter whose first value is a DateTime wins, whether or not that
			// document kind is being exported.
			DateTime? start = new[] { filters.IssuedInvoicesFilter, filters.ReceivedInvoicesFilter, filters.CreditNotesFilter, filters.DebitNotesFilter }
				.Where(list => list != null)
				.SelectMany(list => list)
				.Where(filter => filter.IsValid && filter.Values.Length > 0)
				.Select(filter => filter.Values[0] as DateTime?)
				.FirstOrDefault(date => date.HasValue);
			return (start ?? BusinessDomain.Today).ToString("yyyyMM", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A line is built from a fixed header followed by seventeen 15-wide amounts and a closing
		/// "1". Fields are fixed-width, so changing any width or order shifts every later column.
		/// </summary>
		private void WriteSalesRecord(InvoiceBase invoice, string period, int lineNumber, string companyVatNumber, StreamWriter writer, VatPage page)
		{
			StringBuilder stringBuilder = new StringBuilder();
			Partner partner = null;
			if (invoice.PartnerId.HasValue)
			{
				partner = Partner.Cache.GetById(invoice.PartnerId.Value);
			}
			string partnerVatNumber = partner?.Bulstat ?? invoice.RecipientTaxNumber ?? string.Empty;
			bool? requiresInternationalInvoice = partner?.RequiresInternationalInvoice;
			bool isInternational = requiresInternationalInvoice.GetValueOrDefault();
			bool isForeign = IsForeignVatNumber(partnerVatNumber);
			stringBuilder.Append(FitText(NormalizeVatNumber(companyVatNumber, false), 15));
			stringBuilder.Append(FitText(period, 6));
			stringBuilder.Append("1");
			// The running line number is right-aligned in 15 characters, e.g. 7 becomes fourteen
			// spaces then "7".
			stringBuilder.Append(lineNumber.ToString(CultureInfo.InvariantCulture).PadLeft(15));
			// Each document type writes a one-character code; any type other than the three listed
			// gets the same code as a debit note.
			if (invoice.DocumentType == DocumentType.Invoice)
			{
				stringBuilder.Append("2");
			}
			else if (invoice.DocumentType == DocumentType.DebitNote)
			{
				stringBuilder.Append("1");
			}
			else if (invoice.DocumentType == DocumentType.CreditNote)
			{
				stringBuilder.Append("4");
			}
			else
			{
				stringBuilder.Append("1");
			}
			stringBuilder.Append(FitText(invoice.NumberString ?? string.Empty, 20));
			stringBuilder.Append(invoice.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
			stringBuilder.Append(FitText(NormalizeVatNumber(partnerVatNumber, isInternational), 15));
			stringBuilder.Append(FitText(partner?.Name ?? invoice.RecipientName ?? string.Empty, 50));
			// The country field is always this fixed text, whatever the partner's VAT number.
			stringBuilder.Append(FitText("България", 30));
			bool isBulgarian = IsBulgarianVatNumber(partnerVatNumber);
			bool isForeignUntaxed = !page.IsTaxed && isForeign;
			bool isOtherUntaxed = !page.IsTaxed && !isForeign && !isBulgarian;
			bool isDomesticUntaxed = !page.IsTaxed && isBulgarian;
			// The first amount holds the base of taxed pages and of untaxed pages whose partner
			// number is neither foreign nor Bulgarian. This is the same pair the summary's first
			// amount adds up.
			stringBuilder.Append(FormatAmount(((isForeignUntaxed || isDomesticUntaxed) ? decimal.Zero : page.Base), 15));
			stringBuilder.Append(FormatAmount(page.Vat, 15));
			stringBuilder.Append(FormatAmount((page.IsTaxed ? page.Base : decimal.Zero), 15));
			stringBuilder.Append(FormatAmount(page.Vat, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			// Each untaxed page puts its base in exactly one of three columns: other, foreign or
			// domestic. Which one is chosen by the partner VAT number tests above.
			stringBuilder.Append(FormatAmount((isOtherUntaxed ? page.Base : decimal.Zero), 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount((isForeignUntaxed ? page.Base : decimal.Zero), 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(isDomesticUntaxed ? page.Base : decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append("1");
			writer.WriteLine(stringBuilder.ToString());
		}

		/// <summary>
		/// A purchase line shares the sales header layout, followed by seven 15-wide amounts:
		/// untaxed base first, then taxed base and VAT in the fourth and fifth places.
		/// </summary>
		private void WritePurchaseRecord(InvoiceBase invoice, string period, int lineNumber, string companyVatNumber, StreamWriter writer, VatPage page)
		{
			StringBuilder stringBuilder = new StringBuilder();
			Partner partner = null;
			if (invoice.PartnerId.HasValue)
			{
				partner = Partner.Cache.GetById(invoice.PartnerId.Value);
			}
			string partnerVatNumber = partner?.Bulstat ?? invoice.RecipientTaxNumber ?? string.Empty;
			string partnerName = partner?.Name ?? invoice.RecipientName ?? string.Empty;
			bool? requiresInternationalInvoice = partner?.RequiresInternationalInvoice;
			bool isInternational = requiresInternationalInvoice.GetValueOrDefault();
			stringBuilder.Append(FitText(NormalizeVatNumber(companyVatNumber, false), 15));
			stringBuilder.Append(FitText(period, 6));
			stringBuilder.Append("1");
			stringBuilder.Append(lineNumber.ToString(CultureInfo.InvariantCulture).PadLeft(15));
			if (invoice.DocumentType == DocumentType.Invoice)
			{
				stringBuilder.Append("2");
			}
			else if (invoice.DocumentType == DocumentType.DebitNote)
			{
				stringBuilder.Append("1");
			}
			else if (invoice.DocumentType == DocumentType.CreditNote)
			{
				stringBuilder.Append("4");
			}
			else
			{
				stringBuilder.Append("1");
			}
			stringBuilder.Append(FitText(invoice.NumberString ?? string.Empty, 20));
			stringBuilder.Append(invoice.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
			stringBuilder.Append(FitText(NormalizeVatNumber(partnerVatNumber, isInternational), 15));
			stringBuilder.Append(FitText(partnerName, 50));
			stringBuilder.Append(FitText("България", 30));
			stringBuilder.Append(FormatAmount((!page.IsTaxed) ? page.Base : decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount((page.IsTaxed ? page.Base : decimal.Zero), 15));
			stringBuilder.Append(FormatAmount(page.Vat, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append("1");
			writer.WriteLine(stringBuilder.ToString());
		}

		/// <summary>
		/// A summary line holds company data, the two line counts and the totals from Export,
		/// placed so that each total matches the sum of the same column in the ledger files.
		/// </summary>
		private void WriteDeclaration(string period, string companyVatNumber, int salesCount, int purchasesCount, decimal salesTaxedBase, decimal salesVat, decimal salesOtherBase, decimal salesForeignBase, decimal salesDomesticUntaxedBase, decimal purchasesTaxedBase, decimal purchasesVat, decimal purchasesOtherBase, StreamWriter writer)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(FitText(NormalizeVatNumber(companyVatNumber, false), 15));
			stringBuilder.Append(FitText(CompanyRecord.Default.Name ?? string.Empty, 50));
			stringBuilder.Append(FitText(period, 6));
			stringBuilder.Append(FitText(CompanyRecord.Default.LiablePerson ?? string.Empty, 50));
			stringBuilder.Append(salesCount.ToString(CultureInfo.InvariantCulture).PadLeft(15));
			stringBuilder.Append(purchasesCount.ToString(CultureInfo.InvariantCulture).PadLeft(15));
			stringBuilder.Append(FormatAmount(salesTaxedBase + salesOtherBase, 15));
			stringBuilder.Append(FormatAmount(salesVat, 15));
			stringBuilder.Append(FormatAmount(salesTaxedBase, 15));
			stringBuilder.Append(FormatAmount(salesVat, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(salesOtherBase, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(salesForeignBase, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(salesDomesticUntaxedBase, 15));
			stringBuilder.Append(FormatAmount(purchasesOtherBase, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(purchasesTaxedBase, 15));
			stringBuilder.Append(FormatAmount(purchasesVat, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			// This field is only four characters wide, which "0.00" fills exactly.
			stringBuilder.Append(FormatAmount(decimal.Zero, 4));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			// Only the sign of the difference picks the column. For example, sales VAT 500 and
			// purchase VAT 700 write 0.00 and then 200.00.
			decimal vatBalance = salesVat - purchasesVat;
			stringBuilder.Append(FormatAmount((vatBalance >= decimal.Zero) ? vatBalance : decimal.Zero, 15));
			stringBuilder.Append(FormatAmount((vatBalance < decimal.Zero) ? (-vatBalance) : decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			stringBuilder.Append(FormatAmount(decimal.Zero, 15));
			writer.WriteLine(stringBuilder.ToString());
		}

		/// <summary>
		/// Text is cut to the width first and then right-padded, so the result is always exactly
		/// width characters. A null text would throw, which is why callers coalesce to an empty
		/// string.
		/// </summary>
		private string FitText(string text, int width)
		{
			if (text.Length > width)
			{
				text = text.Substring(0, width);
			}
			return text.PadRight(width);
		}

		/// <summary>
		/// Amounts use two decimals with a dot and are left-padded. A value longer than the width
		/// is not cut, so it would push all later columns right.
		/// </summary>
		private string FormatAmount(decimal amount, int width)
		{
			return amount.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(width);
		}

		/// <summary>
		/// For example, "123456789" becomes "BG123456789", "DE123" stays as is, and a purely
		/// numeric number for an international partner becomes the nine-zero string.
		/// </summary>
		private string NormalizeVatNumber(string vatNumber, bool isInternational)
		{
			if (string.IsNullOrEmpty(vatNumber))
			{
				if (!isInternational)
				{
					return string.Empty;
				}
				return "000000000";
			}
			// The BG prefix is added only for non-international partners whose number is 9 to 13
			// digits with no prefix yet.
			if (!isInternational && !vatNumber.StartsWith("BG", StringComparison.OrdinalIgnoreCase) && vatNumber.All(char.IsDigit) && vatNumber.Length >= 9 && vatNumber.Length <= 13)
			{
				return "BG" + vatNumber;
			}
			// A BG number is kept unchanged, including its letter case, if it is 11 to 15
			// characters long with only digits after the prefix.
			if (vatNumber.StartsWith("BG", StringComparison.OrdinalIgnoreCase) && vatNumber.Length >= 11 && vatNumber.Length <= 15 && vatNumber.Skip(2).All(char.IsDigit))
			{
				return vatNumber;
			}
			if (vatNumber.Length >= 4 && char.IsLetter(vatNumber[0]) && char.IsLetter(vatNumber[1]) && vatNumber.Skip(2).All((char c) => char.IsDigit(c) || char.IsLetter(c)))
			{
				return vatNumber;
			}
			return "000000000";
		}

		/// <summary>
		/// True only for numbers of at least four characters that start with two letters other than
		/// BG, followed only by letters or digits, e.g. "DE123456789".
		/// </summary>
		private bool IsForeignVatNumber(string vatNumber)
		{
			if (string.IsNullOrEmpty(vatNumber))
			{
				return false;
			}
			if (vatNumber.Length < 4 || !char.IsLetter(vatNumber[0]) || !char.IsLetter(vatNumber[1]))
			{
				return false;
			}
			if (vatNumber.StartsWith("BG", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return vatNumber.Skip(2).All((char c) => char.IsDigit(c) || char.IsLetter(c));
		}

		/// <summary>
		/// True for BG followed only by digits with a total length of at least 11, with no upper
		/// bound. It is also true for 9 to 13 bare digits. A number with a BG prefix shorter than
		/// 11 characters is false.
		/// </summary>
		private bool IsBulgarianVatNumber(string vatNumber)
		{
			if (string.IsNullOrEmpty(vatNumber))
			{
				return false;
			}
			if (vatNumber.StartsWith("BG", StringComparison.OrdinalIgnoreCase))
			{
				if (vatNumber.Length >= 11)
				{
					return vatNumber.Skip(2).All(char.IsDigit);
				}
				return false;
			}
			if (vatNumber.All(char.IsDigit) && vatNumber.Length >= 9)
			{
				return vatNumber.Length <= 13;
			}
			return false;
		}

		/// <summary>
		/// One part of a document with one tax treatment; Base and Vat already carry the document's
		/// sign.
		/// </summary>
		private struct VatPage
		{
			public decimal Base;
			public decimal Vat;
			public bool IsTaxed;
		}
	}
}

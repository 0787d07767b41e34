/*
 * Exports issued and received invoices, debit notes and credit notes to a single zip archive of
 * four tab-separated, Windows-1251 text files. Export loads the accounting data, gathers issued
 * documents and then received ones, and passes each resolved operation to
 * ExportInvoiceUsingModernImplementation. That method assigns each partner a local code in a map
 * shared across the whole run, then writes one header row and two content rows that share a
 * running line number. After both loops, the partners collected in the map are written, the four
 * temp files are zipped and deleted, and any demo-limit breach is reported only after the archive
 * has been produced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Warehouse.AdvancedOperations.Business.Operations;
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
	/// Mono.Addins discovers the exporter through this extension path, so the class needs no
	/// explicit registration.
	/// </summary>
	[Mono.Addins.Extension("/Warehouse/Business/AccountingExport")]
	internal class AccountingExporterOfficePlus : ExchangerBase, IAccountingExporter
	{
		public const string EXCHANGE_ID = "OfficePlus";

		/// <summary>
		/// Amounts use a comma as decimal separator and no grouping, so 1234.5 formatted with "F2"
		/// becomes "1234,50".
		/// </summary>
		private readonly NumberFormatInfo _numFmt = new NumberFormatInfo
		{
			NumberDecimalSeparator = ",",
			NumberGroupSeparator = string.Empty,
		};

		public override string ExchangeId => "OfficePlus";

		public override string ExchangeType => "OfficePlus";

		public override string[] FileMasks => new[] { "*.zip" };

		public override string DefaultFileExtension => "zip";

		/// <summary>
		/// These capability flags tell callers which filters this exporter honours; Export reads
		/// only the issued and received invoice and note filters.
		/// </summary>
		public bool CanExportReceivedInvoices => true;

		public bool CanExportReceivedCreditNotes => true;

		public bool CanExportReceivedDebitNotes => true;

		public bool CanExportCashFlowStatement => false;

		public bool CanExportPayments => false;

		public bool CanExportUninvoicedSales => false;

		public bool UsesItemsGroupMapping => false;

		public bool UsesAccountNumbers => true;

		public string DefaultFileFormat => "Windows 1251";

		/// <summary>
		/// A new empty list is returned on every call, so this exporter offers no versions to
		/// choose from.
		/// </summary>
		public IList<string> Versions => new List<string>();

		public override bool AllowExportedFileOpen => false;

		public override bool AllowFileFormat => false;

		public void Export(ExportSettings settings, AccountingFilters filters)
		{
			var data = new AccountingDataSet(filters);
			data.Load(true);

			DisplayLicenseLimitationWarning();

			// Without a license, or with one whose status is not Valid, both loops together stop
			// after ten documents.
			var license = LicenseConsumer.Current;
			var applyDemoLimitations = license == null || license.Status != LicenseConsumerStatus.Valid;
			var count = 0;
			var limitExceeded = false;
			var encoding = Encoding.GetEncoding("Windows-1251");
			var tempDir = Path.GetTempPath();
			// A GUID in each temp name keeps concurrent or repeated exports from overwriting each
			// other's intermediate files.
			var headerPath = Path.Combine(tempDir, $"ac{Guid.NewGuid()}.txt");
			var lineHeaderPath = Path.Combine(tempDir, $"al{Guid.NewGuid()}.txt");
			var lineDetailPath = Path.Combine(tempDir, $"dl{Guid.NewGuid()}.txt");
			var accArtPath = Path.Combine(tempDir, $"ka{Guid.NewGuid()}.txt");
			// The partner map and line number are shared by both loops, so partner codes and row
			// numbers keep counting across issued and received documents.
			var partnerMap = new Dictionary<long, PartnerInfo>();
			var lineNumber = 1;

			// All four writers must be disposed before WriteZipFile reads their files, which is
			// why zipping happens after this using block.
			using (var headerWriter = new StreamWriter(headerPath, false, encoding) { AutoFlush = true })
			using (var lineHeaderWriter = new StreamWriter(lineHeaderPath, false, encoding) { AutoFlush = true })
			using (var lineDetailWriter = new StreamWriter(lineDetailPath, false, encoding) { AutoFlush = true })
			using (var accArtWriter = new StreamWriter(accArtPath, false, encoding) { AutoFlush = true })
			{
				var invoices = new List<InvoiceBase>();
				if (filters.ExportIssuedInvoices && data.IssuedInvoices != null)
				{
					invoices.AddRange(data.IssuedInvoices);
				}
				if (filters.ExportDebitNotes && data.DebitNotes != null)
				{
					invoices.AddRange(data.DebitNotes);
				}
				if (filters.ExportCreditNotes && data.CreditNotes != null)
				{
					invoices.AddRange(data.CreditNotes);
				}

				// The counter is post-incremented, so values 0 to 9 pass and the eleventh document
				// sees 10 >= 10 and stops. Documents whose operation cannot be resolved still
				// consume a slot.
				foreach (var invoice in invoices.OrderBy(i => i.Number))
				{
					if (applyDemoLimitations && count++ >= 10)
					{
						limitExceeded = true;
						break;
					}
					var operation = GetInvoiceOperation(invoice, isReceivedInvoice: false);
					if (operation != null)
					{
						ExportInvoiceUsingModernImplementation(
							invoice,
							operation,
							operation.DetailsBase.Cast<OperationDetail>().ToArray(),
							false,
							headerWriter,
							lineHeaderWriter,
							partnerMap,
							ref lineNumber
						);
					}
				}

				var receivedInvoices = new List<InvoiceBase>();
				if (filters.ExportReceivedInvoices && data.ReceivedInvoices != null)
				{
					receivedInvoices.AddRange(data.ReceivedInvoices);
				}
				if (filters.ExportReceivedCreditNotes && data.ReceivedCreditNotes != null)
				{
					receivedInvoices.AddRange(data.ReceivedCreditNotes);
				}
				if (filters.ExportReceivedDebitNotes && data.ReceivedDebitNotes != null)
				{
					receivedInvoices.AddRange(data.ReceivedDebitNotes);
				}

				// Once the issued loop has hit the demo limit, no received document is examined.
				if (!limitExceeded)
				{
					foreach (var invoice in receivedInvoices.OrderBy<InvoiceBase, long>(i => i.Number))
					{
						if (applyDemoLimitations && count++ >= 10)
						{
							limitExceeded = true;
							break;
						}
						var operation = GetInvoiceOperation(invoice, isReceivedInvoice: true);
						if (operation != null)
						{
							ExportInvoiceUsingModernImplementation(
								invoice,
								operation,
								operation.DetailsBase.Cast<OperationDetail>().ToArray(),
								true,
								headerWriter,
								lineHeaderWriter,
								partnerMap,
								ref lineNumber
							);
						}
					}
				}

				ExportPartners(partnerMap, lineDetailWriter);
				// The fourth file always holds only this fixed literal.
				accArtWriter.Write("LexiconData");
			}

			WriteZipFile(settings.FileName, headerPath, lineHeaderPath, lineDetailPath, accArtPath);

			// Each temp file is deleted in its own try block, so one failed delete neither stops
			// the others nor fails an export whose zip is already written.
			try
			{
				File.Delete(headerPath);
			}
			catch
			{
				// ignored
			}
			try
			{
				File.Delete(lineHeaderPath);
			}
			catch
			{
				// ignored
			}
			try
			{
				File.Delete(lineDetailPath);
			}
			catch
			{
				// ignored
			}
			try
			{
				File.Delete(accArtPath);
			}
			catch
			{
				// ignored
			}

			ProcessExportedFiles(settings, new[] { settings.FileName });

			// The archive has already been written and processed here, so in demo mode the user
			// keeps the first ten documents and then gets the limit message.
			if (limitExceeded)
			{
				throw new LicenseLimitationException(
					string.Format(Translator.GetString("Достигнат е лимитът за количество експортирани документи за демо версията на {0}."), DataHelper.ProductName)
					+ LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}

		/// <summary>
		/// Invoices with no operation, no details or an uncached partner are skipped without
		/// advancing lineNumber, so row numbers stay contiguous. The same number ties the header
		/// row to its two content rows.
		/// </summary>
		private void ExportInvoiceUsingModernImplementation(
			InvoiceBase filtered,
			Operation operation,
			OperationDetail[] operationDetails,
			bool isReceived,
			StreamWriter headerWriter,
			StreamWriter lineHeaderWriter,
			Dictionary<long, PartnerInfo> partners,
			ref int lineNumber)
		{
			if (operation == null || operationDetails == null || operationDetails.Length == 0)
			{
				return;
			}

			var partner = Partner.Cache.GetById(operation.PartnerId);
			if (partner == null)
			{
				return;
			}

			if (!partners.ContainsKey(partner.Id))
			{
				// Codes follow first appearance: the first partner seen gets 100001 and the second
				// 100002. Later invoices for the same partner Id reuse the stored code.
				partners[partner.Id] = new PartnerInfo
				{
					Partner = partner,
					LocalCode = 100001 + partners.Count,
				};
			}

			WriteHeader(filtered, partners[partner.Id].LocalCode, isReceived, lineHeaderWriter, lineNumber);
			WriteContent(filtered, operation, operationDetails, isReceived, headerWriter, lineNumber);
			lineNumber++;
		}

		/// <summary>
		/// Issued debit and credit notes are loaded by OperationNumber. Received debit notes map to
		/// purchases and received credit notes to purchase returns. Any other document type yields
		/// null, and the caller skips it.
		/// </summary>
		private Operation GetInvoiceOperation(InvoiceBase item, bool isReceivedInvoice)
		{
			switch (item.DocumentType)
			{
				case DocumentType.Invoice:
				{
					if (isReceivedInvoice)
					{
						return item.GetOperation<Purchase, PurchaseDetail>();
					}
					else
					{
						return item.GetOperation<Sale, SaleDetail>();
					}
				}
				case DocumentType.DebitNote:
				{
					if (isReceivedInvoice)
					{
						return item.GetOperation<Purchase, PurchaseDetail>();
					}
					else
					{
						return DebitNote.GetById(item.OperationNumber);
					}
				}
				case DocumentType.CreditNote:
				{
					if (isReceivedInvoice)
					{
						return item.GetOperation<PurchaseReturn, PurchaseReturnDetail>();
					}
					else
					{
						return CreditNote.GetById(item.OperationNumber);
					}
				}
				default:
				{
					return null;
				}
			}
		}

		private void WriteHeader(InvoiceBase item, int partnerCode, bool isReceivedInvoice, StreamWriter streamWriter, int globalNumber)
		{
			// Credit notes are written with negated total and VAT, so a 120,00 note appears as
			// -120,00.
			var coef = item.DocumentType == DocumentType.CreditNote ? -1 : 1;
			var docNumber = Operation.GetFormattedOperationNumber(item.Number);
			var parts = new List<string>
			{
				globalNumber.ToString(),
				item.TaxDate.ToString("dd.MM.yyyy"),
				"DocPK_0001",
				GetDocumentType(item.DocumentType).ToString(),
				Ascii(docNumber, 10),
				item.Date.ToString("dd.MM.yyyy"),
				isReceivedInvoice ? "2" : "1",
				partnerCode.ToString(),
				"NEW",
			};
			parts.Add((coef * item.Total).ToString("F2", _numFmt));
			parts.Add((coef * item.Vat).ToString("F2", _numFmt));
			streamWriter.Write(string.Join("\t", parts));
			streamWriter.Write("\r\n");
		}

		private void WriteContent(InvoiceBase invoice, Operation operation, OperationDetail[] details, bool isReceived, StreamWriter writer, int globalNumber)
		{
			// The same credit-note sign rule as in WriteHeader applies, so header and content
			// amounts agree.
			var coef = invoice.DocumentType == DocumentType.CreditNote ? -1 : 1;
			var amount = coef * invoice.Total;
			var vatAmount = coef * invoice.Vat;
			var cfg = AccountingConfiguration.Addin;
			// Each account falls back to a fixed literal when its configuration value is empty.
			var receivable = ParseAccountNumber(string.IsNullOrEmpty(cfg.AccountingReceivablesAccount) ? "411" : cfg.AccountingReceivablesAccount);
			var payable = ParseAccountNumber(string.IsNullOrEmpty(cfg.AccountingPayablesAccount) ? "401" : cfg.AccountingPayablesAccount);
			var vatPurchaseAcc = ParseAccountNumber(string.IsNullOrEmpty(cfg.AccountingVatPurchaseAccount) ? "453" : cfg.AccountingVatPurchaseAccount);
			var vatSaleAcc = ParseAccountNumber(string.IsNullOrEmpty(cfg.AccountingVatSaleAccount) ? "452" : cfg.AccountingVatSaleAccount);

			// Only the first detail's item picks the revenue or expense account for the whole
			// invoice. The caller guarantees at least one detail.
			var itemAccount = GetItemFirstMatchedTagAccount(details[0].ItemId, isReceived);
			var artAcc = ParseAccountNumber(itemAccount);
			// A result with first part 0 means no configured payment account, and the receivable
			// or payable account is used instead.
			var payAcc = GetPaymentAccount(operation, cfg, isReceived);

			if (isReceived)
			{
				// For received documents, the item account and the purchase VAT account each go in
				// the first triple, and the payment or payable account goes in the second.
				var third = payAcc.Item1 > 0 ? payAcc : payable;
				WriteLine(writer, globalNumber, invoice.TaxDate, artAcc.Item1, artAcc.Item2, artAcc.Item3, third.Item1, third.Item2, third.Item3, amount);
				WriteLine(writer, globalNumber, invoice.TaxDate, vatPurchaseAcc.Item1, vatPurchaseAcc.Item2, vatPurchaseAcc.Item3, third.Item1, third.Item2, third.Item3, vatAmount);
			}
			else
			{
				// For issued documents, the payment or receivable account goes in the first
				// triple, and the item account or sale VAT account goes in the second.
				var first = payAcc.Item1 > 0 ? payAcc : receivable;
				WriteLine(writer, globalNumber, invoice.TaxDate, first.Item1, first.Item2, first.Item3, artAcc.Item1, artAcc.Item2, artAcc.Item3, amount);
				WriteLine(writer, globalNumber, invoice.TaxDate, first.Item1, first.Item2, first.Item3, vatSaleAcc.Item1, vatSaleAcc.Item2, vatSaleAcc.Item3, vatAmount);
			}
		}
		/// <summary>
		/// Only the first paid payment decides the account. For purchases, a purpose-specific
		/// purchase account wins over the general one for that payment type. Unconfigured or other
		/// payment types return (0, 0, 0).
		/// </summary>
		private (int, int, int) GetPaymentAccount(Operation operation, AccountingConfiguration cfg, bool isPurchase)
		{
			var payments = Payment.GetForOperation(operation, PaymentMode.Paid);
			if (payments == null || payments.Length == 0)
			{
				return (0, 0, 0);
			}

			switch (payments[0].Type.BaseType)
			{
				case BasePaymentType.Cash:
					if (isPurchase && !string.IsNullOrEmpty(cfg.AccountingPurchaseCashAccount))
					{
						return ParseAccountNumber(cfg.AccountingPurchaseCashAccount);
					}
					if (!string.IsNullOrEmpty(cfg.AccountingCashAccount))
					{
						return ParseAccountNumber(cfg.AccountingCashAccount);
					}
					break;
				case BasePaymentType.BankTransfer:
					if (isPurchase && !string.IsNullOrEmpty(cfg.AccountingPurchaseBankAccount))
					{
						return ParseAccountNumber(cfg.AccountingPurchaseBankAccount);
					}
					if (!string.IsNullOrEmpty(cfg.AccountingBankAccount))
					{
						return ParseAccountNumber(cfg.AccountingBankAccount);
					}
					break;
				case BasePaymentType.BankCard:
					if (isPurchase && !string.IsNullOrEmpty(cfg.AccountingPurchaseCardAccount))
					{
						return ParseAccountNumber(cfg.AccountingPurchaseCardAccount);
					}
					if (!string.IsNullOrEmpty(cfg.AccountingCardAccount))
					{
						return ParseAccountNumber(cfg.AccountingCardAccount);
					}
					break;
				case BasePaymentType.Coupon:
					if (isPurchase && !string.IsNullOrEmpty(cfg.AccountingPurchaseCouponAccount))
					{
						return ParseAccountNumber(cfg.AccountingPurchaseCouponAccount);
					}
					if (!string.IsNullOrEmpty(cfg.AccountingCouponAccount))
					{
						return ParseAccountNumber(cfg.AccountingCouponAccount);
					}
					break;
			}

			return (0, 0, 0);
		}

		/// <summary>
		/// Rows hold line number, date, two account triples and the amount, tab-separated and
		/// terminated with CRLF.
		/// </summary>
		private void WriteLine(StreamWriter stream, int opcount, DateTime date, int d1, int d2, int d3, int k1, int k2, int k3, double amount)
		{
			var parts = new List<string>
			{
				opcount.ToString(),
				date.ToString("dd.MM.yyyy"),
				d1.ToString(),
				d2.ToString(),
				d3.ToString(),
				k1.ToString(),
				k2.ToString(),
				k3.ToString(),
				amount.ToString("F2", _numFmt),
			};
			stream.Write(string.Join("\t", parts));
			stream.Write("\r\n");
		}

		/// <summary>
		/// Returns the name of the item's first tag inside the configured sale or purchase tag
		/// group, treated as an account string. Without a group (id &lt;= 0), a cached item or a
		/// matching tag, the configured default account is returned.
		/// </summary>
		private string GetItemFirstMatchedTagAccount(long itemId, bool isPurchase)
		{
			var cfg = AccountingConfiguration.Addin;
			var groupId = isPurchase ? cfg.AccountingPurchaseTagId : cfg.AccountingSaleTagId;
			var account = isPurchase ? cfg.AccountingDefaultPurchaseAccount : cfg.AccountingDefaultSaleAccount;
			var defaultValue = account.ToString();

			if (groupId <= 0)
			{
				return defaultValue;
			}

			var item = Item.Cache.GetById(itemId);
			if (item == null)
			{
				return defaultValue;
			}

			var tags = ItemsTag.GetAllForItem(itemId);
			if (tags == null || tags.Length == 0)
			{
				return defaultValue;
			}
			else
			{
				foreach (var tag in tags)
				{
					if (TagMatchesGroup(tag.Id, groupId))
					{
						return tag.Name;
					}
				}

				return defaultValue;
			}
		}

		/// <summary>
		/// Walks up the parent chain. With tag 7 under 3 under 1 and group 3, 7 does not match, its
		/// parent 3 does, and the result is true. The walk ends as false at a missing parent or one
		/// with Id &lt;= 0.
		/// </summary>
		private bool TagMatchesGroup(long tagId, long groupId)
		{
			// Direct match
			if (tagId == groupId)
			{
				return true;
			}

			var tag = ItemsTag.GetById(tagId);
			if (tag == null)
			{
				return false;
			}

			// Check if tag is a child of the searched group
			var parent = ItemsTag.GetById(tag.ParentId);
			if (parent == null || parent.Id <= 0)
			{
				return false;
			}

			return TagMatchesGroup(parent.Id, groupId);
		}

		private void ExportPartners(Dictionary<long, PartnerInfo> partners, StreamWriter writer)
		{
			// Sorting by LocalCode writes partners in the order they were first met during export.
			foreach (var item in partners.Values.OrderBy(pi => pi.LocalCode))
			{
				var partner = item.Partner;
				// Each row has nineteen columns: the code, seven truncated partner fields, ten
				// empty columns and the tax number last.
				var line = new List<string>
				{
					item.LocalCode.ToString(),
					Ascii(partner.Name ?? string.Empty, 30),
					Ascii(partner.Address ?? string.Empty, 30),
					Ascii(partner.CardNumber ?? string.Empty, 10),
					Ascii(partner.BankAccount ?? string.Empty, 22),
					Ascii(partner.BankName ?? string.Empty, 20),
					Ascii(partner.LiablePerson ?? string.Empty, 30),
					Ascii(partner.Bulstat ?? string.Empty, 13),
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					string.Empty,
					Ascii(partner.TaxNumber ?? string.Empty, 15),
				};
				writer.Write(string.Join("\t", line));
				writer.Write("\r\n");
			}
		}

		private void WriteZipFile(string filename, string headerPath, string lineHeaderPath, string lineDetailPath, string accArtPath)
		{
			using (var fs = File.Create(filename))
			using (var zipStream = new ZipOutputStream(fs))
			{
				// Level 9 is the highest compression level of SharpZipLib.
				zipStream.SetLevel(9);
				// The entry names inside the archive are fixed, whatever the temp file names were.
				AddFileToZip(zipStream, "ac.txt", headerPath);
				AddFileToZip(zipStream, "al.txt", lineHeaderPath);
				AddFileToZip(zipStream, "dl.txt", lineDetailPath);
				AddFileToZip(zipStream, "ka.txt", accArtPath);
				// With IsStreamOwner set, disposing the zip stream also closes the underlying file
				// stream.
				zipStream.IsStreamOwner = true;
			}
		}

		private void AddFileToZip(ZipOutputStream zipStream, string filenameInZip, string sourceFilename)
		{
			var fileInfo = new FileInfo(sourceFilename);
			// Size is set from the finished temp file before the entry is opened, which is why the
			// writers must already be closed.
			var zipEntry = new ZipEntry(filenameInZip)
			{
				DateTime = DateTime.Now,
				Size = fileInfo.Length,
			};

			zipStream.PutNextEntry(zipEntry);

			using (var readStream = File.OpenRead(sourceFilename))
			{
				readStream.CopyTo(zipStream);
			}

			zipStream.CloseEntry();
		}

		/// <summary>
		/// Invoice maps to 1, debit note to 2 and credit note to 3. Any other type is written as 1.
		/// </summary>
		private int GetDocumentType(DocumentType type)
		{
			switch (type)
			{
				case DocumentType.Invoice:
					return 1;
				case DocumentType.DebitNote:
					return 2;
				case DocumentType.CreditNote:
					return 3;
				default:
					return 1;
			}
		}

		/// <summary>
		/// Splits on '-': "411-2-5" gives (411, 2, 5), "411" gives (411, 0, 0), and a non-numeric
		/// part becomes 0. Null or empty gives (0, 0, 0), which callers read as "no account".
		/// </summary>
		private (int, int, int) ParseAccountNumber(string no)
		{
			if (string.IsNullOrEmpty(no))
			{
				return (0, 0, 0);
			}

			var parts = no.Split('-');
			int.TryParse(parts[0], out var one);
			var two = parts.Length > 1 && int.TryParse(parts[1], out var parsedTwo) ? parsedTwo : 0;
			var three = parts.Length > 2 && int.TryParse(parts[2], out var parsedThree) ? parsedThree : 0;

			return (one, two, three);
		}

		/// <summary>
		/// Only truncates: "ABCDEFGHIJKL" with limit 10 becomes "ABCDEFGHIJ". Null becomes empty,
		/// and characters are left unchanged.
		/// </summary>
		private string Ascii(string str, int maxLength)
		{
			if (str == null)
			{
				return string.Empty;
			}

			return str.Length > maxLength ? str.Substring(0, maxLength) : str;
		}

		/// <summary>
		/// Holds each partner once, together with the code used in header rows and in the partner
		/// file.
		/// </summary>
		private sealed class PartnerInfo
		{
			public Partner Partner { get; set; }

			public int LocalCode { get; set; }
		}
	}
}

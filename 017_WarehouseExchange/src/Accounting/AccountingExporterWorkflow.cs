/*
 * Writes accounting documents from an AccountingDataSet into a tab-separated UTF-8 text file at
 * the settings' file name. Export walks each enabled document category, resolves each document's
 * operations and item details, and passes them to CashExportOperation. That method writes one
 * header row per document and then one row per item detail, reusing a single 17-slot value array.
 * A counter shared by all categories caps unlicensed runs at 10 documents. A ref flag records
 * whether any row was written; it decides line breaks between rows and whether the file is deleted
 * at the end.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.AdvancedOperations.Business.Entities;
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
	[Mono.Addins.Extension("/Warehouse/Business/AccountingExport")]
	internal class AccountingExporterWorkflow : ExchangerBase, IAccountingExporter
	{
		/// <summary>
		/// The decimal point is always "." and no group separator is used, so 1234.5 formatted with
		/// "0.00" becomes "1234.50" in any current culture.
		/// </summary>
		private readonly NumberFormatInfo _numberFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };

		public override string ExchangeId
		{
			get { return "20788d3e-e368-45f2-90fb-65eb214d2df1"; }
		}

		public override string ExchangeType
		{
			get { return "20788d3e-e368-45f2-90fb-65eb214d2df1"; }
		}

		public override string[] FileMasks
		{
			get { return new[] { "xls" }; }
		}

		public override string DefaultFileExtension
		{
			get { return FileMasks[0]; }
		}

		/// <summary>
		/// Of the capability flags below, only received invoices and received credit notes report
		/// true.
		/// </summary>
		public bool CanExportReceivedInvoices
		{
			get { return true; }
		}

		public bool CanExportReceivedCreditNotes
		{
			get { return true; }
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
			get { return (".xls"); }
		}

		public IList<string> Versions
		{
			// A new empty list is built on every read.
			get { return new List<string>(); }
		}

		public override bool AllowExportedFileOpen
		{
			get { return false; }
		}

		public void Export(ExportSettings settings, AccountingFilters filters)
		{
			var dataSet = new AccountingDataSet(filters);
			// The data set is loaded for the given filters before the output file is opened.
			dataSet.Load(true);

			DisplayLicenseLimitationWarning();

			var consumer = LicenseConsumer.Current;
			// The document cap applies when there is no current license consumer or its status is
			// anything other than Valid.
			var mustCheckForLimitations = consumer == null || consumer.Status != LicenseConsumerStatus.Valid;

			// The counter is not reset between categories, so the cap covers all categories
			// together. With 12 issued invoices, invoices 0 to 9 are written and the 11th sets
			// overLimit.
			var counter = 0;
			var overLimit = false;
			bool exportAtLeastOneOperation = false;
			// Passing false overwrites any existing file, so the file exists from this point even
			// if no row is ever written.
			using (var writer = new StreamWriter(settings.FileName, false, Encoding.UTF8))
			{
				if (filters.ExportIssuedInvoices)
				{
					foreach (var document in dataSet.IssuedInvoices)
					{
						if (mustCheckForLimitations)
						{
							if (counter++ >= 10)
							{
								overLimit = true;
								break;
							}
						}
						// Invoices pass all of their operations, and CashExportOperation takes
						// location and fallback partner from the first one. Rows come from the
						// sale's details.
						var sale = document.GetOperation<Sale, SaleDetail>();
						CashExportOperation(
							document,
							document.GetAllOperations().ToArray(),
							sale.Details.Cast<OperationDetail>().ToArray(),
							writer,
							OperationType.SaleInvoice, ref exportAtLeastOneOperation);
					}
				}
				// The !overLimit check skips this category once an earlier category has reached
				// the cap.
				if (filters.ExportDebitNotes && !overLimit)
				{
					foreach (var document in dataSet.DebitNotes)
					{
						if (mustCheckForLimitations)
						{
							if (counter++ >= 10)
							{
								overLimit = true;
								break;
							}
						}
						// Notes are reloaded by OperationNumber and passed as the only operation.
						var debitNote = DebitNote.GetById(document.OperationNumber);
						CashExportOperation(
							document,
							new[] { debitNote },
							debitNote.Details.Cast<OperationDetail>().ToArray(),
							writer,
							OperationType.DebitNote, ref exportAtLeastOneOperation);
					}
				}
				if (filters.ExportCreditNotes && !overLimit)
				{
					foreach (var document in dataSet.CreditNotes)
					{
						if (mustCheckForLimitations)
						{
							if (counter++ >= 10)
							{
								overLimit = true;
								break;
							}
						}
						var creditNote = CreditNote.GetById(document.OperationNumber);
						CashExportOperation(
							document,
							new[] { creditNote },
							creditNote.Details.Cast<OperationDetail>().ToArray(),
							writer,
							OperationType.CreditNote, ref exportAtLeastOneOperation);
					}
				}
				if (filters.ExportReceivedInvoices)
				{
					foreach (var document in dataSet.ReceivedInvoices)
					{
						if (mustCheckForLimitations)
						{
							if (counter++ >= 10)
							{
								overLimit = true;
								break;
							}
						}
						var purchase = document.GetOperation<Purchase, PurchaseDetail>();
						CashExportOperation(
							document,
							document.GetAllOperations().ToArray(),
							purchase.Details.Cast<OperationDetail>().ToArray(),
							writer,
							OperationType.PurchaseInvoice, ref exportAtLeastOneOperation);
					}
				}
				if (filters.ExportReceivedCreditNotes && !overLimit)
				{
					foreach (var document in dataSet.ReceivedCreditNotes)
					{
						if (mustCheckForLimitations)
						{
							if (counter++ >= 10)
							{
								overLimit = true;
								break;
							}
						}
						// Received credit notes are read as PurchaseReturn and sent with type
						// CreditNote. Their operation type then makes the document-kind column
						// "dost_krj".
						var creditNote = PurchaseReturn.GetById(document.OperationNumber);
						CashExportOperation(
							document,
							new[] { creditNote },
							creditNote.Details.Cast<OperationDetail>().ToArray(),
							writer,
							OperationType.CreditNote, ref exportAtLeastOneOperation);
					}
				}
			}

			// When every document was skipped, or none were selected, the file created above is
			// deleted.
			if (!exportAtLeastOneOperation && File.Exists(settings.FileName))
			{
				File.Delete(settings.FileName);
			}

			// The exception is raised after the writer has closed, so the partial file stays on
			// disk.
			if (overLimit)
			{
				throw new LicenseLimitationException(string.Format(Translator.GetString("You are using a Software Online Counter Edition and the limit in currently operation is reached. Only a part of data is exported.<br> Do you want to purchase the full version of " + "{0}" + "?"), DataHelper.ProductName)
					+ LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}

		#region Helpers

		/// <summary>
		/// This is the predicate passed to Filter for partner and location names. It rejects double
		/// quote, backslash, apostrophe, ampersand and slash and accepts every other character.
		/// </summary>
		private static bool IsValidChar(char c)
		{
			switch (c)
			{
				case '"':
				case '\\':
				case '\'':
				case '&':
				case '/':
					return false;
			}
			return true;
		}

		private void CashExportOperation(InvoiceBase document,
			Operation[] mainOperations, OperationDetail[] details, StreamWriter writer, OperationType type, ref bool exportAtLeastOneOperation)
		{
			// When operations are missing, or the partner or location is not found in cache,
			// nothing is written and the ref flag is left unchanged.
			if (mainOperations == null || mainOperations.Length == 0)
				return;

			var mainOperation = mainOperations[0];
			// The document's own partner is preferred, and the first operation's partner is used
			// when it is null.
			var partner = Partner.Cache.GetById(document.PartnerId ?? mainOperation.PartnerId);
			if (partner == null)
				return;
			var location = Location.Cache.GetById(mainOperation.LocationId);
			if (location == null)
				return;
			// This is the header row. The payment type falls back to id 1 when the method is not
			// found. Credit notes have their amounts negated, so a Total of 50 prints "-50.00".
			var values = new string[]
			{
				"1", //Ред
				Operation.GetFormattedOperationNumber(document.Number), //Документ N
				document.Description, //Изрично описание
				PaymentType.Cache.GetById(document.PaymentMethod)?.Name ?? PaymentType.Cache.GetById(1).Name, //Начин на плащане
				partner.Bulstat ?? string.Empty, //Булстат
				string.Empty,
				//Фирма 
				(partner.Name ?? string.Empty).Filter(IsValidChar), // фирма
				type == OperationType.CreditNote ? (-document.Total).ToString("0.00", _numberFormat) : document.Total.ToString("0.00", _numberFormat), //Сума
				type == OperationType.CreditNote ? (-document.Vat).ToString("0.00", _numberFormat) : document.Vat.ToString("0.00", _numberFormat), //ДДС
				type == OperationType.CreditNote ? (-document.TotalPlusVat).ToString("0.00", _numberFormat) : document.TotalPlusVat.ToString("0.00", _numberFormat), //Всичко с ДДС
				document.Description, //Изрично описание
				document.Date.ToString("dd.MM.yyyy"),//Дата
				(location.Name ?? string.Empty).Filter(IsValidChar),//фирма
				type == OperationType.SaleInvoice || type == OperationType.DebitNote ? "fakt_prod" :
					type == OperationType.PurchaseInvoice ? "fakt_dost" : type == OperationType.CreditNote ? mainOperation.OperationType == OperationType.PurchaseReturn ? "dost_krj" : "prod_krj" : "fakt_razhod",
					//Вид документ
				string.Empty, //Документ N
				string.Empty, //Дата
				string.Empty,
			};
			// Only debit and credit notes fill slots 15 and 16 with the referenced document's
			// number and date.
			if (document.DocumentType.IsIn(DocumentType.DebitNote, DocumentType.CreditNote))
			{
				values[15] = Operation.GetFormattedOperationNumber(document.ReferenceNumber); //Рефернция Документ N
				values[16] = document.ReferenceDate.ToString("dd.MM.yyyy"); //Дата
			}
			else
			{
				values[15] = string.Empty;
				values[16] = string.Empty;
			}
			// A line break goes before every row except the first, so the file ends without a
			// trailing newline.
			if (exportAtLeastOneOperation)
			{
				writer.WriteLine();
			}
			writer.Write(string.Join("\t", values));
			exportAtLeastOneOperation = true;

			// Detail rows overwrite slots 0 and 2 to 16 of the header array. Slot 1 keeps the
			// document number, so each item row carries its document's number.
			foreach (var detail in details)
			{
				var item = Item.Cache.GetById(detail.ItemId);
				// Details whose item is not in the cache are skipped without a row.
				if (item == null)
					continue;
				// Non-inventory items are marked "UN" and all other items "BP".
				values[0] = item.IsNonInventory ? "UN" : "BP";
				values[2] = detail.ItemCode;
				values[3] = detail.ItemName;
				values[4] = detail.MUnitName ; //Мярка
				// Quantity uses invariant culture. The unit price is formatted without a pattern,
				// so it keeps its full precision, while the line total is rounded to two places.
				values[5] = detail.Quantity.ToString(CultureInfo.InvariantCulture); //Количество
				values[6] = detail.PriceIn.ToString(_numberFormat); //Единична цена без ДДС
				values[7] = detail.TotalWithoutVAT.ToString("0.00", _numberFormat); //Обща цена без ДДС
				values[8] = string.Empty;
				values[9] = string.Empty;
				values[10] = string.Empty;
				values[11] = string.Empty;
				values[12] = string.Empty;
				values[13] = string.Empty;
				// When a detail has no VAT group, the VAT percent is written as 0.
				values[14] = (detail.VatGroup?.VatValue ?? 0).ToString(_numberFormat); //ДДС %
				values[15] = string.Empty;
				values[16] = string.Empty;
				writer.WriteLine();
				writer.Write(string.Join("\t", values));
			}
		}

		#endregion
	}
}

/*
 * Writes invoices as XML files. The public Export checks the license, picks one file name per form
 * and calls the private Export for each form. The private Export reads the form's InvoiceBase
 * source object, builds a fixed tree of header, seller, buyer, goods and totals elements, and
 * saves it. The collected paths then go to ProcessExportedFiles. SupportsType limits this exporter
 * to InvoiceBase types, and the private Export depends on that when it casts the source object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Licensing;
using Warehouse.Presentation;
using Warehouse;

namespace Warehouse.Exchange.Exchangers
{
	/// <summary>
	/// Registers the class at the document exchange extension path, where Mono.Addins can find it.
	/// </summary>
	[Mono.Addins.Extension("/Warehouse/Component/DocumentExchange")]
	internal class ArmenianInvoiceExporter : ExchangerBase, IDocumentExporter
	{
		#region Constructors
		
		public ArmenianInvoiceExporter()
		{
		}
		
		#endregion

		/// <summary>
		/// Used for every amount written: it has no group separator and uses a dot as the decimal
		/// separator, so 1234.5 is written as 1234.5 whatever the user's culture is.
		/// </summary>
		private static readonly NumberFormatInfo format = new NumberFormatInfo { NumberGroupSeparator = "", NumberDecimalSeparator = "." };


		#region IDataExchanger Members

		/// <summary>
		/// This is a fixed identifier; ExchangeType below is the translated name shown to the user.
		/// </summary>
		public override string ExchangeId
		{
			get { return "Armenian Invoice"; }
		}

		public override string ExchangeType
		{
			get { return Translator.GetString("Armenian Invoice"); }
		}

		public override string[] FileMasks
		{
			get { return new[] { "*.xml" }; }
		}

		public override string DefaultFileExtension
		{
			get { return ".xml"; }
		}

		public override bool SupportsType(Type type)
		{
			return typeof(InvoiceBase).IsAssignableFrom(type);
		}

		#endregion

		#region IDocumentExporter Members

		public void Export(ExportDocumentSettings settings, IList<Form> forms)
		{
			ExchangerBase.DisplayLicenseLimitationWarning();
			// A null current consumer also fails this check, so nothing is written unless the
			// license status is Valid.
			if (LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid)
				throw new LicenseLimitationException(Translator.GetString("Добавление ограниченных функции") + Licensing.LicenseHelper.GetLicenseLimitationWarningAddon());
			string fileWithoutExtension = Path.GetFileNameWithoutExtension(settings.FileName);
			string fileWithoutExtensionFullPath = Path.Combine(Path.GetDirectoryName(settings.FileName), fileWithoutExtension);
			string fileExtension = Path.GetExtension(settings.FileName);
			// The first form keeps the chosen name, the second gets the (Оригинал) suffix and
			// later ones a numbered (Копия i) suffix, so out\inv.xml with three forms gives
			// inv.xml, inv(Оригинал).xml and inv(Копия 2).xml.
			string[] exportedFiles = forms
				.Select((form, i) => i == 0 ? Export(settings.FileName, form)
					: i == 1 ? Export(String.Format("{0}(Оригинал){1}", fileWithoutExtensionFullPath, fileExtension), form)
					: Export(String.Format("{0}(Копия {2}){1}", fileWithoutExtensionFullPath, fileExtension, i), form))
				.ToArray();
			ExchangerBase.ProcessExportedFiles(settings, exportedFiles);
		}

		private static string Export(string fileName, Form form)
		{
			// The cast throws for any form whose source object is not an InvoiceBase.
			var invoice = (InvoiceBase)form.SourceObject;
			// Each invoice detail becomes one Good element, and a single Totals element follows
			// them, whose TotalAmount is computed here as invoice Total plus Vat (100 + 20 gives
			// 120). Dates use yyyyMMdd and every number uses the shared format.
			XDocument document = new XDocument(
				new XElement("Invoice",
					new XElement("FormHeader", new XAttribute("Lang", "am"),
						new XElement("Title", "Հաշիվ-Ապրանքագիր"),
						new XElement("Header",
							new XElement("Date", invoice.Date.ToString("yyyyMMdd")),
							new XElement("Bank"),
							new XElement("TaxNumber", invoice.PaymentMethodString)
						),
						new XElement("Seller",
							new XElement("Subscribers",
								new XElement("Code", invoice.SupplierNumber),
								new XElement("Name", invoice.SupplierName),
								new XElement("Address", invoice.SupplierAddress),
								new XElement("Bank",
									new XElement("Name", invoice.SupplierBankName),
									new XElement("Account", invoice.SupplierBankAccount)
								),
								new XElement("TaxNumber", invoice.SupplierTaxNumber)
							),
							new XElement("Community", invoice.SupplierCity)
						),
						new XElement("Buyer",
							new XElement("Subscribers",
								new XElement("Code", invoice.RecipientNumber),
								new XElement("Name", invoice.RecipientName),
								new XElement("Address", invoice.RecipientAddress),
								new XElement("Bank",
									new XElement("Name", invoice.RecipientBank),
									new XElement("Account", invoice.RecipientBankAccount)
								),
								new XElement("TaxNumber")
							),
							new XElement("Reason", new XElement("Name", invoice.Reason)),
							new XElement("Terms", invoice.Description),
							new XElement("Footer", invoice.Location)
						),
						new XElement("Goods",
							from detail in invoice.Details
							select new XElement("Good",
								new XElement("Name", detail.ItemName),
								new XElement("Measurement", detail.MUnit),
								new XElement("Quantity", detail.Quantity.ToString(CurrencyFormatter.NumberFormat, format)),
								new XElement("VATlessPrice", detail.Price.ToString(CurrencyFormatter.NumberFormat, format)),
								new XElement("VATlessPriceTotal", detail.Total.ToString(CurrencyFormatter.NumberFormat, format)),
								new XElement("VATPercent", detail.VatPercent.ToString(CurrencyFormatter.PercentFormat, format)),
								new XElement("VATamount", detail.Vat.ToString(CurrencyFormatter.NumberFormat, format)),
								new XElement("TotalAmount", detail.TotalPlusVAT.ToString(CurrencyFormatter.NumberFormat, format))
							),
							new XElement("Totals",
								new XElement("VATlessPriceTotal", invoice.Total.ToString(CurrencyFormatter.NumberFormat, format)),
								new XElement("VATamount", invoice.Vat.ToString(CurrencyFormatter.NumberFormat, format)),
								new XElement("TotalAmount", (invoice.Total + invoice.Vat).ToString(CurrencyFormatter.NumberFormat, format))
							)
						)
					)
				)
			);
			// The namespace is set on the root after the whole tree is built; the file is then
			// saved and its path returned for the caller's list.
			document.Root.SetDefaultXmlNamespace("HOT");
			document.Save(fileName);
			return fileName;
		}

		#endregion
	}
}

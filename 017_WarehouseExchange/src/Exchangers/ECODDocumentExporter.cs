using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Mono.Addins;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Exchange.Exchangers
{
	/// <summary>
	/// Registered as an add-in document exchanger; it exports only invoices, so SupportsType
	/// restricts it to InvoiceBase and its subclasses.
	/// </summary>
	[Extension("/Warehouse/Component/DocumentExchange")]
	class ECODDocumentExporter : ExchangerBase, IDocumentExporter
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ECODDocumentExporter ()
		{
		}

		/// <summary>
		/// Gets exchange identifier.
		/// </summary>
		/// <value>The exchange identifier value.</value>
		public override string ExchangeId {
			get {
				return "ECOD";
			}
		}

		/// <summary>
		/// Gets exchange type.
		/// </summary>
		/// <value>The exchange type value.</value>
		public override string ExchangeType {
			get {
				return "ECOD";
			}
		}

		/// <summary>
		/// Gets the file masks supported by this exchanger.
		/// </summary>
		public override string[] FileMasks {
			get {
				return new string[1] { "*.xml" };
			}
		}

		/// <summary>
		/// Default file extension to be used when saving files.
		/// </summary>
		public override string DefaultFileExtension {
			get {
				return ".xml";
			}
		}

		/// <summary>
		/// Determines whether the specified type is supported.
		/// </summary>
		public override bool SupportsType (Type type)
		{
			return (typeof(InvoiceBase).IsAssignableFrom (type));
		}

		/// <summary>
		/// Exports the specified fiscal document.
		/// </summary>
		/// <param name="settings">Document printing/exporting settings.</param>
		/// <param name="forms">Document forms.</param>
		public void Export (ExportDocumentSettings settings, IList<Form> forms)
		{
			// The trial warning is shown at most once per session, because ExchangerBase keeps a
			// static flag; full licences skip it entirely.
			ExchangerBase.DisplayLicenseLimitationWarning ();

			//Invoice Info
			InvoiceBase invoice = (InvoiceBase)forms[0].SourceObject;

			string invoiceNumber = invoice.DocumentNumber;
			// An invoice without a number produces no file and does not report this, so nothing
			// gets saved, mailed or opened.
			if (string.IsNullOrWhiteSpace (invoiceNumber)) {
				return;
			}

			ECODDataExporter.DocumentInfo docInfo = new ECODDataExporter.DocumentInfo {
				OperationId = invoice.OperationNumber,
				InvoiceNumber = invoiceNumber,
				InvoiceDate = invoice.Date,
				OperationType = invoice.OperationType,
				ReferenceInvoiceNumber = invoice.ReferenceNumberString,
				ReferenceInvoiceDate = invoice.ReferenceDate
			};

			//Load Operation
			Operation op = ECODDataExporter.LoadOperation (docInfo);
			// If the operation cannot be loaded, export stops silently before any file is written.
			if (op == null) {
				return;
			}

			//Company Info
			CompanyRecord cr = CompanyRecord.Default;

			// The GLN is optional: with no GLN property on the default company, null is passed to
			// the XML builder.
			string gln = cr.Properties.OfType<CompanyRecordGLNProperty> ().FirstOrDefault ()?.StringValue;

			//Generate XML
			XmlDocument ecod = ECODDataExporter.BuildInvoiceXml (op, docInfo, gln, cr);

			//Save XML
			ecod.Save (settings.FileName);

			//Email and or open file, or delete temporarily created file
			ExchangerBase.ProcessExportedFiles (settings, settings.FileName);
		}
	}
}

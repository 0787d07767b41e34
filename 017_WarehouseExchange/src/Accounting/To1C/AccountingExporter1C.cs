/*
 * Export back end for the 1C accounting target, registered as an add-in extension under the
 * accounting export path. Fixed flags report that received invoices and uninvoiced sales can be
 * exported, and that credit and debit notes, cash flow, payments, group mapping and account
 * numbers cannot. A caller sets OperationsFilter, fills DocumentTypesToExport, and sets
 * UseInternalID and Prefix before calling Export. Export checks the license, passes this instance
 * to the XML writer for the configured program version, and then hands the written file to the
 * base exporter's post-processing.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Exchange.Exchangers;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;

namespace Warehouse.Exchange.Accounting.To1C
{
	[Extension (Path = "/Warehouse/Business/AccountingExport")]
	internal class AccountingExporter1C : XMLDataExporter, IAccountingExporter
	{
		public const string EXCHANGE_ID = "1C";

		public override string ExchangeId {
			get {
				return Translator.Exchange_System1C;
			}
		}
		public override string ExchangeType {
			get {
				return Translator.Import_FileXMLV2;
			}
		}
		public bool CanExportReceivedInvoices {
			get {
				return true;
			}
		}
		public bool CanExportReceivedCreditNotes {
			get {
				return false;
			}
		}
		public bool CanExportReceivedDebitNotes {
			get {
				return false;
			}
		}
		public bool CanExportCashFlowStatement {
			get {
				return false;
			}
		}
		public bool CanExportPayments {
			get {
				return false;
			}
		}
		public bool CanExportUninvoicedSales {
			get {
				return true;
			}
		}
		public bool UsesItemsGroupMapping {
			get {
				return false;
			}
		}
		public bool UsesAccountNumbers {
			get {
				return false;
			}
		}
		public string DefaultFileFormat {
			get {
				return Translator.Export_1Cv77File;
			}
		}
		/// <summary>
		/// A new list is built on each read, so any change a caller makes to the returned list is
		/// not kept.
		/// </summary>
		public IList<string> Versions {
			get {
				return new List<string> { Translator._797V7_7, Translator._80To80Separated, Translator._803To80Separated };
			}
		}
		public override bool AllowExportedFileOpen {
			get {
				return false;
			}
		}
		public override bool AllowFileFormat {
			get {
				return false;
			}
		}

		DataFilter operationsFilter;

		public DataFilter OperationsFilter {
			get {
				return operationsFilter;
			}
			set {
				operationsFilter = value;
			}
		}

		/// <summary>
		/// This list is readonly and starts empty. Callers add to it through the getter before
		/// Export, and the XML writers read it from this instance.
		/// </summary>
		private readonly List<OperationType> documentTypesToExport = new List<OperationType>();

		public List<OperationType> DocumentTypesToExport {
			get {
				return documentTypesToExport;
			}
		}

		bool useInternalId;

		public bool UseInternalID {
			get {
				return useInternalId;
			}
			set {
				useInternalId = value;;
			}
		}

		string prefix;

		public string Prefix {
			get {
				return prefix;
			}
			set {
				prefix = value;;
			}
		}

		#region Методы

		public void Export (ExportSettings settings, AccountingFilters filters)
		{
			Export (settings);
		}

		public void Export (ExportSettings settings)
		{
			DisplayLicenseLimitationWarning();
			
		    var lc = LicenseConsumer.Current;

		    // Export goes on only when a current license consumer exists and its status is Public.
		    // Otherwise nothing is written and the formatted message is thrown.
		    if (lc == null || lc.Status != LicenseConsumerStatus.Public) {
		        var message = String.Format (Translator.GetString (Translator._1429_LicenseFreeOnly), DataHelper.ProductName) + 
		            Warehouse.Licensing.LicenseHelper.GetLicenseLimitationWarningAddon ();
		        throw new LicenseLimitationException (message);
		    }

		    Export(settings.FileName);

			ProcessExportedFiles (settings, settings.FileName);
		}
		#endregion

		void Export (string fileName)
		{
			// The writer is chosen by comparing the configured version string with the 7.7 entry
			// in Versions. Every other value, including both 8.0 entries, goes to the v8 writer.
			if (AccountingConfiguration.Addin.AccountingProgramVersion == Translator._797V7_7) {
				var xml = new v7.XmlWriter7_7 (this);
				xml.WriteXml (fileName);
			} else {
				var xml = new v8.XmlWriter8 (this);
				xml.WriteXml (fileName);
			}
		}
	}
}

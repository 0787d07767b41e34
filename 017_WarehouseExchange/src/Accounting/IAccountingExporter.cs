using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Exchange;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// An accounting program that documents are exported to. The exporters register at
	/// /Warehouse/Business/AccountingExport; the settings page offers them and the export pages use
	/// the one whose ExchangeId is the configured program.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/AccountingExport")]
	public interface IAccountingExporter : IDataExchanger
	{
		/// <summary>The program's versions to choose from on the settings page; empty when it has none.</summary>
		IList<string> Versions { get; }
		bool UsesAccountNumbers { get; }
		bool UsesItemsGroupMapping { get; }
		string DefaultFileFormat { get; }

		bool CanExportReceivedInvoices { get; }
		bool CanExportReceivedCreditNotes { get; }
		bool CanExportReceivedDebitNotes { get; }
		bool CanExportUninvoicedSales { get; }
		bool CanExportCashFlowStatement { get; }
		bool CanExportPayments { get; }

		void Export (ExportSettings settings, AccountingFilters filters);
	}
}

using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Exchange;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// No accounting program: the settings page falls back to it (by its ExchangeId "None") while
	/// no other program is chosen. It exports nothing.
	/// </summary>
	[Extension ("/Warehouse/Business/AccountingExport")]
	class AccountingExporterNone : IAccountingExporter
	{
		public string ExchangeId => "None";
		public string ExchangeType => "None";
		public string [] FileMasks => new string [0];
		public string DefaultFileExtension => null;
		public string DefaultFileName => null;
		public bool IsAvailable => true;
		public bool UsesFile => false;
		public bool UsesFolder => false;
		public bool AllowExportedFileOpen => false;
		public bool AllowFileFormat => false;
		public bool UsesEmail => false;
		public bool UsesEmailMessage => false;
		public string Separator => null;

		public IList<string> Versions => new string [0];
		public bool UsesAccountNumbers => false;
		public bool UsesItemsGroupMapping => false;
		public string DefaultFileFormat => null;

		public bool CanExportReceivedInvoices => false;
		public bool CanExportReceivedCreditNotes => false;
		public bool CanExportReceivedDebitNotes => false;
		public bool CanExportUninvoicedSales => false;
		public bool CanExportCashFlowStatement => false;
		public bool CanExportPayments => false;

		public object GetCustomWidget (DataExchangeSet data) => null;

		public bool SupportsType (Type type) => false;

		public void Export (ExportSettings settings, AccountingFilters filters)
		{
		}
	}
}

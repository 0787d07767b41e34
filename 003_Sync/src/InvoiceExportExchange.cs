/*
 * Exposes invoice export as a data-exchange option that opens a waybill dialog for the chosen
 * invoice instead of writing a file or sending mail. The option is available only when a replica
 * id exists and the RsGeConnector service is both enabled and configured.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Sync.Common;
using Warehouse.Business.Exchange;
using Warehouse.Business.Documents;

[Extension("/Warehouse/Component/InvoiceExchange")]
sealed partial class InvoiceExportExchange : IInvoiceExporter, IDataExchanger
{
	#region IDataExchanger implementation

	public string ExchangeId => invoiceExchangeId;

	public string ExchangeType => Translator.GetString(invoiceExchangeId);

	public string[] FileMasks => new string[0];

	public string DefaultFileExtension => string.Empty;

	public string DefaultFileName => null;

	public bool IsAvailable => SharedDocumentExchange2.HasReplicaId() && ServiceHelper.CheckServiceEnabled(ServiceType.RsGeConnector) && ServiceHelper.CheckServiceConfigured(ServiceType.RsGeConnector);

	public bool UsesFile => false;

	public bool AllowExportedFileOpen => false;

	public bool AllowFileFormat => false;

	public bool UsesFolder => false;

	public bool UsesEmail => false;

	public bool UsesEmailMessage => false;

	public string Separator => null;

	public object GetCustomWidget(DataExchangeSet exportSet)
	{
		return null;
	}

	public bool SupportsType(Type type)
	{
		return SharedDocumentExchange2.IsReceiptProtocolOrInvoice(type);
	}

	#endregion

	public void Export(InvoiceBase operation)
	{
		// The document description is built from the operation before the dialog opens; Run blocks
		// until the dialog closes, and the using block then disposes it.
		using(var dialog = new NewWaybillDialog(SharedDocumentExchange2.DescribeDocument(operation)))
			dialog.Run();
	}
}

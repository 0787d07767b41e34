/*
 * Offers document sharing by email as a data-exchange option: the exchanger describes itself as
 * using no file or folder, and its Export hands the chosen forms straight to the sharing helper
 * along with the email from the export settings. It is available only when a replica id exists,
 * and it handles only the types that the shared type check accepts.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Sync.Common;
using Warehouse.Business.Exchange;
using Warehouse.Business.Documents;

[Extension("/Warehouse/Component/DocumentExchange")]
sealed partial class DocumentExportExchange : IDocumentExporter, IDataExchanger
{
	#region IDataExchanger implementation

	public string ExchangeId => postingExchangeId;

	public string ExchangeType => Translator.GetString(postingExchangeId);

	public string[] FileMasks => new string[0];

	public string DefaultFileExtension => string.Empty;

	public string DefaultFileName => null;

	public bool IsAvailable => SharedDocumentExchange2.HasReplicaId();

	public bool UsesFile => false;

	public bool AllowExportedFileOpen => false;

	public bool AllowFileFormat => false;

	public bool UsesFolder => false;

	public bool UsesEmail => true;

	public bool UsesEmailMessage => false;

	public string Separator => null;

	public object GetCustomWidget(DataExchangeSet set)
	{
		return null;
	}

	public bool SupportsType(Type type)
	{
		return SharedDocumentExchange2.IsReceiptProtocolOrInvoice(type);
	}

	#endregion

	public void Export(Warehouse.Component.Documenting.ExportDocumentSettings settings, IList<Warehouse.Component.Documenting.Form> forms)
	{
		// Only the email from the settings is used here; the other export settings are not read.
		FormShareHelper.ShareDocuments(settings.Email, forms, true, false);
	}
}

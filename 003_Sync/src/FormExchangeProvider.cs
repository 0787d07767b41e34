/*
 * Registers an add-in document exchanger that does not write a file. Instead it shows the first
 * selected document in a NewWaybillDialog built by SharedDocumentExchange2.DescribeDocument. It is
 * offered only while SharedDocumentExchange2.HasReplicaId returns true, and only for types that
 * IsReceiptProtocolOrInvoice accepts. Every file, folder, email and format switch reports false,
 * the file mask list is empty, and no custom widget is supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.Exchange;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Exchange;

/// <summary>
/// Sync exporter.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Component/DocumentExchange")]
internal sealed class FormExchangeProvider : IDocumentExporter, IDataExchanger
{
	public string ExchangeId {
		get {
			return DataExchangers.Sync;
		}
	}

	public string ExchangeType {
		// The display name is the translated text of the same id that ExchangeId returns.
		get { return Translator.GetString(DataExchangers.Sync); }
	}

	public string[] FileMasks {
		get { return new string[0]; }
	}

	public string DefaultFileExtension {
		get { return string.Empty; }
	}

	public string DefaultFileName {
		get { return null; }
	}

	public bool IsAvailable {
		get {
			return SharedDocumentExchange2.HasReplicaId();
		}
	}

	public bool UsesFile {
		get { return false; }
	}

	public bool AllowExportedFileOpen {
		get { return false; }
	}

	public bool AllowFileFormat {
		get { return false; }
	}

	public bool UsesFolder {
		get { return false; }
	}

	public bool UsesEmail {
		get {
			return false;
		}
	}

	public bool UsesEmailMessage {
		get {
			return false;
		}
	}

	public string Separator {
		get {
			return null;
		}
	}

	public object GetCustomWidget(DataExchangeSet exchangeSet)
	{
		return null;
	}

	public bool SupportsType(Type type) {
		return SharedDocumentExchange2.IsReceiptProtocolOrInvoice(type);
	}

	/// <summary>
	/// Only the first form is used, and an empty list returns without showing anything.
	/// SourceObject is cast directly to DocumentBase, so a source of any other type throws
	/// InvalidCastException.
	/// </summary>
	public void Export(ExportDocumentSettings exportSettings, IList<Form> forms) {
		// first form
		var form = forms.FirstOrDefault();
		if (form == null) { return; }

		// show local
		using (var dialog = new NewWaybillDialog(SharedDocumentExchange2.DescribeDocument((DocumentBase) form.SourceObject))) {
			dialog.Run();
		}
	}
}

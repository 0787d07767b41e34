/*
 * Adds a link-sharing notice to the email of an exported receipt protocol or invoice. It does this
 * only when a replica id exists, the email address is valid and, for document exports, the
 * send-via flag is set. Only the first form is shared. If sharing succeeds, the email body is
 * switched to HTML and a signature block is appended in the document's own language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Licensing;
using Warehouse.Presentation;

[Extension ("/Warehouse/Component/ExportedFileProcessor")]
internal sealed class ExportEmailProcessor : IExportedFileProcessor
{
	public string TypeName => "Sync";

	/// <summary>
	/// Both conditions must hold: without a replica id this processor is not offered for any type.
	/// </summary>
	public bool IsAvailableForType (Type type)
	{
		return SharedDocumentExchange2.HasReplicaId () && SharedDocumentExchange2.IsReceiptProtocolOrInvoice (type);
	}

	public void ProcessExportedFile (ExportSettings settings, string[] resultFileNames, IList<Form> forms)
	{
		// An invalid address ends processing silently, so the settings are left unchanged.
		if (!Validator.IsValidEmail (settings.Email)) {
			return;
		}

		// Only document export settings carry the send-via flag; other settings types skip this
		// check.
		if (settings is ExportDocumentSettings exportDocumentSettings && !exportDocumentSettings.SendViaSeldaNex) {
			return;
		}

		// First throws when forms is empty, and any later forms are ignored.
		Form form = forms.First ();
		// If sharing fails, the body is not changed, so the email is never told about a share that
		// didn't happen.
		if (!FormShareHelper.ShareDocuments (settings.Email, new List<Form> { form }, false, true))
		{
			return;
		}

		settings.EmailBodyIsHtml = true;
		// The blank-line separator is added only after existing text, so an empty body starts
		// straight at the signature.
		if (!string.IsNullOrWhiteSpace (settings.EmailBody)) {
			settings.EmailBody += Environment.NewLine + Environment.NewLine;
		}
		using TranslationContext translationContext = new TranslationContext ((form.SourceObject as Warehouse.Business.Documenting.DocumentBase)?.Localization);
		settings.EmailBody += "--" + Environment.NewLine;
		settings.EmailBody += string.Format
				(
					Translator.GetString ("Above mentioned {0} has been secured for you in SeldaNex (we keep it safe and you can access it directly from {1} or by entering your {2} on the Seldanex platform)"),
					string.Format ("<b>{0}</b>", Translator.GetString ("document")),
					string.Format ("<b>{0}</b>", Translator.GetString ("e-Invoices mobile application")),
					string.Format ("<b>{0}</b>", Translator.GetString ("Invoice code"))
				);
		settings.EmailBody += "<br/>";
	}
}

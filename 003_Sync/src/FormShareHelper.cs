/*
 * Shares each given form's source document with the listed email addresses through the managing
 * web service. One ServiceResponse and one client are reused for the whole list, and the replica
 * id is read once before the loop. Each document is described, serialized to JSON and sent with
 * retries, and the first failure stops the loop. The outcome ends in a dialog, or in a log entry
 * when batch is set.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common.Exchange;
using Newtonsoft.Json;

internal static class FormShareHelper {
	public static bool ShareDocuments(string emails, IList<Form> forms, bool absoluteURL, bool batch) {
		// An invalid address string returns false before any service contact and without any
		// dialog.
		if (!Validator.IsValidEmail(emails)) {
			return false;
		}
		
		ServiceResponse manage = new ServiceResponse();
		ManageServiceClient client = manage.CreateClient();
		Guid? replicaId = SharedDocumentExchange2.GetClientManagingAdapter().GetReplicaId(false);
		bool anyError = false;
		string errorMsg = null;
		foreach (var formFile in forms) {
			// The check sits inside the loop, so an empty form list never reaches it and ends in
			// the success path.
			if (!replicaId.HasValue) {
				//The workstation must be synchronized!
				anyError = true;
				break;
			}
			var sharingDescription = SharedDocumentExchange2.DescribeDocumentWithContext((Warehouse.Business.Documenting.DocumentBase) formFile.SourceObject);
			string jsonShare = JsonConvert.SerializeObject(sharingDescription);
			errorMsg = SharedDocumentExchange2.SyncWithRetries(manage, client.SendSharedDocument, new Dictionary<string, string>() { { "jSonText", jsonShare },  //NOXLATE
				                                        { "emails", emails }, 
				                                        { "absoluteURL", absoluteURL.ToString() }, //NOXLATE
			                                        });
			// Documents sent before the failing one stay shared; only the remaining forms are
			// skipped.
			if (manage.GetResult() == null || manage.HasFailed() || errorMsg != null) {
				anyError = true;
				break;
			} else {
			                		BusinessDomain.FeedbackProvider.TrackEvent("Share", sharingDescription.Title, null); //NOXLATE
			}
		}
		if (!anyError) {
			if (!batch)
				MessageError.ShowDialog(Translator.GetString("SharingDocuments.OK"), ErrorSeverity.Info); //NOXLATE
			return true;
		}
		
		// The recorded service error takes precedence; the returned message is wrapped in an
		// exception only when no error was recorded.
		var exc = manage.GetLastError();
		if (exc == null && !string.IsNullOrWhiteSpace(errorMsg)) {
			exc = new Exception(errorMsg);
		}
		if (batch) {
			ErrorHandling.LogException(exc, null, ErrorSeverity.Error);
		} else {
			MessageError.ShowDialog(Translator.GetString("SharingDocuments.NotOK.ErrorMessage"), ErrorSeverity.Error, exc);
		}
		return false;
	}
}

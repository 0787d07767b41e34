/*
 * Builds document schema data from the custom configuration store under the
 * "/Warehouse/Document/Schema" key. It maps each schema profile to a folder, resolves the
 * templates folder for a document, and loads a form's attachments. It also validates every stored
 * form. Attachment loading does nothing unless the document designer license reports a valid
 * fallback status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

[Extension ("/Warehouse/Component/Documenting/DocumentSchema")]
sealed class CustomDocumentSchemaProvider : DocumentSchemaProvider
{
	/// <summary>
	/// Each profile name becomes a key under the custom documents folder and maps back to the bare
	/// profile name.
	/// </summary>
	public override Dictionary<string, string> GetAllDocumentSchemas()
	{
		return CustomConfig.GetAllProfiles ("/Warehouse/Document/Schema")
			.ToDictionary (profile => Path.Combine (StoragePaths.CustomDocumentsFolder, profile), profile => profile);
	}

	public override string GetDefaultTemplatesFolder (string document)
	{
		var templateName = Path.GetFileName (document);
		// Only the first config entry with a non-blank SubKey counts, and that SubKey is looked up
		// among the built-in template directories.
		var config = CustomConfig.Get ("/Warehouse/Document/Schema", templateName, null, null).FirstOrDefault (p => !string.IsNullOrWhiteSpace (p.SubKey));
		// When config is null, templatesFolder keeps the document path for the check further down.
		// Otherwise TryGetKey has already assigned the out parameter, whether or not the lookup
		// succeeded.
		string templatesFolder = document;
		if (config != null && StoragePaths.BuiltInDocumentTemplatesDirectories.TryGetKey (config.SubKey, out templatesFolder)) {
			return templatesFolder;
		}
		if (templateName != null) {
			var index = templateName.IndexOf ("standaard", StringComparison.Ordinal);
			if (index >= 0) {
				// The candidate folder is used only if it exists on disk. Otherwise resolution
				// falls through to the built-in check and then to an empty string.
				var directory = Path.Combine (StoragePaths.DocumentTemplatesFolder, templateName.Substring (index + 1));
				if (Directory.Exists (directory)) {
					return directory;
				}
			}
		}
		if (templatesFolder != null && StoragePaths.BuiltInDocumentTemplatesDirectories.ContainsKey (templatesFolder))
			return templatesFolder;
		return string.Empty;
	}

	public override void OnFormLoaded (Warehouse.Component.Documenting.Form form, string templatesPath)
	{
		var licenseManager = DocumentDesignerBusinessLicenseConsumer.GetInstance ();
		// When there is no license manager or the license status is not valid, the form's existing
		// attachments are left untouched.
		if (licenseManager == null || licenseManager.GetFallbackStatus () != LicenseConsumerStatus.Valid)
			return;
		if (templatesPath == null)
			templatesPath = BusinessDomain.AppConfiguration.DocumentTemplatesFolder;
		var profile = Path.GetFileName (templatesPath);
		var attachments = CustomConfig.Get ("/Warehouse/Document/Schema/Attachment", profile, form.FormName, null);
		// Clearing before AddRange replaces the form's attachment list, so a form loaded more than
		// once does not collect duplicates.
		form.Attachments.Clear ();
		form.Attachments.AddRange (attachments.Select (a => new FormAttachment { Id = a.Id, Key = a.SubKey, Format = a.Format, Data = a.Data }));
	}

	public override bool ValidateAllForms (WorkflowManagerBase inspector, ValidateCallback errorHandlingCallback)
	{
		// One StateHolder is reused, and its profile and formName entries are overwritten before
		// each form, so the callback sees the form currently being checked.
		var state = new StateHolder ();
		bool anyError = false;
		foreach (var profile in CustomConfig.GetAllProfiles ("/Warehouse/Document/Schema")) {
			foreach (var config in CustomConfig.Get ("/Warehouse/Document/Schema", profile, null, null)) {
				state ["profile"] = profile;
				state ["formName"] = config.Key;
				try {
					var xml = config.GetXmlData ().ToStringWithDeclaration ();
					if (!inspector.CustomDocumentValidate (xml, errorHandlingCallback, state))
						anyError = true;
				}
				catch (Exception exception) {
					// A form that throws is logged and counted as failed, and the loop goes on to
					// the remaining forms.
					ErrorHandling.LogException (exception, null);
					anyError = true;
				}
			}
		}
		// Returns true when no form failed, including when there are no profiles at all.
		return !anyError;
	}
}

/*
 * Stores CRM activity type definitions, document configurations and per-type last print selections
 * as JSON in CustomConfig records, each kind in its own collection keyed by a Guid string.
 * Activity types and documents are held in static lists that are reloaded when the list is null or
 * CustomConfig reports the collection changed. Each save or delete of a type or document writes
 * the record, marks the collection changed, drops the local list and raises
 * DocumentTemplatesChanged. Dropping the document list also clears the template analyzer's cache,
 * whose keys come from GetCurrentDocumentTemplateProfile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Newtonsoft.Json;
using Warehouse.Data;
using System.IO;



namespace Warehouse.AdvancedOperations.Business.CRM
{
	public static class CrmActivityTypeManager
	{
		private static List<CrmActivityTypeDefinition> mActivityTypes;
		private static List<CrmActivityDocumentConfig> mDocuments;

		public const string DOCUMENT_TEMPLATE_CATEGORY = "document_template";
		public const string DOCUMENT_ADDON_CATEGORY = "document_addon";

		public static bool EnableCrmActivities
		{
			get
			{
				// True when any entry of the configured Spell list, lowercased with the invariant
				// culture, equals a fixed string.
				return BusinessDomain.AppConfiguration.Spell.Any(a => a.ToLowerInvariant() == "tnry");
			}
		}

		public static event EventHandler DocumentTemplatesChanged;

		public static List<CrmActivityTypeDefinition> GetAll()
		{
			// A null list means the data was never loaded or was invalidated. The CustomConfig
			// changed check forces a reload even while the list is still held.
			if (mActivityTypes == null || CustomConfig.CheckCollectionChanged(ResourceStrings.GetString(-936574176)))
				LoadAll();

			return mActivityTypes;
		}

		public static CrmActivityTypeDefinition GetById(Guid id)
		{
			var list = GetAll();
			return list.FirstOrDefault(a => a.Id == id);
		}

		public static void Save(CrmActivityTypeDefinition definition)
		{
			// Looks the record up by the type's id or creates one, then replaces its JSON with the
			// whole definition.
			var config = CustomConfig.GetOrNew(ResourceStrings.GetString(-936574176), string.Empty, definition.Id.ToString(), string.Empty, null, null, ResourceStrings.GetString(-936574120));
			config.SetJsonData(definition);
			config.CommitChanges();

			CustomConfig.SetCollectionHasChanged(ResourceStrings.GetString(-936574176));
			InvalidateCache();
			DocumentTemplatesChanged?.Invoke(null, EventArgs.Empty);
		}

		public static void Delete(Guid id)
		{
			CustomConfig.Delete(ResourceStrings.GetString(-936574176), string.Empty, id.ToString());
			// Also removes the last print selection stored under the same id, the record that
			// GetLastPrintSelection reads.
			CustomConfig.Delete(ResourceStrings.GetString(-936574131), string.Empty, id.ToString());
			CustomConfig.SetCollectionHasChanged(ResourceStrings.GetString(-936574176));
			InvalidateCache();
			DocumentTemplatesChanged?.Invoke(null, EventArgs.Empty);
		}

		public static List<CrmActivityDocumentConfig> GetAllDocuments()
		{
			if (mDocuments == null || CustomConfig.CheckCollectionChanged(ResourceStrings.GetString(-936574059)))
				LoadAllDocuments();

			return mDocuments;
		}

		public static List<CrmActivityDocumentConfig> GetDocumentsForActivityType(Guid activityTypeId)
		{
			List<CrmActivityDocumentConfig> allDocuments = GetAllDocuments();

			// Returns a new list of the documents whose target ids include the type, skipping
			// documents without targets. The list is ordered by template name, with null names
			// sorted as empty.
			return allDocuments
				.Where(document =>
					document.TargetActivityTypeIds != null
					&& document.TargetActivityTypeIds.Contains(activityTypeId))
				.OrderBy(document => document.TemplateName ?? string.Empty)
				.ToList();
		}

		public static CrmActivityDocumentConfig GetDocumentById(Guid documentId)
		{
			List<CrmActivityDocumentConfig> allDocuments = GetAllDocuments();
			return allDocuments.FirstOrDefault(document => document.Id == documentId);
		}

		public static void SaveDocument(CrmActivityDocumentConfig document)
		{
			if (document == null)
				return;

			// The argument itself is changed before the JSON is written: an empty id is replaced
			// by a new one and a null target list by an empty one.
			if (document.Id == Guid.Empty)
				document.Id = Guid.NewGuid();

			if (document.TargetActivityTypeIds == null)
				document.TargetActivityTypeIds = new List<Guid>();

			var config = CustomConfig.GetOrNew(ResourceStrings.GetString(-936574059), string.Empty, document.Id.ToString(), string.Empty, null, null, ResourceStrings.GetString(-936574120));
			config.SetJsonData(document);
			config.CommitChanges();

			CustomConfig.SetCollectionHasChanged(ResourceStrings.GetString(-936574059));
			InvalidateDocumentCache();
			DocumentTemplatesChanged?.Invoke(null, EventArgs.Empty);
		}

		public static void DeleteDocument(Guid documentId)
		{
			CustomConfig.Delete(ResourceStrings.GetString(-936574059), string.Empty, documentId.ToString());
			CustomConfig.SetCollectionHasChanged(ResourceStrings.GetString(-936574059));
			InvalidateDocumentCache();
			DocumentTemplatesChanged?.Invoke(null, EventArgs.Empty);
		}

		public static List<Guid> GetLastPrintSelection(Guid activityTypeId)
		{
			// Returns an empty list when nothing is stored or the stored JSON yields null, so
			// callers never get null.
			var config = CustomConfig.Get(ResourceStrings.GetString(-936574131), string.Empty, activityTypeId.ToString()).FirstOrDefault();
			if (config == null)
				return new List<Guid>();

			var ids = config.GetJsonData<List<Guid>>();
			return ids ?? new List<Guid>();
		}

		public static void SaveLastPrintSelection(Guid activityTypeId, IEnumerable<Guid> documentIds)
		{
			var config = CustomConfig.GetOrNew(ResourceStrings.GetString(-936574131), string.Empty, activityTypeId.ToString(), string.Empty, null, null, ResourceStrings.GetString(-936574120));
			// A null sequence is stored as an empty list. This path neither clears caches nor
			// raises DocumentTemplatesChanged.
			config.SetJsonData(documentIds?.ToList() ?? new List<Guid>());
			config.CommitChanges();

			CustomConfig.SetCollectionHasChanged(ResourceStrings.GetString(-936574131));
		}

		public static string GetCurrentDocumentTemplateProfile()
		{
			string currentFolder = BusinessDomain.AppConfiguration.DocumentTemplatesFolder;
			// Uses only the last path segment, so "C:\Templates\Shop" gives a fixed prefix plus
			// "Shop". An empty setting, or a path ending in a separator where GetFileName returns
			// an empty string, gives the prefix plus "Default".
			string folderName = string.IsNullOrEmpty(currentFolder) ? null : Path.GetFileName(currentFolder);
			return ResourceStrings.GetString(-936574071) + (string.IsNullOrEmpty(folderName) ? "Default" : folderName);
		}

		public static void InvalidateCache()
		{
			mActivityTypes = null;
		}

		public static void InvalidateDocumentCache()
		{
			mDocuments = null;
			// The analyzer's results come from document templates, so they are discarded together
			// with the document list.
			CrmDocumentTemplateAnalyzer.InvalidateCache();
		}

		public static void NotifyDocumentTemplatesChanged()
		{
			DocumentTemplatesChanged?.Invoke(null, EventArgs.Empty);
		}

		private static void LoadAll()
		{
			List<CustomConfig> configs = CustomConfig.Get(ResourceStrings.GetString(-936574176), string.Empty, null, string.Empty, null, null, true);
			mActivityTypes = new List<CrmActivityTypeDefinition>();

			foreach (var cfg in configs)
			{
				var def = cfg.GetJsonData<CrmActivityTypeDefinition>();
				if (def != null)
					mActivityTypes.Add(def);
			}

			// Records whose JSON gives null are skipped, and the rest are ordered by SortOrder,
			// then by Name.
			mActivityTypes = mActivityTypes.OrderBy(a => a.SortOrder).ThenBy(a => a.Name).ToList();
		}

		private static void LoadAllDocuments()
		{
			List<CustomConfig> configs = CustomConfig.Get(ResourceStrings.GetString(-936574059), string.Empty, null, string.Empty, null, null, true);
			mDocuments = new List<CrmActivityDocumentConfig>();

			foreach (var cfg in configs)
			{
				var def = cfg.GetJsonData<CrmActivityDocumentConfig>();
				if (def == null)
					continue;

				// Records saved without targets get an empty list, so readers of the cached list
				// see a non-null TargetActivityTypeIds.
				if (def.TargetActivityTypeIds == null)
					def.TargetActivityTypeIds = new List<Guid>();

				mDocuments.Add(def);
			}

			mDocuments = mDocuments.OrderBy(document => document.TemplateName ?? string.Empty).ToList();
		}
	}
}

/*
 * Finds which field labels a stored document template references beyond those referenced by the
 * built-in MarketingActivities.rpt resource. Both are read as XML, and every element's FIELDNAME
 * attribute is collected. The set difference is cached per template profile and template name
 * until InvalidateCache is called. The built-in set is loaded once and kept for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.CRM
{
	public static class CrmDocumentTemplateAnalyzer
	{
		/// <summary>
		/// Keyed by profile key, "|" and template name, and guarded by mCacheSync.
		/// </summary>
		private static readonly Dictionary<string, HashSet<string>> mCustomReferencedFieldLabelsCache = new Dictionary<string, HashSet<string>>();
		private static readonly object mCacheSync = new object();

		private static HashSet<string> mTemplateReferencedFieldLabels;

		/// <summary>
		/// Example: a template referencing {Phone, Visit, Notes}, checked against built-in labels
		/// {Notes}, yields {Phone, Visit}. The cached set instance is returned directly, so callers
		/// share it. The lock is not held while extracting, so two threads missing the same key
		/// both compute it and the later store wins.
		/// </summary>
		public static HashSet<string> GetCustomReferencedFieldLabels(string templateName)
		{
			if (string.IsNullOrEmpty(templateName))
				return new HashSet<string>();

			string profileKey = CrmActivityTypeManager.GetCurrentDocumentTemplateProfile();
			string cacheKey = profileKey + "|" + templateName;

			lock (mCacheSync)
			{
				if (mCustomReferencedFieldLabelsCache.TryGetValue(cacheKey, out HashSet<string> cachedLabels))
					return cachedLabels;
			}

			HashSet<string> templateFieldLabels = ExtractTemplateReferencedFieldLabels(profileKey, templateName);
			HashSet<string> templateFields = GetTemplateReferencedFieldLabels();

			HashSet<string> customFieldLabels = new HashSet<string>(
				templateFieldLabels.Where(label => !templateFields.Contains(label)),
				StringComparer.Ordinal);

			lock (mCacheSync)
			{
				mCustomReferencedFieldLabelsCache[cacheKey] = customFieldLabels;
			}

			return customFieldLabels;
		}

		public static void InvalidateCache()
		{
			lock (mCacheSync)
			{
				mCustomReferencedFieldLabelsCache.Clear();
			}
		}

		private static HashSet<string> ExtractTemplateReferencedFieldLabels(string documentTemplateType, string templateName)
		{
			try
			{
				// The profile key is passed as the second lookup argument, so the same template
				// name in another templates folder is a separate record.
				List<CustomConfig> configs = CustomConfig.Get(ResourceStrings.GetString(-936574042), documentTemplateType, templateName);
				CustomConfig config = configs.FirstOrDefault();
				if (config == null || config.Data == null || config.Data.Length == 0)
					return new HashSet<string>();

				return ExtractFieldLabels(config.GetXmlData());
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, null, ErrorSeverity.Low);
				return new HashSet<string>();
			}
		}

		private static HashSet<string> GetTemplateReferencedFieldLabels()
		{
			// This set is not cleared by InvalidateCache and not guarded by the lock. A failed
			// load is stored as an empty set and not retried.
			if (mTemplateReferencedFieldLabels != null)
				return mTemplateReferencedFieldLabels;

			try
			{
				XDocument templateDocument = BusinessHelper.LoadXML(typeof(CrmActivityTypeManager).Assembly, "MarketingActivities.rpt");
				mTemplateReferencedFieldLabels = ExtractFieldLabels(templateDocument);
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, null, ErrorSeverity.Low);
				mTemplateReferencedFieldLabels = new HashSet<string>();
			}

			return mTemplateReferencedFieldLabels;
		}

		private static HashSet<string> ExtractFieldLabels(XDocument document)
		{
			HashSet<string> labels = new HashSet<string>(StringComparer.Ordinal);
			if (document?.Root == null)
				return labels;

			// Walks every descendant element, not just direct children. Labels compare ordinally,
			// so case variants stay distinct and duplicates collapse.
			foreach (XElement element in document.Descendants())
			{
				XAttribute fieldNameAttribute = element.Attribute("FIELDNAME");
				if (fieldNameAttribute == null || string.IsNullOrEmpty(fieldNameAttribute.Value))
					continue;

				labels.Add(fieldNameAttribute.Value);
			}

			return labels;
		}
	}
}

/*
 * Builds a printable receipt-style document from a CRM activity and supplies the custom form it is
 * printed with. CrmActivityDocument reads item, lot, date and location values from the activity's
 * details. When it is built from a real activity, it also fills the general, recipient and
 * supplier data and caches each non-empty dynamic field value by field id.
 * GetDynamicBindableFields later turns that cache into label-keyed values and shows dropdown
 * values as their display text. CrmActivityDynamicFormProvider.Create passes a config and type
 * definition to the sample document through static fields, which it sets, uses by reading
 * SampleDocument, and then clears. The config captured during that read later sets the caption of
 * the embedded form layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Document over a CrmActivity operation, exposing its detail, lot and dynamic field values for printing.
    /// </summary>
    public class CrmActivityDocument : Receipt, IDynamicBindableFieldsProvider
    {
        /// <summary>
        /// Null for the sample built by the config/type-definition constructor, so every
        /// activity-based property then returns empty text or null.
        /// </summary>
        private readonly CrmActivity activity;
        private readonly CrmActivityDocumentConfig config;
        private readonly CrmActivityTypeDefinition activityTypeDefinition;
        /// <summary>Resolved dynamic field values keyed by field id, used by GetDynamicBindableFields and GetDynamicFieldValue.</summary>
        private readonly Dictionary<string, string> resolvedDynamicValues = new Dictionary<string, string>();

        public CrmActivityDocument()
        {
        }

        /// <summary>
        /// Uses the first document config registered for the activity's type. With a null activity
        /// or no type definition the config is null, and Name and FormName fall back to the fixed
        /// title.
        /// </summary>
        public CrmActivityDocument(CrmActivity crmActivity)
            : this(crmActivity, crmActivity?.ActivityTypeDefinition != null
                ? CrmActivityTypeManager.GetDocumentsForActivityType(crmActivity.ActivityTypeDefinition.Id).FirstOrDefault()
                : null)
        {
        }

        public CrmActivityDocument(CrmActivity crmActivity, CrmActivityDocumentConfig config)
            : this()
        {
            this.activity = crmActivity;
            this.config = config;
            activityTypeDefinition = crmActivity?.ActivityTypeDefinition;

            // Only a real activity is loaded and filled; a null activity leaves the cache of
            // dynamic values empty.
            if (crmActivity != null)
                FillFromCrmActivity(crmActivity);
        }

        /// <summary>
        /// Sample constructor: with no activity, GetDynamicBindableFields reads the field
        /// definitions from typeDef and returns every label with empty text.
        /// </summary>
        public CrmActivityDocument(CrmActivityDocumentConfig config, CrmActivityTypeDefinition typeDef)
            : this()
        {
            this.config = config;
            activityTypeDefinition = typeDef;
        }

        /// <summary>
        /// Falls back when TemplateName is null or empty and translates the fallback. FormName
        /// falls back only on null and does not translate, so an empty TemplateName gives "" there.
        /// </summary>
        public override string Name => Translator.GetString("Document") + ": " + (string.IsNullOrEmpty(config?.TemplateName) ? Translator.GetString("مستند نشاط") : config.TemplateName);

        public override string FormName => config?.TemplateName ?? "مستند نشاط";

        /// <summary>
        /// Prefers the live activity's type name, then the stored type definition's name, then the
        /// translated fixed title.
        /// </summary>
        [FormMemberMapping("activityTitle")]
        public string ActivityTitle => activity?.ActivityTypeDefinition?.Name ?? activityTypeDefinition?.Name ?? Translator.GetString("مستند نشاط");

        [FormMemberMapping("activityItemCode")]
        public string ActivityItemCode => GetDetail()?.ItemCode ?? string.Empty;

        [FormMemberMapping("activityItemName")]
        public string ActivityItemName => GetDetail()?.ItemName ?? string.Empty;

        /// <summary>
        /// Unlike the item code and name, which come from the first detail only, lot values come
        /// from the first detail in which they are non-blank.
        /// </summary>
        [FormMemberMapping("lotSerialNumber")]
        public string LotSerialNumber => GetDetailPropertyValue(detail => detail.SerialNumber, "SerialNumber");

        [FormMemberMapping("lotName")]
        public string LotName => GetDetailPropertyValue(detail => detail.Lot, "Lot");

        [FormMemberMapping("lotExpirationDate")]
        public string LotExpirationDate
        {
            get
            {
                DateTime? date = GetDetailDateValue(detail => detail.ExpirationDate, "ExpirationDate");
                 return !date.HasValue ? string.Empty : BusinessDomain.GetFormattedDate(date.Value);
            }
        }

        [FormMemberMapping("lotProductionDate")]
        public string LotProductionDate
        {
            get
            {
                DateTime? date = GetDetailDateValue(detail => detail.ProductionDate, "ProductionDate");
                 return !date.HasValue ? string.Empty : BusinessDomain.GetFormattedDate(date.Value);
            }
        }

        [FormMemberMapping("lotLocation")]
        public string LotLocationValue => GetDetail()?.LotLocation ?? string.Empty;

        [FormMemberMapping("activityNote")]
        public string ActivityNote => activity?.Note ?? string.Empty;

        /// <summary>
        /// Returns the first detail, or null when there is no activity or no details; the callers'
        /// ?. then yields empty text.
        /// </summary>
        private OperationDetail GetDetail()
        {
            if (activity == null) return null;
            return activity.Details.FirstOrDefault();
        }

        /// <summary>
        /// For each detail in order, tries the typed accessor, then the named property if that gave
        /// blank text, and returns the first non-blank value. For example, detail 1 has Lot "" and
        /// detail 2 has Lot "L7", so the result is "L7".
        /// </summary>
        private string GetDetailPropertyValue(Func<OperationDetail, string> directAccessor, string propertyName)
        {
            if (activity == null) return string.Empty;
            foreach (var detail in activity.Details)
            {
                string value = directAccessor(detail);
                if (string.IsNullOrWhiteSpace(value)) value = detail.GetStringPropertyValue(propertyName);
                if (!string.IsNullOrWhiteSpace(value)) return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same scan as for strings, but the named property is read only when the typed accessor
        /// returns null.
        /// </summary>
        private DateTime? GetDetailDateValue(Func<OperationDetail, DateTime?> directAccessor, string propertyName)
        {
            if (activity == null) return null;
            foreach (var detail in activity.Details)
            {
                DateTime? value = directAccessor(detail) ?? detail.GetDateTimePropertyValue(propertyName);
                if (value.HasValue) return value;
            }
            return null;
        }

        private void FillFromCrmActivity(CrmActivity operation)
        {
            // All properties are loaded first, so the partner, location and field values read
            // below are available.
            operation.LoadAllProperties();

            FillGeneralProperties(operation);
            FillRecipient(operation.PartnerId, false);
            FillSupplier(operation.LocationId);

            // Location is set from Location2, separately from the supplier filled from LocationId.
            Location = operation.Location2;

            if (operation.ActivityTypeDefinition?.Fields != null)
            {
                foreach (CrmActivityFieldDefinition fieldDef in operation.ActivityTypeDefinition.Fields)
                {
                    // Values are keyed by the field id as a string. Empty values are skipped, so
                    // later lookups for those ids miss.
                    string value = operation.GetFieldValue(fieldDef.Id.ToString());
                    if (!string.IsNullOrEmpty(value))
                        resolvedDynamicValues[fieldDef.Id.ToString()] = value;
                }
            }
        }

        /// <summary>
        /// Returns null for any code not in the cache, including fields whose value was empty.
        /// </summary>
        public string GetDynamicFieldValue(string fieldCode)
        {
            if (resolvedDynamicValues.TryGetValue(fieldCode, out string value))
                return value;
            return null;
        }

        /// <summary>
        /// Keys are field labels, so if two fields share a label, the later one's value wins. Every
        /// defined field yields an entry, with empty text when no value was cached.
        /// </summary>
        public Dictionary<string, object> GetDynamicBindableFields()
        {
            var result = new Dictionary<string, object>();

            // Prefers the live activity's definitions over the stored type definition.
            var fields = activity?.ActivityTypeDefinition?.Fields ?? activityTypeDefinition?.Fields;
            if (fields == null) return result;

            foreach (CrmActivityFieldDefinition fieldType in fields)
            {
                if (resolvedDynamicValues.TryGetValue(fieldType.Id.ToString(), out string value))
                    result[fieldType.Label] = fieldType.FieldType == CrmFieldType.Dropdown ? fieldType.ResolveDropdownDisplayText(value) : value;
                else
                    result[fieldType.Label] = string.Empty;
            }

            return result;
        }
    }

    /// <summary>
    /// Bridges a CrmActivityDocument into the generic custom-form infrastructure, captioning the embedded form layout with the document config's template name.
    /// </summary>
    public class CrmActivityDynamicFormProvider : CustomFormProvider
    {
        /// <summary>What the names of the activity types' menu items begin with (the type's id follows).</summary>
        public const string WindowNamePrefix = "CrmActivity";

        /// <summary>
        /// These hold values only while Create runs; they are null at all other times.
        /// </summary>
        private static CrmActivityDocumentConfig config;
        private static CrmActivityTypeDefinition activityTypeDefinition;

        private CrmActivityDocumentConfig capturedConfig;
        private CrmActivityDynamicFormProvider()
        {
        }

        /// <summary>
        /// Sets the statics, reads SampleDocument, which runs CreateSampleDocument, and then clears
        /// them. When typeDef is null, it is taken from the config's target types.
        /// </summary>
        public static CrmActivityDynamicFormProvider Create(CrmActivityDocumentConfig config, CrmActivityTypeDefinition typeDef)
        {
            CrmActivityDynamicFormProvider.config = config;
            CrmActivityDynamicFormProvider.activityTypeDefinition = typeDef ?? ResolveTypeDefinition(config);

            var provider = new CrmActivityDynamicFormProvider();
            // the base makes its sample document when first asked, so it is asked here, while the config is set
            _ = provider.SampleDocument;
            CrmActivityDynamicFormProvider.config = null;
            activityTypeDefinition = null;
            return provider;
        }

        /// <summary>
        /// Returns the first target type id that resolves to a definition. It returns null when the
        /// list is null or empty or when no id resolves.
        /// </summary>
        private static CrmActivityTypeDefinition ResolveTypeDefinition(CrmActivityDocumentConfig cfg)
        {
            if (cfg?.TargetActivityTypeIds == null || cfg.TargetActivityTypeIds.Count == 0) return null;
            return cfg.TargetActivityTypeIds.Select(CrmActivityTypeManager.GetById).FirstOrDefault(t => t != null);
        }

        protected override DocumentBase CreateSampleDocument()
        {
            // Kept per instance because GetFormRoot runs after Create has cleared the static
            // config.
            capturedConfig = config;
            return new CrmActivityDocument(config, activityTypeDefinition);
        }

        public override XElement GetFormRoot()
        {
            // Loads the embedded layout on each call. The caption is overridden only when a root
            // exists and the captured template name is non-empty; otherwise the resource's own
            // caption stays.
            XElement root = BusinessHelper.LoadXML(typeof(CrmActivityDynamicFormProvider).Assembly, "Warehouse.AdvancedOperations.Business.Resources.CrmActivityForm.xml").Root;
            if (root != null && capturedConfig != null && !string.IsNullOrEmpty(capturedConfig.TemplateName))
                root.SetAttributeValue("caption", capturedConfig.TemplateName);
            return root;
        }
    }
}

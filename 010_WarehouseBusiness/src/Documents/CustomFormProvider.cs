using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using Mono.Addins;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Geometry;

// The forms the parts add are read at this path (ComponentHelper.GetFormXmlRoot), where their
// CustomFormProvider classes register.
[assembly: ExtensionPoint ("/Warehouse/Business/Documenting/FormTemplate", ObjectType = typeof (CustomFormProvider))]

namespace Warehouse.Business.Documents
{
    /// <summary>
    /// A form that a part adds (registered at /Warehouse/Business/Documenting/FormTemplate or in
    /// ComponentHelper.AddonForms): its template's root and a sample of the document it prints,
    /// whose FormName names the form. GetFormFields maps a document onto the fields a form binds, its dynamic fields among them.
    /// </summary>
    public abstract class CustomFormProvider
    {
        private DocumentBase sampleDocument;

        protected abstract DocumentBase CreateSampleDocument ();

        public abstract XElement GetFormRoot ();

        public DocumentBase SampleDocument => sampleDocument ?? (sampleDocument = CreateSampleDocument ());

        public string FormName => SampleDocument?.FormName;

        /// <summary>The margins and the page size the provider's form is printed with; null and empty leave the form's own.</summary>
        public virtual MarginsI PageMargins => null;

        public virtual SizeI PageSize => default;

        /// <summary>
        /// The values of the document's mapped members (instance and static, inherited ones
        /// too), by the form fields they feed; a member mapped to several fields feeds each.
        /// </summary>
        public static Dictionary<string, object> GetFormFields (object document)
        {
            Dictionary<string, object> fields = new Dictionary<string, object> ();
            if (document == null)
                return fields;

            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            foreach (MemberInfo member in document.GetType ().GetMembers (flags)) {
                PropertyInfo property = member as PropertyInfo;
                FieldInfo field = member as FieldInfo;
                if (property == null && field == null || property != null && (!property.CanRead || property.GetIndexParameters ().Length > 0))
                    continue;

                FormMemberMappingAttribute [] mappings = (FormMemberMappingAttribute []) Attribute.GetCustomAttributes (member, typeof (FormMemberMappingAttribute), true);
                if (mappings.Length == 0)
                    continue;

                object value = property != null ? property.GetValue (document, null) : field.GetValue (document);
                foreach (FormMemberMappingAttribute mapping in mappings)
                    fields [mapping.ReportField] = value;
            }
            if (document is IDynamicBindableFieldsProvider dynamic)
                foreach (KeyValuePair<string, object> pair in dynamic.GetDynamicBindableFields ())
                    fields [pair.Key] = pair.Value;
            return fields;
        }
    }
}

using System;

namespace Warehouse.Business.Documents
{
    /// <summary>
    /// Maps a document's member to the form field (ReportField) that a template binds its
    /// objects to; one member may feed several fields.
    /// </summary>
    [AttributeUsage (AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class FormMemberMappingAttribute : Attribute
    {
        public string ReportField { get; }
        public FormMemberType Type { get; }

        public FormMemberMappingAttribute (string reportField, FormMemberType type = FormMemberType.Default)
        {
            ReportField = reportField;
            Type = type;
        }
    }
}

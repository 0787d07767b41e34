/*
 * Links a document template, by name, to the CRM activity types it targets, under a Guid identity.
 */
namespace Warehouse.AdvancedOperations.Business.CRM
{
    using Warehouse.Data;
    using System;
    using System.Collections.Generic;

    public class CrmActivityDocumentConfig
    {
        /// <summary>
        /// Each new instance gets a fresh Guid; assigning Id replaces it, as a loader restoring a
        /// saved config would.
        /// </summary>
        private Guid id = Guid.NewGuid();
        private string templateName;
        /// <summary>
        /// Starts empty rather than null, though the setter accepts any list, null included.
        /// </summary>
        private List<Guid> targetActivityTypeIds = new List<Guid>();

        public Guid Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string TemplateName
        {
            get { return this.templateName; }
            set { this.templateName = value; }
        }

        /// <summary>
        /// List is empty when no types has been selected.
        /// </summary>
        public List<Guid> TargetActivityTypeIds
        {
            get { return this.targetActivityTypeIds; }
            set { this.targetActivityTypeIds = value; }
        }
    }
}

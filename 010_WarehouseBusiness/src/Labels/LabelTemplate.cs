/*
 * Stores named label designs through the data provider, each property mapped to a column by
 * DbColumn, with Definition holding the serialised LabelDefinition as text. CommitChanges stamps
 * the time and hands the record to the provider to add or update. The static methods fetch all
 * templates, one by id or by name, or delete one, each going straight to the provider with no
 * caching between calls.
 */
using System;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// A named label design — its definition (the JSON <see cref="LabelDefinition"/>)
    /// and which table it draws data from.
    ///
    /// Every one of these is read fresh from the data provider rather than cached.
    /// </summary>
    public class LabelTemplate
    {
        private long id = -1;

        [DbColumn(DataField.LabelTemplate__Id)]
        public long Id { get => id; set => id = value; }

        [DbColumn(DataField.LabelTemplate__Name, 255)]
        public string Name { get; set; } = string.Empty;

        [DbColumn(DataField.LabelTemplate__Source)]
        public LabelSource Source { get; set; }

        [DbColumn(DataField.LabelTemplate__Width)]
        public double Width { get; set; }

        [DbColumn(DataField.LabelTemplate__Height)]
        public double Height { get; set; }

        /// <summary>Serialised <see cref="LabelDefinition"/>.</summary>
        [DbColumn(DataField.LabelTemplate__Definition)]
        public string Definition { get; set; } = string.Empty;

        [DbColumn(DataField.LabelTemplate__IsActive)]
        public bool IsActive { get; set; } = true;

        [DbColumn(DataField.LabelTemplate__UpdatedAt)]
        public DateTime UpdatedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.LabelTemplate__UserId)]
        public long UserId { get; set; }

        public LabelTemplate CommitChanges()
        {
            // Stamped before the provider call, so the saved record carries the commit time rather
            // than the creation time.
            UpdatedAt = DateTime.Now;
            BusinessDomain.DataAccessProvider.AddUpdateLabelTemplate(this);
            return this;
        }

        public static LazyListModel<LabelTemplate> GetAll(bool includeInactive = false)
        {
            // Inactive templates are left out unless the caller asks for them.
            return BusinessDomain.DataAccessProvider.GetAllLabelTemplates<LabelTemplate>(includeInactive);
        }

        public static LabelTemplate GetById(long templateId)
        {
            return BusinessDomain.DataAccessProvider.GetLabelTemplateById<LabelTemplate>(templateId);
        }

        /// <summary>
        /// The template named <paramref name="name"/>, comparing case-insensitively,
        /// inactive ones included.
        /// </summary>
        public static LabelTemplate GetByName(string name)
        {
            // A blank name returns null without reading anything; otherwise the whole list,
            // inactive templates included, is scanned in memory, and when two names differ only in
            // case the first one listed wins.
            return string.IsNullOrWhiteSpace(name) ? null : GetAll(includeInactive: true).FirstOrDefault(template => string.Equals(template.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static void Delete(long templateId)
        {
            BusinessDomain.DataAccessProvider.DeleteLabelTemplate(templateId);
        }
    }
}

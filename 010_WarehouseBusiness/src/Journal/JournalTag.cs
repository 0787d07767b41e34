/*
 * Maps one tag with a name, a colour text and a target type. Tags are saved through CommitChanges
 * and listed or deleted through static calls on BusinessDomain.DataAccessProvider.
 */
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Tag with a name and a colour for a given target type.
    public class JournalTag
    {
        private long id = -1;

        [DbColumn(DataField.cuentatipo__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentatipo__nombre, 255)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Stored as given; this class does not check that the text is a valid colour.
        /// </summary>
        [DbColumn(DataField.cuentatipo__colorHex, 7)]
        public string ColorHex { get; set; } = string.Empty;

        [DbColumn(DataField.cuentatipo__target)]
        public JournalTagTarget TargetType { get; set; }

        [DbColumn(DataField.cuentatipo__activo)]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Returns the same instance after the provider call, so saving can be chained onto
        /// construction.
        /// </summary>
        public JournalTag CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalTag(this);
            return this;
        }

        public static LazyListModel<JournalTag> GetAll() =>
            BusinessDomain.DataAccessProvider.GetAllJournalTags<JournalTag>();

        public static void Delete(long tagId) =>
            BusinessDomain.DataAccessProvider.DeleteJournalTag(tagId);
    }
}

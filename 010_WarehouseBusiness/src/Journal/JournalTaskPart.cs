/*
 * Maps one spare-part row of a task with its quantity, a unit base price and a total base cost.
 * Parts are saved through CommitChanges and listed per task or deleted through
 * BusinessDomain.DataAccessProvider.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Spare part linked to a task, with its base price at the time it was added.
    public class JournalTaskPart
    {
        private long id = -1;

        [DbColumn(DataField.cuentastareaparte__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentastareaparte__tarea_id)]
        public long TaskId { get; set; } = -1;

        [DbColumn(DataField.cuentastareaparte__repuesto_id)]
        public long GoodId { get; set; } = -1;

        /// <summary>
        /// Starts at 1; nothing in this class stops zero or negative values.
        /// </summary>
        [DbColumn(DataField.cuentastareaparte__cantidad)]
        public int Quantity { get; set; } = 1;

        [DbColumn(DataField.cuentastareaparte__baseitem)]
        public decimal ItemBasePrice { get; set; }

        /// <summary>
        /// This class does not derive it from Quantity and ItemBasePrice; for Quantity 3 at 12.50
        /// the caller must set 37.50 itself before CommitChanges.
        /// </summary>
        [DbColumn(DataField.cuentastareaparte__baseitemtotal)]
        public decimal TotalCostBase { get; set; }

        [DbColumn(DataField.cuentastareaparte__usuario_alta)]
        public long CreatedBy { get; set; }

        [DbColumn(DataField.cuentastareaparte__fechahoraalta)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.cuentastareaparte__activo)]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Saves the part as it stands and returns the same instance, so the call can be chained.
        /// </summary>
        public JournalTaskPart CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalTaskPart(this);
            return this;
        }

        public static LazyListModel<JournalTaskPart> GetByTask(long taskId) =>
            BusinessDomain.DataAccessProvider.GetJournalTaskParts<JournalTaskPart>(taskId);

        public static void Delete(long partId) =>
            BusinessDomain.DataAccessProvider.DeleteJournalTaskPart(partId);
    }
}

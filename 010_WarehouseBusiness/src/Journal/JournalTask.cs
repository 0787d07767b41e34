/*
 * Maps one task row and sends saves, lookups, delete checks, deletes and the per-user open count
 * to BusinessDomain.DataAccessProvider. Tasks share JournalTaskStatus with incidents, and IsClosed
 * applies the same Completed-or-Canceled test as JournalIncident.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Task assigned to users, optionally linked to an incident.
    public class JournalTask
    {
        private long id = -1;

        [DbColumn(DataField.cuentastarea__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentastarea__nombre, 255)]
        public string Name { get; set; } = string.Empty;

        [DbColumn(DataField.cuentastarea__descripcion, 1000)]
        public string Description { get; set; } = string.Empty;

        [DbColumn(DataField.cuentastarea__estado)]
        public JournalTaskStatus Status { get; set; }

        [DbColumn(DataField.cuentastarea__comentarios, 2000)]
        public string Comments { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to the local time at construction, so a task created without a date carries the
        /// moment it was built.
        /// </summary>
        [DbColumn(DataField.cuentastarea__fechahoraejecucion)]
        public DateTime ExecutionDate { get; set; } = DateTime.Now;

        [DbColumn(DataField.cuentastarea__contacto, 200)]
        public string Contact { get; set; } = string.Empty;

        /// <summary>
        /// Unlike the nullable PartnerId of incidents and accounts, this is not nullable and
        /// defaults to -1, so a new task has no partner until one is set.
        /// </summary>
        [DbColumn(DataField.cuentastarea__clienteproveedor_id)]
        public long PartnerId { get; set; } = -1;

        [DbColumn(DataField.cuentastarea__usuario_asignado_id)]
        public long? AssignedUserId { get; set; }

        /// <summary>
        /// Null when the task is not tied to an incident.
        /// </summary>
        [DbColumn(DataField.cuentastarea__cuentaincidente_id)]
        public long? IncidentId { get; set; }

        [DbColumn(DataField.cuentastarea__usuario_alta)]
        public long CreatedBy { get; set; }

        [DbColumn(DataField.cuentastarea__fechahora_alta)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.cuentastarea__activo)]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// True only for Completed or Canceled; any other status counts as open.
        /// </summary>
        public bool IsClosed => Status is JournalTaskStatus.Completed or JournalTaskStatus.Canceled;

        public JournalTask CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalTask(this);
            return this;
        }

        public static LazyListModel<JournalTask> GetAll() =>
            BusinessDomain.DataAccessProvider.GetAllJournalTasks<JournalTask>();

        public static JournalTask? GetById(long taskId) =>
            BusinessDomain.DataAccessProvider.GetJournalTaskById<JournalTask>(taskId);

        /// <summary>
        /// Returns the provider's count as a long; the provider decides what counts as open, not
        /// IsClosed.
        /// </summary>
        public static long CountOpenOfUser(long userId) =>
            BusinessDomain.DataAccessProvider.GetJournalOpenTaskCountOfUser(userId);

        /// <summary>
        /// Only returns a DeletePermission; Delete below does not call it, so check it first when
        /// the check matters.
        /// </summary>
        public static DeletePermission RequestDelete(long taskId) =>
            BusinessDomain.DataAccessProvider.CanDeleteJournalTask(taskId);

        public static void Delete(long taskId) =>
            BusinessDomain.DataAccessProvider.DeleteJournalTask(taskId);
    }
}

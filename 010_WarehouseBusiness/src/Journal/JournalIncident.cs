/*
 * Maps one incident row through DbColumn attributes and sends saves, lookups, delete checks and
 * deletes to BusinessDomain.DataAccessProvider. Incidents reuse JournalTaskStatus, and IsClosed
 * derives the closed state from it instead of storing it.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Incident reported by a partner.
    public class JournalIncident
    {
        /// <summary>
        /// Backing field for Id; a new incident holds -1 until Id is assigned.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.cuentaincidente__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentaincidente__titulo, 255)]
        public string Name { get; set; } = string.Empty;

        [DbColumn(DataField.cuentaincidente__descripcion, 2000)]
        public string Description { get; set; } = string.Empty;

        [DbColumn(DataField.cuentaincidente__estado)]
        public JournalTaskStatus Status { get; set; }

        /// <summary>
        /// A new incident starts at Medium priority unless the caller sets another.
        /// </summary>
        [DbColumn(DataField.cuentaincidente__prioridad)]
        public JournalIncidentPriority Priority { get; set; } = JournalIncidentPriority.Medium;

        /// <summary>
        /// Stays null until a caller sets it; changing Status alone does not fill it.
        /// </summary>
        [DbColumn(DataField.cuentaincidente__fechahorasolucion)]
        public DateTime? ResolvedAt { get; set; }

        [DbColumn(DataField.cuentaincidente__contacto, 200)]
        public string Contact { get; set; } = string.Empty;

        [DbColumn(DataField.cuentaincidente__clienteproveedor_id)]
        public long? PartnerId { get; set; }

        [DbColumn(DataField.cuentaincidente__usuario_alta)]
        public long CreatedBy { get; set; }

        [DbColumn(DataField.cuentaincidente__fechahora_alta)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.cuentaincidente__activo)]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// True only for Completed or Canceled; any other status reads as open.
        /// </summary>
        public bool IsClosed => Status is JournalTaskStatus.Completed or JournalTaskStatus.Canceled;

        /// <summary>
        /// Returns the same instance after the provider call, so a save can be chained onto
        /// construction.
        /// </summary>
        public JournalIncident CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalIncident(this);
            return this;
        }

        public static LazyListModel<JournalIncident> GetAll() =>
            BusinessDomain.DataAccessProvider.GetAllJournalIncidents<JournalIncident>();

        public static JournalIncident? GetById(long incidentId) =>
            BusinessDomain.DataAccessProvider.GetJournalIncidentById<JournalIncident>(incidentId);

        /// <summary>
        /// Returns the provider's verdict only; Delete below does not consult it, so call this
        /// first when the check matters.
        /// </summary>
        public static DeletePermission RequestDelete(long incidentId) =>
            BusinessDomain.DataAccessProvider.CanDeleteJournalIncident(incidentId);

        public static void Delete(long incidentId) =>
            BusinessDomain.DataAccessProvider.DeleteJournalIncident(incidentId);
    }
}

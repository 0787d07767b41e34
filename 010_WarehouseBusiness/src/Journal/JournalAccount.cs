/*
 * Maps one account row to a JournalAccount through the DbColumn attributes. Every read, save and
 * delete goes through BusinessDomain.DataAccessProvider: an instance is saved with CommitChanges,
 * while lookups, pending lists by partner, delete checks and deletes are static calls that take
 * ids.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Financial account, optionally linked to a task and a partner.
    public class JournalAccount
    {
        /// <summary>
        /// Backing field for Id; a newly constructed account carries -1 until something assigns Id.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.cuentacuentao__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentacuentao__nombre, 255)]
        public string Name { get; set; } = string.Empty;

        [DbColumn(DataField.cuentacuentao__status)]
        public JournalAccountStatus Status { get; set; }

        [DbColumn(DataField.cuentacuentao__impactofinanciero)]
        public JournalFinancialFlow FinancialFlow { get; set; }

        [DbColumn(DataField.cuentacuentao__total)]
        public decimal Total { get; set; }

        [DbColumn(DataField.cuentacuentao__deudaaprobada)]
        public decimal ApprovedDebt { get; set; }

        /// <summary>
        /// Null when no approving user is recorded; TaskId and PartnerId below are nullable the
        /// same way, so an account can exist without a task or a partner.
        /// </summary>
        [DbColumn(DataField.cuentacuentao__usuario_aprobacion_id)]
        public long? ApprovedByUserId { get; set; }

        [DbColumn(DataField.cuentacuentao__cuentatarea_id)]
        public long? TaskId { get; set; }

        [DbColumn(DataField.cuentacuentao__clienteproveedor_id)]
        public long? PartnerId { get; set; }

        [DbColumn(DataField.cuentacuentao__usuario_alta)]
        public long CreatedBy { get; set; }

        /// <summary>
        /// Taken from the local clock when the object is constructed, not when CommitChanges runs.
        /// </summary>
        [DbColumn(DataField.cuentacuentao__fechahora_alta)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.cuentacuentao__activo)]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Passes the whole object to AddUpdateJournalAccount and returns the same instance, so
        /// construction and saving can be chained in one expression.
        /// </summary>
        public JournalAccount CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalAccount(this);
            return this;
        }

        public static JournalAccount? GetById(long accountId) =>
            BusinessDomain.DataAccessProvider.GetJournalAccountById<JournalAccount>(accountId);

        public static LazyListModel<JournalAccount> GetPendingByPartner(long partnerId) =>
            BusinessDomain.DataAccessProvider.GetJournalPendingAccounts<JournalAccount>(partnerId);

        /// <summary>
        /// Only asks the provider for a DeletePermission; Delete below does not call this, so a
        /// caller that needs the check must call it first.
        /// </summary>
        public static DeletePermission RequestDelete(long accountId) =>
            BusinessDomain.DataAccessProvider.CanDeleteJournalAccount(accountId);

        public static void Delete(long accountId) =>
            BusinessDomain.DataAccessProvider.DeleteJournalAccount(accountId);
    }
}

/*
 * Maps one transfer request from one user to another with its base amount, status and response
 * time. Requests are saved through CommitChanges and read back through
 * BusinessDomain.DataAccessProvider, either by id or as the list pending for a destination user.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Transfer request between user wallets, answered by the destination user.
    public class JournalWalletTransfer
    {
        private long id = -1;

        [DbColumn(DataField.cuentatraspasobilletera__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentatraspasobilletera__usuario_solicita_id)]
        public long FromUserId { get; set; }

        [DbColumn(DataField.cuentatraspasobilletera__usuario_destino_id)]
        public long ToUserId { get; set; }

        [DbColumn(DataField.cuentatraspasobilletera__importe_base)]
        public decimal AmountBase { get; set; }

        /// <summary>
        /// Not nullable, so it stays 0 until an authorizing user is assigned.
        /// </summary>
        [DbColumn(DataField.cuentatraspasobilletera__usuario_autoriza_id)]
        public long AuthorizedByUserId { get; set; }

        [DbColumn(DataField.cuentatraspasobilletera__usuario_alta)]
        public long RequestedBy { get; set; }

        /// <summary>
        /// Set from the local clock at construction, so a request built now and saved later keeps
        /// the construction time.
        /// </summary>
        [DbColumn(DataField.cuentatraspasobilletera__fechahora_alta)]
        public DateTime RequestedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.cuentatraspasobilletera__status)]
        public JournalWalletTransferStatus Status { get; set; }

        /// <summary>
        /// Null while the request has no response; changing Status does not set it here.
        /// </summary>
        [DbColumn(DataField.cuentatraspasobilletera__fechahorarespondido)]
        public DateTime? RespondedAt { get; set; }

        [DbColumn(DataField.cuentatraspasobilletera__concepto, 1000)]
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Returns the same instance after the provider call.
        /// </summary>
        public JournalWalletTransfer CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalWalletTransfer(this);
            return this;
        }

        public static JournalWalletTransfer? GetById(long transferId) =>
            BusinessDomain.DataAccessProvider.GetJournalWalletTransferById<JournalWalletTransfer>(transferId);

        /// <summary>
        /// Takes the id of the destination user, the one expected to answer the request.
        /// </summary>
        public static LazyListModel<JournalWalletTransfer> GetPendingFor(long toUserId) =>
            BusinessDomain.DataAccessProvider.GetPendingJournalWalletTransfers<JournalWalletTransfer>(toUserId);
    }
}

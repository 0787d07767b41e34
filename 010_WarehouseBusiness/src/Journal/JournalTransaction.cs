/*
 * Maps one wallet movement with a base amount and a separate sign, optionally tied to a payment.
 * Movements are saved through CommitChanges and listed per wallet through
 * BusinessDomain.DataAccessProvider.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // One row affecting a wallet balance.
    public class JournalTransaction
    {
        private long id = -1;

        [DbColumn(DataField.cuentamovbilletera__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentamovbilletera__cuentabilletera_id)]
        public long WalletId { get; set; } = -1;

        /// <summary>
        /// Null for movements that do not come from a payment.
        /// </summary>
        [DbColumn(DataField.cuentamovbilletera__cuentapago_id)]
        public long? PaymentId { get; set; }

        /// <summary>
        /// Kept alongside Sign and never combined with it in this class, so the stored amount alone
        /// does not give the direction.
        /// </summary>
        [DbColumn(DataField.cuentamovbilletera__importe_base)]
        public decimal AmountBase { get; set; }

        [DbColumn(DataField.cuentamovbilletera__signo)]
        public JournalTransactionSign Sign { get; set; }

        [DbColumn(DataField.cuentamovbilletera__glosa, 1000)]
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Not nullable, so a new transaction carries 0 until an authorizing user is set.
        /// </summary>
        [DbColumn(DataField.cuentamovbilletera__usuario_autoriza_id)]
        public long AuthorizedByUserId { get; set; }

        [DbColumn(DataField.cuentamovbilletera__usuario_alta)]
        public long CreatedBy { get; set; }

        [DbColumn(DataField.cuentamovbilletera__fechahora_alta)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// Returns the same instance after the provider call.
        /// </summary>
        public JournalTransaction CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalTransaction(this);
            return this;
        }

        public static LazyListModel<JournalTransaction> GetByWallet(long walletId) =>
            BusinessDomain.DataAccessProvider.GetJournalTransactions<JournalTransaction>(walletId);
    }
}

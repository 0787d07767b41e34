/*
 * Maps one payment row of an account and keeps the real amount and a base amount, with the rate
 * and coefficient used for the conversion stored beside them. RecalculateBase refreshes AmountBase
 * through JournalMath.ComputeAmountBase. CommitChanges and the static methods go through
 * BusinessDomain.DataAccessProvider.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // One payment row of an account. The base amount is derived from the real amount
    // through the snapshot rate and coefficient.
    public class JournalPayment
    {
        /// <summary>
        /// Backing field for Id; a new payment holds -1 until Id is assigned.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.cuentapago__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// AccountId, PaymentTypeId and CurrencyId all start at -1, so a new payment refers to
        /// nothing until the caller sets them.
        /// </summary>
        [DbColumn(DataField.cuentapago__cuentacuentao_id)]
        public long AccountId { get; set; } = -1;

        [DbColumn(DataField.cuentapago__tipoPago)]
        public long PaymentTypeId { get; set; } = -1;

        [DbColumn(DataField.cuentapago__moneda)]
        public long CurrencyId { get; set; } = -1;

        [DbColumn(DataField.cuentapago__importe_real)]
        public decimal AmountReal { get; set; }

        /// <summary>
        /// Plain stored value: setting AmountReal or either snapshot field does not update it, so
        /// call RecalculateBase after changing any of them and before CommitChanges.
        /// </summary>
        [DbColumn(DataField.cuentapago__importe_base)]
        public decimal AmountBase { get; set; }

        [DbColumn(DataField.cuentapago__snapshot_rate)]
        public decimal SnapshotRate { get; set; } = 1;

        [DbColumn(DataField.cuentapago__snapshot_coefficient)]
        public decimal SnapshotCoefficient { get; set; } = 1;

        [DbColumn(DataField.cuentapago__baseaprobada)]
        public bool IsApproved { get; set; }

        [DbColumn(DataField.cuentapago__nota, 1000)]
        public string Note { get; set; } = string.Empty;

        [DbColumn(DataField.cuentapago__usuario_id)]
        public long? UserId { get; set; }

        [DbColumn(DataField.cuentapago__clienteproveedor_id)]
        public long? PartnerId { get; set; }

        [DbColumn(DataField.cuentapago__usuario_alta)]
        public long CreatedBy { get; set; }

        [DbColumn(DataField.cuentapago__fechahora_alta)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        // Recomputes AmountBase from the snapshot rate and coefficient.
        public void RecalculateBase() =>
            AmountBase = JournalMath.ComputeAmountBase(AmountReal, SnapshotRate, SnapshotCoefficient);

        /// <summary>
        /// Saves whatever AmountBase holds at that moment without recomputing it, then returns the
        /// same instance.
        /// </summary>
        public JournalPayment CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalPayment(this);
            return this;
        }

        public static LazyListModel<JournalPayment> GetByAccount(long accountId) =>
            BusinessDomain.DataAccessProvider.GetJournalPayments<JournalPayment>(accountId);

        public static void Delete(long paymentId) =>
            BusinessDomain.DataAccessProvider.DeleteJournalPayment(paymentId);
    }
}

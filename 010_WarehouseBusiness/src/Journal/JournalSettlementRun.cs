/*
 * Maps one settlement run against a wallet, recording its start and finish times, status, any
 * error text and the base totals, and saves it through BusinessDomain.DataAccessProvider. The
 * three totals have the same names as those on SettlementPlan, but this class has no counterpart
 * for TotalRealExcess.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Execution of a settlement run against a wallet, with the received, applied and
    // excess base totals.
    public class JournalSettlementRun
    {
        private long id = -1;

        [DbColumn(DataField.cuentapago_ejecucion__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentapago_ejecucion__cuentabilletera_id)]
        public long WalletId { get; set; } = -1;

        [DbColumn(DataField.cuentapago_ejecucion__kind)]
        public JournalSettlementKind Kind { get; set; }

        /// <summary>
        /// Taken from the local clock when the object is constructed, so a run built well before it
        /// starts records the construction time unless reset.
        /// </summary>
        [DbColumn(DataField.cuentapago_ejecucion__fechahorainicio)]
        public DateTime StartedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// Null until a caller sets it; nothing here fills it when Status changes.
        /// </summary>
        [DbColumn(DataField.cuentapago_ejecucion__fechahorafin)]
        public DateTime? FinishedAt { get; set; }

        [DbColumn(DataField.cuentapago_ejecucion__status)]
        public JournalSettlementStatus Status { get; set; }

        /// <summary>
        /// An empty string, not null, when no error is recorded.
        /// </summary>
        [DbColumn(DataField.cuentapago_ejecucion__error, 1000)]
        public string Error { get; set; } = string.Empty;

        [DbColumn(DataField.cuentapago_ejecucion__usuario)]
        public long UserId { get; set; }

        [DbColumn(DataField.cuentapago_ejecucion__base_recibida)]
        public decimal TotalBaseReceived { get; set; }

        [DbColumn(DataField.cuentapago_ejecucion__base_aplicada)]
        public decimal TotalBaseApplied { get; set; }

        [DbColumn(DataField.cuentapago_ejecucion__base_excedente)]
        public decimal TotalBaseExcess { get; set; }

        /// <summary>
        /// Returns the same instance after saving, so the same object can be saved again once the
        /// run finishes.
        /// </summary>
        public JournalSettlementRun CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalSettlementRun(this);
            return this;
        }
    }
}

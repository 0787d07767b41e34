/*
 * Maps one recurring payment definition of a partner and saves, lists, loads and deletes it
 * through BusinessDomain.DataAccessProvider. Two computed properties derive the schedule.
 * EffectiveInterval picks the manual interval or the periodicity, and InstalmentCount divides the
 * planned duration by that interval. Neither is stored, and both are recomputed on every read.
 */
using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Recurring payment definition for a partner.
    public class JournalRecurringPayment
    {
        private long id = -1;

        [DbColumn(DataField.cuentapago_recurrente__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        [DbColumn(DataField.cuentapago_recurrente__nombre, 255)]
        public string Name { get; set; } = string.Empty;

        [DbColumn(DataField.cuentapago_recurrente__descripcion, 1000)]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Set with DateTime.Today, so a new definition starts at midnight of the current local
        /// day, unlike CreatedAt, which keeps the time.
        /// </summary>
        [DbColumn(DataField.cuentapago_recurrente__fechainicio)]
        public DateTime StartDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Default interval used by EffectiveInterval whenever ManualIntervalDays is null, zero or
        /// negative; for example, a null manual value with Periodicity 30 gives 30, while a manual
        /// value of 14 gives 14.
        /// </summary>
        [DbColumn(DataField.cuentapago_recurrente__periodidad)]
        public int Periodicity { get; set; } = 30;

        [DbColumn(DataField.cuentapago_recurrente__manualintervaldays)]
        public int? ManualIntervalDays { get; set; }

        [DbColumn(DataField.cuentapago_recurrente__reparto)]
        public JournalDistribution Distribution { get; set; }

        [DbColumn(DataField.cuentapago_recurrente__clienteproveedor_id)]
        public long PartnerId { get; set; }

        [DbColumn(DataField.cuentapago_recurrente__periodicidad)]
        public bool IsInfinite { get; set; }

        /// <summary>
        /// A null, zero or negative value makes InstalmentCount return 0 even when IsInfinite is
        /// false.
        /// </summary>
        [DbColumn(DataField.cuentapago_recurrente__duracion)]
        public int? DurationDays { get; set; }

        [DbColumn(DataField.cuentapago_recurrente__totalcommit)]
        public decimal Amount { get; set; }

        [DbColumn(DataField.cuentapago_recurrente__manual_distribution, 500)]
        public string ManualDistribution { get; set; } = string.Empty;

        [DbColumn(DataField.cuentapago_recurrente__usuario_alta)]
        public long CreatedBy { get; set; }

        [DbColumn(DataField.cuentapago_recurrente__fechahora_alta)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.cuentapago_recurrente__activo)]
        public bool IsActive { get; set; } = true;

        public JournalRecurringPayment CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalRecurringPayment(this);
            return this;
        }

        public static LazyListModel<JournalRecurringPayment> GetAll() =>
            BusinessDomain.DataAccessProvider.GetAllJournalRecurringPayments<JournalRecurringPayment>();

        public static JournalRecurringPayment? GetById(long paymentId) =>
            BusinessDomain.DataAccessProvider.GetJournalRecurringPaymentById<JournalRecurringPayment>(paymentId);

        public static void Delete(long paymentId) =>
            BusinessDomain.DataAccessProvider.DeleteJournalRecurringPayment(paymentId);

        // Number of instalments: one per interval over the planned duration, at least one.
        // Infinite definitions have no instalment count.
        public int InstalmentCount
        {
            get
            {
                // Reads EffectiveInterval, so a positive ManualIntervalDays overrides Periodicity
                // here; for example, ManualIntervalDays 7 with DurationDays 30 gives 30 / 7 = 4.
                int interval = EffectiveInterval;
                // A zero or negative interval returns 0 before the division, which also keeps the
                // division below from seeing a zero divisor.
                if (IsInfinite || interval <= 0 || DurationDays is not > 0)
                {
                    return 0;
                }
                // Integer division truncates: DurationDays 90 with interval 30 gives 3, 45 gives
                // 1, and 10 gives 0, which Math.Max raises to 1.
                return Math.Max(1, DurationDays.Value / interval);
            }
        }

        // Interval between occurrences: the manual value when positive, otherwise the
        // periodicity.
        public int EffectiveInterval =>
            ManualIntervalDays is > 0 ? ManualIntervalDays.Value : Periodicity;
    }
}

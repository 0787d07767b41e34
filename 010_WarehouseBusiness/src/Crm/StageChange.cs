using System;

using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Crm
{
    // One entry in an opportunity's stage-change history - an audit trail of every pipeline stage it has
    // moved through, with when and by whom.
    public class StageChange
    {
        /// <summary>
        /// -1 marks a history record not yet stored.
        /// </summary>
        private long id = -1;

        public StageChange() {}

        [DbColumn((DataField)738)]
        public long Id { get => id; set { id = value; } }
        [DbColumn((DataField)739)]
        public long OpportunityId { get; set; }
        // null for the very first stage an opportunity is put at (nothing to move *from*).
        [DbColumn((DataField)740)]
        public long? FromStageId { get; set; }
        [DbColumn((DataField)741)]
        public long ToStageId { get; set; }
        // The opportunity's Status immediately after this transition.
        [DbColumn((DataField)742)]
        public OpportunityStatus Status { get; set; }
        [DbColumn((DataField)743)]
        public DateTime ChangedAt { get; set; } = DateTime.Now;
        [DbColumn((DataField)744)]
        public long ChangedBy { get; set; }

        // Appends this record to the history table.
        public void Commit()
        {
            // Always adds a new row, even if this record was committed before.
            BusinessDomain.DataAccessProvider.AddCrmStageChange(this);
        }

        public static LazyListModel<StageChange> Of(long opportunityId)
        {
            return BusinessDomain.DataAccessProvider.GetCrmStageChanges<StageChange>(opportunityId);
        }

        // Each opportunity's *most recent* stage change, so the caller can tell how long it has been
        // sitting where it is.
        public static LazyListModel<StageChange> Latest()
        {
            return BusinessDomain.DataAccessProvider.GetLatestCrmStageChanges<StageChange>();
        }

        /// <summary>Whole days that have passed since this transition - never negative (a clock skew or a same-day record both read as zero).</summary>
        public int DaysSince(DateTime asOf)
        {
            // Compares calendar dates only, so 23:59 to 00:01 next day counts as 1; Math.Max turns
            // a future ChangedAt into 0.
            return Math.Max(0, (int)(asOf.Date - ChangedAt.Date).TotalDays);
        }
    }
}

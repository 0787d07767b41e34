/*
 * Maps one CRM activity record to its database columns. CommitChanges and the static GetAll, Open
 * and Delete methods each pass straight to BusinessDomain.DataAccessProvider. IsOverdue is worked
 * out locally from the activity's dates.
 */
using System;

using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Crm
{
    public class Activity
    {
        /// <summary>
        /// Starts at -1, so a new activity reports Id -1 until an id is assigned.
        /// </summary>
        private long id = -1;

        public Activity() {}

        [DbColumn((DataField)745)]
        public long Id { get => id; set { id = value; } }
        // A task/reminder, tied to an Opportunity and/or a Partner, or to nothing at all.
        [DbColumn((DataField)746)]
        public long? OpportunityId { get; set; }
        [DbColumn((DataField)747)]
        public long? PartnerId { get; set; }
        [DbColumn((DataField)750)]
        public DateTime? DueDate { get; set; }
        [DbColumn((DataField)751)]
        public DateTime? CompletedAt { get; set; }
        [DbColumn((DataField)752)]
        public long? OwnerUserId { get; set; }
        [DbColumn((DataField)748)]
        public ActivityType Type { get; set; } = ActivityType.Call;
        [DbColumn((DataField)749, 255)]
        public string Subject { get; set; } = string.Empty;
        [DbColumn((DataField)753, 1000)]
        public string Note { get; set; }

        /// <summary>
        /// Only calendar days are compared: an activity due on a given day is not overdue on that
        /// same day, even late in the evening, but it is overdue from the next day. Completed
        /// activities and those with no DueDate are never overdue.
        /// </summary>
        public bool IsOverdue(DateTime asOf)
        {
            return !CompletedAt.HasValue && DueDate.HasValue && DueDate.Value.Date < asOf.Date;
        }

        public Activity CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateCrmActivity(this);

            return this;
        }

        public static LazyListModel<Activity> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllCrmActivities<Activity>();
        }

        // Every activity not yet completed, whether or not it's attached to an opportunity.
        public static LazyListModel<Activity> Open()
        {
            return BusinessDomain.DataAccessProvider.GetOpenCrmActivities<Activity>();
        }

        /// <summary>
        /// Deletes by id straight through the provider, with no permission check in this method.
        /// </summary>
        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteCrmActivity(id);
        }
    }
}

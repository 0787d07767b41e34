using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// The inspection a part is put through when it is received.
    ///
    /// A numeric plan carries the tolerance a measurement is judged against; a pass or fail
    /// plan leaves both unset and only records what the inspector reported.
    /// </summary>
    public class InspectionPlan
    {
        /// <summary>
        /// Minus one marks a plan not yet stored.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.MfgInspectionPlanId)]
        public long Id { get => id; set => id = value; }

        [DbColumn(DataField.MfgInspectionPlanItemId)]
        public long ItemId { get; set; }

        /// <summary>What is being measured: a dimension, a weight, a surface finish and so on.</summary>
        [DbColumn(DataField.MfgInspectionPlanCharacteristic, 255)]
        public string Characteristic { get; set; } = string.Empty;

        /// <summary>The measurement below which the delivery is rejected: unset for a pass or fail check.</summary>
        [DbColumn(DataField.MfgInspectionPlanMinValue)]
        public double? MinValue { get; set; }

        /// <summary>
        /// Unset for a pass or fail check, like MinValue; a plan may set only one of the two
        /// limits.
        /// </summary>
        [DbColumn(DataField.MfgInspectionPlanMaxValue)]
        public double? MaxValue { get; set; }


        /// <summary>How many units one inspection of this plan takes.</summary>
        [DbColumn(DataField.MfgInspectionPlanSampleSize)]
        public double SampleSize { get; set; }

       

        /// <summary>
        /// Inactive plans are ignored by QualityService.OpenForReceipt, so no new inspections are
        /// opened for them.
        /// </summary>
        [DbColumn(DataField.MfgInspectionPlanIsActive)]
        public bool IsActive { get; set; } = true;

        /// <summary>Denormalised for display.</summary>
        public string ItemName { get; set; }

        /// <summary>
        /// True when a measurement is within tolerance. With no limits set, any value is accepted.
        /// That is how a pass or fail plan stays usable.
        /// </summary>
        public bool Accepts(double value)
        {
        
            // Limits are inclusive: a value equal to MinValue or MaxValue is accepted.
            if (MinValue.HasValue && value < MinValue.Value) return false;
            if (MaxValue.HasValue && value > MaxValue.Value) return false;
            return true;
        }

        /// <summary>
        /// Creates or updates the plan.
        /// </summary>
        public InspectionPlan CommitChanges()
        {

            // Whether this inserts or updates is decided by the data provider, presumably from Id.
            BusinessDomain.DataAccessProvider.AddUpdateMfgInspectionPlan(this);
            return this;

        }

        public static List<InspectionPlan> GetAll()
        {

            // Zero is passed as the item filter to fetch plans for every part.
            return BusinessDomain.DataAccessProvider.GetMfgInspectionPlans<InspectionPlan>(0).ToList();

        }

        /// <summary>
        /// The plans applying to one part.
        /// </summary>
        public static List<InspectionPlan> GetForItem(long itemId)
        {

            return BusinessDomain.DataAccessProvider.GetMfgInspectionPlans<InspectionPlan>(itemId).ToList();

        }

        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteMfgInspectionPlan(id);

        }
    }
}

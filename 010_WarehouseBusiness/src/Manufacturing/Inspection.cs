using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// One inspection performed on a delivery held in PENDING stock: how many units were
    /// sampled, how many failed, and what becomes of the lot as a whole.
    ///
    /// The delivery itself is the stock transaction identified by OperType and Acct; LotId is
    /// zero for an item that does not carry lots.
    /// Inspections are created when a purchase delivery is booked, by
    /// <see cref="QualityService.OpenForReceipt"/>, for every line whose item has at least one
    /// <see cref="InspectionPlan"/>.
    /// </summary>
    public class Inspection
    {
        /// <summary>
        /// Minus one marks an inspection not yet stored.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.MfgInspectionId)]
        public long Id { get => id; set => id = value; }

        /// <summary>
        /// Together with Acct this identifies the receipt transaction the inspection belongs to.
        /// </summary>
        [DbColumn(DataField.MfgInspectionOperType)]
        public int OperType { get; set; }

        [DbColumn(DataField.MfgInspectionAcct)]
        public long Acct { get; set; }

        [DbColumn(DataField.MfgInspectionItemId)]
        public long ItemId { get; set; }

        /// <summary>Zero for items without lot tracking.</summary>
        [DbColumn(DataField.MfgInspectionLotId)]
        public long LotId { get; set; }

        /// <summary>How many units arrived on the delivery.</summary>
        [DbColumn(DataField.MfgInspectionQuantity)]
        public double Quantity { get; set; }

        /// <summary>How many units were actually inspected rather than the whole delivery, which is usually a sample of it.</summary>
        [DbColumn(DataField.MfgInspectionSampled)]
        public double Sampled { get; set; }

        /// <summary>How many of the <see cref="Sampled"/> units failed inspection.</summary>
        [DbColumn(DataField.MfgInspectionDefective)]
        public double Defective { get; set; }

        /// <summary>
        /// Rejected or Pending on any inspection of a lot blocks that lot in
        /// QualityService.BlockingStatusOf.
        /// </summary>
        [DbColumn(DataField.MfgInspectionStatus)]
        public InspectionStatus Status { get; set; }

        /// <summary>Stamped when a result is recorded.</summary>
        [DbColumn(DataField.MfgInspectionInspectedAt)]
        public DateTime? InspectedAt { get; set; }

        /// <summary>
        /// The user id passed to QualityService.Record.
        /// </summary>
        [DbColumn(DataField.MfgInspectionInspectedBy)]
        public long InspectedBy { get; set; }

        [DbColumn(DataField.MfgInspectionNote, 1000)]
        public string Note { get; set; }

        /// <summary>Denormalised for display; not persisted.</summary>
        public string ItemName { get; set; }

        /// <summary>Denormalised for display; not persisted.</summary>
        public string LotName { get; set; }

        /// <summary>Denormalised for display; not persisted.</summary>
        public string PartnerName { get; set; }

        /// <summary>Defective units as a fraction of those inspected.</summary>
        public double DefectRate => Sampled > 0 ? Number.Round(Defective / Sampled, 4) : 0;



        /// <summary>
        /// Inserts or updates through the data provider and returns the same instance for chaining.
        /// </summary>
        public Inspection CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateMfgInspection(this);
            return this;
        }

        public static Inspection GetById(long id)
        {

            // Callers treat a null result as not found.
            return BusinessDomain.DataAccessProvider.GetMfgInspectionById<Inspection>(id);

        }

        /// <summary>Inspections not yet recorded.</summary>
        public static List<Inspection> GetPending()
        {

            // Zero is the provider's filter for inspections not yet recorded.
            return BusinessDomain.DataAccessProvider.GetMfgInspections<Inspection>(0).ToList();

        }

        public static List<Inspection> GetAll()
        {

            // Minus one is the provider's filter for every inspection regardless of status.
            return BusinessDomain.DataAccessProvider.GetMfgInspections<Inspection>(-1).ToList();

        }
    }
}

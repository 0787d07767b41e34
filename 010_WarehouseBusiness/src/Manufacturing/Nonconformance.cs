using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// Quantity found defective, recorded against the inspection that found it.
    /// </summary>
    public class Nonconformance
    {
        /// <summary>
        /// Minus one marks a nonconformance not yet stored.
        /// </summary>
        private long id = -1;

        [DbColumn(DataField.MfgNonconformanceId)]
        public long Id { get => id; set => id = value; }

        /// <summary>The inspection that found it.</summary>
        [DbColumn(DataField.MfgNonconformanceInspectionId)]
        public long InspectionId { get; set; }

        [DbColumn(DataField.MfgNonconformanceItemId)]
        public long ItemId { get; set; }

        /// <summary>Zero for items without lot tracking.</summary>
        [DbColumn(DataField.MfgNonconformanceLotId)]
        public long LotId { get; set; }

        /// <summary>
        /// Set from the defective count of the inspection, not the whole delivery quantity.
        /// </summary>
        [DbColumn(DataField.MfgNonconformanceQuantity)]
        public double Quantity { get; set; }

        /// <summary>Why it failed, in the inspector's own words.</summary>
        [DbColumn(DataField.MfgNonconformanceReason, 255)]
        public string Reason { get; set; } = string.Empty;

        /// <summary>Stays Open until someone signs off what is to be done with the affected stock.</summary>
        [DbColumn(DataField.MfgNonconformanceDisposition)]
        public Disposition Disposition { get; set; }

        [DbColumn(DataField.MfgNonconformanceNote, 1000)]
        public string Note { get; set; }

        [DbColumn(DataField.MfgNonconformanceCreatedAt)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DbColumn(DataField.MfgNonconformanceCreatedBy)]
        public long CreatedBy { get; set; }

        /// <summary>Denormalised for display; not persisted.</summary>
        public string ItemName { get; set; }

        /// <summary>
        /// Any disposition other than Open counts as settled.
        /// </summary>
        public bool IsOpen => Disposition == Disposition.Open;


        public Nonconformance CommitChanges()
        {

            BusinessDomain.DataAccessProvider.AddUpdateMfgNonconformance(this);
            return this;

        }

        public static List<Nonconformance> GetAll()
        {


            // Zero as the inspection filter returns every nonconformance.
            return BusinessDomain.DataAccessProvider.GetMfgNonconformances<Nonconformance>(0).ToList();


        }

        public static List<Nonconformance> GetForInspection(long inspectionId)
        {
            // Used by QualityService.Record to avoid opening a second nonconformance for the same
            // inspection.
            return BusinessDomain.DataAccessProvider.GetMfgNonconformances<Nonconformance>(inspectionId).ToList();


        }
    }

}

using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// Business rules for quality control on goods received from a supplier.
    /// The engine that books a purchase delivery calls OpenForReceipt afterwards, so goods that
    /// require inspection land in PENDING and stay there until someone accepts them.
    /// </summary>
    public class QualityService
    {
        /// <summary>
        /// Opens an inspection for every receipt line whose part carries at least one plan.
        /// Idempotent: a line already inspected is left as it is.
        /// Returns how many inspections were created.
        /// </summary>
        public int OpenForReceipt(int operType, long acct)
        {
            var provider = BusinessDomain.DataAccessProvider;
            // Only parts with at least one active plan are inspected; with none at all the receipt
            // is skipped entirely.
            var inspectedItems = new HashSet<long>(InspectionPlan.GetAll().Where(plan => plan.IsActive).Select(plan => plan.ItemId));
            if (inspectedItems.Count == 0) return 0;

            int created = 0;
            foreach (var line in provider.GetReceiptLotLines(operType, acct))
            {
                // Each receipt line carries item id, lot id and quantity in that order.
                var itemId = line.Value1;
                var lotId = line.Value2;
                var quantity = line.Value3;

                if (!inspectedItems.Contains(itemId)) continue;
                // Zero or negative lines, such as corrections, open no inspection.
                if (quantity <= 0) continue;
                // This existence check is what makes the method safe to call again for the same
                // receipt.
                if (provider.MfgInspectionExists(operType, acct, itemId, lotId)) continue;

                new Inspection { OperType = operType, Acct = acct, ItemId = itemId, LotId = lotId, Quantity = quantity, Status = InspectionStatus.Pending }.CommitChanges();
                created++;
            }
            return created;
        }

        /// <summary>
        /// Records the result of inspecting a delivery. Defective units found become a
        /// nonconformance of their own, so the failure is on record in its own right and can be
        /// dispositioned independently of the inspection that found it.
        /// </summary>
        public Inspection Record(long inspectionId, double sampled, double defective, InspectionStatus status, string note, long userId)
        {
            var inspection = Inspection.GetById(inspectionId);
            if (inspection == null) throw new InvalidOperationException(Translator.GetString("The inspection was not found."));

            // Checked before anything is changed, so a rejected call leaves the inspection
            // untouched.
            if (sampled < 0 || defective < 0) throw new InvalidOperationException(Translator.GetString("The inspected quantities cannot be negative."));
            // Guarantees DefectRate never exceeds one.
            if (defective > sampled) throw new InvalidOperationException(Translator.GetString("There cannot be more defective units than inspected ones."));

            inspection.Sampled = sampled;
            inspection.Defective = defective;
            inspection.Status = status;
            inspection.InspectedAt = DateTime.Now;
            inspection.InspectedBy = userId;
            inspection.Note = note;
            // The inspection is saved before the nonconformance so it is on record even if that
            // step fails.
            inspection.CommitChanges();

            // Recording again with defects does not open a second nonconformance, nor update the
            // quantity of the first.
            if (defective > 0 && Nonconformance.GetForInspection(inspectionId).Count == 0)
            {
                new Nonconformance
                {
                    InspectionId = inspectionId,
                    ItemId = inspection.ItemId,
                    LotId = inspection.LotId,
                    Quantity = defective,
                    Reason = string.IsNullOrWhiteSpace(note) ? Translator.GetString("Defective units found on receipt") : note,
                    Disposition = Disposition.Open,
                    CreatedAt = DateTime.Now,
                    CreatedBy = userId
                }.CommitChanges();
            }

            return inspection;
        }

        /// <summary>
        /// True when the stock may be reserved or consumed.
        /// </summary>
        public bool CanConsume(long itemId, long lotId)
        {
            return BlockingStatusOf(itemId, lotId) == null;
        }

        /// <summary>
        /// The blocking status, or null when the stock is free to use.
        /// Lot-tracked items are decided on the LOT, not on any single inspection: a lot that
        /// arrived across several deliveries has several inspections, and accepting one of them
        /// must not let another, still pending or rejected, be consumed on its behalf.
        /// Stock without a lot of its own is not blocked here.
        /// </summary>
        public InspectionStatus? BlockingStatusOf(long itemId, long lotId)
        {
            // Lot ids of one or less mean no lot of its own, and such stock is never blocked here.
            if (lotId <= 1) return null;

            var related = BusinessDomain.DataAccessProvider.GetMfgInspectionsForLot<Inspection>(itemId, lotId).ToList();

            if (related.Count == 0) return null;
            // Rejected takes precedence over Pending: one rejected delivery blocks the lot even
            // while others are pending.
            if (related.Any(i => i.Status == InspectionStatus.Rejected)) return InspectionStatus.Rejected;
            if (related.Any(i => i.Status == InspectionStatus.Pending)) return InspectionStatus.Pending;
            return null;
        }

        /// <summary>Sets what is to become of rejected stock: returned, scrapped, or passed after rework.</summary>
        public Nonconformance Dispose(long nonconformanceId, Disposition disposition, string note, long userId)
        {
            // Loads every nonconformance and searches in memory for the one id.
            var nonconformance = Nonconformance.GetAll().FirstOrDefault(candidate => candidate.Id == nonconformanceId);
            if (nonconformance == null) throw new InvalidOperationException(Translator.GetString("The nonconformance was not found."));

            nonconformance.Disposition = disposition;
            // A blank note keeps the existing one rather than clearing it.
            if (!string.IsNullOrWhiteSpace(note)) nonconformance.Note = note;
            nonconformance.CommitChanges();
            return nonconformance;
        }
    }
}

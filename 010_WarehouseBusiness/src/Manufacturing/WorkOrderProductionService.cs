using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// Produces from a work order.
    ///
    /// Rather than reimplementing stock movement, this works WITH the
    /// application's own production mechanism: it builds a normal
    /// <see cref="ComplexProduction"/> doc from the recipe and lets
    /// <see cref="ComplexProductionDetail.QuantityEvaluate"/> copy the
    /// recipe's components in at its proportions.
    /// </summary>
    public class WorkOrderProductionService
    {
        /// <summary>
        /// Produce a quantity of an order, or its remainder when none is given.
        /// </summary>
        public ProductionResult Produce(WorkOrder order, double quantity, long userId)
            => Produce(order, quantity, 0, null, userId);

        /// <summary>
        /// Produce an order, optionally recording a scrapped portion of
        /// the run.
        ///
        /// Scrap is part of the move rather than a separate line: the
        /// components are drawn for the whole run — what was good and
        /// what was lost alike, since the material went into both — and
        /// the finished good is put into stock only for the good units.
        /// The scrapped units are recorded against the work order, which
        /// is the durable record of yield.
        /// </summary>
        public ProductionResult Produce(WorkOrder order, double quantity, double scrapped, string scrapReason,
            long userId)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));

            if (order.Status == WorkOrderStatus.Completed)
                throw new InvalidOperationException(Translator.GetString("This work order is already completed."));
            if (order.Status == WorkOrderStatus.Cancelled)
                throw new InvalidOperationException(Translator.GetString("This work order was cancelled."));
            if (order.Status == WorkOrderStatus.Draft)
                throw new InvalidOperationException(Translator.GetString("Release the work order before producing it."));

            if (scrapped < 0)
                throw new InvalidOperationException(Translator.GetString("The scrapped quantity cannot be negative."));

            // Zero or a negative quantity means "the rest of the order"; a positive one must fit
            // within what remains, so a run can never overshoot the order.
            double pending = quantity > 0 ? quantity : order.RemainingQuantity;
            if (pending <= 0)
                throw new InvalidOperationException(Translator.GetString("There is nothing left to produce."));
            if (pending > order.RemainingQuantity)
                throw new InvalidOperationException(Translator.GetString("The quantity exceeds what is left on the work order."));
            if (!order.LocationId.HasValue || order.LocationId.Value <= 0)
                throw new InvalidOperationException(Translator.GetString("Set a location on the work order before producing it."));

            // The recipe defines the component set and the proportions.
            // A product can have more than one, so take the newest.
            var recipes = ComplexRecipe.GetAllByProductId(order.ItemId);
            if (recipes.Length == 0)
                throw new InvalidOperationException(Translator.GetString("There is no recipe for this item, so it cannot be produced."));

            // The highest Id is taken as the newest recipe; a run is built from exactly one recipe
            // even when the item has several.
            var recipe = recipes.OrderByDescending(r => r.Id).First();

            // The snapshot of material lines, if any was taken at release.
            var snapshot = WorkOrderLine.GetForOrder(order.Id);

            // Good units plus the lost ones: the run draws material for
            // all of it.
            double runSize = pending + scrapped;

            var production = new ComplexProduction
            {
                LocationId = order.LocationId.Value,
                UserId = userId,
                LoggedUserId = userId,
                Date = DateTime.Today
            };
            if (DataHelper.Is24HoursMode)
                production.TimeStamp = DateTime.Now;

            // The whole batch — finished good plus components — at the
            // production level, before any stock document is committed.
            production.AddRecipe(recipe, PriceGroup.RetailPrice, -1);

            // Only the first finished-good detail for the order's item is scaled by run size;
            // other finished goods follow the recipe's own proportions.
            var produced = production.DetailsProd.FirstOrDefault(detail => detail.ItemId == order.ItemId);
            if (produced == null)
                throw new InvalidOperationException(Translator.GetString("The recipe does not produce this item."));

            // Sized to good plus scrapped units, so every component is drawn for the full run.
            // Example: 90 good and 10 scrapped draw material for 100.
            produced.QuantityEvaluate(runSize, production);

            var result = new ProductionResult
            {
                WorkOrderId = order.Id,
                Quantity = pending,
                Scrapped = scrapped,
                FromSnapshot = snapshot.Count > 0
            };

            // WITH a snapshot the material is the snapshot's rather than
            // the recipe's.
            Dictionary<long, double> consumedByItem = null;

            // An empty snapshot leaves consumedByItem null, so the recipe's lines stand and no
            // issues are written back to the work order.
            if (snapshot.Count > 0)
                consumedByItem = ApplySnapshot(production, snapshot, order, recipe, runSize);

            // Scrapped units were needed in full to make the run, but not
            // all of them are good. So the whole run is drawn — that is the
            // material actually consumed — and the finished good goes into
            // stock only for the good units.
            //
            // A lost component unit stays in the run here: the cost of a
            // good unit includes the material that was spent losing its
            // neighbour.
            if (scrapped > 0)
            {
                // Example: 90 good of a 100 run gives 0.9; a by-product of 20 becomes 18 while
                // components stay at 100's worth. runSize is never zero here because pending is
                // positive.
                double goodShare = pending / runSize;

                // Applied to every finished-good detail. Assigning
                // Quantity directly would not do, for the same reason as
                // SetQuantityWithoutRescaling below.
                foreach (var detail in production.DetailsProd.ToList())
                    SetQuantityWithoutRescaling(detail, production,
                        ReferenceEquals(detail, produced) ? pending : Number.Round(detail.Quantity * goodShare, 4));
            }

            // Prices are recalculated only after every quantity is final, so they reflect the
            // snapshot and the scrap adjustment.
            production.RecalculatePrices();

            using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
            {
                // Committed through the order so its audit row carries
                // the user who produced and the old figures.
                transaction.SnapshotObject(order, false);

                // A line with no stock records no consumption, so without
                // this a run on nothing strips the order and still
                // completes it. Checked on the document itself.
                EnsureMaterialsAvailable(production, order.LocationId.Value, result);

                // The lot check runs after the commit but inside the transaction, so a refused lot
                // throws before Complete and the production does not stand.
                production.Commit();

                EnsureLotsReleased(production);

                order.ProductionAcct = production.Id;
                // Scrap is counted separately from produced quantity, and RemainingQuantity is
                // read again just below to choose InProgress or Completed.
                order.ProducedQuantity += pending;
                order.ScrapQuantity += scrapped;

                if (scrapped > 0 && !string.IsNullOrWhiteSpace(scrapReason))
                    order.ScrapReason = scrapReason.Trim();

                order.Status = order.RemainingQuantity > 0
                    ? WorkOrderStatus.InProgress
                    : WorkOrderStatus.Completed;

                order.CommitChanges();

                // With a snapshot the record of consumption is the
                // work order's. The scrapped share of what was drawn is
                // recorded as lost.
                if (consumedByItem != null)
                    RecordIssues(snapshot, consumedByItem, scrapped > 0 && runSize > 0 ? scrapped / runSize : 0);

                transaction.Complete();
            }

            // Read after the commit because the production's Id is assigned when it is committed.
            result.ProductionAcct = production.Id;

            // After the commit, so a difficulty here never unwinds the
            // production it follows.
            try
            {
                NameProducedLots(production.Id, order.Code);
                new LotTraceService().RecordProduction(production.Id);
            }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Replaces the doc's material lines with the snapshot's, scaled to
        /// the share of the quantity being produced.
        /// </summary>
        private static Dictionary<long, double> ApplySnapshot(ComplexProduction production,
            IList<WorkOrderLine> snapshot, WorkOrder order, ComplexRecipe recipe, double started)
        {
            var consumed = new Dictionary<long, double>();

            // An order with no quantity gives no ratio to scale by.
            double share = order.Quantity > 0 ? started / order.Quantity : 0;
            if (share <= 0)
                return consumed;

            // Planned per item, not per row: one item can appear on
            // several rows (the same material taken from more than one
            // place), and every doc holds at most one line per item.
            var planned = snapshot
                .GroupBy(line => line.ItemId)
                .ToDictionary(
                    group => group.Key,
                    group => Number.Round(group.Sum(line => line.PlannedQuantity) * share, 4));

            // Each planned item ends up on exactly one detail: an existing detail is reused,
            // otherwise a new one is added.
            foreach (var component in planned)
            {
                var detail = production.DetailsMat.FirstOrDefault(candidate => candidate.ItemId == component.Key);
                if (detail == null)
                {
                    // AddRecipe copies the recipe's own lines, so the
                    // normal case is a detail already sitting on the doc.
                    // A snapshot line for an item the recipe does not
                    // carry — added after release, say — is still
                    // required.
                    var item = Item.Cache.GetById(component.Key);
                    // An item missing from the cache is skipped, and it stays out of consumed, so
                    // no issue is recorded against its rows.
                    if (item == null) continue;

                    detail = production.AddNewDetail();
                    detail.ItemEvaluate(item, PriceGroup.RetailPrice, false);

                    // Executables and substitutes hang off the detail's
                    // source recipe.
                    detail.SourceRecipe = recipe;
                }

                SetQuantityWithoutRescaling(detail, production, component.Value);

                // The price is re-evaluated after the quantity change so the line's cost matches
                // the new amount.
                detail.PriceInEvaluate();

                consumed[component.Key] = component.Value;
            }

            // A line that did not survive into the snapshot — one the
            // recipe carries but the release did not take — would go on
            // moving stock the operator was not shown. Zeroed.
            var stray = production.DetailsMat
                .Where(candidate => !planned.ContainsKey(candidate.ItemId))
                .ToList();

            // Stray lines are set to zero rather than removed; EnsureMaterialsAvailable and
            // EnsureLotsReleased skip zero quantities.
            foreach (var detail in stray)
                SetQuantityWithoutRescaling(detail, production, 0);

            return consumed;
        }

        /// <summary>
        /// Sets a detail's quantity without the recipe rescaling the
        /// recipe's other rows.
        ///
        /// Clearing the recipe while the quantity is set gives the
        /// behaviour the engine already has for a plain item line —
        /// no scaling at all.
        /// </summary>
        private static void SetQuantityWithoutRescaling(
            ComplexProductionDetail detail, ComplexProduction production, double quantity)
        {
            var recipe = detail.SourceRecipe;
            // The recipe is restored in finally, so even if QuantityEvaluate throws the detail
            // keeps its recipe for substitutes and later scaling.
            detail.SourceRecipe = null;

            try
            {
                detail.QuantityEvaluate(quantity, production);
            }
            finally
            {
                detail.SourceRecipe = recipe;
            }
        }

        /// <summary>
        /// Writes each snapshot row's share of the actual consumption
        /// back onto the work order.
        ///
        /// The component's consumption is apportioned across the rows
        /// that planned it, in proportion to plan — a duplicate row is
        /// a second place the same material must come from, and each
        /// is charged for the part of it actually taken there.
        /// </summary>
        private static void RecordIssues(IList<WorkOrderLine> snapshot,
            Dictionary<long, double> consumed, double scrapShare)
        {
            foreach (var group in snapshot.GroupBy(line => line.ItemId))
            {
                if (!consumed.TryGetValue(group.Key, out double taken) || taken <= 0)
                    continue;

                double planned = group.Sum(line => line.PlannedQuantity);

                foreach (var line in group)
                {
                    // When the planned quantities add up to zero, the amount is split evenly
                    // across the rows. Example: two rows each get half.
                    double share = planned > 0
                        ? line.PlannedQuantity / planned
                        : 1.0 / group.Count();

                    double issued = Number.Round(taken * share, 4);
                    // Each issued and lost value is rounded on its own, so the sum of the rows can
                    // drift from taken by the last decimal place.
                    double lost = Number.Round(issued * scrapShare, 4);

                    // These add to earlier runs instead of replacing them, so a partially produced
                    // order keeps the total across all of its runs.
                    line.IssuedQuantity = Number.Round(line.IssuedQuantity + issued - lost, 4);
                    line.ScrapQuantity = Number.Round(line.ScrapQuantity + lost, 4);
                    line.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Refuses lots that are not released.
        ///
        /// A quarantined lot is one nobody has inspected, or somebody
        /// has and it failed. The gate belongs here, on the documents
        /// that would use it.
        /// </summary>
        private static void EnsureLotsReleased(ComplexProduction production)
        {
            var quality = new QualityService();

            // Only lines that actually draw material are checked; zeroed stray lines cannot block
            // a run.
            foreach (var detail in production.DetailsMat.Where(line => line.Quantity > 0))
            {
                // Null means the lot may be used. Anything else means rejected or still waiting
                // for inspection.
                var blocking = quality.BlockingStatusOf(detail.ItemId, detail.LotId);
                if (blocking == null)
                    continue;

                var item = Item.GetById(detail.ItemId);
                string name = item != null ? item.Name : detail.ItemId.ToString();

                throw new InvalidOperationException(string.Format(
                    blocking == InspectionStatus.Rejected
                        ? Translator.GetString("{0}, lot {1} was rejected on inspection and cannot be used.")
                        : Translator.GetString("{0}, lot {1} is waiting for inspection and cannot be used yet."),
                    name,
                    string.IsNullOrWhiteSpace(detail.Lot) ? detail.LotId.ToString() : detail.Lot));
            }
        }

        /// <summary>
        /// Names the lots a run produced after its work order, only
        /// where a lot has no serial yet.
        /// </summary>
        private static void NameProducedLots(long productionAcct, string code)
        {
            // With no order code there is nothing to name a lot after.
            if (string.IsNullOrWhiteSpace(code))
                return;

            var provider = BusinessDomain.DataAccessProvider;

            foreach (var line in provider.GetProductionLotLines(productionAcct))
            {
                if (line.Value1 != 25 || line.Value3 <= 1)
                    continue;

                // Only an empty serial is written, so naming never overwrites a lot serial that is
                // already set.
                provider.SetLotSerialIfEmpty(line.Value3, code.Trim());
            }
        }

        /// <summary>
        /// Checks there is stock to draw the document's components from,
        /// unless negative availability is allowed.
        /// </summary>
        private static void EnsureMaterialsAvailable(ComplexProduction production,
            long locationId, ProductionResult result)
        {
            // Quantities are summed per item, so several detail lines for the same item are
            // checked against one stock figure together.
            var required = production.DetailsMat
                .Where(detail => detail.Quantity > 0)
                .GroupBy(detail => detail.ItemId)
                .ToDictionary(group => group.Key, group => group.Sum(detail => detail.Quantity));

            // Materials are resolved too, whatever the setting: traceability
            // still wants to know what went into a run that oversold stock.
            foreach (var entry in required)
            {
                var item = Item.GetById(entry.Key);
                result.Materials.Add($"{(item != null ? item.Name : entry.Key.ToString())} x {entry.Value}");
            }

            if (BusinessDomain.AppConfiguration.AllowNegativeAvailability)
                return;

            // Each item once: the first row held for it.
            var available = Item.GetAllByLocation(locationId)
                .GroupBy(item => item.Id)
                .ToDictionary(group => group.Key, group => group.First().Quantity);

            foreach (var entry in required)
            {
                // An item with no row at the location counts as zero stock and fails for any
                // positive requirement.
                if (!available.TryGetValue(entry.Key, out double onHand))
                    onHand = 0;

                if (entry.Value <= onHand)
                    continue;

                var item = Item.GetById(entry.Key);
                throw new InvalidOperationException(string.Format(
                    Translator.GetString("Not enough {0}: {1} needed, {2} available."),
                    item != null ? item.Name : entry.Key.ToString(),
                    entry.Value, onHand));
            }
        }

        public class ProductionResult
        {
            public long WorkOrderId { get; set; }

            public long ProductionAcct { get; set; }

            public double Quantity { get; set; }

            public double Scrapped { get; set; }

            public bool FromSnapshot { get; set; }

            public List<string> Materials { get; } = new List<string>();
        }
    }
}

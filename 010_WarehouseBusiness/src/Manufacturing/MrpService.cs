using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// One dated requirement line of the MRP result, for one item and one bucket. The bucket is
    /// identified by its <see cref="BucketStart"/>.
    /// </summary>
    public class MrpRequirement
    {
        /// <summary>Item the line plans.</summary>
        public long ItemId { get; set; }

        /// <summary>Date the bucket starts.</summary>
        public DateTime BucketStart { get; set; }

        /// <summary>Demand from sales orders falling in the bucket.</summary>
        public double SalesOrderDemand { get; set; }

        /// <summary>Demand from production that uses the item as a component.</summary>
        public double ProductionDemand { get; set; }

        /// <summary>Gross requirement: the sum of the demand above.</summary>
        public double GrossRequirement { get { return SalesOrderDemand + ProductionDemand; } }

        /// <summary>Stock on hand carried into the bucket.</summary>
        public double OnHand { get; set; }

        /// <summary>Open purchase orders due in the bucket.</summary>
        public double OnOrder { get; set; }

        /// <summary>Quantity still to be made on open production orders.</summary>
        public double InProduction { get; set; }

        /// <summary>Safety stock the bucket is planned to hold.</summary>
        public double SafetyStock { get; set; }

        /// <summary>
        /// Net requirement: the shortfall against the required minimum after on hand, on order and in
        /// production. Zero when the bucket is covered.
        /// </summary>
        public double NetRequirement { get; set; }

        /// <summary>
        /// Quantity proposed for this line: the net requirement, raised to a minimum order and
        /// lot sized.
        /// </summary>
        public double SuggestedQuantity { get; set; }

        /// <summary>What the planner should do about the line.</summary>
        public MrpAction Suggestion { get; set; }

        /// <summary>Supplier the item is planned from, when there is one.</summary>
        public long SupplierId { get; set; }

        /// <summary>Date work on the suggestion must start to arrive by the bucket start.</summary>
        public DateTime? ReleaseDate { get; set; }

        /// <summary>True when ReleaseDate is in the past and the line needs expediting.</summary>
        public bool Late { get { return ReleaseDate != null && ReleaseDate.Value.Date < DateTime.Today; } }

        /// <summary>
        /// Where the demand came from: the parent item, or zero for sales orders.
        /// </summary>
        public List<MrpPeg> Pegs { get; } = new List<MrpPeg>();

        /// <summary>
        /// Merges quantities per parent, so a parent pegged twice in one bucket keeps a single peg.
        /// Zero or negative quantities leave the pegs as they are, and sales orders share parent id
        /// zero.
        /// </summary>
        internal void AddPeg(long parentItemId, double quantity)
        {
            if (quantity <= 0) return;
            var existing = Pegs.FirstOrDefault(p => p.ParentItemId == parentItemId);
            if (existing == null)
                Pegs.Add(new MrpPeg { ParentItemId = parentItemId, Quantity = quantity });
            else
                existing.Quantity += quantity;
        }
    }

    /// <summary>The whole MRP run: the buckets, the lines, and what is left short.</summary>
    public class MrpResult
    {
        /// <summary>
        /// Holds the horizon's date only, with the time of day dropped.
        /// </summary>
        public DateTime Horizon { get; set; }
        /// <summary>
        /// Zero or less is stored as zero, meaning one bucket covers the whole horizon.
        /// </summary>
        public int BucketDays { get; set; }
        public List<MrpBucket> Buckets { get; } = new List<MrpBucket>();
        public List<MrpRequirement> Requirements { get; } = new List<MrpRequirement>();

        /// <summary>Lines that still have a net requirement.</summary>
        public IEnumerable<MrpRequirement> Shortages { get { return Requirements.Where(r => !Number.IsZero(r.NetRequirement)); } }

        /// <summary>Short lines whose work is already late.</summary>
        public IEnumerable<MrpRequirement> LateShortages { get { return Shortages.Where(r => r.Late); } }
    }

    /// <summary>
    /// Material requirements planning. For each item, going forward in time, availability =
    /// previous availability + on hand + scheduled receipts - requirements; when the projection
    /// falls below safety stock the shortfall becomes a planned action, the planned receipt
    /// relieves the projection, and the action date is backed off the need date by the item's
    /// lead time.
    /// </summary>
    public class MrpService
    {
        /// <summary>Dated quantity, used for both demand and supply.</summary>
        public class DatedQuantity
        {
            /// <summary>
            /// Stores the date as given, and the bucket lookup truncates it later. The quantity is
            /// not checked, so negative values pass through to the netting.
            /// </summary>
            public DatedQuantity(long itemId, DateTime date, double quantity)
            {
                ItemId = itemId;
                Date = date;
                Quantity = quantity;
            }

            public long ItemId { get; private set; }
            public DateTime Date { get; private set; }
            public double Quantity { get; private set; }
        }

        /// <summary>
        /// Document type codes passed to the data layer for sales and purchase orders.
        /// </summary>
        private const int SalesOrderType = 19;
        private const int PurchaseOrderType = 12;

        /// <summary>Size of one bucket, in days, when the caller does not say otherwise.</summary>
        public const int DefaultBucketDays = 7;

        /// <summary>
        /// Runs MRP with the open sales orders as gross requirements, open purchase orders as
        /// scheduled receipts, stock on hand as the opening availability, and open work orders as
        /// scheduled production whose components are themselves gross requirements. The buckets
        /// run from today to the horizon, <see cref="DefaultBucketDays"/> wide.
        /// </summary>
        public MrpResult Run(DateTime horizon)
        {
            return Run(horizon, DefaultBucketDays);
        }

        /// <summary>
        /// Runs MRP with buckets <paramref name="bucketDays"/> wide. Zero or less gives a single
        /// bucket covering the whole horizon.
        /// </summary>
        public MrpResult Run(DateTime horizon, int bucketDays)
        {
            // Everything is read up front, so Calculate works on a fixed snapshot and makes no
            // further reads.
            var data = BusinessDomain.DataAccessProvider;
            var bom = BillOfMaterials.Load();
            var policy = PlanningPolicy.Load();

            var salesDemand = data.GetOpenDocumentQuantitiesByDate(SalesOrderType, horizon)
                .Select(row => new DatedQuantity(row.Value1, row.Value2, row.Value3)).ToList();
            var purchaseSupply = data.GetOpenDocumentQuantitiesByDate(PurchaseOrderType, horizon)
                .Select(row => new DatedQuantity(row.Value1, row.Value2, row.Value3)).ToList();
            var stock = data.GetItemAvailability()
                .Select(row => new KeyValuePair<long, double>(row.Value1, row.Value2)).ToList();

            // Work orders whose id is zero or less are still planned, but they get no entry in
            // components, so their component demand comes from the bill of materials.
            var orders = WorkOrder.GetAll().Where(order => order.IsOpen).ToList();
            var components = new Dictionary<long, System.Collections.Generic.IList<WorkOrderLine>>();
            foreach (var order in orders.Where(o => o.Id > 0))
                components[order.Id] = WorkOrderLine.GetForOrder(order.Id);

            return Calculate(horizon, bucketDays, bom, policy, salesDemand, purchaseSupply, stock,
                orders, components);
        }

        /// <summary>
        /// The netting itself, separated from the reads it uses so it can be exercised without a
        /// database.
        /// </summary>
        public MrpResult Calculate(DateTime horizon, int bucketDays, BillOfMaterials bom,
            PlanningPolicy policy, IEnumerable<DatedQuantity> salesDemand,
            IEnumerable<DatedQuantity> purchaseSupply,
            IEnumerable<KeyValuePair<long, double>> stock, IEnumerable<WorkOrder> openWorkOrders,
            IDictionary<long, System.Collections.Generic.IList<WorkOrderLine>> workOrderComponents = null)
        {
            // A missing policy behaves like an empty one: no safety stock, no reorder point, no
            // lead time and no lot rules.
            policy = policy ?? new PlanningPolicy(null, null);
            // A missing bill of materials becomes an empty one, so every item is planned as bought
            // and nothing explodes to components.
            bom = bom ?? BillOfMaterials.FromLines(new System.Collections.Generic.List<Warehouse.Data.ObjectsContainer<long, int, long, double>>());

            var result = new MrpResult { Horizon = horizon.Date, BucketDays = Math.Max(bucketDays, 0) };
            // Buckets always start today, whatever the horizon. A horizon in the past still gives
            // at least one bucket, so First and Last below never fail.
            result.Buckets.AddRange(BuildBuckets(DateTime.Today, horizon.Date, bucketDays));

            var lines = new Dictionary<Key, MrpRequirement>();

            // Gross requirements: sales orders for the item itself, each in the bucket it is due in.
            foreach (var demand in salesDemand ?? Enumerable.Empty<DatedQuantity>())
            {
                // Dates outside the buckets clamp to the first or last bucket, so overdue sales
                // orders count as demand today.
                var line = Line(lines, result, demand.ItemId, demand.Date);
                line.SalesOrderDemand += demand.Quantity;
                line.AddPeg(0, demand.Quantity);
            }

            // Scheduled receipts: open purchase orders fill the bucket they are due in.
            foreach (var supply in purchaseSupply ?? Enumerable.Empty<DatedQuantity>())
                Line(lines, result, supply.ItemId, supply.Date).OnOrder += supply.Quantity;

            // Opening stock lands in the first bucket.
            var firstBucket = result.Buckets.First().Start;
            // Stock only seeds the first bucket's OnHand. ProjectItem carries it forward as
            // availability.
            foreach (var item in stock ?? Enumerable.Empty<KeyValuePair<long, double>>())
                Line(lines, result, item.Key, firstBucket).OnHand += item.Value;

            // Open production is a receipt of its item on the due date, and its components are
            // demand on the date the order has to be released.
            foreach (var order in openWorkOrders ?? Enumerable.Empty<WorkOrder>())
            {
                // A work order with nothing left to make adds no receipt and no component demand.
                double remaining = order.RemainingQuantity;
                if (Number.IsZero(remaining)) continue;

                // An order without a due date is treated as due in the first bucket.
                var need = order.DueDate ?? firstBucket;
                Line(lines, result, order.ItemId, need).InProduction += remaining;

                // Components are wanted a full lead time of the made item before it is due. For
                // example, due day 20 with a 5 day lead time puts component demand on day 15, or
                // in the first bucket if that date has passed.
                var componentsDue = policy.ReleaseDateFor(order.ItemId, need);
                foreach (var component in ComponentsOfOrder(order, bom, remaining, workOrderComponents))
                {
                    var requirement = Line(lines, result, component.Key, componentsDue);
                    requirement.ProductionDemand += component.Value;
                    requirement.AddPeg(order.ItemId, component.Value);
                }
            }

            // Items are projected in low level code order, so a component is netted only after
            // every parent has pushed its planned demand down to it.
            var levels = bom.LowLevelCodes(10);
            // Items in the bill of materials with no demand yet are included, so they can take on
            // pushed-down demand and safety stock. Items without a low level code are netted last,
            // ordered by id.
            var items = lines.Keys.Select(key => key.ItemId).Union(levels.Keys)
                .Distinct().OrderBy(item => levels.ContainsKey(item) ? levels[item] : int.MaxValue)
                .ThenBy(item => item).ToList();
            foreach (var itemId in items)
                ProjectItem(itemId, lines, result, bom, policy);

            // Sorted by bucket, then largest shortfall first, then by item id.
            result.Requirements.AddRange(lines.Values.OrderBy(line => line.BucketStart)
                .ThenByDescending(line => line.NetRequirement).ThenBy(line => line.ItemId));
            return result;
        }

        /// <summary>
        /// Regenerative projection for one item across the horizon: net each bucket's projected
        /// availability against safety stock, plan a receipt for the shortfall, and take its
        /// release date back off the need date by the item's lead time.
        /// </summary>
        private static void ProjectItem(long itemId, Dictionary<Key, MrpRequirement> lines,
            MrpResult result, BillOfMaterials bom, PlanningPolicy policy)
        {
            // A negative safety stock or reorder point is raised to zero by the policy.
            double safetyStock = policy.SafetyStockFor(itemId);
            double reorderPoint = policy.ReorderPointFor(itemId);
            bool canBeMade = bom.CanBeMade(itemId);
            long supplierId = policy.SupplierFor(itemId);

            // Availability carries from one bucket to the next, including planned receipts, so a
            // single shortage is not planned again in later buckets.
            double available = 0;
            bool first = true;
            foreach (var bucket in result.Buckets)
            {
                MrpRequirement line;
                lines.TryGetValue(new Key(itemId, bucket.Start), out line);

                // Rounded to 4 places so floating error does not create tiny shortages.
                double onHand = Number.Round(available + (line != null ? line.OnHand : 0), 4);
                // Gross demand reduces availability; scheduled receipts (and work already being
                // made to do it) put stock back in.
                available = line == null
                    ? onHand
                    : onHand + line.OnOrder + line.InProduction - line.GrossRequirement;

                // The reorder point only raises the target in the first bucket. After that, only
                // safety stock applies.
                double minimum = first ? Math.Max(safetyStock, reorderPoint) : safetyStock;
                first = false;

                // Covered lines are reset here, and an empty bucket that is covered gets no line.
                if (available >= minimum)
                {
                    if (line != null)
                    {
                        line.SafetyStock = safetyStock;
                        line.OnHand = onHand;
                        line.NetRequirement = 0;
                        line.Suggestion = MrpAction.None;
                    }
                    continue;
                }

                // A shortfall from safety stock alone creates a line even where there was no
                // demand.
                if (line == null)
                    line = Line(lines, result, itemId, bucket.Start);

                line.SafetyStock = safetyStock;
                line.OnHand = onHand;
                // For example, a minimum of 10 and availability of 4 give a net requirement of 6.
                line.NetRequirement = Number.Round(minimum - available, 4);
                // The suggested quantity can be larger than the net requirement. The surplus is
                // carried into the next bucket's availability.
                line.SuggestedQuantity = policy.OrderQuantityFor(itemId, line.NetRequirement);
                line.Suggestion = canBeMade ? MrpAction.Make : MrpAction.Buy;
                line.SupplierId = supplierId;
                line.ReleaseDate = policy.ReleaseDateFor(itemId, line.BucketStart);

                // The planned receipt restores the projection from this bucket on.
                available += line.SuggestedQuantity;

                // Components of a planned work order are demand in the bucket its release date falls in.
                if (canBeMade)
                {
                    // Child lines created here are only netted correctly if the child comes later
                    // in the item order, which the low level code ordering ensures.
                    var release = line.ReleaseDate ?? line.BucketStart;
                    foreach (var component in bom.ComponentsOf(itemId))
                    {
                        // The explosion uses the lot-sized quantity, not the net requirement,
                        // because that is what will actually be made.
                        double quantity = component.QuantityPer * line.SuggestedQuantity;
                        if (quantity <= 0) continue;
                        var child = Line(lines, result, component.ItemId, release);
                        child.ProductionDemand += quantity;
                        child.AddPeg(itemId, quantity);
                    }
                }
            }
        }

        /// <summary>
        /// What an order still needs, component by component. The component lines the work order
        /// carries are taken as they stand, summed per item; an order without lines falls back to
        /// the bill of materials for the remaining quantity.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<KeyValuePair<long, double>>
            ComponentsOfOrder(WorkOrder order, BillOfMaterials bom, double remaining,
                System.Collections.Generic.IDictionary<long, System.Collections.Generic.IList<WorkOrderLine>> workOrderComponents)
        {
            System.Collections.Generic.IList<WorkOrderLine> reserved;
            if (workOrderComponents != null && workOrderComponents.TryGetValue(order.Id, out reserved)
                && reserved != null && reserved.Count > 0)
            {
                // Reserved lines take priority over the bill of materials and are summed per
                // component. Components with nothing remaining are dropped.
                return reserved.GroupBy(line => line.ItemId)
                    .Select(group => new KeyValuePair<long, double>(group.Key,
                        group.Sum(line => line.RemainingQuantity)))
                    .Where(pair => pair.Value > 0).ToList();
            }

            // The fallback scales the bill by the order's remaining quantity. For example, 2 per
            // unit with 5 remaining gives 10.
            return bom.ComponentsOf(order.ItemId)
                .Select(component => new KeyValuePair<long, double>(component.ItemId,
                    component.QuantityPer * remaining)).ToList();
        }

        /// <summary>
        /// Buckets from <paramref name="from"/> to <paramref name="horizon"/> inclusive,
        /// <paramref name="bucketDays"/> wide; a single bucket over the whole range when zero or less.
        /// </summary>
        public static List<MrpBucket> BuildBuckets(DateTime from, DateTime horizon, int bucketDays)
        {
            var buckets = new List<MrpBucket>();
            var first = from.Date;
            // A horizon before the start date collapses to one day.
            var last = horizon.Date < first ? first : horizon.Date;

            if (bucketDays <= 0)
            {
                // End is exclusive, so the extra day keeps the horizon date itself inside the
                // bucket.
                buckets.Add(new MrpBucket { Start = first, End = last.AddDays(1) });
                return buckets;
            }

            // The last bucket may end past the horizon. For example, today to today plus 10 with
            // 7-day buckets gives buckets starting on day 0 and day 7, the second ending on day
            // 14.
            for (var start = first; start <= last; start = start.AddDays(bucketDays))
                buckets.Add(new MrpBucket { Start = start, End = start.AddDays(bucketDays) });

            if (buckets.Count == 0)
                buckets.Add(new MrpBucket { Start = first, End = first.AddDays(1) });

            return buckets;
        }

        private static MrpRequirement Line(Dictionary<Key, MrpRequirement> lines, MrpResult result,
            long itemId, DateTime date)
        {
            // Every line is keyed to a bucket start, so quantities from different dates in one
            // bucket add into a single line.
            var start = BucketFor(result, date);
            var key = new Key(itemId, start);
            MrpRequirement line;
            if (!lines.TryGetValue(key, out line))
            {
                line = new MrpRequirement { ItemId = itemId, BucketStart = start };
                lines[key] = line;
            }
            return line;
        }

        private static DateTime BucketFor(MrpResult result, DateTime date)
        {
            // This is a linear scan for each call, so the cost grows with the number of buckets.
            var enclosing = result.Buckets.FirstOrDefault(bucket => bucket.Contains(date));
            if (enclosing != null) return enclosing.Start;
            // Outside the horizon: earlier dates go to the first bucket, later dates to the last.
            return date.Date < result.Buckets.First().Start ? result.Buckets.First().Start : result.Buckets.Last().Start;
        }

        private struct Key : IEquatable<Key>
        {
            public readonly long ItemId;
            public readonly DateTime BucketStart;

            public Key(long itemId, DateTime bucketStart)
            {
                ItemId = itemId;
                // Time of day is dropped, so keys for the same day match.
                BucketStart = bucketStart.Date;
            }

            public bool Equals(Key other) { return ItemId == other.ItemId && BucketStart == other.BucketStart; }
            public override bool Equals(object obj) { return obj is Key && Equals((Key)obj); }
            /// <summary>
            /// Combines the item id and the date into one hash.
            /// </summary>
            public override int GetHashCode() { return ItemId.GetHashCode() * 397 ^ BucketStart.GetHashCode(); }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing;

/// <summary>
/// One edge of lot genealogy: a quantity of a consumed (item, lot) of a
/// production credited to a produced (item, lot) of the same production.
/// </summary>
public class LotGenealogyLink {
    /// <summary>
    /// Minus one marks a link that has not been stored yet.
    /// </summary>
    private long id = -1;

    [DbColumn(DataField.ManufacturingLotId)]
    public long Id { get => id; set => id = value; }

    [DbColumn(DataField.ManufacturingLotProductionAcct)]
    public long ProductionAcct { get; set; }

    [DbColumn(DataField.ManufacturingLotProducedItem)]
    public long ProducedItemId { get; set; }

    [DbColumn(DataField.ManufacturingLotProducedLot)]
    public long ProducedLotId { get; set; }

    [DbColumn(DataField.ManufacturingLotConsumedItem)]
    public long ConsumedItemId { get; set; }

    [DbColumn(DataField.ManufacturingLotConsumedLot)]
    public long ConsumedLotId { get; set; }

    /// <summary>Quantity of the consumed lot that went into the produced lot.</summary>
    [DbColumn(DataField.ManufacturingLotQuantity)]
    public double Quantity { get; set; }

    [DbColumn(DataField.ManufacturingLotAt)]
    public DateTime At { get; set; }

    public LotGenealogyLink CommitChanges() {
        BusinessDomain.DataAccessProvider.AddUpdateMfgLotGenealogy(this);
        return this;
    }
}

/// <summary>One lot in a traceability walk.</summary>
public class LotTraceNode {
    public long ItemId { get; set; }
    public string ItemName { get; set; }
    public long LotId { get; set; }
    public string LotName { get; set; }

    /// <summary>Quantity flowing on the edge into this lot (absent for the root).</summary>
    public double Quantity { get; set; }

    /// <summary>When the edge was recorded (absent for the root).</summary>
    public DateTime? At { get; set; }

    /// <summary>Production that recorded the edge into this lot (zero for the root).</summary>
    public long ProductionAcct { get; set; }

    public List<LotTraceNode> Children { get; } = new List<LotTraceNode>();
}

/// <summary>A lot shipped to a customer (a sales delivery line that carried the lot).</summary>
public class LotShipment {
    public long Acct { get; set; }
    public long PartnerId { get; set; }
    public string PartnerName { get; set; }
    public DateTime Date { get; set; }
    public double Quantity { get; set; }
}

/// <summary>
/// Traceability over the lot-genealogy map: a backward walk explains how a lot
/// was made, a forward walk says what it ended up in, and lot-tracked sales
/// deliveries complete the chain to the customer.
/// </summary>
public class LotTraceService {
    /// <summary>Deep enough for any realistic formulation chain.</summary>
    public const int MaxDepth = 12;

    /// <summary>
    /// Derives this production's genealogy and replaces the previously stored
    /// edges. Lot lines credit consumed lots to produced lots pro-rata: each
    /// produced lot gets a slice of a consumed lot's quantity proportional to
    /// its share of the production's total output. Returns the number of edges
    /// written.
    /// </summary>
    public int RecordProduction(long productionAcct) {
        DataProvider provider = BusinessDomain.DataAccessProvider;
        // Old edges are deleted first so that recording the same production twice replaces its
        // genealogy rather than doubling it.
        provider.DeleteMfgLotGenealogy(productionAcct);

        // Each row: operation type, item, lot, quantity
        List<(int OperType, long ItemId, long LotId, double Quantity)> lines = provider.GetProductionLotLines(productionAcct)
            .Select(row => ((int)row.Value1, row.Value2, row.Value3, row.Value4))
            .ToList();

        // Operation type 25 rows are outputs and type 24 rows are inputs; every other row is
        // ignored.
        List<(int OperType, long ItemId, long LotId, double Quantity)> produced = lines.Where(line => line.OperType == 25).ToList();
        List<(int OperType, long ItemId, long LotId, double Quantity)> consumed = lines.Where(line => line.OperType == 24).ToList();
        if (produced.Count == 0 || consumed.Count == 0)
            return 0;

        // Zero total output would divide by zero below, so nothing is recorded.
        double outputTotal = produced.Sum(product => product.Quantity);
        if (Number.IsZero(outputTotal))
            return 0;

        // One timestamp is shared by all edges of this recording.
        DateTime at = DateTime.Now;
        int edges = 0;
        // Every produced lot is linked to every consumed lot. Example: outputs of 30 and 10 give
        // shares 0.75 and 0.25, so a consumed lot of 8 credits 6 and 2.
        foreach (var product in produced) {
            double share = product.Quantity / outputTotal;
            foreach (var component in consumed) {
                // Rounded to six decimals; a credit that rounds to zero or below (for example from
                // a negative output line) writes no edge.
                double credited = Number.Round(component.Quantity * share, 6);
                if (credited <= 0)
                    continue;

                LotGenealogyLink link = new LotGenealogyLink();
                link.ProductionAcct = productionAcct;
                link.ProducedItemId = product.ItemId;
                link.ProducedLotId = product.LotId;
                link.ConsumedItemId = component.ItemId;
                link.ConsumedLotId = component.LotId;
                link.Quantity = credited;
                link.At = at;
                link.CommitChanges();
                edges++;
            }
        }
        return edges;
    }

    /// <summary>
    /// Walks back from a lot: the lots consumed to make it, then the lots
    /// consumed to make those, on down to raw lots.
    /// </summary>
    public LotTraceNode TraceBackward(long itemId, long lotId, int maxDepth = MaxDepth) {
        Dictionary<long, string> lots = LotNames();
        Dictionary<long, string> items = ItemNames();
        LotTraceNode root = Node(itemId, lotId, items, lots);
        // Both walks load every item and lot name once up front, so building a node needs no
        // further lookups.
        Walk(root, items, lots, true, maxDepth, new HashSet<string>());
        return root;
    }

    /// <summary>
    /// Walks forward from a lot: the lots it was consumed into, then the lots
    /// those were consumed into, on down to finished lots.
    /// </summary>
    public LotTraceNode TraceForward(long itemId, long lotId, int maxDepth = MaxDepth) {
        Dictionary<long, string> lots = LotNames();
        Dictionary<long, string> items = ItemNames();
        LotTraceNode root = Node(itemId, lotId, items, lots);
        Walk(root, items, lots, false, maxDepth, new HashSet<string>());
        return root;
    }

    /// <summary>Every sales delivery that carried this (item, lot), any customer.</summary>
    public List<LotShipment> ShipmentsOf(long itemId, long lotId) {
        // The first argument selects the sales delivery rows; PartnerName is never filled here.
        return BusinessDomain.DataAccessProvider.GetLotShipments(2, itemId, lotId)
            .Select(row => new LotShipment {
                Acct = row.Value1,
                PartnerId = row.Value2,
                Date = row.Value3,
                Quantity = row.Value4,
            })
            .ToList();
    }

    /// <summary>A depth-first flattening of a genealogy tree.</summary>
    public static IEnumerable<LotTraceNode> Flatten(LotTraceNode node) {
        // A null tree yields nothing rather than failing.
        if (node == null)
            yield break;
        yield return node;
        foreach (LotTraceNode child in node.Children)
            foreach (LotTraceNode descendant in Flatten(child))
                yield return descendant;
    }

    /// <param name="path">lots already on this walk — breaks genealogy cycles</param>
    private void Walk(
        LotTraceNode node,
        IDictionary<long, string> items,
        IDictionary<long, string> lots,
        bool backward,
        int depthLeft,
        HashSet<string> path) {
        // Item and lot together identify a node, since a lot id alone is not assumed to belong to
        // one item.
        string visited = node.ItemId.ToString() + ":" + node.LotId.ToString();
        // The path holds only the lots on the current branch, so a lot reached along two branches
        // appears under both, while a cycle stops at the repeated lot. The depth limit bounds the
        // tree even without cycles.
        if (depthLeft <= 0 || !path.Add(visited))
            return;

        try {
            var edges = backward
                ? BusinessDomain.DataAccessProvider.GetMfgLotGenealogyByProduced<LotGenealogyLink>(node.ItemId, node.LotId)
                : BusinessDomain.DataAccessProvider.GetMfgLotGenealogyByConsumed<LotGenealogyLink>(node.ItemId, node.LotId);

            foreach (LotGenealogyLink edge in edges) {
                long neighbourItemId = backward ? edge.ConsumedItemId : edge.ProducedItemId;
                long neighbourLotId = backward ? edge.ConsumedLotId : edge.ProducedLotId;

                LotTraceNode next = Node(neighbourItemId, neighbourLotId, items, lots);
                next.Quantity = edge.Quantity;
                next.At = edge.At;
                next.ProductionAcct = edge.ProductionAcct;
                node.Children.Add(next);

                Walk(next, items, lots, backward, depthLeft - 1, path);
            }
        }
        finally {
            // Removed on the way out, so sibling branches may visit this lot again.
            path.Remove(visited);
        }
    }

    private static LotTraceNode Node(
        long itemId,
        long lotId,
        IDictionary<long, string> items,
        IDictionary<long, string> lots) {
        return new LotTraceNode {
            ItemId = itemId,
            ItemName = items.TryGetValue(itemId, out string itemName) ? itemName : string.Empty,
            LotId = lotId,
            LotName = lots.TryGetValue(lotId, out string lotName) ? lotName : string.Empty,
        };
    }

    private static Dictionary<long, string> ItemNames() {
        // Grouping by Id keeps the first name if an id repeats, where ToDictionary alone would
        // throw.
        return Item.GetAll(null, false, false, true, false).GroupBy(item => item.Id).ToDictionary(group => group.Key, group => group.First().Name);
    }

    private static Dictionary<long, string> LotNames() {
        // Lot names that are null become empty strings, the same as lots that are missing.
        return BusinessDomain.DataAccessProvider.GetLotNames()
            .GroupBy(row => row.Value1)
            .ToDictionary(group => group.Key, group => group.First().Value2 ?? string.Empty);
    }
}

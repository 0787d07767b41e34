using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// One raw material a product consumes per single unit it produces.
    /// </summary>
    public class BomComponent
    {
        public long ItemId { get; set; }

        /// <summary>
        /// Units of this material consumed per one unit of the product.
        /// </summary>
        public double QuantityPer { get; set; }
    }

    /// <summary>
    /// The bill-of-materials built from the recorded production lines.
    ///
    /// Lines are grouped by their source and by whether they are simple or complex. Within a
    /// group the product lines share the material lines in proportion to their quantity, and
    /// each material's quantity per unit of product is derived from that share.
    /// </summary>
    public class BillOfMaterials
    {
        /// <summary>
        /// Operation type codes read from a line's second value. Any code other than 21 or 23 is
        /// sorted with the materials below, not only 20 and 22.
        /// </summary>
        private const int SimpleMaterial = 20;
        private const int SimpleProduct = 21;
        private const int ComplexMaterial = 22;
        private const int ComplexProduct = 23;

        private readonly Dictionary<long, List<BomComponent>> componentsByProduct;

        private BillOfMaterials(Dictionary<long, List<BomComponent>> componentsByProduct)
        {
            this.componentsByProduct = componentsByProduct;
        }

        /// <summary>
        /// Every item that has a recipe.
        /// </summary>
        public IEnumerable<long> ProducibleItems
        {
            get { return componentsByProduct.Keys; }
        }

        public bool CanBeMade(long itemId)
        {
            return componentsByProduct.ContainsKey(itemId);
        }

        /// <summary>
        /// The net direct materials of one unit of the product, empty when it has no recipe.
        /// </summary>
        public IReadOnlyList<BomComponent> ComponentsOf(long itemId)
        {
            List<BomComponent> components;
            return componentsByProduct.TryGetValue(itemId, out components)
                       ? components
                       : new List<BomComponent>();
        }

        /// <summary>
        /// Reads the recipe lines from the database and builds the bill-of-materials.
        /// </summary>
        public static BillOfMaterials Load()
        {
            return FromLines(BusinessDomain.DataAccessProvider.GetRecipeLines());
        }

        /// <summary>
        /// Folds the lines into the net per-unit recipe of every product.
        /// Exposed separately so the derivation is testable without the database.
        /// </summary>
        public static BillOfMaterials FromLines(IEnumerable<ObjectsContainer<long, int, long, double>> lines)
        {
            var componentsByProduct = new Dictionary<long, List<BomComponent>>();

            // Simple and complex lines of the same source form separate groups, so they never
            // share materials.
            foreach (var group in lines.GroupBy(line => new { line.Value1, IsComplex = IsComplex(line.Value2) }))
            {
                List<ObjectsContainer<long, int, long, double>> products = group.Where(line => IsProduct(line.Value2)).ToList();
                List<ObjectsContainer<long, int, long, double>> materials = group.Where(line => !IsProduct(line.Value2)).ToList();

                // A recipe needs both products and materials in the same group.
                if (products.Count == 0 || materials.Count == 0) continue;

                double totalQuantity = products.Sum(product => product.Value4);

                // A recipe over a zeroed product is undefined; the group is skipped.
                if (Number.IsZero(totalQuantity)) continue;

                foreach (ObjectsContainer<long, int, long, double> product in products)
                {
                    // Each product gets only its own share of the group's materials.
                    if (Number.IsZero(product.Value4)) continue;

                    double productShare = product.Value4 / totalQuantity;

                    List<BomComponent> components;
                    if (!componentsByProduct.TryGetValue(product.Value3, out components))
                    {
                        components = new List<BomComponent>();
                        componentsByProduct[product.Value3] = components;
                    }

                    foreach (ObjectsContainer<long, int, long, double> material in materials)
                    {
                        // The product's own quantity cancels out, so this equals the material
                        // quantity divided by the group total. For products of 4 and 6 units and
                        // 20 units of material, the shares are 0.4 and 0.6, and both products get
                        // 20 * 0.4 / 4 = 20 * 0.6 / 6 = 2 per unit.
                        double quantityPer = material.Value4 * productShare / product.Value4;
                        // A material listed twice for the same product is overwritten by the later
                        // line, not summed.
                        BomComponent component = components.FirstOrDefault(existing => existing.ItemId == material.Value3);
                        if (component != null)
                        {
                            component.QuantityPer = quantityPer;
                        }
                        else
                        {
                            components.Add(new BomComponent { ItemId = material.Value3, QuantityPer = quantityPer });
                        }
                    }
                }
            }

            return new BillOfMaterials(componentsByProduct);
        }

        /// <summary>
        /// Expands a requirement for one item into the gross requirement of every material and
        /// intermediate product under it, down to the raw materials. A node reached through its
        /// own descendant is cut off, so a malformed tree resolves rather than recursing.
        /// </summary>
        public Dictionary<long, double> Explode(long itemId, double quantity, int maxDepth = 10)
        {
            Dictionary<long, double> requirements = new Dictionary<long, double>();
            Accumulate(itemId, quantity, requirements, new HashSet<long>(), maxDepth);
            return requirements;
        }

        private void Accumulate(
            long itemId,
            double quantity,
            Dictionary<long, double> requirements,
            HashSet<long> path,
            int depthLeft)
        {
            // The requested item is never added to the result. Items at the depth limit are still
            // recorded by the caller but not expanded. A non-positive maxDepth yields an empty
            // result.
            if (depthLeft <= 0 || !path.Add(itemId)) return;

            try
            {
                foreach (BomComponent component in ComponentsOf(itemId))
                {
                    double required = component.QuantityPer * quantity;

                    double existing;
                    requirements.TryGetValue(component.ItemId, out existing);
                    // Quantities add up across every path that reaches an item, so a shared
                    // subassembly is counted once per path.
                    requirements[component.ItemId] = existing + required;

                    Accumulate(component.ItemId, required, requirements, path, depthLeft - 1);
                }
            }
            finally
            {
                // Removing on the way out lets sibling branches pass through the same item again.
                // Only the current path blocks a revisit.
                path.Remove(itemId);
            }
        }

        /// <summary>
        /// The MRP low-level code of every item in the recipe, the deepest zero-based level at
        /// which it appears under any product.
        /// </summary>
        public Dictionary<long, int> LowLevelCodes(int maxDepth = 10)
        {
            Dictionary<long, int> levels = new Dictionary<long, int>();

            foreach (long itemId in componentsByProduct.Keys)
            {
                // Each product starts at level 0, but a deeper appearance under another product
                // raises its level later.
                AssignLevel(itemId, 0, levels, new HashSet<long>(), maxDepth);
            }

            return levels;
        }

        private void AssignLevel(
            long itemId,
            int level,
            Dictionary<long, int> levels,
            HashSet<long> path,
            int depthLeft)
        {
            int existing;
            // Keep the deepest level seen, since the low-level code is the maximum over all paths.
            if (!levels.TryGetValue(itemId, out existing) || level > existing)
            {
                levels[itemId] = level;
            }

            // The level is recorded before this guard, so an item cut off by a cycle or the depth
            // limit still gets a level.
            if (depthLeft <= 0 || !path.Add(itemId)) return;

            try
            {
                foreach (BomComponent component in ComponentsOf(itemId))
                {
                    AssignLevel(component.ItemId, level + 1, levels, path, depthLeft - 1);
                }
            }
            finally
            {
                path.Remove(itemId);
            }
        }

        private static bool IsProduct(int operType)
        {
            return operType == SimpleProduct || operType == ComplexProduct;
        }

        private static bool IsComplex(int operType)
        {
            return operType == ComplexMaterial || operType == ComplexProduct;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Restaurant.Combo
{
    /// <summary>
    /// One option of a combo card, as the POS draws it.
    /// </summary>
    public sealed class ComboMenuOption
    {
        public long Id { get; set; }
        public long ItemId { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Price { get; set; }
        /// <summary>
        /// Defaults to 1, so an option without an explicit quantity counts as a single unit.
        /// </summary>
        public double Quantity { get; set; } = 1;
        public bool IsDefault { get; set; }

        /// <summary>Set when the option cannot be served from stock.</summary>
        public bool SoldOut { get; set; }
    }

    public sealed class ComboMenuGroup
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Min { get; set; }
        public int Max { get; set; }
        public List<ComboMenuOption> Options { get; set; } = new List<ComboMenuOption>();
    }

    /// <summary>
    /// The shape both the POS and the guest page render for one combo item.
    /// </summary>
    public sealed class ComboMenuDefinition
    {
        public long ItemId { get; set; }

        /// <summary>Visible groups in order; hidden groups never reach the wire.</summary>
        public List<ComboMenuGroup> Groups { get; set; } = new List<ComboMenuGroup>();

        /// <summary>false when the combo service reports the card as unavailable.</summary>
        public bool Available { get; set; } = true;
    }

    /// <summary>
    /// The POS snapshot for a combo card: one place turns the combo service's resolved definition into the
    /// shape both apps render, so the guest page follows the POS decision group by group instead of
    /// re-reading marks and prices of its own.
    /// </summary>
    public static class ComboMenu
    {
        /// <summary>
        /// One card, priced in the given price group from the POS's own combo model, so the two cannot drift.
        /// </summary>
        public static ComboMenuDefinition For(ComboDefinition def, PriceGroup priceGroup, ISet<long> soldOut)
        {
            // Availability comes from ComboService with the same sold-out set used per option, so
            // the card and its options agree.
            var menu = new ComboMenuDefinition { ItemId = def.ItemId, Available = ComboService.IsAvailable(def, soldOut) };
            // Only visible groups are copied, in their order.
            foreach (ComboGroup group in def.VisibleGroups)
            {
                var entry = new ComboMenuGroup
                {
                    Id = group.Id,
                    Name = group.Name,
                    // The POS's own selection rules, not the raw counts.
                    Min = group.MinSelect,
                    Max = group.MaxSelect,
                };
                foreach (ComboOption option in group.Options)
                {
                    Warehouse.Business.Entities.Item product = option.Item;
                    // Options without a resolvable product are dropped, so a group can end up with
                    // fewer options than its definition.
                    if (product == null)
                        continue;

                    entry.Options.Add(new ComboMenuOption
                    {
                        Id = option.Id,
                        ItemId = product.Id,
                        Name = product.Name,
                        Price = product.GetPriceWithVAT(option.PriceFor(priceGroup), PriceType.Sale),
                        Quantity = option.Quantity,
                        IsDefault = option.IsDefault,
                        SoldOut = !ComboService.OptionAvailable(option, soldOut),
                    });
                }
                menu.Groups.Add(entry);
            }
            return menu;
        }

        /// <summary>Cards for the given products; products without a combo definition are skipped.</summary>
        public static List<ComboMenuDefinition> For(IEnumerable<long> itemIds, PriceGroup priceGroup, ISet<long> soldOut)
        {
            var cards = new List<ComboMenuDefinition>();
            // Duplicate ids produce one card each. Ids without a cached definition produce none,
            // so the result may be shorter than the input.
            foreach (long itemId in itemIds.Distinct())
            {
                ComboDefinition def = ComboDefinition.Cache.Get(itemId);
                if (def != null)
                    cards.Add(For(def, priceGroup, soldOut));
            }
            return cards;
        }
    }
}

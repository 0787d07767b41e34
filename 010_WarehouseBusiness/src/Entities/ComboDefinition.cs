using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
    /// <summary>
    /// One product sold as a set of other products.
    /// </summary>
    /// <remarks>
    /// The <c>Item</c> row is the sellable product — barcode, price and stock live
    /// there exactly as for any product. What makes it a combo is that this
    /// definition exists.
    /// </remarks>
    public class ComboDefinition
    {
        /// <summary>The combo product.</summary>
        public long ItemId { get; set; }

        /// <summary>The choices, in display order.</summary>
        public List<ComboGroup> Groups { get; } = new List<ComboGroup>();

        /// <summary>
        /// The groups a cashier chooses from.
        /// </summary>
        public IEnumerable<ComboGroup> VisibleGroups => Groups.Where(g => !g.Hidden);

        /// <summary>
        /// The groups marked as hidden.
        /// </summary>
        public IEnumerable<ComboGroup> HiddenGroups => Groups.Where(g => g.Hidden);

        /// <summary>True when there is nothing to configure — the item is a plain item.</summary>
        public bool IsEmpty => Groups.Count == 0;

        /// <summary>Finds an option anywhere in the definition.</summary>
        public ComboOption FindOption(long optionId)
        {
            // Searches groups in order and returns the first match, or null.
            return Groups.SelectMany(g => g.Options).FirstOrDefault(o => o.Id == optionId);
        }

        /// <summary>The group an option belongs to, or null when it is not in this definition.</summary>
        public ComboGroup GroupOf(ComboOption option)
        {
            // Matches either by the option object being in a group's list or by its GroupId, so an
            // option not yet added to a list still finds its group.
            return option == null
                ? null
                : Groups.FirstOrDefault(g => g.Options.Contains(option) || g.Id == option.GroupId);
        }

        /// <summary>The item ids the combo draws its choices from.</summary>
        public IEnumerable<long> OptionItemIds
        {
            // Distinct, so an item offered in two groups appears once.
            get { return Groups.SelectMany(g => g.Options).Select(o => o.ItemId).Distinct(); }
        }

        /// <summary>A copy sharing no state with this one, for editing without touching the cache.</summary>
        public ComboDefinition Clone()
        {
            ComboDefinition copy = new ComboDefinition { ItemId = ItemId };
            copy.Groups.AddRange(Groups.Select(g => g.Clone()));
            return copy;
        }

        /// <summary>
        /// Writes the definition, replacing whatever the item had before.
        /// </summary>
        /// <remarks>
        /// Identifiers are reassigned: a rewrite is a clean slate, not an edit, so
        /// what the editor had open and what went to the database cannot drift
        /// apart. One transaction, and the cache is refreshed before it can serve a
        /// stale answer.
        /// </remarks>
        public void Save()
        {
            DataProvider dataAccess = BusinessDomain.DataAccessProvider;

            using (DbTransaction dbTransaction = new DbTransaction(dataAccess))
            {
                // Old rows go first so the rewrite never mixes new groups with old ones. The
                // delete and the inserts share one transaction.
                dataAccess.DeleteComboDefinition(ItemId);

                int groupOrder = 0;

                foreach (ComboGroup group in Groups)
                {
                    // Set to -1 before the write, so every group and option is inserted afresh
                    // rather than updated.
                    group.Id = -1;
                    group.ItemId = ItemId;   // always - a copied group must not keep the old item
                    // Sort orders restart from 0 in list order, so the list order is what gets
                    // stored.
                    group.SortOrder = groupOrder++;

                    dataAccess.AddUpdateComboGroup(group);

                    int optionOrder = 0;

                    foreach (ComboOption option in group.Options)
                    {
                        option.Id = -1;
                        // Reads group.Id after the group was written, so each option depends on
                        // that write having set the new id.
                        option.GroupId = group.Id;
                        option.SortOrder = optionOrder++;

                        dataAccess.AddUpdateComboOption(option);
                    }
                }

                dbTransaction.Complete();
            }

            // Called after the using block, so the reload reads the committed rows.
            Cache.Invalidate(ItemId);
        }

        /// <summary>Removes a definition.</summary>
        public static void Delete(long itemId)
        {
            BusinessDomain.DataAccessProvider.DeleteComboDefinition(itemId);
            Cache.Invalidate(itemId);
        }

        /// <summary>
        /// Reads one definition, or null when the item is not a combo.
        /// </summary>
        public static ComboDefinition Load(long itemId)
        {
            DataProvider dataAccess = BusinessDomain.DataAccessProvider;

            // Reads straight from the database and never consults the cached index.
            ComboGroup[] groups = dataAccess.GetComboGroups<ComboGroup>(itemId);

            if (groups.Length == 0)
                return null;   // not a combo

            // A definition whose groups have no options comes back with empty groups, not null.
            return Cache.Assemble(itemId, groups, dataAccess.GetComboOptions<ComboOption>(itemId));
        }

        /// <summary>
        /// Every combo in one query each, keyed by item id.
        /// </summary>
        /// <remarks>
        /// Two tables, not one join per group — the number of groups and options is
        /// not bounded. The whole index is cached, so the decision "is this item a
        /// combo?" is answered here rather than by going back to the database on
        /// every sale line.
        /// </remarks>
        public static class Cache
        {
            /// <summary>
            /// Guards the index reference. All, Clear and Invalidate all take it.
            /// </summary>
            static readonly object sync = new object();

            /// <summary>Not yet loaded, or cleared — every other state is a real index.</summary>
            static Dictionary<long, ComboDefinition> definitions;

            /// <summary>True when the item has choices, so that stock depends on them.</summary>
            public static bool IsCombo(long itemId)
            {
                return All().ContainsKey(itemId);
            }

            /// <summary>The item's choices, or null when it is a plain item.</summary>
            public static ComboDefinition Get(long itemId)
            {
                ComboDefinition definition;

                return All().TryGetValue(itemId, out definition)
                    ? definition
                    : null;
            }

            /// <summary>Every combo, by item id, loading on first use.</summary>
            public static Dictionary<long, ComboDefinition> All()
            {
                lock (sync)
                {
                    // Loaded once. An empty index, even one built with no data provider, stays
                    // cached until Clear.
                    if (definitions == null)
                        definitions = LoadAll();

                    return definitions;
                }
            }

            /// <summary>Drops the index, so the next read reloads it.</summary>
            public static void Clear()
            {
                lock (sync) { definitions = null; }
            }

            /// <summary>
            /// Rebuilds one item from the database, replacing whatever was cached.
            /// </summary>
            /// <remarks>
            /// An item that lost its definition must leave the index.
            /// </remarks>
            public static void Invalidate(long itemId)
            {
                lock (sync)
                {
                    if (definitions == null)
                        return;   // nothing cached yet - the next read loads it all

                    // The database read runs while the lock is held, so other readers wait for it.
                    ComboDefinition loaded = Load(itemId);

                    if (loaded == null || loaded.IsEmpty)
                        definitions.Remove(itemId);
                    else
                        definitions[itemId] = loaded;
                }
            }

            /// <summary>Groups the two tables into definitions, ordered as the cashier sees them.</summary>
            static Dictionary<long, ComboDefinition> LoadAll()
            {
                Dictionary<long, ComboDefinition> index = new Dictionary<long, ComboDefinition>();

                DataProvider dataAccess = BusinessDomain.DataAccessProvider;

                if (dataAccess == null)
                    return index;

                ComboGroup[] groups = dataAccess.GetComboGroups<ComboGroup>(null);

                if (groups.Length == 0)
                    return index;   // the common case: no definition at all

                // Options for every item are fetched once and handed to each item. The lookup by
                // GroupId keeps each group to its own options.
                ComboOption[] options = dataAccess.GetComboOptions<ComboOption>(null);

                foreach (System.Linq.IGrouping<long, ComboGroup> byItem in groups.GroupBy(g => g.ItemId))
                    index[byItem.Key] = Assemble(byItem.Key, byItem.ToArray(), options);

                return index;
            }

            internal static ComboDefinition Assemble(long itemId, ComboGroup[] groups, ComboOption[] options)
            {
                ComboDefinition definition = new ComboDefinition { ItemId = itemId };

                ILookup<long, ComboOption> optionsByGroup = options.ToLookup(o => o.GroupId);

                // Ties on SortOrder fall back to Id, so the order is stable.
                foreach (ComboGroup group in groups.OrderBy(g => g.SortOrder).ThenBy(g => g.Id))
                {
                    // Cleared first so assembling the same group objects again does not duplicate
                    // options. A group without options gets an empty list.
                    group.Options.Clear();
                    group.Options.AddRange(optionsByGroup[group.Id]
                        .OrderBy(o => o.SortOrder)
                        .ThenBy(o => o.Id));

                    definition.Groups.Add(group);
                }

                return definition;
            }
        }
    }
}

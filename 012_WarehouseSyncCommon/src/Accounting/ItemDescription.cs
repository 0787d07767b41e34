/*
 * Plain data holder pairing an item's identifier with its display name.
 */
namespace Warehouse.Sync.Common.Accounting
{
    public class ItemDescription
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}

/*
 * Plain data holder pairing a term's identifier with its display name.
 */
namespace Warehouse.Sync.Common.Accounting
{
    public class TermDescription
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}

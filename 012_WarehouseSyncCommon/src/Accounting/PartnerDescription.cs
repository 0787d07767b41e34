/*
 * Plain data holder pairing a partner's identifier with its display name.
 */
namespace Warehouse.Sync.Common.Accounting
{
    public class PartnerDescription
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}

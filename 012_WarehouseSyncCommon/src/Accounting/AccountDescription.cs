/*
 * Plain data holder pairing an account's identifier with its display name.
 */
namespace Warehouse.Sync.Common.Accounting
{
    public class AccountDescription
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}

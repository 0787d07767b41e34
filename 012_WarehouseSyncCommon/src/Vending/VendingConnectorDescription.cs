/*
 * Groups a user's vending machines under a single connector description.
 */
namespace Warehouse.Sync.Common.Vending
{
    public class VendingConnectorDescription
    {
        public long UserId { get; set; }

        public VendingMachine[] Machines { get; set; }
    }
}

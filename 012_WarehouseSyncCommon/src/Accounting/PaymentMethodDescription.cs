/*
 * Plain data holder pairing a payment method's identifier with its name.
 */
namespace Warehouse.Sync.Common.Accounting
{
    public class PaymentMethodDescription
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}

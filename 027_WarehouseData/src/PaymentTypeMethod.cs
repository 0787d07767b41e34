/*
 * Lists the payment methods, with explicit values starting at one.
 */
namespace Warehouse.Data
{
    public enum PaymentTypeMethod
    {
        /// <summary>
        /// Zero, the default for this enum, matches no named method.
        /// </summary>
        Cash = 1,
        BankTransfer = 2,
        Card = 3,
        Coupon = 4,
    }
}

/*
 * How the card was read: UNKNOWN is -1, and the default 0 means chip.
 */
namespace Warehouse.Payments.Processors.Sybedor {

	public enum PAYMENT_INTERFACE
	{
		PAYMENT_INTERFACE_UNKNOWN = -1,
		PAYMENT_INTERFACE_CHIP = 0,
		PAYMENT_INTERFACE_CONTACTLESS = 1,
		PAYMENT_INTERFACE_MAGNETIC_STRIPE = 2,
		PAYMENT_INTERFACE_MANUAL_ENTRY = 3
	};
}

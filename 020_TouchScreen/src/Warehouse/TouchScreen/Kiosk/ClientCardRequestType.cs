/*
 * Sets when a client card is requested: never, after the welcome, before payment, or both.
 */
namespace Warehouse.TouchScreen.Kiosk
{
	public enum ClientCardRequestType
	{
		Never = 0,
		AfterWelcome = 1,
		BeforePayment = 2,
		AfterWelcomeAndBeforePayment = 3
	}
}

/*
 * Names the two ways a kiosk session can finish: as an order or as a sale with a card.
 */
namespace Warehouse.TouchScreen.Kiosk
{
	public enum KioskFinishing
	{
		Order = 0,
		SaleWithCard = 1
	}
}

/*
 * Names the two screen colour modes, Light as 0 and Dark as 1.
 */
namespace Warehouse.TouchScreen.Kiosk
{
	public enum ScreenMode
	{
		Light = 0,
		Dark = 1
	}
}

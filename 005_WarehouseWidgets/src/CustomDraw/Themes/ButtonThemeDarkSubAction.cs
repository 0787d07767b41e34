/*
 * Gives the normal and disabled backgrounds a darker 0x16 grey, presses to black, and turns
 * pressed text to BaseGreen. Foregrounds and the inactive and active backgrounds are inherited
 * from ButtonTheme.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonThemeDarkSubAction : ButtonTheme
	{
		static ButtonThemeDarkSubAction instance = new ButtonThemeDarkSubAction();

		readonly ColorD bgColor = new ColorD((byte)0x16, (byte)0x16, (byte)0x16);
		readonly ColorD disabledBgColor = new ColorD((byte)0x16, (byte)0x16, (byte)0x16);
		readonly ColorD pressedBgColor = Colors.Black;
		readonly ColorD pressedFgColor = BaseGreen;

		public static ButtonThemeDarkSubAction Instance { get { return instance; } }

		public override ColorD BgColor { get { return bgColor; } }
		public override ColorD DisabledBgColor { get { return disabledBgColor; } }
		public override ColorD PressedBgColor { get { return pressedBgColor; } }
		public override ColorD PressedFgColor { get { return pressedFgColor; } }

		public ButtonThemeDarkSubAction()
		{
		}
	}
}

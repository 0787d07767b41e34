/*
 * Overrides only two backgrounds: disabled becomes 0x22 grey and pressed becomes BaseGreen. All
 * other colors come from ButtonTheme.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonThemeImageButton : ButtonTheme
	{
		static ButtonThemeImageButton instance = new ButtonThemeImageButton();

		readonly ColorD disabledBgColor = new ColorD((byte)0x22, (byte)0x22, (byte)0x22);
		readonly ColorD pressedBgColor = BaseGreen;

		public static ButtonThemeImageButton Instance { get { return instance; } }

		public override ColorD DisabledBgColor { get { return disabledBgColor; } }
		public override ColorD PressedBgColor { get { return pressedBgColor; } }

		public ButtonThemeImageButton()
		{
		}
	}
}

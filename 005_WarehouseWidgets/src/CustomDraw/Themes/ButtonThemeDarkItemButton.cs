/*
 * Replaces the normal, disabled, inactive and active foregrounds with greys: 0xf5 for three of
 * them, and 0x87 for disabled. All backgrounds and the pressed foreground come from ButtonTheme.
 * Instance is the shared object.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonThemeDarkItemButton : ButtonTheme
	{
		static ButtonThemeDarkItemButton instance = new ButtonThemeDarkItemButton();

		readonly ColorD fgColor = new ColorD((byte)0xf5, (byte)0xf5, (byte)0xf5);
		readonly ColorD disabledFgColor = new ColorD((byte)0x87, (byte)0x87, (byte)0x87);
		readonly ColorD inactiveFgColor = new ColorD((byte)0xf5, (byte)0xf5, (byte)0xf5);
		readonly ColorD activeFgColor = new ColorD((byte)0xf5, (byte)0xf5, (byte)0xf5);

		public static ButtonThemeDarkItemButton Instance { get { return instance; } }

		public override ColorD FgColor { get { return fgColor; } }
		public override ColorD DisabledFgColor { get { return disabledFgColor; } }
		public override ColorD InactiveFgColor { get { return inactiveFgColor; } }
		public override ColorD ActiveFgColor { get { return activeFgColor; } }

		public ButtonThemeDarkItemButton()
		{
		}
	}
}

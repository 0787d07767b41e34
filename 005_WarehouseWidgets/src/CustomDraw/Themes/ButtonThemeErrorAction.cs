/*
 * Inverts the base look for normal buttons, with light 0xf5 background and dark 0x26 text, and
 * uses white with the same dark text when pressed. Disabled, inactive and active colors are
 * inherited unchanged from ButtonTheme.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonThemeErrorAction : ButtonTheme
	{
		static ButtonThemeErrorAction instance = new ButtonThemeErrorAction();

		readonly ColorD bgColor = new ColorD((byte)0xf5, (byte)0xf5, (byte)0xf5);
		readonly ColorD fgColor = new ColorD((byte)0x26, (byte)0x26, (byte)0x26);
		readonly ColorD pressedBgColor = new ColorD((byte)0xff, (byte)0xff, (byte)0xff);
		readonly ColorD pressedFgColor = new ColorD((byte)0x26, (byte)0x26, (byte)0x26);

		public static ButtonThemeErrorAction Instance { get { return instance; } }

		public override ColorD BgColor { get { return bgColor; } }
		public override ColorD FgColor { get { return fgColor; } }
		public override ColorD PressedBgColor { get { return pressedBgColor; } }
		public override ColorD PressedFgColor { get { return pressedFgColor; } }

		public ButtonThemeErrorAction()
		{
		}
	}
}

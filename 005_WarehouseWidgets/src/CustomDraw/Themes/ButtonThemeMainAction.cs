/*
 * Main action buttons take BaseGreen as background and BaseDisabledGreen when disabled. Pressing
 * switches the background to a 0x00, 0x88, 0x30 green. Normal, inactive and pressed text is
 * off-white 0xf5, and disabled text is grey 0x87. Active colors come from ButtonTheme.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonThemeMainAction : ButtonTheme
	{
		static ButtonThemeMainAction instance = new ButtonThemeMainAction();

		readonly ColorD bgColor = BaseGreen;
		readonly ColorD disabledBgColor = BaseDisabledGreen;

		readonly ColorD fgColor = new ColorD((byte)0xf5, (byte)0xf5, (byte)0xf5);
		readonly ColorD disabledFgColor = new ColorD((byte)0x87, (byte)0x87, (byte)0x87);
		readonly ColorD pressedBgColor = new ColorD((byte)0x00, (byte)0x88, (byte)0x30);
		readonly ColorD inactiveFgColor = new ColorD((byte)0xf5, (byte)0xf5, (byte)0xf5);
		readonly ColorD pressedFgColor = new ColorD((byte)0xf5, (byte)0xf5, (byte)0xf5);

		public static ButtonThemeMainAction Instance { get { return instance; } }

		public override ColorD BgColor { get { return bgColor; } }
		public override ColorD DisabledBgColor { get { return disabledBgColor; } }

		public override ColorD FgColor { get { return fgColor; } }
		public override ColorD DisabledFgColor { get { return disabledFgColor; } }
		public override ColorD PressedBgColor { get { return pressedBgColor; } }
		public override ColorD InactiveFgColor { get { return inactiveFgColor; } }
		public override ColorD PressedFgColor { get { return pressedFgColor; } }

		public ButtonThemeMainAction()
		{
		}
	}
}

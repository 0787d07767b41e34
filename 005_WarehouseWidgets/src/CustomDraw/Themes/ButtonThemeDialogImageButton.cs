/*
 * Normal and disabled backgrounds share one 0x22 grey, and a pressed button fills with BaseGreen.
 * Every foreground and the inactive and active backgrounds come from ButtonTheme.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonThemeDialogImageButton : ButtonTheme
	{
		static ButtonThemeDialogImageButton instance = new ButtonThemeDialogImageButton();

		readonly ColorD bgColor = new ColorD((byte)0x22, (byte)0x22, (byte)0x22);
		readonly ColorD disabledBgColor = new ColorD((byte)0x22, (byte)0x22, (byte)0x22);
		readonly ColorD pressedBgColor = BaseGreen;

		public static ButtonThemeDialogImageButton Instance { get { return instance; } }

		public override ColorD BgColor { get { return bgColor; } }
		public override ColorD DisabledBgColor { get { return disabledBgColor; } }
		public override ColorD PressedBgColor { get { return pressedBgColor; } }

		public ButtonThemeDialogImageButton()
		{
		}
	}
}

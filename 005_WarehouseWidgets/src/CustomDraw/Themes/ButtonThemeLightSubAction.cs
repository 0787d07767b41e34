/*
 * Light variant overriding every color except the inactive background, which stays ButtonTheme's
 * 0x1c grey. Normal and disabled backgrounds share one light tint. Pressed shows black text on
 * white.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonThemeLightSubAction : ButtonTheme
	{
		static ButtonThemeLightSubAction instance = new ButtonThemeLightSubAction();

		readonly ColorD bgColor = new ColorD((byte)0xda, (byte)0xe5, (byte)0xd7);
		readonly ColorD disabledBgColor = new ColorD((byte)0xda, (byte)0xe5, (byte)0xd7);
		/// <summary>
		/// Active background and activeFgColor below are both white.
		/// </summary>
		readonly ColorD activeBgColor = Colors.White;
		readonly ColorD pressedBgColor = Colors.White;
		readonly ColorD pressedFgColor = Colors.Black;

		readonly ColorD fgColor = new ColorD((byte)0x24, (byte)0x24, (byte)0x24);
		/// <summary>
		/// Disabled text uses a mid grey in place of the 0x24 used for normal and inactive text.
		/// </summary>
		readonly ColorD disabledFgColor = new ColorD((byte)0x52, (byte)0x56, (byte)0x51);
		readonly ColorD inactiveFgColor = new ColorD((byte)0x24, (byte)0x24, (byte)0x24);
		readonly ColorD activeFgColor = Colors.White;

		public static ButtonThemeLightSubAction Instance { get { return instance; } }

		public override ColorD BgColor { get { return bgColor; } }
		public override ColorD DisabledBgColor { get { return disabledBgColor; } }
		public override ColorD ActiveBgColor { get { return activeBgColor; } }
		public override ColorD PressedBgColor { get { return pressedBgColor; } }
		public override ColorD PressedFgColor { get { return pressedFgColor; } }

		public override ColorD FgColor { get { return fgColor; } }
		public override ColorD DisabledFgColor { get { return disabledFgColor; } }
		public override ColorD InactiveFgColor { get { return inactiveFgColor; } }
		public override ColorD ActiveFgColor { get { return activeFgColor; } }

		public ButtonThemeLightSubAction()
		{
		}
	}
}

/*
 * Light variant that overrides both colors for the normal, disabled, inactive and active states.
 * The pressed background and foreground are inherited from ButtonTheme. Normal, disabled and
 * inactive text share one dark grey.
 */
using Warehouse.Business;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonThemeLightItemButton : ButtonTheme
	{
		static ButtonThemeLightItemButton instance = new ButtonThemeLightItemButton();

		readonly ColorD bgColor = new ColorD((byte)0xbf, (byte)0xc9, (byte)0xbd);
		readonly ColorD disabledBgColor = new ColorD((byte)0xbf, (byte)0xc9, (byte)0xbd);
		/// <summary>
		/// Same tint as the normal background but with fourth component 0.2.
		/// </summary>
		readonly ColorD inactiveBgColor = new ColorD((byte)0xbf, (byte)0xc9, (byte)0xbd, 0.2);
		/// <summary>
		/// Built from one packed 32-bit value whose byte order is reversed before ColorD reads it.
		/// </summary>
		readonly ColorD activeBgColor = new ColorD(0x4f8b7100u.ReversedBytesOrder());

		readonly ColorD fgColor = new ColorD((byte)0x2b, (byte)0x2d, (byte)0x2b);
		readonly ColorD disabledFgColor = new ColorD((byte)0x2b, (byte)0x2d, (byte)0x2b);
		readonly ColorD inactiveFgColor = new ColorD((byte)0x2b, (byte)0x2d, (byte)0x2b);
		/// <summary>
		/// Uses the same packed value as activeBgColor.
		/// </summary>
		readonly ColorD activeFgColor = new ColorD(0x4f8b7100u.ReversedBytesOrder());

		public static ButtonThemeLightItemButton Instance { get { return instance; } }

		public override ColorD BgColor { get { return bgColor; } }
		public override ColorD DisabledBgColor { get { return disabledBgColor; } }
		public override ColorD InactiveBgColor { get { return inactiveBgColor; } }
		public override ColorD ActiveBgColor { get { return activeBgColor; } }

		public override ColorD FgColor { get { return fgColor; } }
		public override ColorD DisabledFgColor { get { return disabledFgColor; } }
		public override ColorD InactiveFgColor { get { return inactiveFgColor; } }
		public override ColorD ActiveFgColor { get { return activeFgColor; } }

		public ButtonThemeLightItemButton()
		{
		}
	}
}

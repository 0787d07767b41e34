/*
 * Supplies button colors for the normal, disabled, pressed, inactive and active states, plus two
 * content fill values, through virtual properties. Subclasses override only the properties they
 * change and inherit the rest from here. Each class exposes one shared static instance.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class ButtonTheme
	{
		public static ColorD BaseGreen { get; } = new ColorD(0, 213 / 255.0, 75 / 255.0);
		public static ColorD BaseDisabledGreen { get; } = new ColorD(61 / 255.0, 99 / 255.0, 74 / 255.0);

		/// <summary>
		/// Declared after BaseGreen and BaseDisabledGreen because static initializers run in
		/// textual order. Moving it above them would build the default theme before those colors
		/// are set, so its green fields would copy unset values.
		/// </summary>
		static ButtonTheme def= new ButtonTheme();

		readonly ColorD bgColor = new ColorD((byte)0x1c, (byte)0x1c, (byte)0x1c);
		readonly ColorD disabledBgColor = new ColorD((byte)0x1c, (byte)0x1c, (byte)0x1c);
		readonly ColorD pressedBgColor = new ColorD((byte)0xf6, (byte)0xf6, (byte)0xf6);

		readonly ColorD inactiveBgColor = new ColorD((byte)0x1c, (byte)0x1c, (byte)0x1c);
		readonly ColorD activeBgColor = new ColorD((byte)0x47, (byte)0x47, (byte)0x47);

		readonly ColorD disabledFgColor = BaseDisabledGreen;
		readonly ColorD pressedFgColor = new ColorD((byte)0xc8, (byte)0xc8, (byte)0xc8);
		readonly ColorD inactiveFgColor = BaseGreen;
		readonly ColorD activeFgColor = BaseGreen;

		readonly double xContentFill = 80;
		readonly double yContentFill = 50;

		public static ButtonTheme Default => def;

		public ButtonTheme()
		{
		}

		public virtual ColorD BgColor { get { return bgColor; } }
		public virtual ColorD DisabledBgColor { get { return disabledBgColor; } }
		public virtual ColorD PressedBgColor { get { return pressedBgColor; } }
		public virtual ColorD InactiveBgColor { get { return inactiveBgColor; } }
		public virtual ColorD ActiveBgColor { get { return activeBgColor; } }

		/// <summary>
		/// Reads BaseGreen directly instead of a field, so it returns the same color as
		/// InactiveFgColor and ActiveFgColor.
		/// </summary>
		public virtual ColorD FgColor { get { return BaseGreen; } }
		public virtual ColorD DisabledFgColor { get { return disabledFgColor; } }
		public virtual ColorD PressedFgColor { get { return pressedFgColor; } }
		public virtual ColorD InactiveFgColor { get { return inactiveFgColor; } }
		public virtual ColorD ActiveFgColor { get { return activeFgColor; } }

		public virtual double XContentFill { get { return xContentFill; } }
		public virtual double YContentFill { get { return yContentFill; } }
	}
}

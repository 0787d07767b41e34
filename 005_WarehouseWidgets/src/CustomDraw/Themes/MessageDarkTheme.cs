/*
 * Dark message theme overriding the hint and panel colors of MessageTheme. Panel text is off-white
 * and highlighted panel text is red. Instance is the shared object.
 */
using Warehouse.Business;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class MessageDarkTheme : MessageTheme
	{
		static MessageDarkTheme instance = new MessageDarkTheme();

		/// <summary>
		/// Hint colors come from packed values with reversed byte order and match MessageLightTheme
		/// exactly.
		/// </summary>
		readonly ColorD hintBgColor = new ColorD(0x66ff00u.ReversedBytesOrder());
		readonly ColorD hintFgColor = new ColorD(0x006666u.ReversedBytesOrder());

		/// <summary>
		/// Fourth component 0.85 gives the panel background an alpha below one.
		/// </summary>
		readonly ColorD panelBgColor = new ColorD((byte)0x26, (byte)0x26, (byte)0x26, 0.85);
		readonly ColorD panelFgColor = new ColorD((byte)0xf5, (byte)0xf5, (byte)0xf5);
		readonly ColorD panelHighlightFgColor = new ColorD((byte)0xff, (byte)0x46, (byte)0x46);

		public static MessageDarkTheme Instance { get { return instance; } }

		public override ColorD HintBgColor { get { return hintBgColor; } }
		public override ColorD HintFgColor { get { return hintFgColor; } }
		public override ColorD PanelBgColor { get { return panelBgColor; } }
		public override ColorD PanelFgColor { get { return panelFgColor; } }
		public override ColorD PanelHighlightFgColor { get { return panelHighlightFgColor; } }

		public MessageDarkTheme()
		{
		}
	}
}

/*
 * Light message theme with a light green-grey panel, dark grey text and a deeper red highlight.
 * Instance is the shared object.
 */
using Warehouse.Business;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class MessageLightTheme : MessageTheme
	{
		static MessageLightTheme instance = new MessageLightTheme();

		/// <summary>
		/// Same packed hint values as MessageDarkTheme, so only the panel colors differ between the
		/// two themes.
		/// </summary>
		readonly ColorD hintBgColor = new ColorD(0x66ff00u.ReversedBytesOrder());
		readonly ColorD hintFgColor = new ColorD(0x006666u.ReversedBytesOrder());

		/// <summary>
		/// As in the dark theme, the panel background carries alpha 0.85.
		/// </summary>
		readonly ColorD panelBgColor = new ColorD((byte)0xcc, (byte)0xd6, (byte)0xc9, 0.85);
		readonly ColorD panelFgColor = new ColorD((byte)0x2b, (byte)0x2d, (byte)0x2b);
		readonly ColorD panelHighlightFgColor = new ColorD((byte)0xc8, (byte)0x1e, (byte)0x1e);

		public static MessageLightTheme Instance { get { return instance; } }

		public override ColorD HintBgColor { get { return hintBgColor; } }
		public override ColorD HintFgColor { get { return hintFgColor; } }
		public override ColorD PanelBgColor { get { return panelBgColor; } }
		public override ColorD PanelFgColor { get { return panelFgColor; } }
		public override ColorD PanelHighlightFgColor { get { return panelHighlightFgColor; } }

		public MessageLightTheme()
		{
		}
	}
}

/*
 * Supplies fixed colors and corner radii for an order grid. Every member is virtual so a subclass
 * can replace single values, and Default exposes one shared instance built when the type is first
 * used.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class OrderGridTheme
	{
		private readonly ColorD backgroundBorderColor = new ColorD(0.08627450980392157, 0.08627450980392157, 0.08627450980392157);
		private readonly ColorD backgroundTextColor = Colors.Black;
		private readonly ColorD backgroundColor = Colors.Honeydew;

		/// <summary>
		/// Derived from the plain background color by ColorShade(0.9), so item cells are a shade of
		/// the same base as the grid behind them.
		/// </summary>
		private readonly ColorD itemBgColor = Colors.Honeydew.ColorShade(0.9);
		private readonly ColorD itemFgColor = Colors.Black;
		/// <summary>
		/// The highlighted item background is the unshaded background color, so a highlighted cell
		/// stands out against the shaded normal cells.
		/// </summary>
		private readonly ColorD itemBgHighlightColor = Colors.Honeydew;
		private readonly ColorD itemFgHighlightColor = Colors.Red;

		public OrderGridTheme() { }

		private static readonly OrderGridTheme def = new OrderGridTheme();
		public static OrderGridTheme Default => def;

		/// <summary>
		/// A literal rather than a field, unlike the colors. A subclass changes it only by
		/// overriding the property.
		/// </summary>
		public virtual double BackgroundBorderRadius => 10;
		public virtual ColorD BackgroundBorderColor => backgroundBorderColor;
		public virtual ColorD BackgroundTextColor => backgroundTextColor;
		public virtual ColorD BackgroundColor => backgroundColor;

		public virtual double ItemBorderRadius => 10;
		public virtual ColorD ItemBgColor => itemBgColor;
		public virtual ColorD ItemFgColor => itemFgColor;
		public virtual ColorD ItemBgHighlightColor => itemBgHighlightColor;
		public virtual ColorD ItemFgHighlightColor => itemFgHighlightColor;
	}
}

/*
 * Supplies colors and corner radii for an order list, as a base theme plus light and dark
 * variants. The variants override the six colors but inherit the two radii, 5 for the background
 * and 3 for items. Each class keeps its own static instance: the base one is reached through
 * Default and each variant through Instance. Default is inherited, so OrderListLightTheme.Default
 * still returns the base instance, not the light one.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	public class OrderListTheme
	{
		/// <summary>
		/// Read only through the virtual BackgroundBorderRadius. Both variants leave that property
		/// alone, so they also draw with 5.
		/// </summary>
		private readonly double backgroundBorderRadius = 5;
		private readonly ColorD backgroundBorderColor = new ColorD(
			0.08627450980392157,
			0.08627450980392157,
			0.08627450980392157
			);
		private readonly ColorD backgroundColor = Colors.Honeydew;

		private readonly double itemBorderRadius = 3;
		/// <summary>
		/// Items use the background shaded by 0.9, and the highlighted item goes back to the
		/// unshaded background.
		/// </summary>
		private readonly ColorD itemBgColor = Colors.Honeydew.ColorShade(0.9);
		private readonly ColorD itemFgColor = Colors.Black;
		private readonly ColorD itemBgHighlightColor = Colors.Honeydew;
		private readonly ColorD itemFgHighlightColor = Colors.Red;

		public OrderListTheme() { }

		private static readonly OrderListTheme def = new OrderListTheme();
		public static OrderListTheme Default => def;

		public virtual double BackgroundBorderRadius => backgroundBorderRadius;
		public virtual ColorD BackgroundBorderColor => backgroundBorderColor;
		public virtual ColorD BackgroundColor => backgroundColor;

		public virtual double ItemBorderRadius => itemBorderRadius;
		public virtual ColorD ItemBgColor => itemBgColor;
		public virtual ColorD ItemFgColor => itemFgColor;
		public virtual ColorD ItemBgHighlightColor => itemBgHighlightColor;
		public virtual ColorD ItemFgHighlightColor => itemFgHighlightColor;
	}

	/// <summary>
	/// Each private field here shares a name with a base field but is a separate field. The base
	/// fields are still set, but the overridden properties never read them.
	/// </summary>
	public class OrderListLightTheme : OrderListTheme
	{
		private readonly ColorD backgroundBorderColor = new ColorD(
			0.7490196078431373,
			0.788235294117647,
			0.7411764705882353
			);
		private readonly ColorD backgroundColor = new ColorD(
			0.9411764705882353,
			0.984313725490196,
			0.9607843137254902
			);

		private readonly ColorD itemBgColor = new ColorD(
			0.7843137254901961,
			0.8862745098039215,
			0.7529411764705882
			);
		private readonly ColorD itemFgColor = new ColorD(
			0.16862745098039217,
			0.17647058823529413,
			0.16862745098039217
			);
		private readonly ColorD itemBgHighlightColor = Colors.Honeydew;
		private readonly ColorD itemFgHighlightColor = Colors.Red;

		public OrderListLightTheme() : base() { }

		/// <summary>
		/// Typed as OrderListTheme, so callers see it only through the base members, which the
		/// overrides here redirect.
		/// </summary>
		private static readonly OrderListTheme def = new OrderListLightTheme();
		public static OrderListTheme Instance => def;

		/// <summary>
		/// BackgroundBorderRadius and ItemBorderRadius are not overridden, so the light theme keeps
		/// the base radii.
		/// </summary>
		public override ColorD BackgroundBorderColor => backgroundBorderColor;
		public override ColorD BackgroundColor => backgroundColor;
		public override ColorD ItemBgColor => itemBgColor;
		public override ColorD ItemFgColor => itemFgColor;
		public override ColorD ItemBgHighlightColor => itemBgHighlightColor;
		public override ColorD ItemFgHighlightColor => itemFgHighlightColor;
	}

	/// <summary>
	/// Overrides the same six colors as the light variant. Its border values match the base border,
	/// so only the other five visibly differ from the base.
	/// </summary>
	public class OrderListDarkTheme : OrderListTheme
	{
		private readonly ColorD backgroundBorderColor = new ColorD(
			0.08627450980392157,
			0.08627450980392157,
			0.08627450980392157
			);
		private readonly ColorD backgroundColor = new ColorD(
			0.06666666666666667,
			0.06666666666666667,
			0.06666666666666667
			);

		private readonly ColorD itemBgColor = new ColorD(
			0.10980392156862745,
			0.10980392156862745,
			0.10980392156862745
			);
		private readonly ColorD itemFgColor = new ColorD(
			0.9607843137254902,
			0.9607843137254902,
			0.9607843137254902
			);
		/// <summary>
		/// Both variants keep the base highlight pair, so a highlighted item looks the same
		/// whichever theme is active.
		/// </summary>
		private readonly ColorD itemBgHighlightColor = Colors.Honeydew;
		private readonly ColorD itemFgHighlightColor = Colors.Red;

		public OrderListDarkTheme() : base() { }

		private static readonly OrderListTheme def = new OrderListDarkTheme();
		/// <summary>
		/// Kept separate from the light variant's instance, so each theme owns one shared object.
		/// </summary>
		public static OrderListTheme Instance => def;

		public override ColorD BackgroundBorderColor => backgroundBorderColor;
		public override ColorD BackgroundColor => backgroundColor;
		public override ColorD ItemBgColor => itemBgColor;
		public override ColorD ItemFgColor => itemFgColor;
		public override ColorD ItemBgHighlightColor => itemBgHighlightColor;
		public override ColorD ItemFgHighlightColor => itemFgHighlightColor;
	}
}

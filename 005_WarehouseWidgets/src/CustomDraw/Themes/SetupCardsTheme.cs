/*
 * Defines the color slots for a setup-card panel and fills them in two fixed palettes, light and
 * dark. The abstract class only names fifteen colors, for the container, the cards and their hover
 * state, text roles, footer and a dismiss control. Each concrete class supplies every slot from
 * its own readonly fields and exposes one shared instance through Instance. Several values are
 * identical in both palettes, so changing one of them in only one class makes the themes drift
 * apart.
 */
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw.Themes
{
	/// <summary>
	/// Every member is abstract with no default, so a new theme must supply all fifteen colors
	/// before it compiles.
	/// </summary>
	public abstract class SetupCardsTheme
	{
		public abstract ColorD ContainerBgColor { get; }
		public abstract ColorD ContainerBorderColor { get; }
		public abstract ColorD CardBgColor { get; }
		public abstract ColorD CardBorderColor { get; }
		/// <summary>
		/// The hover pair is drawn over the normal card colors, so the two palettes can share hover
		/// values while their plain card colors differ.
		/// </summary>
		public abstract ColorD CardHoverBgColor { get; }
		public abstract ColorD CardHoverBorderColor { get; }
		public abstract ColorD TitleColor { get; }
		public abstract ColorD DescriptionColor { get; }
		public abstract ColorD ActionColor { get; }
		public abstract ColorD HeaderColor { get; }
		public abstract ColorD FooterColor { get; }
		public abstract ColorD FooterHoverColor { get; }
		public abstract ColorD DismissColor { get; }
		public abstract ColorD DismissHoverBgColor { get; }
		public abstract ColorD DismissHoverColor { get; }
	}

	public class SetupCardsLightTheme : SetupCardsTheme
	{
		public SetupCardsLightTheme() { }

		/// <summary>
		/// Built by the static initializer, yet its instance field initializers below still run in
		/// the constructor, so every color is set despite appearing later in the class.
		/// </summary>
		private static readonly SetupCardsLightTheme def = new SetupCardsLightTheme();
		public static SetupCardsLightTheme Instance => def;

		/// <summary>
		/// The only slot in the light palette other than the hover pair that passes a fourth value
		/// (0.98).
		/// </summary>
		private readonly ColorD containerBgColor = new ColorD(1.0, 1.0, 1.0, 0.98);
		public override ColorD ContainerBgColor => containerBgColor;

		private readonly ColorD containerBorderColor = new ColorD(
			0.7843137254901961,
			0.7843137254901961,
			0.7843137254901961
			);
		public override ColorD ContainerBorderColor => containerBorderColor;

		private readonly ColorD cardBgColor = new ColorD(
			0.9725490196078431,
			0.9803921568627451,
			0.9725490196078431
			);
		public override ColorD CardBgColor => cardBgColor;

		private readonly ColorD cardBorderColor = new ColorD(
			0.8235294117647058,
			0.8431372549019608,
			0.8235294117647058
			);
		public override ColorD CardBorderColor => cardBorderColor;

		/// <summary>
		/// Shares its first three values with cardHoverBorderColor and differs only in the fourth,
		/// 0.12 against 0.5. The dark theme repeats both exactly.
		/// </summary>
		private readonly ColorD cardHoverBgColor = new ColorD(
			0,
			0.8352941176470589,
			0.29411764705882354,
			0.12
			);
		public override ColorD CardHoverBgColor => cardHoverBgColor;

		private readonly ColorD cardHoverBorderColor = new ColorD(
			0,
			0.8352941176470589,
			0.29411764705882354,
			0.5
			);
		public override ColorD CardHoverBorderColor => cardHoverBorderColor;

		private readonly ColorD titleColor = new ColorD(
			0.12549019607843137,
			0.12941176470588237,
			0.13725490196078433
			);
		public override ColorD TitleColor => titleColor;

		private readonly ColorD descriptionColor = new ColorD(
			0.39215686274509803,
			0.39215686274509803,
			0.39215686274509803
			);
		public override ColorD DescriptionColor => descriptionColor;

		/// <summary>
		/// Has the same values as in the dark theme, as have headerColor and both hover colors, so
		/// these read the same in either palette.
		/// </summary>
		private readonly ColorD actionColor = new ColorD(
			0,
			0.7058823529411765,
			0.23529411764705882
			);
		public override ColorD ActionColor => actionColor;

		private readonly ColorD headerColor = new ColorD(
			0,
			0.5333333333333333,
			0.1843137254901961
			);
		public override ColorD HeaderColor => headerColor;

		private readonly ColorD footerColor = new ColorD(
			0.47058823529411764,
			0.47058823529411764,
			0.47058823529411764
			);
		public override ColorD FooterColor => footerColor;

		/// <summary>
		/// In this palette hover darkens the footer, from 0.471 to 0.314 per channel. The dark
		/// palette does the opposite, from 0.510 to 0.706, so hover moves away from the background
		/// in both.
		/// </summary>
		private readonly ColorD footerHoverColor = new ColorD(
			0.3137254901960784,
			0.3137254901960784,
			0.3137254901960784
			);
		public override ColorD FooterHoverColor => footerHoverColor;

		private readonly ColorD dismissColor = new ColorD(
			0.6274509803921569,
			0.6274509803921569,
			0.6274509803921569
			);
		public override ColorD DismissColor => dismissColor;

		private readonly ColorD dismissHoverBgColor = new ColorD(
			0.8627450980392157,
			0.8627450980392157,
			0.8627450980392157
			);
		public override ColorD DismissHoverBgColor => dismissHoverBgColor;

		/// <summary>
		/// Has the same value as footerHoverColor, 0.314 per channel, so hovered footer and dismiss
		/// text match.
		/// </summary>
		private readonly ColorD dismissHoverColor = new ColorD(
			0.3137254901960784,
			0.3137254901960784,
			0.3137254901960784
			);
		public override ColorD DismissHoverColor => dismissHoverColor;
	}

	public class SetupCardsDarkTheme : SetupCardsTheme
	{
		public SetupCardsDarkTheme() { }

		/// <summary>
		/// A separate instance from the light theme. Callers pick a palette by choosing which
		/// Instance to read.
		/// </summary>
		private static readonly SetupCardsDarkTheme def = new SetupCardsDarkTheme();
		public static SetupCardsDarkTheme Instance => def;

		/// <summary>
		/// The dark container uses the same fourth value, 0.98, as the light one, so only the first
		/// three differ.
		/// </summary>
		private readonly ColorD containerBgColor = new ColorD(
			0.09803921568627451,
			0.09803921568627451,
			0.09803921568627451,
			0.98
			);
		public override ColorD ContainerBgColor => containerBgColor;

		private readonly ColorD containerBorderColor = new ColorD(
			0.25098039215686274,
			0.25098039215686274,
			0.25098039215686274
			);
		public override ColorD ContainerBorderColor => containerBorderColor;

		private readonly ColorD cardBgColor = new ColorD(
			0.17647058823529413,
			0.17647058823529413,
			0.17647058823529413
			);
		public override ColorD CardBgColor => cardBgColor;

		private readonly ColorD cardBorderColor = new ColorD(
			0.27450980392156865,
			0.27450980392156865,
			0.27450980392156865
			);
		public override ColorD CardBorderColor => cardBorderColor;

		private readonly ColorD cardHoverBgColor = new ColorD(
			0,
			0.8352941176470589,
			0.29411764705882354,
			0.12
			);
		public override ColorD CardHoverBgColor => cardHoverBgColor;

		private readonly ColorD cardHoverBorderColor = new ColorD(
			0,
			0.8352941176470589,
			0.29411764705882354,
			0.5
			);
		public override ColorD CardHoverBorderColor => cardHoverBorderColor;

		private readonly ColorD titleColor = new ColorD(
			0.9607843137254902,
			0.9607843137254902,
			0.9607843137254902
			);
		public override ColorD TitleColor => titleColor;

		private readonly ColorD descriptionColor = new ColorD(
			0.6274509803921569,
			0.6274509803921569,
			0.6274509803921569
			);
		public override ColorD DescriptionColor => descriptionColor;

		private readonly ColorD actionColor = new ColorD(
			0,
			0.7058823529411765,
			0.23529411764705882
			);
		public override ColorD ActionColor => actionColor;

		private readonly ColorD headerColor = new ColorD(
			0,
			0.5333333333333333,
			0.1843137254901961
			);
		public override ColorD HeaderColor => headerColor;

		private readonly ColorD footerColor = new ColorD(
			0.5098039215686274,
			0.5098039215686274,
			0.5098039215686274
			);
		public override ColorD FooterColor => footerColor;

		private readonly ColorD footerHoverColor = new ColorD(
			0.7058823529411765,
			0.7058823529411765,
			0.7058823529411765
			);
		public override ColorD FooterHoverColor => footerHoverColor;

		private readonly ColorD dismissColor = new ColorD(
			0.5882352941176471,
			0.5882352941176471,
			0.5882352941176471
			);
		public override ColorD DismissColor => dismissColor;

		/// <summary>
		/// Swapped with dismissHoverColor relative to the light theme: here the hover background is
		/// 0.314 and the glyph is 0.863 per channel, while light uses 0.863 and 0.314.
		/// </summary>
		private readonly ColorD dismissHoverBgColor = new ColorD(
			0.3137254901960784,
			0.3137254901960784,
			0.3137254901960784
			);
		public override ColorD DismissHoverBgColor => dismissHoverBgColor;

		/// <summary>
		/// Also equals the light theme's dismissHoverBgColor value, keeping strong contrast against
		/// the dark hover background above.
		/// </summary>
		private readonly ColorD dismissHoverColor = new ColorD(
			0.8627450980392157,
			0.8627450980392157,
			0.8627450980392157
			);
		public override ColorD DismissHoverColor => dismissHoverColor;
	}
}

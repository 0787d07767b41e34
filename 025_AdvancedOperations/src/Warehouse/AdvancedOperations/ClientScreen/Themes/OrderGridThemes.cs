using Warehouse.Component;
using Warehouse.Widgets.CustomDraw.Themes;

namespace Warehouse.AdvancedOperations.ClientScreen.Themes
{
    /// <summary>
    /// The order status board's grids: orders being prepared and orders ready, each in a light and
    /// a dark form (ClientScreenConfig.LightMode).
    /// </summary>
    public class OrderGridPreparingLightTheme : OrderGridTheme
    {
        public static OrderGridPreparingLightTheme Instance { get; } = new OrderGridPreparingLightTheme();

        public override ColorD BackgroundBorderColor => Colors.White;
        public override ColorD BackgroundTextColor => Colors.Black;
        public override ColorD ItemBgColor => Colors.Honeydew.ColorShade(0.9);
        public override ColorD ItemFgColor => Colors.Black;
    }

    public class OrderGridPreparingDarkTheme : OrderGridTheme
    {
        public static OrderGridPreparingDarkTheme Instance { get; } = new OrderGridPreparingDarkTheme();

        public override ColorD BackgroundTextColor => Colors.Honeydew;
        public override ColorD ItemBgColor => BackgroundBorderColor.ColorShade(2.5);
        public override ColorD ItemFgColor => Colors.Honeydew;
    }

    public class OrderGridReadyLightTheme : OrderGridTheme
    {
        public static OrderGridReadyLightTheme Instance { get; } = new OrderGridReadyLightTheme();

        public override ColorD BackgroundBorderColor => Colors.White;
        public override ColorD BackgroundTextColor => Colors.DarkGreen;
        public override ColorD ItemBgColor => Colors.DarkGreen;
        public override ColorD ItemFgColor => Colors.White;
    }

    public class OrderGridReadyDarkTheme : OrderGridTheme
    {
        public static OrderGridReadyDarkTheme Instance { get; } = new OrderGridReadyDarkTheme();

        public override ColorD BackgroundTextColor => Colors.Honeydew;
        public override ColorD ItemBgColor => Colors.DarkGreen;
        public override ColorD ItemFgColor => Colors.Honeydew;
    }
}

using Gtk;

namespace Warehouse.Component.ListView
{
    /// <summary>Which of a Gtk style's colours a drawing takes.</summary>
    public enum GtkColorClass
    {
        Background,
        Foreground,
        Text
    }

    /// <summary>The colours cells and custom widgets draw with.</summary>
    public abstract class Theme
    {
        public abstract GtkColors Colors { get; }

        /// <summary>The radius of the rounded frames the cells draw.</summary>
        public double CornerRadius { get; set; }

        /// <summary>The width of the frame the theme draws around a widget's area.</summary>
        public int TotalBorderWidth { get; set; } = 1;

        /// <summary>Fills the area with the style's background, or with its base (text field) colour when <paramref name="filled"/>.</summary>
        public void DrawFrameBackground (Cairo.Context context, Gdk.Rectangle area, bool filled)
        {
            context.Save ();
            Cairo.Color color = Colors.GetWidgetColor (filled ? GtkColorClass.Text : GtkColorClass.Background, filled ? StateType.Prelight : StateType.Normal);
            context.SetSourceRGBA (color.R, color.G, color.B, color.A);
            context.Rectangle (area.X, area.Y, area.Width, area.Height);
            context.Fill ();
            context.Restore ();
        }

        /// <summary>Draws the frame of <see cref="TotalBorderWidth"/> inside the area, in the style's foreground colour.</summary>
        public void DrawFrameBorder (Cairo.Context context, Gdk.Rectangle area)
        {
            context.Save ();
            Cairo.Color color = Colors.GetWidgetColor (GtkColorClass.Foreground, StateType.Normal);
            context.SetSourceRGBA (color.R, color.G, color.B, color.A);
            context.LineWidth = TotalBorderWidth;
            context.Rectangle (area.X + TotalBorderWidth / 2.0, area.Y + TotalBorderWidth / 2.0, area.Width - TotalBorderWidth, area.Height - TotalBorderWidth);
            context.Stroke ();
            context.Restore ();
        }
    }

    /// <summary>The colours of a widget's current Gtk style.</summary>
    public class GtkColors
    {
        private readonly Widget widget;

        public GtkColors (Widget widget)
        {
            this.widget = widget;
        }

        public Cairo.Color GetWidgetColor (GtkColorClass colorClass, StateType state)
        {
            Gdk.Color color = colorClass == GtkColorClass.Background ? widget.Style.Background (state) :
                colorClass == GtkColorClass.Foreground ? widget.Style.Foreground (state) : widget.Style.Text (state);
            return new Cairo.Color (color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0);
        }
    }

    /// <summary>A theme that follows a widget's Gtk style.</summary>
    public class GtkTheme : Theme
    {
        private readonly GtkColors colors;

        private GtkTheme (Widget widget)
        {
            colors = new GtkColors (widget);
        }

        public override GtkColors Colors => colors;

        public static GtkTheme CreateTheme (Widget widget)
        {
            return new GtkTheme (widget);
        }
    }
}

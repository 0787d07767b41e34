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

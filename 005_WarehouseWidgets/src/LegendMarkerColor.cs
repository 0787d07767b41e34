/*
 * Colour swatch for a legend entry: an 8x8 DrawingArea whose normal-state background is the
 * colour, framed by an etched-out Viewport inside the EventBox base.
 */
using Gdk;
using Gtk;

namespace Warehouse.Widgets
{
    public class LegendMarkerColor : LegendMarkerBase
    {
        private readonly DrawingArea colorWidget;
        /// <summary>
        /// Last assigned colour, returned by the getter.
        /// </summary>
        private Color color;

        public LegendMarkerColor(byte r, byte g, byte b)
            :
            this(new Color(r, g, b))
        {
        }

        public LegendMarkerColor(Color color)
            :
            base()
        {
            this.color = color;

            this.colorWidget = new DrawingArea();
            colorWidget.ModifyBg(StateType.Normal, color);
            colorWidget.WidthRequest = 8;
            colorWidget.HeightRequest = 8;
            colorWidget.Show();

            Viewport viewport = new Viewport();
            viewport.ShadowType = ShadowType.EtchedOut;
            viewport.Add(colorWidget);
            viewport.Show();

            this.Add(viewport);
        }

        public Color Color
        {
            get { return this.color; }
            set
            {
                this.color = value;
                // Repaints the swatch; only the Normal state is changed, so other widget states
                // keep their previous background.
                colorWidget.ModifyBg(StateType.Normal, value);
            }
        }
    }
}

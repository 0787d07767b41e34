using System;
using Gdk;
using Gtk;
using Pango;
using Color = Gdk.Color;

namespace Warehouse.Widgets
{
    /// <summary>
    /// Toggle button pairing a marker with a left-aligned, end-ellipsized label for a chart legend.
    /// </summary>
    public class LegendItem : ToggleButton
    {
        private readonly LegendMarkerBase markerWidget;
        private readonly Label labelWidget;
        private object tag;
        private readonly Table tableWidget;

        /// <summary>
        /// Color widget
        /// </summary>
        public LegendItem(Color color, String text)
            :
            this(new LegendMarkerColor(color), text)
        { }

        /// <summary>
        /// LegendItem
        /// </summary>
        /// <param name="marker"><paramref name="LegendMarkerBase" /> instance.</param>
        /// <param name="text"><paramref name="String" /> Legend text</param>
        private LegendItem(LegendMarkerBase marker, String text)
        {
            this.markerWidget = marker;
            marker.Show();

            this.labelWidget = new Label { Text = text, Ellipsize = EllipsizeMode.End };
            labelWidget.Xalign = 0;
            labelWidget.Show();

            tableWidget = new Table(1, 2, false)
            {
                ColumnSpacing = 4
            };
            // The marker column keeps its natural width and only the label column expands, so long
            // text is ellipsized instead of squeezing the marker.
            tableWidget.Attach(marker, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
            tableWidget.Attach(labelWidget, 1, 2, 0, 1, (AttachOptions)(AttachOptions.Expand | AttachOptions.Fill), (AttachOptions)(AttachOptions.Expand | AttachOptions.Fill | AttachOptions.Shrink), 0, 0);
            tableWidget.Show();

            this.Add(tableWidget);

            // No relief, so the legend entry looks flat until toggled or hovered.
            this.Relief = ReliefStyle.None;
        }

        /// <summary>
        /// Gets the marker widget
        /// </summary>
        public LegendMarkerBase Marker
        {
            get { return this.markerWidget; }
        }

        /// <summary>
        /// Gets the label widget
        /// </summary>
        public Label LabelWidget
        {
            get { return this.labelWidget; }
        }

        /// <summary>
        /// Gets the legend text. The legend text is editable.
        /// </summary>
        public string Text
        {
            get { return this.labelWidget.Text; }
            set { this.labelWidget.Text = value; }
        }

        /// <summary>
        /// Gets the table widget
        /// </summary>
        public Table TableWidget
        {
            get { return this.tableWidget; }
        }

        /// <summary>
        /// Gets or sets an object, which you can use to pass runtime data along
        /// with this widget.
        /// </summary>
        public object Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }
    }
}

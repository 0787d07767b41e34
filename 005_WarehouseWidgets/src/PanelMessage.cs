/*
 * A framed message box that shows one line of bold, italic, large text as Pango markup inside a
 * wrapping label, with a fixed default message.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Component;

namespace Warehouse.Widgets
{
    [System.ComponentModel.ToolboxItem(false)]
    public class PanelMessage : Frame
    {
        #region Members
        private readonly WrapLabel label;
        private readonly Alignment alignment;
        /// <summary>
        /// A shared style; both the default text and every later Text value are wrapped in this
        /// markup.
        /// </summary>
        private readonly PangoStyle text = new PangoStyle
        {
            Bold = true,
            Size = PangoStyle.TextSize.Large,
            Italic = true
        };
        #endregion

        #region Construction
        public PanelMessage()
        {
            label = new WrapLabel
            {
                Markup = text.GetMarkup("Selecteer bestelling"),
                LimitHeight = true
            };
            label.Show();
            // With xscale 1 and yscale 0, the label takes the full width and is vertically centred
            // at its natural height.
            alignment = new Alignment(0f, 0.5f, 1f, 0f)
            {
                LeftPadding = 3,
                RightPadding = 3
            };
            alignment.Add(label);
            alignment.Show();
            Add(alignment);
            ShadowType = ShadowType.EtchedOut;
        }
        #endregion

        #region Properties
        public string Text
        {
            // Returns the label's plain text, not the markup the setter stored.
            get { return label.Text; }
            set { label.Markup = text.GetMarkup(value); }
        }
        #endregion
    }
}

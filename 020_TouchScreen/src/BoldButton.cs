/*
 * Draws a button whose label is always big and bold, optionally with an image; both constructors
 * and later text changes build the same bold, big PangoStyle.
 */
using Warehouse.Component;
using Warehouse.Presentation;

sealed class BoldButton : Warehouse.Widgets.CustomDraw.CustomDrawButton
{
    /// <summary>
    /// Loads the image only when a path is given, then defers to the main constructor with image
    /// location -1.
    /// </summary>
    public BoldButton(object parent, string text, string imgPath):this(parent, text, imgPath != null ? FormHelper.LoadImage(imgPath).Pixbuf : null, -1)
    { }

    public BoldButton(object parent, string text=null, Gdk.Pixbuf image=null, int imageLocation=-1)
        : base(parent, text, image, imageLocation)
    {
        XContentFill = 100;
        YContentFill = 85;
        TextFitType = PangoTextSizeMeasurementCache.TextFitType.Standard;
        markup = new PangoStyle()
        {
            Text = text,
            Size = PangoStyle.TextSize.Big,
            Bold = true
        };
    }

    public override void SetChildLabelText(string text)
    {
        Markup = new PangoStyle
        {
            Text = text,
            Size = PangoStyle.TextSize.Big,
            Bold = true
        };
    }
}

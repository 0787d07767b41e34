/*
 * A toggle button that draws its label as large, bold Pango text and truncates the label when it
 * does not fit. The path-based constructor loads the image and passes its pixbuf on to the main
 * constructor. Relabelling rebuilds the same text style around the new text.
 */
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw;

internal sealed class MarkupToggleButton : CustomDrawToggleButton
{
    /// <summary>
    /// A null path skips loading, so the button is built with no image.
    /// </summary>
    public MarkupToggleButton(object parent, string text, string imagePath) : this(parent, text, imagePath == null ? null : FormHelper.LoadImage(imagePath).Pixbuf)
    {
    }

	public MarkupToggleButton(object parent, string text = null, Gdk.Pixbuf image = null) : base(parent, text, 0, 0, image, true)
	{
	    XContentFill = 100; 
	    YContentFill = 85; 
	    base.TextFitType = PangoTextSizeMeasurementCache.TextFitType.Truncate; 
	    this.markup = new PangoStyle
	    {
	        Text = text,
	        Size = PangoStyle.TextSize.Large,
	        Bold = true
	    };
	}
    
    public override void SetChildLabelText(string text)
    {
        base.Markup = new PangoStyle
        {
            Text = text, 
            Size= PangoStyle.TextSize.Large, 
            Bold = true
        };
    }
    
}

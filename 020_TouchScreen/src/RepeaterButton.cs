/*
 * Touch-screen repeater button with YContentFill set to 85, whose label text is always shown as
 * bold markup.
 */
using Gdk;
using Warehouse.Component;

internal sealed class RepeaterButton : Warehouse.Widgets.CustomDraw.CustomDrawRepeaterButton
{
	public RepeaterButton (object container, string label = null, int minimumSize = 0, int position = 0, Pixbuf image = null, int imageSize = -1) : base (container, label, minimumSize, position, image, imageSize)
	{
		this.YContentFill = 85;
	}

	public override void SetChildLabelText (string text)
	{
		// Replaces the plain label with bold styled text.
		this.Markup = new PangoStyle () { Bold = true, Text = text };
	}
}

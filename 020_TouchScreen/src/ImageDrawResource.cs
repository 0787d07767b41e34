/*
 * Paints an image into a custom-draw rectangle, scaled to fit with its aspect ratio kept, centred,
 * and clipped to that rectangle. When built from an ItemImage whose pixbuf is smaller than the
 * target in both dimensions, it fetches the larger stored version of that image once. It caches
 * that version in imgBig, and uses the original image if no larger one exists.
 */
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;

internal sealed class ImageDrawResource : Warehouse.Widgets.CustomDraw.ICustomDrawImageResource
{
	private readonly ItemImage iimg;
	private readonly Gtk.Image img;
	private Gtk.Image imgBig;

	public ImageDrawResource (Gtk.Image image)
	{
		this.img = image;
	}

	public ImageDrawResource (ItemImage iimg)
	{
		this.iimg = iimg;
		this.img = iimg.Data.LoadGtkImage ();
	}

	public void OnDraw (Warehouse.Widgets.CustomDraw.CustomDrawContext context, RectangleD rectangle)
	{
		var pb = img.Pixbuf;
		if (pb.Width < rectangle.Width && pb.Height < rectangle.Height && iimg != null) {
			if (imgBig == null) {
				var bigIimg = ItemImage.Get (iimg.ItemId, iimg.Position, true);
				imgBig = bigIimg != null ? bigIimg.Data.LoadGtkImage () : img;
			}
			pb = imgBig.Pixbuf;
		}
		var scaledSize = rectangle.Size;
		// ratio is the width the image would have at full rectangle height; e.g. rectangle
		// 200x100, pixbuf 400x100 gives 400 > 200, so height becomes 200*100/400 = 50.
		var ratio = scaledSize.Height * pb.Width / pb.Height;
		if (ratio > scaledSize.Width) {
			scaledSize.Height = scaledSize.Width * pb.Height / pb.Width;
		} else {
			scaledSize.Width = ratio;
		}
		// Nothing is drawn when either fitted side is under 10 pixels.
		if (scaledSize.Width < 10 || scaledSize.Height < 10)
			return;
		var centralized = new Cairo.PointD (rectangle.X, rectangle.Y);
		if (rectangle.Width > scaledSize.Width) {
			// Centres the image; in the 200x50 example the Y offset is (100-50)/2 = 25.
			centralized.X += (rectangle.Width - scaledSize.Width) / 2;
		}
		if (rectangle.Height > scaledSize.Height) {
			centralized.Y += (rectangle.Height - scaledSize.Height) / 2;
		}
		context.Rectangle (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		context.Clip ();
		double sx = scaledSize.Width / pb.Width;
		double sy = scaledSize.Height / pb.Height;
		using (var scaled = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, true, 8, (int)scaledSize.Width, (int)scaledSize.Height)) {
			pb.Scale (scaled, 0, 0, scaled.Width, scaled.Height, 0, 0, sx, sy, Gdk.InterpType.Hyper);
			context.SetSourcePixbuf (scaled, centralized.X, centralized.Y);
			context.Paint ();
		}
		// Clears the clip so later drawing on the shared context is not confined to this
		// rectangle.
		context.ResetClip ();
	}
}

/*
 * A non-focusable widget that paints its image inside its allocation, minus adjustable horizontal
 * and vertical padding. The image is scaled to fit with its aspect ratio kept and is centred. For
 * ItemImage sources smaller than the padded area, a larger stored version is loaded once and
 * cached, as in the custom-draw image resource. Padding changes take effect on the next expose.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;

internal sealed class ImageEventBox : Gtk.EventBox
{
	private readonly ItemImage iimg;
	private readonly Gtk.Image img;
	private Gtk.Image imgBig;
	private int borderY = 5;
	private int borderX = 5;

	/// <summary>
	/// Shared setup for both public constructors: the box never takes focus and is shown at once.
	/// </summary>
	private ImageEventBox ()
	{
		this.CanFocus = false;
		this.Show ();
	}

	public ImageEventBox (Gtk.Image image) : this ()
	{
		this.img = image;
	}

	public ImageEventBox (ItemImage iimg) : this ()
	{
		this.iimg = iimg;
		this.img = iimg.Data.LoadGtkImage ();
	}

	public int GetVerticalPadding ()
	{
		return borderY;
	}

	public void SetVerticalPadding (int value)
	{
		borderY = value;
	}

	public int GetHorizontalPadding ()
	{
		return borderX;
	}

	public void SetHorizontalPadding (int value)
	{
		borderX = value;
	}

	protected override bool OnExposeEvent (Gdk.EventExpose evnt)
	{
		base.OnExposeEvent (evnt);
		var sizeWhole = this.Allocation;
		// Negative inflation shrinks each side by the padding, e.g. a 100x80 allocation with 5/5
		// padding becomes 90x70.
		sizeWhole.Inflate (-borderX, -borderY);
		var pb = img.Pixbuf;
		if (pb.Width < sizeWhole.Width && pb.Height < sizeWhole.Height && iimg != null) {
			if (imgBig == null) {
				var bigIimg = ItemImage.Get (iimg.ItemId, iimg.Position, true);
				imgBig = bigIimg != null ? bigIimg.Data.LoadGtkImage () : img;
			}
			pb = imgBig.Pixbuf;
		}
		var scaledSize = sizeWhole.GetRectangleD ().Size;
		// Fits the pixbuf by width or by height, whichever limits first; a wide image keeps full
		// width and has its height reduced proportionally.
		var ratio = scaledSize.Height * pb.Width / pb.Height;
		if (ratio > scaledSize.Width) {
			scaledSize.Height = scaledSize.Width * pb.Height / pb.Width;
		} else {
			scaledSize.Width = ratio;
		}
		// Areas under 10 pixels on either side are skipped, but the expose is still reported as
		// handled.
		if (scaledSize.Width < 10 || scaledSize.Height < 10)
			return true;
		// Offsets start from the padding and add half of any leftover space to centre the image.
		var centralized = new Cairo.PointD (borderX, borderY);
		if (sizeWhole.Width > scaledSize.Width) {
			centralized.X += (sizeWhole.Width - scaledSize.Width) / 2;
		}
		if (sizeWhole.Height > scaledSize.Height) {
			centralized.Y += (sizeWhole.Height - scaledSize.Height) / 2;
		}
		using (var g = Gdk.CairoHelper.Create (evnt.Window)) {
			g.Rectangle (sizeWhole.X, sizeWhole.Y, sizeWhole.Width, sizeWhole.Height);
			g.Clip ();
			double sx = scaledSize.Width / pb.Width;
			double sy = scaledSize.Height / pb.Height;
			// A temporary pixbuf of the target size receives the high-quality scaled copy and is
			// disposed after painting.
			using (var scaled = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, true, 8, (int)scaledSize.Width, (int)scaledSize.Height)) {
				pb.Scale (scaled, 0, 0, scaled.Width, scaled.Height, 0, 0, sx, sy, Gdk.InterpType.Hyper);
				Gdk.CairoHelper.SetSourcePixbuf (g, scaled, centralized.X, centralized.Y);
				g.Paint ();
			}
		}

		return true;
	}
}

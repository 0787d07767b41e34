/*
 * An Image that reports a fixed size and draws its texture centered, scaled down but never up,
 * with optional rounded corners. The raw-handle constructor leaves no size and no texture, so
 * measuring and drawing fall back to Gtk.Image.
 */
using System;
using System.Drawing;
using Gdk;
using Gsk;
using Graphene;
using Cairo;
using Gtk;

namespace Warehouse.Component
{
	public class SizedImage : Gtk.Image
	{
		readonly int width;
		readonly int height;
		readonly Gdk.Texture texture;

		public float CornerRadius { get; set; }

        /// <summary>
        /// The base image gets logical when given. Paintable is then replaced by a texture of
        /// pixbuf, and width and height are the requested size, not the pixbuf's.
        /// </summary>
        public SizedImage (Pixbuf pixbuf, int width, int height, Pixbuf logical = null) : base (logical ?? pixbuf)
		{
			texture = new Texture (pixbuf);
            Paintable = texture;
            this.width = width;
			this.height = height;
		}
		
		public SizedImage (IntPtr raw) : base (raw)
		{
			// -1 means no fixed size, and texture stays null.
			width = height = -1;
		}
		
		protected override void OnMeasure (Orientation orientation, int forSize, out int minimum, out int natural, out int minimumBaseline, out int naturalBaseline)
		{
			if (width < 0) {
				base.OnMeasure (orientation, forSize, out minimum, out natural, out minimumBaseline, out naturalBaseline);
				return;
			}

			// forSize is ignored; -1 baselines mean none.
			minimum = natural = orientation is Orientation.Horizontal ? width : height;
			minimumBaseline = naturalBaseline = -1;
		}
		
		protected override void OnSnapshot (Gtk.Snapshot snapshot)
		{
			if (texture == null) {
				base.OnSnapshot (snapshot);
				return;
			}

			// For a fixed size of 100x50 in an 80x50 allocation, the scale is 0.8, which gives
			// 80x40 placed at (0, 5).
			var scale = Math.Min (1f, Math.Min ((float) Width / width, (float) Height / height));
			var w = width * scale;
			var h = height * scale;
			var rect = Rect.Alloc ();
			rect.Init ((Width - w) / 2f, (Height - h) / 2f, w, h);

            if (CornerRadius > 0)
            {
                RoundedRect clip;
                clip = new RoundedRect().InitFromRect (rect, CornerRadius);
                snapshot.PushRoundedClip (clip);
                snapshot.AppendTexture (texture, rect);
                snapshot.Pop ();
            }
            else
            {
                snapshot.AppendTexture (texture, rect);
            }
		}
	}
}

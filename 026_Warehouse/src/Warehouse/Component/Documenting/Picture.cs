using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business.Geometry;
using Warehouse.Component.Printing;

namespace Warehouse.Component.Documenting
{
	/// <summary>How a picture fills the room it is given.</summary>
	public enum SizeMode
	{
		/// <summary>Its own size, cut at the edges.</summary>
		Normal,
		/// <summary>Made as large as the room, its sides out of proportion if need be.</summary>
		Stretch,
		/// <summary>Made smaller, in proportion, when it doesn't fit; never larger.</summary>
		Fit,
		/// <summary>Made as large as fits, in proportion.</summary>
		FitBest
	}

	/// <summary>Reads the picture files and bytes that forms show.</summary>
	public class PixbufBitmap
	{
		/// <summary>The picture the bytes hold; throws when they hold none.</summary>
		public Gdk.Pixbuf Load (byte [] data)
		{
			using (var loader = new Gdk.PixbufLoader ()) {
				loader.Write (data);
				loader.Close ();
				return loader.Pixbuf ?? throw new FormatException ("Not a picture");
			}
		}
	}

	/// <summary>
	/// A picture on a form: one of the form's attachments (FileName, the template's KeyAttachment), the
	/// bytes of a bound field (SourceResource) or a resource embedded in the program (Resource, one of
	/// ResourceSources). The template element is Image.
	/// </summary>
	public class Picture : FormDrawableObject
	{
		/// <summary>The embedded pictures the parts offer, by their resource names.</summary>
		public static List<string> ResourceSources { get; } = new List<string> ();

		public string FileName { get; set; }
		public string SourceResource { get; set; }
		public string Resource { get; set; }
		public SizeMode SizeMode { get; set; } = SizeMode.Fit;

		public Picture ()
		{
		}

		public Picture (XElement element, BindableFieldsContainer fields) : base (element)
		{
			BindableFields = fields;
			FileName = (string) element.Attribute ("KeyAttachment");
			SourceResource = (string) element.Attribute ("sourceResource");
			Resource = (string) element.Attribute ("resource");
			if (Enum.TryParse ((string) element.Attribute ("sizeMode"), true, out SizeMode mode))
				SizeMode = mode;
		}

		/// <summary>A picture file as an attachment of a form, keyed by its file name; throws when the file holds no picture.</summary>
		public static FormAttachment GetAttachment (string path, PixbufBitmap bitmap)
		{
			byte [] data = File.ReadAllBytes (path);
			bitmap.Load (data).Dispose ();
			return new FormAttachment { Key = Path.GetFileName (path), Format = Path.GetExtension (path).TrimStart ('.'), Data = data };
		}

		private Form OwnerForm => TopMost as Form ?? (TopMost as Section)?.ParentForm;

		/// <summary>The bytes of the picture from the source that is set, or null.</summary>
		private byte [] GetData ()
		{
			if (!string.IsNullOrEmpty (SourceResource))
				return BindableFields? [SourceResource] as byte [];
			if (!string.IsNullOrEmpty (Resource))
				foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies ().Where (a => !a.IsDynamic))
					using (Stream stream = assembly.GetManifestResourceStream (Resource))
						if (stream != null)
							using (var data = new MemoryStream ()) {
								stream.CopyTo (data);
								return data.ToArray ();
							}
			return string.IsNullOrEmpty (FileName) ? null : OwnerForm?.Attachments.FirstOrDefault (a => a.Key == FileName)?.Data;
		}

		private Gdk.Pixbuf LoadPixbuf ()
		{
			byte [] data = GetData ();
			try {
				return data == null ? null : new PixbufBitmap ().Load (data);
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>The picture's size in the width; an empty size without a picture.</summary>
		protected override SizeD CalculateContentSize (double width)
		{
			using (Gdk.Pixbuf pixbuf = LoadPixbuf ()) {
				if (pixbuf == null)
					return new SizeD (width, 0);
				if (SizeMode == SizeMode.Normal || pixbuf.Width <= width && SizeMode == SizeMode.Fit)
					return new SizeD (width, pixbuf.Height);
				return new SizeD (width, SizeMode == SizeMode.Stretch ? pixbuf.Height : pixbuf.Height * width / pixbuf.Width);
			}
		}

		protected override void DrawContent (PointD start)
		{
			using (Gdk.Pixbuf pixbuf = LoadPixbuf ()) {
				if (pixbuf == null)
					return;
				SizeD room = ContentSize;
				double scaleX = room.Width / pixbuf.Width, scaleY = room.Height / pixbuf.Height;
				switch (SizeMode) {
				case SizeMode.Normal:
					scaleX = scaleY = 1;
					break;
				case SizeMode.Fit:
					scaleX = scaleY = Math.Min (1, Math.Min (scaleX, scaleY));
					break;
				case SizeMode.FitBest:
					scaleX = scaleY = Math.Min (scaleX, scaleY);
					break;
				}
				(DocumentHelper.DrawingProvider as DrawingProviderCairo)?.DrawImage (new RectangleD (start, room), pixbuf, scaleX, scaleY);
			}
		}

		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			element.Name = "Image";
			element.SetAttributeValue ("KeyAttachment", string.IsNullOrEmpty (FileName) ? null : FileName);
			element.SetAttributeValue ("sourceResource", string.IsNullOrEmpty (SourceResource) ? null : SourceResource);
			element.SetAttributeValue ("resource", string.IsNullOrEmpty (Resource) ? null : Resource);
			element.SetAttributeValue ("sizeMode", SizeMode);
			return element;
		}

		public override object Clone ()
		{
			Picture clone = (Picture) MemberwiseClone ();
			clone.Style = Style.Clone ();
			clone.AllocatedSize = new ObjectSize ();
			clone.Parent = null;
			return clone;
		}
	}
}

using System.Globalization;
using System.Xml.Linq;
using Warehouse.Business.Geometry;
using Warehouse.Component.Printing;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A line on a form, Thickness thick: across the room it is given, or Length long when that is set.
	/// The template's thickness and length attributes hold them.
	/// </summary>
	public abstract class Line : FormDrawableObject
	{
		public float Thickness { get; set; } = 1;

		public float? Length { get; set; }

		public float LengthValue => Length ?? 0;

		protected Line ()
		{
		}

		protected Line (XElement element) : base (element)
		{
			Thickness = (float?) element.Attribute ("thickness") ?? 1;
			Length = (float?) element.Attribute ("length");
		}

		/// <summary>Whether the line runs across the page; else it runs down.</summary>
		protected abstract bool Horizontal { get; }

		protected override SizeD CalculateContentSize (double width)
		{
			return Horizontal ? new SizeD (Length ?? width, Thickness) : new SizeD (Thickness, LengthValue);
		}

		protected override void DrawContent (PointD start)
		{
			SizeD size = ContentSize;
			var line = Horizontal ? new RectangleD (start, new SizeD (Length ?? size.Width, Thickness)) : new RectangleD (start, new SizeD (Thickness, Length ?? size.Height));
			(DocumentHelper.DrawingProvider as DrawingProviderCairo)?.FillRectangle (line, Colors.Black);
		}

		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			element.SetAttributeValue ("thickness", Thickness.ToString (CultureInfo.InvariantCulture));
			element.SetAttributeValue ("length", Length?.ToString (CultureInfo.InvariantCulture));
			return element;
		}

		public override object Clone ()
		{
			Line clone = (Line) MemberwiseClone ();
			clone.Style = Style.Clone ();
			clone.AllocatedSize = new ObjectSize ();
			clone.Parent = null;
			return clone;
		}
	}

	public class HLine : Line
	{
		public HLine ()
		{
		}

		public HLine (XElement element) : base (element)
		{
		}

		protected override bool Horizontal => true;
	}

	public class VLine : Line
	{
		public VLine ()
		{
		}

		public VLine (XElement element) : base (element)
		{
		}

		protected override bool Horizontal => false;
	}
}

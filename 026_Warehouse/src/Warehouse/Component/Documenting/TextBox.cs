using Warehouse.Business.Geometry;

namespace Warehouse.Component.Documenting
{
	/// <summary>A line of text on a form.</summary>
	public class TextBox : FormDrawableObject
	{
		public string Text { get; set; } = string.Empty;
		public ObjectFont Font { get; set; } = new ObjectFont ();
		public HorizontalAlignment HAlign { get; set; }
		public TextTrimming Trimming { get; set; } = TextTrimming.Character;

		protected override SizeD CalculateContentSize (double width)
		{
			return DocumentHelper.DrawingProvider.MeasureString (Text, Font);
		}

		public override void Draw (PointD start)
		{
			DocumentHelper.DrawingProvider.DrawString (new RectangleD (start, ActualSize), Text, Colors.Black, Font, Trimming, HAlign, false, true);
		}

		public override object Clone ()
		{
			TextBox clone = (TextBox) MemberwiseClone ();
			clone.Style = Style.Clone ();
			clone.AllocatedSize = new ObjectSize ();
			clone.Parent = null;
			return clone;
		}
	}
}

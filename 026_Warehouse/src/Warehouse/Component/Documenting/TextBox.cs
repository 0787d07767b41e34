using System;
using System.Xml.Linq;
using Warehouse.Business.Geometry;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// Text on a form: its own text, or the value of the field it is bound to (SourceField),
	/// put in the format that the field named by SourceFormat holds.
	/// </summary>
	public partial class TextBox : FormDrawableObject
	{
		public string Text { get; set; } = string.Empty;
		public string SourceField { get; set; }
		public string SourceFormat { get; set; }
		public ObjectFont Font { get; set; } = new ObjectFont ();
		public TextTrimming Trimming { get; set; } = TextTrimming.Character;

		public TextBox ()
		{
		}

		public TextBox (XElement element, BindableFieldsContainer fields) : base (element)
		{
			Text = (string) element.Attribute ("text") ?? string.Empty;
			SourceField = (string) element.Attribute ("sourceField");
			SourceFormat = (string) element.Attribute ("sourceFormat");
			Font.LoadFromString ((string) element.Attribute ("font"));
			BindableFields = fields;
		}

		/// <summary>Binds the text box to other values and has its size worked out again.</summary>
		public void RefreshBoundFields (BindableFieldsContainer fields)
		{
			BindableFields = fields;
			QueueCalculateDown ();
		}

		private string GetText ()
		{
			object value = SourceField != null ? BindableFields?[SourceField] : null;
			string text = value != null ? Convert.ToString (value) : Text;
			return SourceFormat != null && BindableFields?[SourceFormat] is string format ? string.Format (format, text) : text;
		}

		protected override SizeD CalculateContentSize (double width)
		{
			return DocumentHelper.DrawingProvider.MeasureString (GetText (), Font);
		}

		protected override void DrawContent (PointD start)
		{
			DocumentHelper.DrawingProvider.DrawString (new RectangleD (start, ContentSize), GetText (), Colors.Black, Font, Trimming, Style.HAlign, false, true);
		}

		public override object Clone ()
		{
			TextBox clone = (TextBox) MemberwiseClone ();
			clone.Style = Style.Clone ();
			clone.AllocatedSize = new ObjectSize ();
			clone.Parent = null;
			return clone;
		}

		public override XElement GetXmlElement ()
		{
			XElement element = base.GetXmlElement ();
			if (Text.Length > 0)
				element.SetAttributeValue ("text", Text);
			element.SetAttributeValue ("sourceField", SourceField);
			element.SetAttributeValue ("sourceFormat", SourceFormat);
			string font = Font.ToString ();
			if (font.Length > 0)
				element.SetAttributeValue ("font", font);
			return element;
		}
	}
}

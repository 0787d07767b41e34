using System;
using System.Xml.Linq;
using Warehouse.Business.Geometry;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// Text on a form: its own text, or the value of the field it is bound to (SourceField),
	/// put in the format that the field named by SourceFormat holds, or else in its own Format.
	/// </summary>
	public partial class TextBox : FormDrawableObject
	{
		protected string text = string.Empty;
		private string format;

		public string Text
		{
			get => text;
			set {
				text = value;
				OnPropertyChanged (nameof (UnformattedText));
			}
		}

		/// <summary>The text as it was typed, before a format is put on it.</summary>
		public string UnformattedText => text;

		/// <summary>The format (as string.Format takes it) the text is put in when no SourceFormat field gives one.</summary>
		public string Format
		{
			get => format;
			set {
				format = value;
				OnPropertyChanged (nameof (Format));
			}
		}

		/// <summary>Whether the text wraps onto more lines instead of being cut.</summary>
		public bool Wrap { get; set; }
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
			format = (string) element.Attribute ("format");
			Wrap = (bool?) element.Attribute ("wrap") ?? false;
			if (Enum.TryParse ((string) element.Attribute ("trimming"), out TextTrimming trimming))
				Trimming = trimming;
			Font.LoadFromString ((string) element.Attribute ("font"));
			BindableFields = fields;
		}

		private string GetText ()
		{
			object value = SourceField != null ? BindableFields?[SourceField] : null;
			string text = value != null ? Convert.ToString (value) : Text;
			string fieldFormat = SourceFormat != null ? BindableFields?[SourceFormat] as string : null;
			return fieldFormat != null || !string.IsNullOrEmpty (Format) ? string.Format (fieldFormat ?? Format, text) : text;
		}

		protected override SizeD CalculateContentSize (double width)
		{
			return DocumentHelper.DrawingProvider.MeasureString (GetText (), Font);
		}

		protected override void DrawContent (PointD start)
		{
			DocumentHelper.DrawingProvider.DrawString (new RectangleD (start, ContentSize), GetText (), Style.FgColor, Font, Trimming, Style.HAlign, Wrap, true);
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
			element.SetAttributeValue ("format", string.IsNullOrEmpty (Format) ? null : Format);
			if (Wrap)
				element.SetAttributeValue ("wrap", "true");
			if (Trimming != TextTrimming.Character)
				element.SetAttributeValue ("trimming", Trimming);
			string font = Font.ToString ();
			if (font.Length > 0)
				element.SetAttributeValue ("font", font);
			return element;
		}
	}
}

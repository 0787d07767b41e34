using System;
using System.Collections.Generic;
using System.Globalization;

namespace Warehouse.Component.Documenting
{
	/// <summary>The font a form object's text is drawn in.</summary>
	public class ObjectFont
	{
		public string Name { get; set; } = "Sans";
		public double Size { get; set; } = 10;
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public bool Underline { get; set; }
		public bool StrikeThrought { get; set; }
		private bool pangoString;

		/// <summary>Reads a template's font attribute, such as "size:8;italic:true" or, as Pango writes it, "Sans Bold 10".</summary>
		public void LoadFromString (string font)
		{
			if (!string.IsNullOrEmpty (font) && font.IndexOf (':') < 0) {
				using (Pango.FontDescription description = Pango.FontDescription.FromString (font)) {
					Name = description.Family ?? Name;
					Size = description.Size > 0 ? description.Size / Pango.Scale.PangoScale : Size;
					Bold = description.Weight >= Pango.Weight.Bold;
					Italic = description.Style != Pango.Style.Normal;
				}
				pangoString = true;
				return;
			}
			foreach (string pair in (font ?? string.Empty).Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
				string [] parts = pair.Split (':');
				if (parts.Length != 2)
					continue;
				string value = parts [1].Trim ();
				switch (parts [0].Trim ().ToLowerInvariant ()) {
				case "name":
					Name = value;
					break;
				case "size":
					Size = double.Parse (value, CultureInfo.InvariantCulture);
					break;
				case "bold":
					Bold = bool.Parse (value);
					break;
				case "italic":
					Italic = bool.Parse (value);
					break;
				case "underline":
					Underline = bool.Parse (value);
					break;
				case "strikethrough":
					StrikeThrought = bool.Parse (value);
					break;
				}
			}
		}

		/// <summary>The font as a template's font attribute writes it, in the form LoadFromString read; the defaults are left out of the other form.</summary>
		public override string ToString ()
		{
			if (pangoString && !Underline && !StrikeThrought)
				return FontConverter.GetPangoName (Name, Bold, Italic, Size);
			var pairs = new List<string> ();
			if (Name != "Sans")
				pairs.Add ("name:" + Name);
			if (Size != 10)
				pairs.Add ("size:" + ObjectStyle.Number (Size));
			if (Bold)
				pairs.Add ("bold:true");
			if (Italic)
				pairs.Add ("italic:true");
			if (Underline)
				pairs.Add ("underline:true");
			if (StrikeThrought)
				pairs.Add ("strikethrough:true");
			return string.Join (";", pairs);
		}

		public ObjectFont Clone ()
		{
			return (ObjectFont) MemberwiseClone ();
		}

		public Pango.FontDescription ToPangoFont ()
		{
			Pango.FontDescription font = Pango.FontDescription.FromString (Name);
			font.AbsoluteSize = Size * Pango.Scale.PangoScale;
			font.Weight = Bold ? Pango.Weight.Bold : Pango.Weight.Normal;
			font.Style = Italic ? Pango.Style.Italic : Pango.Style.Normal;
			return font;
		}
	}
}

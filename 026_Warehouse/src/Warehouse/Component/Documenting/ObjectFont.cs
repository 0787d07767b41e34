namespace Warehouse.Component.Documenting
{
	/// <summary>The font a form object's text is drawn in.</summary>
	public class ObjectFont
	{
		public string Name { get; set; } = "Sans";
		public double Size { get; set; } = 10;
		public bool Bold { get; set; }
		public bool Italic { get; set; }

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

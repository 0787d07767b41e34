namespace Warehouse.Component
{
	/// <summary>Writes a font as Pango names it in a font description ("Sans Bold Italic 10").</summary>
	public static class FontConverter
	{
		public static string GetPangoName (Documenting.ObjectFont font)
		{
			return GetPangoName (font.Name, font.Bold, font.Italic, font.Size);
		}

		public static string GetPangoName (string family, bool bold, bool italic, double size)
		{
			return family + (bold ? " Bold" : string.Empty) + (italic ? " Italic" : string.Empty) + " " + Documenting.ObjectStyle.Number (size);
		}
	}
}

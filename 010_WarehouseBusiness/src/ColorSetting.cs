namespace Warehouse.Business
{
	/// <summary>A colour kept in an entity's settings, as red, green and blue from 0 to 255.</summary>
	public struct ColorSetting
	{
		public ColorSetting (byte red, byte green, byte blue)
		{
			Red = red;
			Green = green;
			Blue = blue;
		}

		public byte Red { get; set; }

		public byte Green { get; set; }

		public byte Blue { get; set; }

		/// <summary>The colour as an entity's file keeps it: "red,green,blue".</summary>
		public override string ToString () => $"{Red},{Green},{Blue}";

		public static ColorSetting Parse (string text)
		{
			byte [] channels = text.Split (',').Select (byte.Parse).ToArray ();
			return new ColorSetting (channels [0], channels [1], channels [2]);
		}

		/// <summary>One colour gives one code: an entity's setter tells a changed colour by it.</summary>
		public override int GetHashCode () => Red << 16 | Green << 8 | Blue;
	}
}

using System;
using System.Globalization;
using System.Collections.Generic;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// The size a form object asks for: a fixed width or height, or a share (in percent) of its
	/// parent's; unset ones take what the content needs. Paddings are kept inside that size.
	/// </summary>
	public partial class ObjectStyle
	{
		/// <summary>How a container places its children (Free: where each one says).</summary>
		public enum ChildDistribution
		{
			LeftToRight,
			TopToBottom,
			Table,
			Free
		}

		public double? Width { get; set; }
		public double? Height { get; set; }
		public double? RelativeWidth { get; set; }
		public double? RelativeHeight { get; set; }
		public double HPadding { get; set; }
		public double VPadding { get; set; }
		public HorizontalAlignment HAlign { get; set; }

		/// <summary>Reads a template's style attribute, such as "width:100%;height:50;hpadding:10;halign:center".</summary>
		public void LoadFromString (string style)
		{
			foreach (string pair in (style ?? string.Empty).Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
				string [] parts = pair.Split (':');
				if (parts.Length != 2)
					continue;
				string name = parts [0].Trim ().ToLowerInvariant (), value = parts [1].Trim ();
				bool relative = value.EndsWith ("%");
				double.TryParse (value.TrimEnd ('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out double number);
				switch (name) {
				case "width":
					if (relative) RelativeWidth = number; else Width = number;
					break;
				case "height":
					if (relative) RelativeHeight = number; else Height = number;
					break;
				case "hpadding":
					HPadding = number;
					break;
				case "vpadding":
					VPadding = number;
					break;
				case "halign":
					if (Enum.TryParse (value, true, out HorizontalAlignment align))
						HAlign = align;
					break;
				}
			}
		}

		public ObjectStyle Clone ()
		{
			return (ObjectStyle) MemberwiseClone ();
		}

		/// <summary>The style as a template's style attribute writes it, the form LoadFromString reads; what is unset is left out.</summary>
		public override string ToString ()
		{
			var pairs = new List<string> ();
			if (Width.HasValue || RelativeWidth.HasValue)
				pairs.Add ("width:" + Number (Width ?? RelativeWidth.Value) + (Width.HasValue ? string.Empty : "%"));
			if (Height.HasValue || RelativeHeight.HasValue)
				pairs.Add ("height:" + Number (Height ?? RelativeHeight.Value) + (Height.HasValue ? string.Empty : "%"));
			if (HPadding != 0)
				pairs.Add ("hpadding:" + Number (HPadding));
			if (VPadding != 0)
				pairs.Add ("vpadding:" + Number (VPadding));
			if (HAlign != default (HorizontalAlignment))
				pairs.Add ("halign:" + HAlign.ToString ().ToLowerInvariant ());
			return string.Join (";", pairs);
		}

		internal static string Number (double value) => value.ToString (CultureInfo.InvariantCulture);
	}
}

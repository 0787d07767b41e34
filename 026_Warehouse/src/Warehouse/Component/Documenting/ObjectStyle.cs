using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;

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

		private double? width, height, relativeWidth, relativeHeight;
		private double hPadding, vPadding;
		private HorizontalAlignment hAlign;

		/// <summary>Raised with the name of the property that a set changed.</summary>
		public event PropertyChangedEventHandler PropertyChanged;

		public double? Width { get => width; set => Set (ref width, value, nameof (Width)); }
		public double? Height { get => height; set => Set (ref height, value, nameof (Height)); }
		public double? RelativeWidth { get => relativeWidth; set => Set (ref relativeWidth, value, nameof (RelativeWidth)); }
		public double? RelativeHeight { get => relativeHeight; set => Set (ref relativeHeight, value, nameof (RelativeHeight)); }
		public double HPadding { get => hPadding; set => Set (ref hPadding, value, nameof (HPadding)); }
		public double VPadding { get => vPadding; set => Set (ref vPadding, value, nameof (VPadding)); }
		public HorizontalAlignment HAlign { get => hAlign; set => Set (ref hAlign, value, nameof (HAlign)); }

		public static readonly ColorD DefaultBorder = new ColorD (0.0, 0, 0);
		public static readonly ColorD DefaultBackground = new ColorD (1.0, 1, 1, 0);
		public static readonly ColorD DefaultForeground = new ColorD (0.0, 0, 0);

		private double? border, spacing, innerHorizontalBorder, innerVerticalBorder, innerHSpacing, innerVSpacing;
		private float? xStart, yStart;
		private bool? hFill, vFill;
		private bool allowHBreak, allowVBreak;
		private VerticalAlignment vAlign;
		private ColorD borderColor = DefaultBorder, bgColor = DefaultBackground, fgColor = DefaultForeground;

		/// <summary>The width of the line drawn around the object, in BorderColor; none when unset.</summary>
		public double? Border { get => border; set => Set (ref border, value, nameof (Border)); }
		public ColorD BorderColor { get => borderColor; set => Set (ref borderColor, value, nameof (BorderColor)); }
		/// <summary>What the object's room is filled with, under its content.</summary>
		public ColorD BgColor { get => bgColor; set => Set (ref bgColor, value, nameof (BgColor)); }
		/// <summary>The colour of the object's text.</summary>
		public ColorD FgColor { get => fgColor; set => Set (ref fgColor, value, nameof (FgColor)); }
		/// <summary>Both paddings, when they are alike; setting it sets both.</summary>
		public double? Padding
		{
			get => HPadding == VPadding ? HPadding : (double?) null;
			set {
				if (value.HasValue)
					HPadding = VPadding = value.Value;
			}
		}
		public double? Spacing { get => spacing; set => Set (ref spacing, value, nameof (Spacing)); }
		public double? InnerHorizontalBorder { get => innerHorizontalBorder; set => Set (ref innerHorizontalBorder, value, nameof (InnerHorizontalBorder)); }
		public double? InnerVerticalBorder { get => innerVerticalBorder; set => Set (ref innerVerticalBorder, value, nameof (InnerVerticalBorder)); }
		public double? InnerHSpacing { get => innerHSpacing; set => Set (ref innerHSpacing, value, nameof (InnerHSpacing)); }
		public double? InnerVSpacing { get => innerVSpacing; set => Set (ref innerVSpacing, value, nameof (InnerVSpacing)); }
		/// <summary>Where the object starts in a container that places its children freely.</summary>
		public float? XStart { get => xStart; set => Set (ref xStart, value, nameof (XStart)); }
		public float? YStart { get => yStart; set => Set (ref yStart, value, nameof (YStart)); }
		public bool? HFill { get => hFill; set => Set (ref hFill, value, nameof (HFill)); }
		public bool? VFill { get => vFill; set => Set (ref vFill, value, nameof (VFill)); }
		public bool AllowHBreak { get => allowHBreak; set => Set (ref allowHBreak, value, nameof (AllowHBreak)); }
		public bool AllowVBreak { get => allowVBreak; set => Set (ref allowVBreak, value, nameof (AllowVBreak)); }
		public VerticalAlignment VAlign { get => vAlign; set => Set (ref vAlign, value, nameof (VAlign)); }

		private void Set<T> (ref T field, T value, string property)
		{
			if (EqualityComparer<T>.Default.Equals (field, value))
				return;
			field = value;
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (property));
		}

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
				case "valign":
					if (Enum.TryParse (value, true, out VerticalAlignment valign))
						VAlign = valign;
					break;
				case "border": Border = number; break;
				case "bordercolor": BorderColor = ParseColor (value); break;
				case "bgcolor": BgColor = ParseColor (value); break;
				case "fgcolor": FgColor = ParseColor (value); break;
				case "spacing": Spacing = number; break;
				case "innerhborder": InnerHorizontalBorder = number; break;
				case "innervborder": InnerVerticalBorder = number; break;
				case "innerhspacing": InnerHSpacing = number; break;
				case "innervspacing": InnerVSpacing = number; break;
				case "x": XStart = (float) number; break;
				case "y": YStart = (float) number; break;
				case "hfill": HFill = bool.Parse (value); break;
				case "vfill": VFill = bool.Parse (value); break;
				case "allowhbreak": AllowHBreak = bool.Parse (value); break;
				case "allowvbreak": AllowVBreak = bool.Parse (value); break;
				}
			}
		}

		public ObjectStyle Clone ()
		{
			ObjectStyle clone = (ObjectStyle) MemberwiseClone ();
			clone.PropertyChanged = null;
			return clone;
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
			if (VAlign != default (VerticalAlignment))
				pairs.Add ("valign:" + VAlign.ToString ().ToLowerInvariant ());
			var optional = new (string name, object value) [] {
				("border", Border), ("spacing", Spacing), ("innerhborder", InnerHorizontalBorder), ("innervborder", InnerVerticalBorder),
				("innerhspacing", InnerHSpacing), ("innervspacing", InnerVSpacing), ("x", XStart), ("y", YStart), ("hfill", HFill), ("vfill", VFill),
				("allowhbreak", AllowHBreak ? (object) true : null), ("allowvbreak", AllowVBreak ? (object) true : null),
				("bordercolor", BorderColor == DefaultBorder ? null : ColorText (BorderColor)), ("bgcolor", BgColor == DefaultBackground ? null : ColorText (BgColor)),
				("fgcolor", FgColor == DefaultForeground ? null : ColorText (FgColor)) };
			foreach (var (name, value) in optional)
				if (value != null)
					pairs.Add (name + ":" + (value is bool flag ? (flag ? "true" : "false") : Convert.ToString (value, CultureInfo.InvariantCulture)));
			return string.Join (";", pairs);
		}

		internal static string Number (double value) => value.ToString (CultureInfo.InvariantCulture);

		/// <summary>A colour as "#rrggbbaa".</summary>
		private static string ColorText (ColorD color) => color + ((int) Math.Round (color.A * 255)).ToString ("x2");

		private static ColorD ParseColor (string text)
		{
			uint rgba = uint.Parse (text.TrimStart ('#'), NumberStyles.HexNumber);
			return new ColorD ((byte) (rgba >> 24), (byte) (rgba >> 16), (byte) (rgba >> 8), (byte) rgba);
		}
	}
}

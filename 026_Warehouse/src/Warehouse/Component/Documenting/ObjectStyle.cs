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
			return string.Join (";", pairs);
		}

		internal static string Number (double value) => value.ToString (CultureInfo.InvariantCulture);
	}
}

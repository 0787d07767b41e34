using System.Collections.Generic;
using System.Globalization;

namespace Warehouse.Component.Documenting
{
	public partial class ObjectStyle
	{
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

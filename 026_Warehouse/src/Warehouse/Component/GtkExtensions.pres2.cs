using Gtk;

namespace Warehouse.Component
{
	public static partial class GtkExtensions
	{
		/// <summary>The text the active item of a combo shows; empty when none is active.</summary>
		public static string GetComboText (this ComboBox combo)
		{
			return combo.GetSelectedText () ?? string.Empty;
		}
	}
}

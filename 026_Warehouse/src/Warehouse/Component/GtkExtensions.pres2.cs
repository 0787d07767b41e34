using Gtk;

namespace Warehouse.Component
{
	public static partial class GtkExtensions
	{
		/// <summary>The value behind the active item of a combo filled by LoadComboBox, else its text.</summary>
		public static object GetComboValue (this ComboBox combo)
		{
			return ComponentHelper.GetComboValue (combo);
		}

		/// <summary>The text the active item of a combo shows; empty when none is active.</summary>
		public static string GetComboText (this ComboBox combo)
		{
			TreeIter iter;
			if (combo.GetActiveIter (out iter))
				return combo.Model.GetValue (iter, 0) as string ?? string.Empty;
			return (combo as ComboBoxEntry)?.Entry.Text ?? string.Empty;
		}
	}
}

using System.Collections.Generic;
using Gtk;

namespace Warehouse.Component
{
	public static partial class GtkExtensions
	{
		/// <summary>
		/// Fills a combo with pairs: each stands for its Key and shows its Value, or, with
		/// <paramref name="keyValues"/>, stands for its Value and shows its Key.
		/// </summary>
		public static void Load<TKey, TValue> (this ComboBox combo, IEnumerable<KeyValuePair<TKey, TValue>> items, bool keyValues = false)
		{
			ComponentHelper.LoadComboBox (combo, items, keyValues ? "Value" : "Key", keyValues ? "Key" : "Value");
		}
	}
}

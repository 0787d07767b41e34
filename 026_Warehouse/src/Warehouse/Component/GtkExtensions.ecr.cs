using Gtk;

namespace Warehouse.Component
{
	public static partial class GtkExtensions
	{
		/// <summary>Attaches the child to the table's cells from left to right and top to bottom, with the table's own options.</summary>
		public static void AttachLegacy (this Table table, Widget child, uint leftAttach, uint rightAttach, uint topAttach, uint bottomAttach,
			AttachOptions xoptions, AttachOptions yoptions, uint xpadding, uint ypadding)
		{
			table.Attach (child, leftAttach, rightAttach, topAttach, bottomAttach, xoptions, yoptions, xpadding, ypadding);
		}
	}
}

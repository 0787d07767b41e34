using System;
using System.Linq;
using Warehouse.Component;
using Gtk;

namespace Warehouse.Component
{
	/// <summary>
	/// Extensions para <see cref="Grid"/>. Viven junto a <see cref="GtkExtensions"/>.
	/// </summary>
	public static class GridExtensions
	{
	   /// <summary>
	   /// These are the same defaults used by the old table attach.
	   /// </summary>
	   public const AttachOptions DefaultOptions = AttachOptions.Expand | AttachOptions.Fill;

		// gtk_table_attach (GTK2) no existe en GTK4: gtk_grid_attach toma
		// (left, top, width, height) sobre un Widget. Se
		// conservan las firmas antiguas (left/right/top/bottom + AttachOptions),
		// traduciéndolas a gtk_widget_set_h/vexpand/align + margin.

		public static void AttachLegacy (this Grid grid,
			Widget child, uint leftAttach, uint rightAttach, uint topAttach, uint bottomAttach,
			AttachOptions xoptions = AttachOptions.Expand | AttachOptions.Fill,
			AttachOptions yoptions = AttachOptions.Expand | AttachOptions.Fill,
			uint xpadding = 0, uint ypadding = 0)
		{
			ApplyOptions(child, xoptions, yoptions, xpadding, ypadding);
			// A right or bottom edge at or before the left or top edge still gets a span of one
			// cell. For example, (2,2) becomes width 1.
			grid.Attach(child,
				(int)leftAttach, (int)topAttach,
				Math.Max(1, (int)(rightAttach - leftAttach)), Math.Max(1, (int)(bottomAttach - topAttach)));
				
			// Expanding children would otherwise spread expand up through the grid and make the
			// grid take extra space.
			StopExpandPropagation(grid);
		}

		public static void AttachLegacy (this Grid grid,
			Widget child, int leftAttach, int rightAttach, int topAttach, int bottomAttach,
			AttachOptions xoptions = AttachOptions.Expand | AttachOptions.Fill,
			AttachOptions yoptions = AttachOptions.Expand | AttachOptions.Fill,
			int xpadding = 0, int ypadding = 0)
		{
			ApplyOptions(child, xoptions, yoptions, (uint)xpadding, (uint)ypadding);
			grid.Attach(child,
				leftAttach, topAttach,
				Math.Max(1, rightAttach - leftAttach), Math.Max(1, bottomAttach - topAttach));
				
			StopExpandPropagation(grid);
		}

		public static void ApplyOptions(Widget child,
			AttachOptions xoptions, AttachOptions yoptions, uint xpadding, uint ypadding)
		{
			child.Hexpand = (xoptions & AttachOptions.Expand) != 0;
			// Fill = estirar a la celda (align FILL); sin Fill, el hijo se centra en la celda.
			child.Halign = (xoptions & AttachOptions.Fill) != 0 ? Align.Fill : Align.Center;
			child.Vexpand = (yoptions & AttachOptions.Expand) != 0;
			child.Valign = (yoptions & AttachOptions.Fill) != 0 ? Align.Fill : Align.Center;

			if (xpadding > 0)
			{
				// The old padding applied to both sides, so the same margin is set on the start
				// and the end.
				child.MarginStart = (int)xpadding;
				child.MarginEnd = (int)xpadding;
			}

			if (ypadding > 0)
			{
				child.MarginTop = (int)ypadding;
				child.MarginBottom = (int)ypadding;
			}
		}

		/// <summary>
		/// Tras <see cref="AttachLegacy"/>: fija el expand del grid en
		/// falso solo si el consumidor no lo declaró (HexpandSet/VexpandSet).
		/// </summary>
		public static void StopExpandPropagation(Grid grid)
		{
			if (!grid.HexpandSet) grid.Hexpand = false;
			if (!grid.VexpandSet) grid.Vexpand = false;
		}

		// Conteo de fila/columna de un grid.
		public static uint RowCount (this Grid grid)
		{
			uint rows = 0;
			int column, row, width, height;
			foreach (Widget child in grid.Children) {
				grid.QueryChild (child, out column, out row, out width, out height);
				// The count is the largest row+height, so a child at row 3 that spans 2 rows gives
				// 5 rows, and an empty grid gives 0.
				rows = Math.Max (rows, (uint)(row + height));
			}
			return rows;
		}

		public static uint ColumnCount (this Grid grid)
		{
			uint columns = 0;
			int col, row, cols, rows;
			foreach (Widget child in grid.Children) {
				grid.QueryChild (child, out col, out row, out cols, out rows);
				columns = Math.Max (columns, (uint)(col + cols));
			}
			return columns;
		}

		public static void RemoveAllChildren(this Grid grid)
		{
            // The children are copied first because removing them changes the collection being
            // walked.
            foreach (var child in grid.Children.ToArray())
				grid.Remove(child);
		}
	}
}

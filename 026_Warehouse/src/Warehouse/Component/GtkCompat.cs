using System;
using Gtk;
using Cairo;
using AColor = Gdk.Rgba;

namespace Warehouse.Component
{
	public static class GtkCompat
	{
		//Dibuja vía Cairo dentro de un snapshot de GTK4 (el Context de Cairo solo existe
		// durante gtk_snapshot_append_cairo): contexto y rectángulo cubren el
		// widget, mismo modelo que el DrawingArea cairo de GTK2.
		public static void DrawCairo (Widget widget, Snapshot snapshot, Func<Context, bool> onDrawn)
		{
			// Nothing is drawn when the widget has not been allocated a size yet.
			var width = widget.Width;
			var height = widget.Height;

			if (width <= 0 || height <= 0)
				return;

			var bounds = Graphene.Rect.Alloc ();
			bounds.Init (0, 0, width, height);

			// The Cairo context is disposed as soon as the callback returns. It must not be kept,
			// because it is valid only while appending to the snapshot.
			using (var cairo = snapshot.AppendCairo (bounds))
				onDrawn (cairo);
		}

		//Umbral de arrastre de GTK4: gtk-dnd-drag-threshold de los Settings
		// (8 px si no se puede leer).
		public static int DragThreshold {
			get {
				try {
					// The 8-pixel fallback also applies when no default Settings object exists.
					return Settings.Default?.GtkDndDragThreshold ?? 8;
				} catch {
					return 8;
				}
			}
		}

		//gtk_drag_check_threshold (ausente en gtk-sharp): true cuando el puntero se movió más del umbral
		// de arrastre respecto del punto donde se apretó.
		public static bool DragCheckThreshold (this Widget widget, int startX, int startY, int currentX, int currentY)
		{
			int threshold = DragThreshold;
			// The comparison is strict: moving exactly the threshold does not count as a drag.
			return Math.Abs (currentX - startX) > threshold || Math.Abs (currentY - startY) > threshold;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business.Geometry;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// A layout widget that only hosts drawables: it places them with its callback, or like a
	/// <see cref="CustomDrawableContainer"/> by its <see cref="Options"/>, and draws them.
	/// </summary>
	public class EmptyLayout : LayoutBase
	{
		private readonly Action<RectangleD, EmptyLayout, CustomDrawContext> onChildrenArrange;
		private bool recalculateWindowSizesRequested = true;
		private uint resizeIdle;

		public EmptyLayout (Action<RectangleD, EmptyLayout, CustomDrawContext> onChildrenArrange, bool enableCardScanning)
			: base (enableCardScanning)
		{
			this.onChildrenArrange = onChildrenArrange;
		}

		public List<CustomDrawable> Drawables { get; } = new List<CustomDrawable> ();

		/// <summary>Disposes the drawables on the layout (each takes itself out of it).</summary>
		public void DisposeDrawables ()
		{
			foreach (CustomDrawable drawable in Drawables.ToList ())
				drawable.Dispose ();
		}

		public ContainerOptions Options { get; set; } = new ContainerOptions ();

		public void QueueRecalculateWindowSizes ()
		{
			recalculateWindowSizesRequested = true;
			QueueDrawIdle ();
		}

		/// <summary>
		/// Asks for a new size once the main loop is idle.
		/// </summary>
		public void QueueResizeIdle ()
		{
			if (resizeIdle != 0)
				return;
			resizeIdle = GLib.Idle.Add (() => {
				resizeIdle = 0;
				QueueResize ();
				return false;
			});
		}

		protected override void OnSizeRequested (ref Requisition requisition)
		{
			base.OnSizeRequested (ref requisition);
			if (onChildrenArrange != null)
				return;
			using (CustomDrawContext context = CreateMeasuringContext ()) {
				SizeI size = CustomDrawableContainer.MeasureChildren (Drawables, Options, context, null);
				requisition.Width = size.Width;
				requisition.Height = size.Height;
			}
		}

		protected override void OnSizeAllocated (Gdk.Rectangle allocation)
		{
			base.OnSizeAllocated (allocation);
			recalculateWindowSizesRequested = true;
		}

		protected override void OnDraw (CustomDrawContext context)
		{
			if (recalculateWindowSizesRequested) {
				recalculateWindowSizesRequested = false;
				RectangleD area = Allocation.GetRectangleD ();
				if (onChildrenArrange != null)
					onChildrenArrange (area, this, context);
				else
					CustomDrawableContainer.ArrangeChildren (Drawables, area, context, Options);
			}
			foreach (CustomDrawable drawable in Drawables.ToList ())
				if (drawable.Visible)
					drawable.OnDraw (context);
		}

		protected override void OnUnrealized ()
		{
			if (resizeIdle != 0) {
				GLib.Source.Remove (resizeIdle);
				resizeIdle = 0;
			}
			base.OnUnrealized ();
		}
	}
}

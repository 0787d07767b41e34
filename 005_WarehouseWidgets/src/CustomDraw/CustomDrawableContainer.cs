using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business.Geometry;

namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// A drawable that holds other drawables. Without a callback of its own it places its visible
	/// children in a row (Options.IsHorizontal), a column (Options.IsVertical) or, with neither,
	/// each over the whole allocation, and passes the pointer events of its parent on to them.
	/// </summary>
	public class CustomDrawableContainer : CustomDrawable
	{
		private readonly Action<RectangleD, CustomDrawableContainer, CustomDrawContext> onChildrenArrange;
		private readonly Func<CustomDrawContext, SizeI> onGetMinimalSize;

		public event MotionNotifyEventHandler MotionNotifyEvent;
		public event ButtonPressEventHandler ButtonPressEvent;
		public event ButtonReleaseEventHandler ButtonReleaseEvent;
		public event EventHandler Unrealized;
		public event EventHandler Hidden;

		public CustomDrawableContainer (object parent, Action<RectangleD, CustomDrawableContainer, CustomDrawContext> onChildrenArrange = null, Func<CustomDrawContext, SizeI> onGetMinimalSize = null)
			: base (parent)
		{
			this.onChildrenArrange = onChildrenArrange;
			this.onGetMinimalSize = onGetMinimalSize;
		}

		public List<CustomDrawable> Drawables { get; } = new List<CustomDrawable> ();

		public ContainerOptions Options { get; set; } = new ContainerOptions ();

		/// <summary>
		/// Marks this container and the ones above it to be laid out again, and redraws.
		/// </summary>
		public new void QueueRecalculateWindowSizes ()
		{
			base.QueueRecalculateWindowSizes (true);
			QueueDrawIdle ();
		}

		public override SizeI GetMinimalSize (CustomDrawContext context, double? width = null)
		{
			minimalSizeWidth = width;
			minimalSize = onGetMinimalSize != null ? onGetMinimalSize (context) : MeasureChildren (Drawables, Options, context, width);
			return GetEnsuredMinimalSize ();
		}

		protected override void RecalculateWindowSizes (CustomDrawContext context)
		{
			if (Allocation == RectangleD.Empty)
				return;
			recalculateWindowSizesRequested = false;
			if (onChildrenArrange != null)
				onChildrenArrange (Allocation, this, context);
			else
				ArrangeChildren (Drawables, Allocation, context, Options);
		}

		/// <summary>Disposes the drawables in the container (each takes itself out of it).</summary>
		public void DisposeDrawables ()
		{
			foreach (CustomDrawable drawable in Drawables.ToList ())
				drawable.Dispose ();
		}

		public override void OnDraw (CustomDrawContext context)
		{
			if (!Visible)
				return;
			if (recalculateWindowSizesRequested)
				RecalculateWindowSizes (context);
			foreach (CustomDrawable drawable in Drawables.ToList ())
				if (drawable.Visible)
					drawable.OnDraw (context);
		}

		protected override void OnMotionNotifyEvent (object o, MotionNotifyEventArgs args)
		{
			base.OnMotionNotifyEvent (o, args);
			if (Visible)
				MotionNotifyEvent?.Invoke (o, args);
		}

		protected override void OnButtonPressEvent (object o, ButtonPressEventArgs args)
		{
			base.OnButtonPressEvent (o, args);
			if (Visible)
				ButtonPressEvent?.Invoke (o, args);
		}

		protected override void OnButtonReleaseEvent (object o, ButtonReleaseEventArgs args)
		{
			base.OnButtonReleaseEvent (o, args);
			if (Visible)
				ButtonReleaseEvent?.Invoke (o, args);
		}

		protected override void OnUnrealized (object sender, EventArgs e)
		{
			base.OnUnrealized (sender, e);
			Unrealized?.Invoke (sender, e);
		}

		protected override void OnHidden (object sender, EventArgs e)
		{
			base.OnHidden (sender, e);
			Hidden?.Invoke (sender, e);
		}

		#region Layout of children

		/// <summary>
		/// The size the visible children need, paddings and spacings included, laid out the way
		/// <paramref name="options"/> says. With a width, a column measures its children at it.
		/// </summary>
		internal static SizeI MeasureChildren (IEnumerable<CustomDrawable> drawables, ContainerOptions options, CustomDrawContext context, double? width)
		{
			List<CustomDrawable> visible = drawables.Where (d => d.Visible).ToList ();
			if (visible.Count == 0)
				return SizeI.Empty;
			double totalWidth = 0, totalHeight = 0;
			foreach (CustomDrawable drawable in visible) {
				double? childWidth = options.IsVertical || !options.IsHorizontal ? width - drawable.Packing.PaddingHorizontal : null;
				SizeI size = drawable.GetMinimalSize (context, childWidth);
				double w = size.Width + drawable.Packing.PaddingHorizontal;
				double h = size.Height + drawable.Packing.PaddingVertical;
				if (options.IsHorizontal && !options.IsVertical) {
					totalWidth += w;
					totalHeight = Math.Max (totalHeight, h);
				} else if (options.IsVertical) {
					totalWidth = Math.Max (totalWidth, w);
					totalHeight += h;
				} else {
					totalWidth = Math.Max (totalWidth, w);
					totalHeight = Math.Max (totalHeight, h);
				}
			}
			if (options.IsHorizontal && !options.IsVertical)
				totalWidth += options.HorizontalSpacing * (visible.Count - 1);
			else if (options.IsVertical)
				totalHeight += options.VerticalSpacing * (visible.Count - 1);
			return new SizeI ((int) Math.Ceiling (totalWidth), (int) Math.Ceiling (totalHeight));
		}

		internal static void ArrangeChildren (IEnumerable<CustomDrawable> drawables, RectangleD area, CustomDrawContext context, ContainerOptions options)
		{
			List<CustomDrawable> visible = drawables.Where (d => d.Visible).ToList ();
			if (options.IsHorizontal && !options.IsVertical)
				ArrangeChildrenHorizontally (visible, area, context, options.HorizontalSpacing);
			else if (options.IsVertical)
				ArrangeChildrenVertically (visible, area, context, options.VerticalSpacing);
			else
				foreach (CustomDrawable drawable in visible)
					drawable.Allocation = drawable.Packing.CutPadding (area);
		}

		/// <summary>
		/// Places <paramref name="children"/> side by side in <paramref name="area"/>, each at its
		/// minimal width; what is left goes to the children that expand in width.
		/// </summary>
		protected internal static void ArrangeChildrenHorizontally (IList<CustomDrawable> children, RectangleD area, CustomDrawContext context, double spacing)
		{
			SizeI [] sizes = children.Select (c => c.GetMinimalSize (context)).ToArray ();
			RectangleD [] cells = area.SplitHorizontally (children.Count, spacing,
				i => sizes [i].Width + children [i].Packing.PaddingHorizontal,
				i => children [i].Packing.ExpandWidth ? double.MaxValue : 0);
			for (int i = 0; i < children.Count; i++)
				children [i].Allocation = children [i].Packing.CutPadding (cells [i]);
		}

		/// <summary>
		/// Places <paramref name="children"/> one below another in <paramref name="area"/>, each at
		/// the height it needs for the area's width; what is left goes to the children that expand
		/// in height.
		/// </summary>
		protected internal static void ArrangeChildrenVertically (IList<CustomDrawable> children, RectangleD area, CustomDrawContext context, double spacing)
		{
			SizeI [] sizes = children.Select (c => c.GetMinimalSize (context, area.Width - c.Packing.PaddingHorizontal)).ToArray ();
			RectangleD [] cells = area.SplitVertically (children.Count, spacing,
				i => sizes [i].Height + children [i].Packing.PaddingVertical,
				i => children [i].Packing.ExpandHeight ? double.MaxValue : 0);
			for (int i = 0; i < children.Count; i++)
				children [i].Allocation = children [i].Packing.CutPadding (cells [i]);
		}

		#endregion
	}
}

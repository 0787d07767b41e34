/*
 * A clipped container that lays its children out at their full size and draws them shifted by a
 * scroll offset (virtualX, virtualY) set by dragging. When a layout is requested, OnDraw grows the
 * allocation to the children's minimal height, lays them out, restores the allocation and saves
 * each child's result in OriginalAllocation. Every draw then offsets those rectangles. A button
 * press records the pointer's root-window position and the current offset. Motion past a 5-pixel
 * threshold turns the drag distance into the offset, horizontally only with AllowHScroll. Release,
 * hiding, unrealizing or leaving the area ends the drag.
 */
using System;
using Gdk;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Cairo;
using Point = Gdk.Point;

namespace Warehouse.Widgets.CustomDraw
{
	public class CustomDrawScrollView : CustomDrawableContainer
	{
		public const int V_SCROLL_THRESHOLD = 5;
		public const int H_SCROLL_THRESHOLD = 5;
		int virtualY;
		int virtualX;
		bool hasDrawn;
		int borderRadius;
		int minVirtualHeight;
		int minVirtualWidth;
		bool allowHScroll;
		CairoCorners corners;
		Point mousePoint;
		int yBeforeMove;
		bool verticalIsMoving;
		int xBeforeMove;
		bool horizontalIsMoving;
		public CustomDrawScrollView(object parent) : base(parent)
		{
		}
		public int BorderRadius
		{
			get
			{
				return borderRadius;
			}
			set
			{
				borderRadius = value;
			}
		}
		public int MinVirtualHeight
		{
			get
			{
				return minVirtualHeight;
			}
			set
			{
				minVirtualHeight = value;
			}
		}
		public int MinVirtualWidth
		{
			get
			{
				return minVirtualWidth;
			}
			set
			{
				minVirtualWidth = value;
			}
		}
		public bool AllowHScroll
		{
			get
			{
				return allowHScroll;
			}
			set
			{
				allowHScroll = value;
			}
		}
		public CairoCorners Corners
		{
			get
			{
				return corners;
			}
			set
			{
				corners = value;
			}
		}
		public override SizeI GetMinimalSize(CustomDrawContext context, double? width = null)
		{
			var result = base.GetMinimalSize(context, width);
			// The minimal height is always 10, so the view can be much shorter than its content
			// and scroll it.
			result.Height = 10;
			return result;
		}
		public override void OnDraw(CustomDrawContext context)
		{
			if(!Visible)
				return;
			if(recalculateWindowSizesRequested)
			{
				var minimalSize = base.GetMinimalSize(context, Allocation.Width);
				var original = Allocation;
				if(minimalSize.Height > original.Height)
				{
					var newAllocation = original;
					newAllocation.Height = minimalSize.Height;
					Allocation = newAllocation;
				}
				RecalculateWindowSizes(context);
				Allocation = original;
				// The laid-out rectangles are kept separately because the draw loop below
				// overwrites Allocation with shifted copies every frame.
				foreach(var item in Drawables)
					item.OriginalAllocation = item.Allocation;
			}
			if(Drawables.Count == 0)
				return;
			// Save/Restore in finally undoes the rounded clip even if a child's draw throws.
			context.Context.Save();
			try
			{
				RectangleD myRect = Allocation;
				context.RoundedRectangle(myRect, BorderRadius, Corners, false);
				context.Clip();
				// During a drag the view may overscroll by 10% of its size: a height of 300 gives
				// a gap of 30, so virtualY stops at -30. With no drag the gap is 0, so the offset
				// snaps back to 0 on the next draw.
				var gap = mousePoint == Point.Zero ? 0 : (int)myRect.Height * 10 / 100;
				if(virtualY < -gap)
					virtualY = -gap;
				var horizontalGap = mousePoint == Point.Zero ? 0 : (int)myRect.Width * 10 / 100;
				if(virtualX < -horizontalGap)
					virtualX = -horizontalGap;
				// The content extent starts at the view's origin with the minimum virtual size and
				// is unioned with each child's laid-out rectangle.
				var virtualRect = new RectangleD(myRect.X, myRect.Y, MinVirtualWidth, MinVirtualHeight);
				foreach(var item in Drawables)
					virtualRect.Union(item.OriginalAllocation);
				var height = virtualRect.Height + gap;
				// Scrolling past the end pulls the offset back so the content's end meets the
				// view's end. Example: content 500, view 300, no drag, virtualY 260: 500 < 560, so
				// virtualY becomes 200.
				if(height < virtualY + myRect.Height && virtualY > 0)
					virtualY = Math.Max(0, (int)(height - myRect.Height));
				var width = virtualRect.Width + horizontalGap;
				if(width < virtualX + myRect.Width && virtualX > 0)
					virtualX = Math.Max(0, (int)(width - myRect.Width));
				foreach(var item in Drawables)
				{
					var rect = item.OriginalAllocation;
					rect.Offset(-virtualX, -virtualY);
					item.Allocation = rect;
					item.OnDraw(context);
				}
				context.ResetClip();
			}
			finally
			{
				context.Context.Restore();
			}
			// hasDrawn gates OnButtonPressEvent, so a drag cannot start before the first draw.
			hasDrawn = true;
		}
		protected override void OnMotionNotifyEvent(object o, Gtk.MotionNotifyEventArgs args)
		{
			base.OnMotionNotifyEvent(o, args);
			if(mousePoint == Point.Zero)
				return;
			// Leaving the events area ends the drag.
			if(!EventsAllocation.Contains(args.Event.X, args.Event.Y))
			{
				RemoveMousepoint();
				return;
			}
			// Root-window pointer coordinates match what the press recorded, unlike the event's
			// local coordinates.
			Gdk.Display.Default.GetPointer(out int rootX, out int rootY);
			// Once moving, every motion updates the offset. Before that, the pointer must move
			// more than V_SCROLL_THRESHOLD from the press point. Offset = start offset minus
			// displacement: from offset 100, dragging up by 50 gives 150.
			if(verticalIsMoving || !verticalIsMoving && Math.Abs(rootY - mousePoint.Y) > V_SCROLL_THRESHOLD)
			{
				virtualY = yBeforeMove - rootY + mousePoint.Y;
				verticalIsMoving = true;
			}
			if(AllowHScroll)
			{
				if(horizontalIsMoving || !horizontalIsMoving && Math.Abs(rootX - mousePoint.X) > H_SCROLL_THRESHOLD)
				{
					virtualX = xBeforeMove - rootX + mousePoint.X;
					horizontalIsMoving = true;
				}
			}
			QueueDrawIdle();
		}
		protected override void OnButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
		{
			base.OnButtonPressEvent(o, args);
			if(!hasDrawn || !EventsAllowed || !Sensitive || !Visible || args.Event.Type != EventType.ButtonPress
				|| !EventsAllocation.Contains(args.Event.X, args.Event.Y))
				return;
			Gdk.Display.Default.GetPointer(out int rootX, out int rootY);
			mousePoint = new Point(rootX, rootY);
			yBeforeMove = virtualY;
			verticalIsMoving = false;
			if(AllowHScroll)
			{
				xBeforeMove = virtualX;
				horizontalIsMoving = false;
			}
			// RetVal = true marks the press as handled.
			args.RetVal = true;
			QueueDrawIdle();
		}
		protected override void OnButtonReleaseEvent(object o, Gtk.ButtonReleaseEventArgs args)
		{
			base.OnButtonReleaseEvent(o, args);
			// The drag ends before the checks, so a release anywhere stops scrolling.
			RemoveMousepoint();
			if(!hasDrawn || !EventsAllowed || !Sensitive || !Visible || args.Event.Type != EventType.ButtonRelease
				|| !EventsAllocation.Contains(args.Event.X, args.Event.Y))
				return;
			args.RetVal = true;
			QueueDrawIdle();
		}
		protected override void OnVisibilityChanged(bool visible)
		{
			base.OnVisibilityChanged(visible);
			// Hiding resets hasDrawn, so presses are ignored again until the next draw.
			if(!visible)
				hasDrawn = false;
		}
		protected override void OnHidden(object sender, EventArgs e)
		{
			base.OnHidden(sender, e);
			RemoveMousepoint();
		}
		protected override void OnUnrealized(object sender, EventArgs e)
		{
			base.OnUnrealized(sender, e);
			RemoveMousepoint();
		}
		void RemoveMousepoint()
		{
			// Point.Zero stands for no drag in progress. Clearing it queues a draw so the
			// overscroll gap drops to zero and the offset is clamped again.
			if(mousePoint == Point.Zero)
				return;
			mousePoint = Point.Zero;
			QueueDrawIdle();
		}
	}
}

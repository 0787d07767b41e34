/*
 * Lays out the visible children in rows from left to right, starting a new row when the next child
 * would go past the available width. GetMinimalSize runs this wrapping for the width it is given
 * and caches the result in minimalSize; with no width, each child gets a row of its own.
 * RecalculateWindowSizes runs the same wrapping against the allocated width, stops at the first
 * row that goes past the allocated height, and passes each kept row to
 * ArrangeChildrenHorizontally. Both count each child's minimal size plus its padding, and the
 * spacings from Options.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Business.Geometry;

namespace Warehouse.Widgets.CustomDraw
{
	public class CustomDrawOverflowPanel : CustomDrawableContainer
	{
		public CustomDrawOverflowPanel(object parent, Action<RectangleD, CustomDrawableContainer, CustomDrawContext> onChildrenArrange = null, Func<CustomDrawContext, SizeI> onGetMinimalSize = null) : base(parent, onChildrenArrange, onGetMinimalSize)
		{
		}
		public override SizeI GetMinimalSize(CustomDrawContext context, double? width = null)
		{
			var actualDrawables = Drawables.Where(a => a.Visible).ToList();
			// With no visible children the panel still reports 10x10 instead of zero.
			if(actualDrawables.Count == 0)
			{
				this.minimalSize = new SizeI(10, 10);
				return GetEnsuredMinimalSize();
			}
			var minimalSize = actualDrawables.Select(a => a.GetMinimalSize(context)).ToList();
			double cWidth;
			double cHeight = 0;
			double actualWidth = 0;
			for(int i = 0; i < actualDrawables.Count; i++)
			{
				var currentRow = new List<CustomDrawable>();
				cWidth = 0;
				var rowHeight = 0d;
				for(; i < actualDrawables.Count; i++)
				{
					if(currentRow.Count > 0)
						cWidth += Options.HorizontalSpacing;
					cWidth += minimalSize[i].Width;
					cWidth += actualDrawables[i].Packing.PaddingHorizontal;
					// A null width never compares greater, so there is no wrapping then. Otherwise
					// the child that overflows is pushed back with i-- so the outer loop's i++
					// starts the next row with it. Example: width 100, spacing 5, three children
					// 40 wide: 40, then 85, then 130 > 100, so the third starts row two. A single
					// child wider than the row is still placed.
					if(cWidth > width && currentRow.Count > 0)
					{
						i--;
						break;
					}
					if(rowHeight < minimalSize[i].Height + actualDrawables[i].Packing.PaddingVertical)
						rowHeight = minimalSize[i].Height + actualDrawables[i].Packing.PaddingVertical;
					actualWidth = Math.Max(cWidth, actualWidth);
					currentRow.Add(actualDrawables[i]);
					if(width == null)
						break;
				}
				// A child wider than the whole width takes a row of its own, so no row stays
				// empty; an empty one would end the measuring.
				if(currentRow.Count == 0)
					break;
				if(cHeight > 0)
					cHeight += Options.VerticalSpacing;
				cHeight += rowHeight;
			}
			// Width is the widest row and height is rows plus vertical spacing, both cut down to
			// int.
			this.minimalSize = new SizeI((int)actualWidth, (int)cHeight);
			return GetEnsuredMinimalSize();
		}
		protected override void RecalculateWindowSizes(CustomDrawContext context)
		{
			var allocation = Allocation;
			// These early returns leave recalculateWindowSizesRequested set.
			if(allocation == RectangleD.Empty)
				return;
			var actualDrawables = Drawables.Where(a => a.Visible).ToList();
			if(actualDrawables.Count == 0)
				return;
			recalculateWindowSizesRequested = false;
			var minimalSize = actualDrawables.Select(a => a.GetMinimalSize(context)).ToList();
			var rows = new List<List<CustomDrawable>>();
			var heights = new List<double>();
			double cWidth;
			double cHeight = 0;
			for(int i = 0; i < actualDrawables.Count; i++)
			{
				var currentRow = new List<CustomDrawable>();
				cWidth = 0;
				var rowHeight = 0d;
				for(; i < actualDrawables.Count; i++)
				{
					if(currentRow.Count > 0)
						cWidth += Options.HorizontalSpacing;
					cWidth += minimalSize[i].Width;
					cWidth += actualDrawables[i].Packing.PaddingHorizontal;
					if(cWidth > allocation.Width && currentRow.Count > 0)
					{
						i--;
						break;
					}
					if(rowHeight < minimalSize[i].Height + actualDrawables[i].Packing.PaddingVertical)
						rowHeight = minimalSize[i].Height + actualDrawables[i].Packing.PaddingVertical;
					currentRow.Add(actualDrawables[i]);
				}
				if(rows.Count > 0)
					cHeight += Options.VerticalSpacing;
				cHeight += rowHeight;
				// The first row that goes past the allocated height is dropped, and so are all
				// rows after it; only rows already added are arranged.
				if(cHeight > allocation.Height)
					break;
				rows.Add(currentRow);
				heights.Add(rowHeight);
			}
			double y = 0;
			for(int i = 0; i < rows.Count; i++)
			{
				// Each row gets the full allocated width and its own height, stacked downward with
				// VerticalSpacing between rows.
				ArrangeChildrenHorizontally(rows[i], new RectangleD(allocation.X, allocation.Y + y, allocation.Width, heights[i]), context, Options.HorizontalSpacing);
				y += Options.VerticalSpacing;
				y += heights[i];
			}
		}
	}
}

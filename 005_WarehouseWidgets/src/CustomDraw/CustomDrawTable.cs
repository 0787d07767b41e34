/*
 * Lays out visible child drawables on a grid, where each child's Packing gives its starting column
 * and row, its span, its padding and whether it expands. Both methods first shrink the grid to
 * only the columns and rows where at least one visible child starts. They then size each column
 * from its single-span children and widen the last column of a span when a spanning child needs
 * more room. GetMinimalSize turns these sizes plus spacing into the container's minimal size,
 * while RecalculateWindowSizes splits the current Allocation into columns and rows and gives each
 * child the rectangle covering its span, minus padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Geometry;
using Warehouse.Data;

namespace Warehouse.Widgets.CustomDraw
{
	public class CustomDrawTable: CustomDrawableContainer
	{
		public CustomDrawTable (object parent, Action<RectangleD, CustomDrawableContainer, CustomDrawContext> onChildrenArrange = null, Func<CustomDrawContext, SizeI> onGetMinimalSize = null)
			: base (parent, onChildrenArrange, onGetMinimalSize)
		{
		}

		#region CustomDrawable implementation


		/// <summary>
		/// When width is given, row heights are measured with each child's share of that width, so
		/// wrapping content can report its real height; without it, every child is measured at its
		/// own minimal size.
		/// </summary>
		public override SizeI GetMinimalSize (CustomDrawContext context, double? width = null)
		{

			var visibleDrawables = Drawables.Where (a => a.Visible).ToList();
			if (visibleDrawables.Count == 0)
				return base.GetMinimalSize (context, width);

			// One past the last column any visible child covers, e.g. children at X=0 (Width 1)
			// and X=3 (Width 2) give 5.
			int totalColumns = visibleDrawables.Max (a => a.Packing.X + a.Packing.Width);
			int totalRows = visibleDrawables.Max (a => a.Packing.Y + a.Packing.Height);
			Dictionary<int,int> vdictionaryX = new Dictionary<int, int> ();
			int position = 0;
			// Builds a map from compact index to grid column, keeping only columns where some
			// child starts; for the example above it holds 0→0 and 1→3, so empty columns take no
			// space.
			for (int i = 0; i < totalColumns; i++) {
				if (visibleDrawables.Any (a => a.Packing.X == i))
					vdictionaryX[position++] = i;
			}
			Dictionary<int,int> vdictionaryY = new Dictionary<int, int> ();
			position = 0;
			for (int i = 0; i < totalRows; i++) {
				if (visibleDrawables.Any (a => a.Packing.Y == i))
					vdictionaryY[position++] = i;
			}

			// Falls back to the base size when no child starts inside the counted range.
			if (vdictionaryX.Count == 0 || vdictionaryY.Count == 0)
				return base.GetMinimalSize (context, width);

			double[] vcolumnWidth = new double[vdictionaryX.Count];
			//обработка колонок с единичной шириной
			for (int i = 0; i < vdictionaryX.Count; i++) {
				// A column's width is the largest minimal width plus horizontal padding among its
				// single-width children, or 0 through DefaultIfEmpty when it has none.
				vcolumnWidth [i] = visibleDrawables.Where (a => a.Packing.X == vdictionaryX [i] && a.Packing.Width == 1).Select (a => a.GetMinimalSize (context).Width + a.Packing.PaddingHorizontal).DefaultIfEmpty().Max ();
				//обработка широких колонок: их корректировка
				foreach (var item in visibleDrawables.Where (a => a.Packing.X + a.Packing.Width - 1 == vdictionaryX [i] && a.Packing.Width > 1)) {
					var newWidth = item.GetMinimalSize (context).Width + item.Packing.PaddingHorizontal;
					int correctionCounter = vdictionaryX.GetKey (item.Packing.X);
					// Sums the widths already given to the columns the spanning child covers, from
					// its first compact column through i, and any shortfall goes to column i
					// alone. For example, widths 30 and 40 with a spanning child needing 100 sum
					// to 70, so column i grows to 70.
					double totalCorrectedWidth = vcolumnWidth.Where ((a, b) => correctionCounter <= b && b <= i).Sum();
					if (totalCorrectedWidth < newWidth)
						vcolumnWidth [i] += newWidth - totalCorrectedWidth;
				}
			}

			double[] vcolumnMaxHeight = new double[vdictionaryX.Count];
			for (int i = 0; i < vdictionaryX.Count; i++) {
				// Each entry is double.MaxValue if any single-width child of the column has
				// ExpandWidth, else 0, and is passed to SplitHorizontally as its second per-column
				// function.
				vcolumnMaxHeight [i] = visibleDrawables.Where (a => a.Packing.X == vdictionaryX [i] && a.Packing.Width == 1).Select (a => a.Packing.ExpandWidth ? double.MaxValue : 0).DefaultIfEmpty().Max ();
			}

			double[] vrowHeight = new double[vdictionaryY.Count];

			if (width.HasValue) { //использовать ли возможность рассчитывать размеры контейнера (отличается от вычисления)
				// Splits the requested width into column strips, using an unbounded height because
				// only the widths are needed here.
				var allocations = new RectangleD (0, 0, width.Value, double.MaxValue).SplitHorizontally (vdictionaryX.Count, Options.HorizontalSpacing, i => vcolumnWidth [i], i => vcolumnMaxHeight [i]);
				//обработка строк с единичной высотой
				for (int i = 0; i < vdictionaryY.Count; i++) {
					vrowHeight [i] = visibleDrawables.Where (a => a.Packing.Y == vdictionaryY [i] && a.Packing.Height == 1).Select (a => {
						int indexX = vdictionaryX.GetKey (a.Packing.X);
						int indexFinalX = vdictionaryX.GetKey (a.Packing.X + a.Packing.Width - 1);
						if (indexX >= allocations.Length || indexFinalX >= allocations.Length)
							return 0;
						// The width offered to the child runs from the left edge of its first
						// column to the right edge of its last one, spacing included.
						return a.GetMinimalSize (context, allocations [indexFinalX].Right - allocations [indexX].X).Height + a.Packing.PaddingVertical;
					}).DefaultIfEmpty().Max ();
					//обработка высоких строк: их корректировка
					foreach (var item in visibleDrawables.Where (a => a.Packing.Y + a.Packing.Height - 1 == vdictionaryY [i] && a.Packing.Height > 1)) {
						// Spanning rows are measured without a width, unlike single-height rows.
						var newHeight = item.GetMinimalSize (context).Height + item.Packing.PaddingVertical; //минимальная высота объекта
						int correctionCounter = vdictionaryY.GetKey (item.Packing.Y);
						double totalCorrectedHeight = vrowHeight.Where ((a, b) => correctionCounter <= b && b <= i).Sum(); //сколько пространства выделено на строки
						if (totalCorrectedHeight < newHeight)
							vrowHeight [i] += newHeight - totalCorrectedHeight;
					}
				}
				// Sums the tracks plus one spacing between each pair, truncated to int; widths 30
				// and 70 with spacing 5 give 105.
				minimalSize = new SizeI ((int)(vcolumnWidth.Sum() + (vcolumnWidth.Length - 1) * Options.HorizontalSpacing), (int)(vrowHeight.Sum() + (vrowHeight.Length - 1) * Options.VerticalSpacing));
				return GetEnsuredMinimalSize();
			} else {
				var lengths = new double[vdictionaryY.Count];
				//обработка строк с единичной высотой
				for (int i = 0; i < vdictionaryY.Count; i++) {
					// Same row pass as above, but each child reports its height at its own minimal
					// width.
					lengths [i] = visibleDrawables.Where (a => a.Packing.Y == vdictionaryY [i] && a.Packing.Height == 1).Select (a => a.GetMinimalSize (context).Height + a.Packing.PaddingVertical).DefaultIfEmpty().Max ();
					//обработка высоких строк: их корректировка
					foreach (var item in visibleDrawables.Where (a => a.Packing.Y + a.Packing.Height - 1 == vdictionaryY [i] && a.Packing.Height > 1)) {
						var newHeight = item.GetMinimalSize (context).Height + item.Packing.PaddingVertical;
						int correctionCounter = vdictionaryY.GetKey (item.Packing.Y);
						double totalCorrectedHeight = lengths.Where ((a, b) => correctionCounter <= b && b <= i).Sum();
						if (totalCorrectedHeight < newHeight)
							lengths [i] += newHeight - totalCorrectedHeight;
					}
				}
				minimalSize = new SizeI ((int)(vcolumnWidth.Sum() + (vcolumnWidth.Length - 1) * Options.HorizontalSpacing), (int)(lengths.Sum() + (lengths.Length - 1) * Options.VerticalSpacing));
				return GetEnsuredMinimalSize();
			}
		}
		
		protected override void RecalculateWindowSizes (CustomDrawContext context)
		{
			var allocation = Allocation;
			// Nothing is laid out until the container has an allocation.
			if (allocation == RectangleD.Empty) return;
			var visibleDrawables = Drawables.Where (a => a.Visible).ToList();
			if (visibleDrawables.Count == 0) return;

			int totalColumns = visibleDrawables.Max (a => a.Packing.X + a.Packing.Width);
			int totalRows = visibleDrawables.Max (a => a.Packing.Y + a.Packing.Height);
			var vdictionaryX = new Dictionary<int, int> ();
			int position = 0;
			for (int i = 0; i < totalColumns; i++) {
				if (visibleDrawables.Any (a => a.Packing.X == i))
					vdictionaryX[position++] = i;
			}
			var vdictionaryY = new Dictionary<int, int> ();
			position = 0;
			for (int i = 0; i < totalRows; i++) {
				if (visibleDrawables.Any (a => a.Packing.Y == i))
					vdictionaryY[position++] = i;
			}

			if (vdictionaryX.Count == 0 || vdictionaryY.Count == 0)
				return;

			// The pending flag is cleared only after the early returns above, so it stays set
			// while there is no allocation or no visible child.
			recalculateWindowSizesRequested = false;
			double[] vcolumnWidth = new double[vdictionaryX.Count];
			//обработка колонок с единичной шириной
			for (int i = 0; i < vdictionaryX.Count; i++) {
				vcolumnWidth [i] = visibleDrawables.Where (a => a.Packing.X == vdictionaryX [i] && a.Packing.Width == 1).Select (a => a.GetMinimalSize (context).Width + a.Packing.PaddingHorizontal).DefaultIfEmpty().Max ();
				//обработка широких колонок: их корректировка
				foreach (var item in visibleDrawables.Where (a => a.Packing.X + a.Packing.Width - 1 == vdictionaryX [i] && a.Packing.Width > 1)) {
					var newWidth = item.GetMinimalSize (context).Width + item.Packing.PaddingHorizontal;
					int correctionCounter = vdictionaryX.GetKey (item.Packing.X);
					double totalCorrectedWidth = vcolumnWidth.Where ((a, b) => correctionCounter <= b && b <= i).Sum();
					if (totalCorrectedWidth < newWidth)
						vcolumnWidth [i] += newWidth - totalCorrectedWidth;
				}
			}

			double[] vcolumnMaxHeight = new double[vdictionaryX.Count];
			for (int i = 0; i < vdictionaryX.Count; i++) {
				vcolumnMaxHeight [i] = visibleDrawables.Where (a => a.Packing.X == vdictionaryX [i] && a.Packing.Width == 1).Select (a => a.Packing.ExpandWidth ? double.MaxValue : 0).DefaultIfEmpty().Max ();
			}
				// The real allocation is split into column strips, so later row heights reflect
				// the widths children will actually get.
				var allocations = allocation.SplitHorizontally (vdictionaryX.Count, Options.HorizontalSpacing, i => vcolumnWidth [i], i => vcolumnMaxHeight [i]);
			double[] vrowHeight = new double[vdictionaryY.Count];
					//обработка строк с единичной высотой
					for (int i = 0; i < vdictionaryY.Count; i++) {
						vrowHeight [i] = visibleDrawables.Where (a => a.Packing.Y == vdictionaryY [i] && a.Packing.Height == 1).Select (a => {
							int indexX = vdictionaryX.GetKey (a.Packing.X);
							int indexFinalX = vdictionaryX.GetKey (a.Packing.X + a.Packing.Width - 1);
							if (indexX >= allocations.Length || indexFinalX >= allocations.Length)
								return 0;
							return a.GetMinimalSize (context, allocations [indexFinalX].Right - allocations [indexX].X).Height + a.Packing.PaddingVertical;
						}).DefaultIfEmpty().Max ();
						//обработка высоких строк: их корректировка
						foreach (var item in visibleDrawables.Where (a => a.Packing.Y + a.Packing.Height - 1 == vdictionaryY [i] && a.Packing.Height > 1)) {
							var newHeight = item.GetMinimalSize (context).Height + item.Packing.PaddingVertical; //минимальная высота объекта
							int correctionCounter = vdictionaryY.GetKey (item.Packing.Y);
							double totalCorrectedHeight = vrowHeight.Where ((a, b) => correctionCounter <= b && b <= i).Sum(); //сколько пространства выделено на строки
							if (totalCorrectedHeight < newHeight)
								vrowHeight [i] += newHeight - totalCorrectedHeight;
						}
					}
					double[] vrowMaxHeight = new double[vdictionaryY.Count];
					for (int i = 0; i < vdictionaryY.Count; i++) {
						// Each entry is double.MaxValue if any single-height child of the row has
						// ExpandHeight, else 0, and feeds SplitVertically the same way the column
						// values feed SplitHorizontally.
						vrowMaxHeight [i] = visibleDrawables.Where (a => a.Packing.Y == vdictionaryY [i] && a.Packing.Height == 1).Select (a => a.Packing.ExpandHeight ? double.MaxValue : 0).DefaultIfEmpty().Max ();
					}
					var allocationsY = allocation.SplitVertically (vdictionaryY.Count, Options.VerticalSpacing, i => vrowHeight [i], i => vrowMaxHeight [i]);
					//Отображение: размещение дочерних элементов
					foreach (var item in visibleDrawables) {
						var indexX = vdictionaryX.GetKey (item.Packing.X);
						var indexY = vdictionaryY.GetKey (item.Packing.Y);
						var indexFinalX = vdictionaryX.GetKey (item.Packing.X + item.Packing.Width-1);
						var indexFinalY = vdictionaryY.GetKey (item.Packing.Y + item.Packing.Height-1);
						// A child whose first or last column or row falls outside the computed
						// strips gets an empty rectangle instead of a placement.
						if (indexX >= allocations.Length || indexFinalX >= allocations.Length || indexY >= allocationsY.Length || indexFinalY >= allocationsY.Length) {
						item.Allocation = RectangleD.Empty;
						continue;
						}
						var allocationX = allocations [indexX];
						var allocationY = allocationsY [indexY];
						// The rectangle covers the full span, from the first strip's left and top
						// edges to the last strip's right and bottom edges, so spacing between
						// spanned tracks belongs to the child.
						var newAllocation = new RectangleD {
									X = allocationX.X,
									Y = allocationY.Y,
									Width = allocations [indexFinalX].Right - allocationX.X,
									Height = allocationsY [indexFinalY].Bottom - allocationY.Y};
						// Padding is taken off here, which matches the padding that was added to
						// the minimal sizes when the tracks were measured.
						item.Allocation = item.Packing.CutPadding(newAllocation);
					}
		}
		#endregion
	}
}

/*
 * A GTK container widget that lays out and paints a pseudo-3D bar chart with Cairo and tracks the
 * bar under the mouse. Changes reach Invalidate or RedrawWithLayout, which set dirty flags and
 * queue a draw unless a layout is running. OnExposeEvent then either rebuilds the ChartRenderer
 * and recomputes every bar through CalculateBars, or only updates label sizes, and always repaints
 * through PaintBars. Pointer motion goes through FindBar to UpdateEmphasizedItem, which raises the
 * selection and hover events and drives the legend popup; a left click activates the emphasized
 * item.
 */
using System;
using Cairo;
using Gtk;
using System.Collections.Generic;
using Warehouse.Component;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using Warehouse.Dashboard.Controls.BarChart;
using EventHandler = System.EventHandler;
using PointD = Cairo.PointD;

sealed partial class BarChartView : Container
{
	readonly ItemCollection scheme;
	readonly ChartOptions configuration;
	readonly ShadingSettings xyConfig;
	readonly ShadingSettings yyConfig;
	/// <summary>
	/// Input-only child window created in OnRealized and destroyed in OnUnrealized; OnMapped,
	/// OnUnmapped and OnSizeAllocated use it, so they rely on the widget being realized.
	/// </summary>
	Gdk.Window parentWindow;
	
	/// <summary>
	/// Raised for the duration of CalculateBars; while it is nonzero, Invalidate and
	/// RedrawWithLayout only set flags, and OnExposeEvent neither recomputes bars nor updates label
	/// sizes.
	/// </summary>
	int updateSuppressCount;
	/// <summary>
	/// Set by Invalidate; the next expose disposes the old bars and lays out new ones.
	/// OnExposeEvent clears all three flags after each expose.
	/// </summary>
	bool redrawBars = true;
	/// <summary>
	/// When this and redrawOutlines are both set but redrawBars is not, the expose only calls
	/// UpdateLabelSizeRequest on the existing renderer.
	/// </summary>
	bool redrawGrids = true;
	bool redrawOutlines = true;
	
	/// <summary>
	/// Bars from the last layout in sorted order; PaintBars draws them in this order and FindBar
	/// searches them from the end.
	/// </summary>
	List<BarGeometry> barRects = new List<BarGeometry>();
	BarChartItem emphasizedItem;
	/// <summary>
	/// Bar thickness in pixels from the last CalculateBars, read through GetBarSize.
	/// </summary>
	double x2 = 0;
	/// <summary>
	/// Rebuilt on every full relayout in OnExposeEvent and null before the first one; CalculateBars
	/// reads its padding size, so the renderer must exist before that method runs.
	/// </summary>
	ChartRenderer barChartCundamentsSettings;
	
	Warehouse.Data.DataType xAxis = DataType.MarkDate;
	Warehouse.Data.DataType yAxis = DataType.MarkDate;

	readonly LegendToolTip popup;

	/// <summary>
	/// Passed to CalculateBars as dataArea; its position and size are subtracted from the options'
	/// size to get the extent the bars may fill.
	/// </summary>
	public Gdk.Rectangle Viewport;

	public BarChartView()
	{
		// Each settings object gets this view as its owner.
		scheme = new ItemCollection(this);
		configuration = new ChartOptions(this);
		xyConfig = new ShadingSettings(this);
		yyConfig = new ShadingSettings(this);
		popup = new LegendToolTip(this);
	}
	
	public ItemCollection GetItemGroups()
	{
		return scheme;
	}

	public ChartOptions GetOptions()
	{
		return configuration;
	}

	public ShadingSettings GetPrimaryAxis()
	{
		return xyConfig;
	}

	public ShadingSettings GetSecondaryAxis()
	{
		return yyConfig;
	}

	public BarChartItem GetSelectedItem()
	{
		return emphasizedItem;
	}

	internal double GetBarSize()
	{
		return x2;
	}

	/// <summary>
	/// Отображаемый параметр по оси Х
	/// </summary>
	public Warehouse.Data.DataType GetPrimaryDataType()
	{
		// In RelativeStack mode the primary type is always reported as Percent, whatever
		// SetPrimaryDataType stored.
		if (configuration.GetGroupType() == ItemGroupTypes.RelativeStack)
		{
			return Warehouse.Data.DataType.Percent;
		}

		return xAxis;
	}

	public void SetPrimaryDataType(Warehouse.Data.DataType value)
	{
		xAxis = value;
	}

	/// <summary>
	/// Отображаемый параметр по оси Y
	/// </summary>
	public Warehouse.Data.DataType GetSecondaryDataType()
	{
		return yAxis;
	}

	public void SetSecondaryDataType(Warehouse.Data.DataType value)
	{
		yAxis = value;
	}
	
	public PointD OffsetPoint (PointD p, double x)
	{
		// Projects a depth distance x onto the screen: dx = x·sin(tilt) and dy =
		// −x·cos(tilt)·sin(skew). With tilt 0 and skew π/2, a depth of 10 gives (0, −10), straight
		// up, since Cairo's y grows downward.
		double cosX = Math.Sin(configuration.GetTilt());
		double cosY = Math.Cos(configuration.GetTilt()) * Math.Sin(configuration.GetSkew());

		return new PointD (
			p.X + x * cosX,
			p.Y - x * cosY) ;
	}
	
	/// <summary>
	/// Clamps each side of the plot area to at least 10 px, so 4×50 becomes 10×50; CalculateBars
	/// stores the result as the options' size when the chart is animated.
	/// </summary>
	SizeD GetItemSize (RectangleD plotArea)
	{
		double itemWidth = plotArea.Width;
		double itemHeight = plotArea.Height;

		// Size has to be at least 10x10
		double adjustedWidth = Math.Max (itemWidth, 10);
		double adjustedHeight = Math.Max (itemHeight, 10);
						
		return new SizeD (adjustedWidth, adjustedHeight);
	}
	
//===============================ОТОБРАЖЕНИЕ========================================================				
	
	
	/// <summary>
	/// Формирует список баров. 
	/// </summary>
	/// <param name="plotArea">размеры области в которой ограничен возможный рисунок диаграммы</param>
	/// <param name="dataArea">размеры области внутри которой расположен набор баров</param>
	/// <returns>Список баров</returns>
	List<BarGeometry> CalculateBars (RectangleD plotArea, RectangleD dataArea)
	{
        List<BarGeometry> result = new List<BarGeometry>();

		try
		{
			// Paired with the decrement in finally, so an early return or an exception still ends
			// suppression.
			updateSuppressCount++;
			
			// A chart whose SecondaryMax is 0 gets no bars in any group mode, including Stack,
			// which otherwise scales by PrimaryMax.
			if (GetItemGroups().SecondaryMax() == 0)
			{
				return result;
			}
			
			if (GetOptions().IsAnimated())
			{
				GetOptions().SetSize(GetItemSize(plotArea));
			}
       	
			//Заполняем список баров

			double w = 0;
			double h = 0;
			// Usable extent left of the options' size after the data area and the renderer
			// padding; for example, a width of 400 with dataArea X 40, width 20 and padding 10
			// gives 330.
			double areaWidth = configuration.GetSizeValue().Width - dataArea.X - dataArea.Width - barChartCundamentsSettings.GetPaddingSize().Width;
			double areaHeight = configuration.GetSizeValue().Height - dataArea.Y - dataArea.Height - barChartCundamentsSettings.GetPaddingSize().Height;

			// w becomes the extent along which bars grow and h the extent along which they are
			// spread; Horizontal swaps them, and any other distribution type leaves both at 0.
			switch (GetOptions().GetDistributionType())
			{
				case ItemDistributionTypes.Horizontal:
					w = areaHeight;
					h = areaWidth;
					break;
				case ItemDistributionTypes.Vertical:
					w = areaWidth;
					h = areaHeight;
					break;
			}
		
			// Pixels per value unit; it keeps 1.0 for a group type no case below handles, and
			// RelativeStack does not use it.
			double bo = 1.0;
			x2 = 0;

            double nX = 0f;
            double nY = 0f;
            
            // Calculate bar size
            var sx2 = OffsetPoint (new PointD (0, 0), configuration.GetSpacing());
            // nX and nY are the absolute parts of one spacing step's depth offset along the spread
            // axis and along the growth axis.
            nX = GetOptions().GetDistributionType() == ItemDistributionTypes.Horizontal ? Math.Abs(sx2.X) : Math.Abs(sx2.Y);
            nY = GetOptions().GetDistributionType() == ItemDistributionTypes.Horizontal ? Math.Abs(sx2.Y) : Math.Abs(sx2.X);

            switch (GetOptions().GetGroupType())
            {
                case ItemGroupTypes.Cluster:
					// Each group takes MaxItems bars plus padding, and the last bar's depth adds
					// nX. For example, h = 300, 3 items, padding 0.5, 4 groups and nX 0.5 give x2
					// = 300 / 14.5 ≈ 20.7. bo then fits the rounded maximum into w minus one bar's
					// depth rise.
					x2 = h / ((GetItemGroups().MaxItems() + configuration.GetPadding()) * GetItemGroups().Count + nX);
					bo = (w - x2 * nY) / RoundToNiceScale(GetItemGroups().SecondaryMax());
					break;
                case ItemGroupTypes.ZCluster:
					// In ZCluster the items of a group sit one behind another in depth, so the
					// depth offset spans MaxItems spacing steps and each group is only one bar
					// wide.
					sx2 = this.OffsetPoint(new PointD(0, 0), GetItemGroups().MaxItems() * configuration.GetSpacing());
					nX = GetOptions().GetDistributionType() == ItemDistributionTypes.Horizontal ? Math.Abs(sx2.X) : Math.Abs(sx2.Y);
					nY = GetOptions().GetDistributionType() == ItemDistributionTypes.Horizontal ? Math.Abs(sx2.Y) : Math.Abs(sx2.X);
					x2 = h / ((1 + configuration.GetPadding()) * GetItemGroups().Count + nX);
					bo = (w - x2 * nY) / RoundToNiceScale(GetItemGroups().SecondaryMax());
					break;
                case ItemGroupTypes.Stack: 
					x2 = h / ((1 + configuration.GetPadding()) * GetItemGroups().Count + nX);
					// Stacks divide by the rounded PrimaryMax instead of SecondaryMax;
					// GetAxisMaximum uses the same choice.
					bo = (w - x2 * nY) / RoundToNiceScale(GetItemGroups().PrimaryMax());
					break;
                case ItemGroupTypes.RelativeStack:
					x2 = h / ((1 + configuration.GetPadding()) * GetItemGroups().Count + nX);
					// RelativeStack shrinks w by the depth rise so that bar lengths can be taken
					// directly as GetPercentage() times w.
					w -= x2 * nY;
					break;
            }

			// Calculate X offset value
			double xZeroOffset = 0;

			// A depth offset pointing left would push depth faces past the left edge, so the start
			// moves right by x2·|sx2.X|; with x2 = 20 and sx2.X = −0.5 that is 10 px.
			if (sx2.X < 0)
			{
				xZeroOffset = x2 * -sx2.X;
			}

			if (GetOptions().GetDistributionType() == ItemDistributionTypes.Horizontal)
			{
				// In Horizontal mode half the group gap also goes before the first group.
				xZeroOffset += (x2 * configuration.GetPadding()) / 2;
			}

			// Calculate Y offset value
			double yZeroOffset = 0;

			// A depth offset pointing down raises the baseline by x2·sx2.Y; in Vertical mode half
			// the gap is taken off as well.
			if (sx2.Y > 0)
			{
				yZeroOffset = x2 * -sx2.Y;
			}

			if (GetOptions().GetDistributionType() == ItemDistributionTypes.Vertical)
			{
				yZeroOffset -= (x2 * configuration.GetPadding()) / 2;
			}

			//-------------------------------------------------------------------------

			double halfGapValue = x2 * configuration.GetPadding();

			// beforeSeriesValue accumulates the X advance and beforeStackedValue the rise above
			// the baseline; the beforeBar values and standartValue hold the previous bar's sizes
			// and depth step for stacking.
			double beforeSeriesValue = 0; // for stacked multi series
			double beforeBarWidth = 0;
            double beforeStackedValue = 0;
			double beforeBarValue = 0;
			double stackedStep = 0;
			double firstX = 0;
			double firstY = 0;
			double standartValue = 0;
			double paddingSize = 0;


			// The group of the previous bar; while it is null the first bar gets no advance.
			BarChartItemCollection beforeSeries = null;

			int max_groups_count = GetItemGroups().MaxItems();
			foreach (BarChartItemCollection d1 in GetItemGroups())
			{

				// Step from one group to the next is one bar plus the gap. In a cluster, if the
				// previous group had fewer items than the largest, the missing bars are added so
				// groups line up.
				// With a maximum of 3 and a previous group of 1, that adds 2·x2.
				double currentElementXYSpaceWidth = x2 + halfGapValue;

				if (GetOptions().GetGroupType() == ItemGroupTypes.Cluster && beforeSeries != null && beforeSeries.Count < max_groups_count)
				{
					currentElementXYSpaceWidth += (max_groups_count - beforeSeries.Count) * x2;
				}

				// For each item, the switch picks its drawn size (firstX by firstY) and advances
				// the offsets. Within the same group, a cluster moves on by one bar and a stack by
				// the previous bar's size; the first bar of a new group moves on by
				// currentElementXYSpaceWidth.
				foreach (BarChartItem _item in d1)
				{
					//Здесь должна быть определена платформа под бар а так же его ширина
					switch (GetOptions().GetGroupType())
					{
						case ItemGroupTypes.Cluster:
							switch (GetOptions().GetDistributionType())
							{
								case ItemDistributionTypes.Horizontal:
									firstX = x2;
									firstY = (float)(_item.Weight * bo);
									stackedStep = x2 * configuration.GetSpacing();
									if (beforeSeries != null)
									{
										// With x2 = 20, a gap of 10 and two groups of two, the
										// bars start at X 0, 20, 50 and 70.
										beforeSeriesValue += beforeSeries == d1 ? x2 : currentElementXYSpaceWidth;
									}
									break;

								case ItemDistributionTypes.Vertical:
									firstX = (float)(_item.Weight * bo);
									firstY = x2;
									stackedStep = x2 * configuration.GetSpacing();
									if (beforeSeries != null)
									{
										beforeStackedValue += beforeSeries == d1 ? x2 : currentElementXYSpaceWidth;
									}
									break;
							}
							break;
						case ItemGroupTypes.ZCluster:
							switch (GetOptions().GetDistributionType())
							{
								case ItemDistributionTypes.Horizontal:
									firstX = x2;
									firstY = (float)(_item.Weight * bo);
									stackedStep = x2 * configuration.GetSpacing();
									if (beforeSeries != null)
									{
										beforeSeriesValue += beforeSeries == d1 ? 0 : currentElementXYSpaceWidth;
									}
									// ZCluster bars of one group share their X; paddingSize grows
									// by the previous bar's stackedStep for each further bar of
									// the group and falls back to 0 at a new group.
									paddingSize = (beforeSeries == d1) ? (paddingSize + standartValue) : 0;
									break;

								case ItemDistributionTypes.Vertical:
									firstX = (float)(_item.Weight * bo);
									firstY = x2;
									stackedStep = x2 * configuration.GetSpacing();
									if (beforeSeries != null)
									{
										beforeStackedValue += beforeSeries == d1 ? 0 : currentElementXYSpaceWidth;
									}
									paddingSize = (beforeSeries == d1) ? (paddingSize + standartValue) : 0;
									break;
							}
							break;
						case ItemGroupTypes.Stack:
							switch (GetOptions().GetDistributionType())
							{
								case ItemDistributionTypes.Horizontal:
									firstX = x2;
									firstY = (float)(_item.Weight * bo);
									stackedStep = x2 * configuration.GetSpacing();
									if (beforeSeries != null)
									{
										beforeSeriesValue += beforeSeries == d1 ? 0 : currentElementXYSpaceWidth;
									}
									// Within a group the bars pile upward: with heights 30 and 50,
									// the second starts 30 px above the baseline, and a new group
									// starts again at 0.
									beforeStackedValue = (beforeSeries == d1) ? beforeStackedValue + beforeBarValue : 0;
									break;

								case ItemDistributionTypes.Vertical:
									firstX = (float)(_item.Weight * bo);
									firstY = x2;
									stackedStep = x2 * configuration.GetSpacing();
									// Vertical stacks pile to the right by the previous bar's
									// width and restart at 0 for each group; the group step goes
									// into beforeStackedValue instead.
									beforeSeriesValue = (beforeSeries == d1) ? beforeSeriesValue + beforeBarWidth : 0;
									if (beforeSeries != null)
									{
										beforeStackedValue += (beforeSeries == d1) ? 0 : currentElementXYSpaceWidth;
									}
									break;
							}
							break;
						case ItemGroupTypes.RelativeStack:
							switch (GetOptions().GetDistributionType())
							{
								case ItemDistributionTypes.Horizontal:
									firstX = x2;
									// Length comes from the item's percentage times the reduced w,
									// not from bo.
									firstY = (float)(_item.GetPercentage() * w);
									stackedStep = x2 * configuration.GetSpacing();
									if (beforeSeries != null)
									{
										beforeSeriesValue += beforeSeries == d1 ? 0 : currentElementXYSpaceWidth;
									}
									beforeStackedValue = (beforeSeries == d1) ? beforeStackedValue + beforeBarValue : 0;
									break;

								case ItemDistributionTypes.Vertical:
									firstX = (float)(_item.GetPercentage() * w);
									firstY = x2;
									stackedStep = x2 * configuration.GetSpacing();
									beforeSeriesValue = (beforeSeries == d1) ? beforeSeriesValue + beforeBarWidth : 0;
									if (beforeSeries != null)
									{
										beforeStackedValue += (beforeSeries == d1) ? 0 : currentElementXYSpaceWidth;
									}
									break;
							}
							break;
					}

					// Create bar
					result.Add(new BarGeometry(
						this,
						_item,
						plotArea.X + barChartCundamentsSettings.GetPaddingSize().Width + dataArea.X + xZeroOffset + beforeSeriesValue,
						plotArea.Y + dataArea.Y + yZeroOffset + areaHeight - beforeStackedValue,
						paddingSize,
						firstX,
						firstY,
						stackedStep));

					beforeBarWidth = firstX;
					beforeBarValue = firstY;
					standartValue = stackedStep;
					// The recorded sizes feed the next bar's stacking; beforeSeries is also set
					// after the loop, so an empty group still becomes the previous group, and in
					// Cluster mode its missing bars are added to the next step.
					beforeSeries = d1;
				}

				beforeSeries = d1;
			}
			// The sorted order sets the paint order in PaintBars and, because FindBar scans from
			// the end, which overlapping bar wins a hit test.
			result.Sort();
        } 
		finally
		{
			updateSuppressCount--;
		}

		return result;
    }


	/// <summary>
	/// Releases every bar and empties the list in place, so FindBar finds nothing until a new
	/// layout is assigned.
	/// </summary>
	static void disposeBars(ICollection<BarGeometry> list)
	{
		// Dispose of items that will be re-calculated
		foreach (BarGeometry _item in list)
		{
			_item.Release();
		}
		list.Clear();
	}

	
	//Установка активного бара
	void UpdateEmphasizedItem (BarGeometry bar, Gdk.EventMotion e)
	{
		BarChartItem item = null;

		// A null bar means the pointer is over no bar, which clears the emphasis.
		if(bar == null)
		{
			item = null;
		}
		else
		{
			item = bar.GetItem();
			bar.GetLabelAnchor();
		}
		bool itemChanged = false;

		// The old item is passed to OnSelectionChanged before the field is overwritten; the
		// grid-level redraw then repaints bars with their new emphasis.
		if (item != GetSelectedItem())
		{
			OnSelectionChanged(GetSelectedItem(), item);
			emphasizedItem = item;
			OnHoverChanged ();
			RedrawWithLayout (true);
			itemChanged = true;
		}

		// The popup is shown only for an item with tooltip text and only when the options'
		// ShowGrid is true; otherwise it is hidden.
		if (emphasizedItem != null && emphasizedItem.ToolTipText != null && GetOptions().GetShowGrid())
		{
			// The rows are rebuilt only on a change: the owning group's title, then one colour row
			// for each item of that group, placed at the pointer.
			if (itemChanged)
			{
				popup.Clear();
				popup.AddTextRow(emphasizedItem.GetOwner().GetTitle());
				foreach (BarChartItem i in emphasizedItem.GetOwner())
				{
					popup.AddColorRow(i.Color, i.ToolTipText);
				}
				popup.SetPosition(this, new Gdk.Point((int)e.X, (int)e.Y));
			}
			popup.SlowShow();
		}
		else
		{
			popup.SlowHide();
		}
	}
	
	//Ищем бар, содержащий заданную точку
	BarGeometry FindBar(PointD p)
	{
		if (barRects.Count == 0)
		{
			return null;
		}
		
		// Scans from the last bar, which is painted last and so lies on top where bars overlap.
		for (int i = barRects.Count - 1; i >= 0; i--)
		{
			if (barRects[i].GetRegion().IsVisible(p.ToSDGPoint()))
			{
				return barRects[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// отображает Бары, которые до этого рассчитали
	/// </summary>
	/// <param name="context">Контекст рисования</param>
	/// <param name="layout">Размещение области контекста</param>
	/// <param name="barRects">список баров</param>
	void PaintBars (Cairo.Context context, Pango.Layout layout, IList<BarGeometry> barRects, ChartRenderer paintBack)
	{
		// With no bars nothing is drawn at all, not even the background.
		if (barRects.Count == 0)
		{
			return;
		}

		if (paintBack != null)
		{
			// Walls on the side of a positive tilt or skew lie behind the bars and are drawn
			// first; those for a negative angle are drawn after the bars so they cover them.
			paintBack.DrawBackground(context);
            if (configuration.GetTilt() > 0)
            {
               paintBack.DrawYWall(context);
            }

            if (configuration.GetSkew() > 0)
            {
                paintBack.DrawXWall(context);
            }
		}

		foreach (BarGeometry _item in barRects)
		{
			// For each bar, its front face is painted last so it covers the other faces.
			_item.DrawBottomFace(context);
			_item.DrawTopFace(context);
			_item.DrawSideFaces(context);
			_item.DrawFrontFace(context);
		}

		if (paintBack != null)
		{
            if (configuration.GetTilt() < 0)
            {
                paintBack.DrawYWall(context);
            }

            if (configuration.GetSkew() < 0)
            {
                paintBack.DrawXWall(context);
            }

            paintBack.DrawFooters(context, layout, this);
		}
	}

	internal double GetAxisMaximum()
	{
		// Matches the divisors CalculateBars uses for bo, so the axis scale fits the bar lengths;
		// RelativeStack is fixed at 100 percent.
		switch (configuration.GetGroupType())
		{
			case ItemGroupTypes.ZCluster:
				return RoundToNiceScale(GetItemGroups().SecondaryMax());
			case ItemGroupTypes.Stack:
				return RoundToNiceScale(GetItemGroups().PrimaryMax());
			case ItemGroupTypes.RelativeStack:
				return 100;
			default:
				return RoundToNiceScale(GetItemGroups().SecondaryMax());
		}
	}

	internal static double RoundToNiceScale(double value)
	{
		// Offsets added, in turn, to the two leading digits of the scaled value.
		double[] list = { 0, 2, 4, 5, 6, 8, 10 };
		double ret;
		int index = 0;
		
		do
		{
			// Each try takes value·1.2 to two significant digits plus the next offset, until the
			// result is at least 1.05·value. For example, 73 gives 87.6, which becomes 87 on the
			// first try since 87/73 ≈ 1.19. A value of 0 gives 10 at once.
			ret = ComputeNiceStep(value * 1.2, list[index]);
			index++;
		} while (ret / value  < 1.05);
		
		return ret; 
	}
	
	internal static double ComputeNiceStep(double value, double offset)
	{
		// Zero is returned as 10 because the scaling loop below could never bring 0 up to 10.
		if (value == 0)
		{
			return 10;
		}
		
		float magnitude = 0;
		
		// Brings value into the range 10 to 100 while counting powers of ten, always dividing at
		// least once. For example, 87.6 becomes 8.76 then 87.6 with magnitude 0, and the result is
		// (87 + offset)·1.
		do
		{
			value /= 10.0;
			magnitude++;
		} while (value > 100);
		
		while (value < 10)
		{
			value *= 10.0;
			magnitude--;
		}
		
		return ((int)value + offset) * System.Math.Pow(10, magnitude);
	}

    internal void Invalidate()
	{
		// A full relayout is marked; a call made during CalculateBars only sets the flags, which
		// the expose running that layout then clears.
		redrawBars = true;
		redrawOutlines = true;

		if (updateSuppressCount == 0)
		{
			QueueDraw();
		}
		else
		{
			Console.WriteLine("!!!!!UpdateBars()");
		}
	}

	internal void Redraw()
	{
		RedrawWithLayout(false);
	}
	
	internal void RedrawWithLayout(bool checkEmphasizedItem)
	{
		redrawOutlines = true;
		// Passing true also marks the grids, so the next expose updates label sizes. Redraw passes
		// false, which only repaints the existing bars.
		redrawGrids |= checkEmphasizedItem;

		if (updateSuppressCount == 0)
		{
			QueueDraw();
		}
	}

	// ---------- EVENTS ---------- 
	ChartItemEventHandler itemActivated;
	/// <summary>
	/// These delegate fields back the Add and Remove pairs below; each raiser invokes its field
	/// only when a handler is attached, with this view as sender.
	/// </summary>
	ChartItemEventHandler itemHighlighted;
	ItemChangeEventHandler selectionChanged;
	EventHandler hoverChanged;
	EventHandler itemsReset;
	EventHandler itemsRebuilt;
	EventHandler dataChanged;
	EventHandler sizeChanged;
	EventHandler layoutChanged;
	EventHandler scaleChanged;
	EventHandler refreshed;

	public void AddItemActivatedHandler(ChartItemEventHandler handler)
	{
		itemActivated += handler;
	}

	public void RemoveItemActivatedHandler(ChartItemEventHandler handler)
	{
		itemActivated -= handler;
	}

	public void AddItemHighlightedHandler(ChartItemEventHandler handler)
	{
		itemHighlighted += handler;
	}

	public void RemoveItemHighlightedHandler(ChartItemEventHandler handler)
	{
		itemHighlighted -= handler;
	}

	public void AddSelectionChangedHandler(ItemChangeEventHandler handler)
	{
		selectionChanged += handler;
	}

	public void RemoveSelectionChangedHandler(ItemChangeEventHandler handler)
	{
		selectionChanged -= handler;
	}

	public void AddHoverChangedHandler(EventHandler handler)
	{
		hoverChanged += handler;
	}

	public void RemoveHoverChangedHandler(EventHandler handler)
	{
		hoverChanged -= handler;
	}

	public void AddItemsResetHandler(EventHandler handler)
	{
		itemsReset += handler;
	}

	public void RemoveItemsResetHandler(EventHandler handler)
	{
		itemsReset -= handler;
	}

	public void AddItemsRebuiltHandler(EventHandler handler)
	{
		itemsRebuilt += handler;
	}

	public void RemoveItemsRebuiltHandler(EventHandler handler)
	{
		itemsRebuilt -= handler;
	}

	public void AddDataChangedHandler(EventHandler handler)
	{
		dataChanged += handler;
	}

	public void RemoveDataChangedHandler(EventHandler handler)
	{
		dataChanged -= handler;
	}

	public void AddSizeChangedHandler(EventHandler handler)
	{
		sizeChanged += handler;
	}

	public void RemoveSizeChangedHandler(EventHandler handler)
	{
		sizeChanged -= handler;
	}

	public void AddLayoutChangedHandler(EventHandler handler)
	{
		layoutChanged += handler;
	}

	public void RemoveLayoutChangedHandler(EventHandler handler)
	{
		layoutChanged -= handler;
	}

	public void AddScaleChangedHandler(EventHandler handler)
	{
		scaleChanged += handler;
	}

	public void RemoveScaleChangedHandler(EventHandler handler)
	{
		scaleChanged -= handler;
	}

	public void AddRefreshedHandler(EventHandler handler)
	{
		refreshed += handler;
	}

	public void RemoveRefreshedHandler(EventHandler handler)
	{
		refreshed -= handler;
	}

	void OnItemActivated(BarChartItem item)
	{
		if (itemActivated != null)
		{
			itemActivated(this, new ItemArgs(item));
		}
	}
	
	void OnItemHighlighted(BarChartItem item)
	{
		if (itemHighlighted != null)
		{
			itemHighlighted(this, new ItemArgs(item));
		}
	}

	void OnSelectionChanged(BarChartItem oldEmphasizedItem, BarChartItem newEmphasizedItem)
	{
		if (selectionChanged != null)
		{
			selectionChanged(this, new BarChartItemEventArgs(oldEmphasizedItem, newEmphasizedItem));
		}
	}
	
	void OnHoverChanged()
	{
		if (hoverChanged != null)
		{
			hoverChanged(this, EventArgs.Empty);
		}
	}
	
	internal void OnItemsReset()
	{
		if (itemsReset != null)
		{
			itemsReset(this, EventArgs.Empty);
		}
	}
	
	internal void OnItemsRebuilt()
	{
		if (itemsRebuilt != null)
		{
			itemsRebuilt(this, EventArgs.Empty);
		}
	}
	
	internal void OnDataChanged()
	{
		if (dataChanged != null)
		{
			dataChanged(this, EventArgs.Empty);
		}
	}
	
	internal void OnSizeChanged()
	{
		if (sizeChanged != null)
		{
			sizeChanged(this, EventArgs.Empty);
		}
	}

	internal void OnLayoutChanged()
	{
		if (layoutChanged != null)
		{
			layoutChanged(this, EventArgs.Empty);
		}
	}

	internal void OnScaleChanged()
	{
		if (scaleChanged != null)
		{
			scaleChanged(this, EventArgs.Empty);
		}
	}

	internal void OnRefreshed()
	{
		if (refreshed != null)
		{
			refreshed(this, EventArgs.Empty);
		}
	}

	#region GTK Events


	protected override void OnRealized()
	{	
		// The widget draws on its parent's window, while events come through the separate
		// input-only child window created below.
		WidgetFlags |= WidgetFlags.NoWindow | WidgetFlags.Realized;
		this.GdkWindow = this.Parent.GdkWindow;

		Gdk.WindowAttr attributes = new Gdk.WindowAttr();
		attributes.WindowType = Gdk.WindowType.Child;
		attributes.X = Allocation.X;
		attributes.Y = Allocation.Y;	
		attributes.Width = Allocation.Width;
		attributes.Height = Allocation.Height;
		attributes.Wclass = Gdk.WindowClass.InputOnly;
		attributes.EventMask = 
			(int)(Gdk.EventMask.ExposureMask
			| Gdk.EventMask.LeaveNotifyMask
			| Gdk.EventMask.PointerMotionMask
			| Gdk.EventMask.KeyPressMask
			| Gdk.EventMask.KeyReleaseMask
			| Gdk.EventMask.ButtonPressMask
			| Gdk.EventMask.ButtonReleaseMask
			);
		Gdk.WindowAttributesType attributes_mask =
			Gdk.WindowAttributesType.X |
			Gdk.WindowAttributesType.Y |
			Gdk.WindowAttributesType.Wmclass;

		parentWindow = new Gdk.Window (this.GdkWindow, attributes, attributes_mask);
		// Setting UserData to this widget's handle lets GTK route that window's events here.
		parentWindow.UserData = Handle;

	}
	
	protected override void OnUnrealized()
	{
        WidgetFlags &= ~WidgetFlags.Realized;

		// UserData is cleared before the window is destroyed.
		parentWindow.UserData = IntPtr.Zero;
		parentWindow.Destroy();
		parentWindow = null;
	}
	
	protected override void OnMapped()
	{
		WidgetFlags |= WidgetFlags.Mapped;
		
		this.parentWindow.Show();
	}
	
	protected override void OnUnmapped()
	{
		WidgetFlags &= ~WidgetFlags.Mapped;

		this.parentWindow.Hide();
	}
	
	protected override void OnSizeRequested (ref Gtk.Requisition requisition)
	{
		// The widget asks for only 10×10 pixels, the same minimum that GetItemSize enforces.
		requisition.Width = 10;
		requisition.Height = 10;
	}
	
	protected override void OnSizeAllocated(Gdk.Rectangle allocation)
	{
		base.OnSizeAllocated (allocation);

		// The input window follows the allocation only once it exists; animated charts are also
		// laid out again on every resize.
		if (IsRealized)
		{

			parentWindow.MoveResize(allocation);
		}
		if (GetOptions().IsAnimated())
        {
            Invalidate();
        }
	}

	protected override bool OnMotionNotifyEvent (Gdk.EventMotion e)
	{
		BarGeometry bar = FindBar (new PointD (e.X, e.Y));

		UpdateEmphasizedItem(bar, e);
					
		return base.OnMotionNotifyEvent (e);
	}

	protected override bool OnButtonPressEvent (Gdk.EventButton e)
	{
		bool ret = base.OnButtonPressEvent (e);
		
		// A left click activates the item emphasized by the last motion event; the base handler
		// runs first.
		if (GetSelectedItem() != null && e.Button == 1)
		{
			OnItemActivated(GetSelectedItem());
		}
		return ret;
	}
	
	protected override bool OnExposeEvent (Gdk.EventExpose evnt)
	{
		using (Cairo.Context context = Gdk.CairoHelper.Create (evnt.Window))
		{
			Pango.Layout layout = this.CreateLayout (context);

			
			// Recomputing bars needs the renderer, so it is built first from the allocation and
			// this expose's layout, and the Viewport serves as the data area.
			if (redrawBars && updateSuppressCount == 0)
			{
				disposeBars (barRects);

				barChartCundamentsSettings = new ChartRenderer(this, Allocation.GetRectangleD(), layout);
				
				barRects = CalculateBars (Allocation.GetRectangleD(), 
				Viewport.GetRectangleD());
				
			}
			else if (redrawGrids && redrawOutlines && updateSuppressCount == 0 && barChartCundamentsSettings != null)
			{
				barChartCundamentsSettings.UpdateLabelSizeRequest (Allocation.GetRectangleD());
			}

			redrawBars = false;
			redrawGrids = false;
			redrawOutlines = false;


				PaintBars(context, layout, barRects, barChartCundamentsSettings
				);

			((IDisposable)context.GetTarget()).Dispose();
		}
		 
		// Returning true stops further handling of the expose.
		return true;
	}

	protected override bool OnLeaveNotifyEvent (Gdk.EventCrossing e)
	{
		var b = Allocation;
		// The popup stays if the leave point is still more than 10 px inside the allocation;
		// otherwise it is hidden.
		b.Inflate(-10, -10);
		if (!b.Contains((int)e.X, (int)e.Y))
		{
			popup.SlowHide();
		}
		return base.OnLeaveNotifyEvent (e);
	}

	#endregion

	// The members of the bar chart that its bars, options and report call under their own names:
	// the look of the bars (their depth and the angles they are seen under, from the options), the
	// look of the current and the other bars, and the redraws the options ask for.
	/// <summary>How the bars are seen: their shading depth, the options' tilt (elevation) and skew (azimuth).</summary>
	internal sealed class BarLook
	{
		public float Depth;
		public double Elevation;
		public double Azimuth;
		public bool DrawEdge;
		public BarSizeKind SizeKind;
	}

	/// <summary>How a bar is coloured: the current bar stands out, the others are muted.</summary>
	internal sealed class BarEmphasis
	{
		public float EdgeAlpha;
		public float Lightness;
		public float Opacity;
	}

	/// <summary>Where the axes put their labels.</summary>
	internal sealed class AxisLayout
	{
		public float Justify;
		public float BarJustify;

		public void SetJustify (float value)
		{
			Justify = value;
		}

		public void SetBarJustify (float value)
		{
			BarJustify = value;
		}
	}

	/// <summary>
	/// Each axis keeps its own label justification.
	/// </summary>
	readonly AxisLayout xAxisLayout = new AxisLayout ();
	readonly AxisLayout yAxisLayout = new AxisLayout ();

	/// <summary>
	/// The emphasized bar keeps full lightness and no opacity offset; other bars get lightness
	/// 0.85, opacity 0.1 and a stronger edge alpha.
	/// </summary>
	internal BarEmphasis Emphasized { get; } = new BarEmphasis { EdgeAlpha = 0.6f, Lightness = 1f, Opacity = 0f };

	internal BarEmphasis Deemphasized { get; } = new BarEmphasis { EdgeAlpha = 0.8f, Lightness = 0.85f, Opacity = 0.1f };

	/// <summary>
	/// A new BarLook is built on each read, so it reflects the current options. Horizontal
	/// distribution maps to a Vertical size kind, matching CalculateBars, where bars spread
	/// horizontally and grow vertically.
	/// </summary>
	internal BarLook BarChartItemData => new BarLook {
		Depth = GetPrimaryAxis ().GetIntensity (),
		Elevation = GetOptions ().GetTilt (),
		Azimuth = GetOptions ().GetSkew (),
		DrawEdge = true,
		SizeKind = GetOptions ().GetDistributionType () == ItemDistributionTypes.Horizontal ? BarSizeKind.Vertical : BarSizeKind.Horizontal
	};

	internal BarChartItem GetCurrentItem () => GetSelectedItem ();

	/// <summary>The bars as they were last laid out.</summary>
	internal System.Collections.Generic.IList<BarGeometry> GetBars () => barRects;

	internal PointD TransformWithDepth (PointD point, double depth) => OffsetPoint (point, depth);

	internal AxisLayout GetXAxis () => xAxisLayout;

	internal AxisLayout GetYAxis () => yAxisLayout;

	internal ChartOptions GetPlotConfiguration () => GetOptions ();

	public void SetKeyType (Warehouse.Data.DataType value) => SetPrimaryDataType (value);

	public Warehouse.Data.DataType GetKeyType () => GetPrimaryDataType ();

	public void SetValueType (Warehouse.Data.DataType value) => SetSecondaryDataType (value);

	internal void SettingsChanged () => OnLayoutChanged ();

	/// <summary>
	/// All three aliases queue a full relayout through Invalidate.
	/// </summary>
	internal void RenderChart () => Invalidate ();

	internal void RenderChartQueued () => Invalidate ();

	internal void RenderRotationQueued () => Invalidate ();

	internal void AdjustPixbufSizeRequest () => QueueResize ();

	internal void PerformResize () => QueueResize ();

	internal void RedrawLegend () => Redraw ();

	internal void RealignLegend () => Redraw ();

	internal void QueueGridDraw () => RedrawWithLayout (true);

	internal void RedrawTitle (bool updateOnly) => Redraw ();

	/// <summary>The bars' data changed: they are laid out again.</summary>
	internal void BarGroupDataChanged ()
	{
		// The relayout is queued before DataChanged handlers run.
		Invalidate ();
		OnDataChanged ();
	}
}

/// <summary>Which side of a bar its size runs along.</summary>
internal enum BarSizeKind
{
	Vertical,
	Horizontal
}

/// <summary>The angles the bar chart's rotations are given in.</summary>
internal static class Radian
{
	/// <summary>
	/// Radians, as Math.Sin and Math.Cos in OffsetPoint expect; a tilt of Angle30 gives sin 0.5.
	/// </summary>
	public const double Angle30 = System.Math.PI / 6;
	public const double Angle90 = System.Math.PI / 2;
}

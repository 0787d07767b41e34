using System.Linq;
using Cairo;
using Warehouse.Business.Geometry;
using Warehouse.Data;

/// <summary>
/// Draws what lies behind and around the bars of a <see cref="BarChartView"/>: the background,
/// the walls of the two axes and the axis labels (zero and the axis maximum). The labels take
/// room at the left and the bottom of the chart: <see cref="GetPaddingSize"/>.
/// </summary>
sealed class ChartRenderer
{
	readonly BarChartView view;
	RectangleD area;
	SizeD padding;

	public ChartRenderer (BarChartView view, RectangleD area, Pango.Layout layout)
	{
		this.view = view;
		this.area = area;
		layout.SetText (MaximumText ());
		layout.GetPixelSize (out int width, out int height);
		padding = new SizeD { Width = width + 6, Height = height + 4 };
	}

	public SizeD GetPaddingSize ()
	{
		return padding;
	}

	public void UpdateLabelSizeRequest (RectangleD newArea)
	{
		area = newArea;
	}

	public void DrawBackground (Context context)
	{
		context.Rectangle (area.X, area.Y, area.Width, area.Height);
		context.SetSourceRGB (1, 1, 1);
		context.Fill ();
	}

	/// <summary>The value axis, at the left of the plot.</summary>
	public void DrawYWall (Context context)
	{
		DrawLine (context, area.X + padding.Width, area.Y, area.X + padding.Width, area.Y + area.Height - padding.Height);
	}

	/// <summary>The category axis, under the plot.</summary>
	public void DrawXWall (Context context)
	{
		DrawLine (context, area.X + padding.Width, area.Y + area.Height - padding.Height, area.X + area.Width, area.Y + area.Height - padding.Height);
	}

	/// <summary>
	/// The axis labels: the axis maximum at the top, zero at the bottom, and each group's title
	/// under the middle of its bars.
	/// </summary>
	public void DrawFooters (Context context, Pango.Layout layout, BarChartView chart)
	{
		context.SetSourceRGB (0.2, 0.2, 0.2);
		layout.SetText (MaximumText ());
		context.MoveTo (area.X + 2, area.Y);
		Pango.CairoHelper.ShowLayout (context, layout);
		layout.SetText ("0");
		context.MoveTo (area.X + 2, area.Y + area.Height - 2 * padding.Height);
		Pango.CairoHelper.ShowLayout (context, layout);

		foreach (BarChartItemCollection group in chart.GetItemGroups ()) {
			var anchors = chart.GetBars ().Where (bar => group.Contains (bar.GetItem ())).Select (bar => bar.GetLabelAnchor ().X).ToList ();
			if (anchors.Count == 0)
				continue;
			layout.SetText (group.GetTitle ());
			layout.GetPixelSize (out int width, out int height);
			context.MoveTo (anchors.Average () - width / 2.0, area.Y + area.Height - padding.Height + 2);
			Pango.CairoHelper.ShowLayout (context, layout);
		}
	}

	string MaximumText ()
	{
		return ReportProviderText (view.GetAxisMaximum ());
	}

	string ReportProviderText (double value)
	{
		return Warehouse.Business.ReportProvider.DataTypeToString (value, view.GetSecondaryDataType () == DataType.MarkDate ? DataType.Double : view.GetSecondaryDataType ());
	}

	static void DrawLine (Context context, double x1, double y1, double x2, double y2)
	{
		context.SetSourceRGB (0.5, 0.5, 0.5);
		context.LineWidth = 1;
		context.MoveTo (x1 + 0.5, y1 + 0.5);
		context.LineTo (x2 + 0.5, y2 + 0.5);
		context.Stroke ();
	}
}

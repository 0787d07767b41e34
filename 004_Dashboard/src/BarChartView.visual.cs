using Cairo;
using Warehouse.Dashboard.Controls.BarChart;

/// <summary>
/// The members of the bar chart that its bars, options and report call under their own names:
/// the look of the bars (their depth and the angles they are seen under, from the options), the
/// look of the current and the other bars, and the redraws the options ask for.
/// </summary>
sealed partial class BarChartView
{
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

	readonly AxisLayout xAxisLayout = new AxisLayout ();
	readonly AxisLayout yAxisLayout = new AxisLayout ();

	internal BarEmphasis Emphasized { get; } = new BarEmphasis { EdgeAlpha = 0.6f, Lightness = 1f, Opacity = 0f };

	internal BarEmphasis Deemphasized { get; } = new BarEmphasis { EdgeAlpha = 0.8f, Lightness = 0.85f, Opacity = 0.1f };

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
	public const double Angle30 = System.Math.PI / 6;
	public const double Angle90 = System.Math.PI / 2;
}

/*
 * Builds and draws one bar of a 3D bar chart as flat polygons, and hit-tests against them. The
 * constructor projects the bar's front-bottom corner through the chart's depth transform, then
 * builds the front face plus at most one horizontal face and one side face, chosen by the signs of
 * Elevation and Azimuth. It also combines those faces into a System.Drawing region. The Draw*Face
 * methods trace those stored polygons on a Cairo context, and CompareTo gives the order in which
 * bars are sorted. Release must be called to dispose the region.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using Cairo;
using Warehouse.Component;
using Warehouse.Dashboard.Controls.BarChart;

sealed class BarGeometry : IComparable<BarGeometry>
{

    private readonly BarChartView dataChartWidget;
    private readonly BarChartItem dataChartItem;

    /// <summary>
    /// Depth passed to the constructor; CompareTo sorts bars with a larger value first.
    /// </summary>
    private readonly double lengthZero;
    private readonly double sizeZero;

    /// <summary>
    /// Projected X of the front-bottom-left corner; the front face spans from here to lengthPlus +
    /// sizeZero.
    /// </summary>
    private readonly double lengthPlus;
    /// <summary>
    /// Projected Y of the same corner; the front face's top edge is at sizePlus - lengthMinus, so Y
    /// grows downward.
    /// </summary>
    private readonly double sizePlus;
    private readonly double lengthMinus;
    /// <summary>
    /// Depth used to push a front edge back when building the top, bottom and side faces.
    /// </summary>
    private readonly double sizeMinus;

    /// <summary>
    /// Built from the unprojected position, so it ignores the depth transform applied to the faces.
    /// </summary>
    private readonly PointD centerTooltip;

    /// <summary>
    /// Scratch buffer reused for every face; each face list copies its four entries out with
    /// AddRange before the buffer is overwritten.
    /// </summary>
    private readonly PointD[] rectP = new PointD[4];

    private System.Drawing.Region rectangleRegion;

    #region Rectangles

    /// <summary>
    /// Only one of top and bottom is non-null, and only one of right and left; both stay null in a
    /// pair when that angle is exactly zero.
    /// </summary>
    private List<PointD> top;
    private List<PointD> bottom;
    private List<PointD> right;
    private List<PointD> left;
    private List<PointD> middle;

    #endregion

    public BarGeometry(BarChartView dataChartWidget, BarChartItem dataChartItem, double positionLength,
        double positionSize, double length, double size, double depthX, double depthY)
    {
        this.dataChartWidget = dataChartWidget;
        this.dataChartItem = dataChartItem;

        // Projects the given corner back by the bar's depth; every face corner below is derived
        // from this projected point.
        PointD positionZero = GetPointWithDepth(new PointD(positionLength, positionSize), length);

        lengthZero = length;
        this.lengthPlus = positionZero.X;
        this.sizePlus = positionZero.Y;
        this.sizeZero = size;
        this.lengthMinus = depthX;
        this.sizeMinus = depthY;

        centerTooltip = dataChartWidget.BarChartItemData.SizeKind == BarSizeKind.Vertical
            ? new PointD(positionLength + size / 2, positionSize - depthX)
            : new PointD(positionLength + size, positionSize - depthX / 2);

        InitSideList();
        InitRectangle();
    }

    public BarChartView GetChart() { return dataChartWidget; }

    public BarChartItem GetItem() { return dataChartItem; }

    public PointD GetLabelAnchor() { return centerTooltip; }

    /// <summary>
    /// True when this bar's item is the chart's current item; this switches the edge colour between
    /// the Emphasized and Deemphasized settings.
    /// </summary>
    public bool IsHighlighted()
    {
        return GetChart().GetCurrentItem() == GetItem();
    }

    public System.Drawing.Region GetRegion()
    {
        return rectangleRegion;
    }

    /// <summary>
    /// Fills whatever path is current on the context, so the caller must trace the face first; it
    /// serves both the top and the bottom face. Brightness is Depth * (1 - 0.8 * sin(Elevation)).
    /// For example, Depth 0.5 and Elevation pi/2 give 0.5 * 0.2 = 0.1 lighter.
    /// </summary>
    private void DrawTopBar(Context context)
    {
        LinearGradient linear;
        Color barColor = AdjustBrightness(GetBaseColor(GetItem().Color),
            (float)(GetChart().BarChartItemData.Depth * (1.0 - 0.8 * Math.Sin(dataChartWidget.BarChartItemData.Elevation))));
        var points = new PointD(lengthPlus, sizePlus - lengthMinus);
        var point2 = GetPointWithDepth(points, sizeMinus);

        // The gradient box runs from the front-top corner to its depth-projected copy, normalised
        // with Min and Max so either projection direction works.
        var left = Math.Min(points.X, point2.X);
        var top = Math.Min(points.Y, point2.Y);
        var right = Math.Max(points.X, point2.X);
        var bottom = Math.Max(points.Y, point2.Y);
        linear = new LinearGradient(left, top, right, bottom);

        try
        {
            linear.AddColorStop(0, AdjustBrightness(barColor, GetChart().BarChartItemData.Depth / 2));
            linear.AddColorStop(0.1, barColor);
            linear.AddColorStop(1, AdjustBrightness(barColor, GetChart().BarChartItemData.Depth));

            context.SetSource(linear);
            context.Fill();
        }
        finally
        {
            linear.Dispose();
        }
    }

    /// <summary>
    /// Same brightness formula as the horizontal face, but driven by Azimuth, so side faces shade
    /// with the horizontal viewing angle.
    /// </summary>
    private Color GetSideColor()
    {
        return AdjustBrightness(GetBaseColor(GetItem().Color),
            (float)(GetChart().BarChartItemData.Depth * (1.0 - 0.8 * Math.Sin(dataChartWidget.BarChartItemData.Azimuth))));
    }

    /// <summary>
    /// Starts from the raw item colour, not GetBaseColor, so edges ignore the emphasis lightness
    /// and opacity.
    /// </summary>
    private Color GetEdgeColor()
    {
        float a = IsHighlighted()
            ? GetChart().Emphasized.EdgeAlpha
            : GetChart().Deemphasized.EdgeAlpha;
        return AdjustBrightness(GetItem().Color, a);
    }

    /// <summary>
    /// Disposes the hit region; the object returned by GetRegion is unusable afterwards.
    /// </summary>
    internal void Release()
    {
        DisposeGraphicProperties();
    }

    private void DisposeGraphicProperties()
    {
        rectangleRegion.Dispose();
    }

    /// <summary>
    /// Starts from an empty region and unions in the polygon of each face that exists. A bar seen
    /// at zero elevation and zero azimuth therefore covers only its front face.
    /// </summary>
    private void InitRectangle()
    {
        rectangleRegion = new System.Drawing.Region();

        // Make an empty region first
        rectangleRegion.MakeEmpty();

        // Now combine it with our paths
        GraphicsPath gp = new GraphicsPath();

        if (middle != null)
        {
            gp.ClearMarkers();
            gp.AddPolygon(middle.Select(x => x.ToSDGPoint()).ToArray());
            rectangleRegion.Union(gp);
        }

        if (top != null)
        {
            gp.ClearMarkers();
            gp.AddPolygon(top.Select(x => x.ToSDGPoint()).ToArray());
            rectangleRegion.Union(gp);
        }

        if (bottom != null)
        {
            gp.ClearMarkers();
            gp.AddPolygon(bottom.Select(x => x.ToSDGPoint()).ToArray());
            rectangleRegion.Union(gp);
        }

        if (right != null)
        {
            gp.ClearMarkers();
            gp.AddPolygon(right.Select(x => x.ToSDGPoint()).ToArray());
            rectangleRegion.Union(gp);
        }

        if (left != null)
        {
            gp.ClearMarkers();
            gp.AddPolygon(left.Select(x => x.ToSDGPoint()).ToArray());
            rectangleRegion.Union(gp);
        }
    }

    private void InitSideList()
    {
        // Elevation above zero shows the top face, made from the front top edge and that edge
        // pushed back by sizeMinus. Elevation below zero shows the bottom face, made the same way
        // from the front bottom edge.
        if (GetChart().BarChartItemData.Elevation > 0)
        {
            rectP[0] = new PointD(lengthPlus, sizePlus - lengthMinus);
            rectP[1] = new PointD(lengthPlus + sizeZero, sizePlus - lengthMinus);
            rectP[2] = GetPointWithDepth(rectP[1], sizeMinus);
            rectP[3] = GetPointWithDepth(rectP[0], sizeMinus);

            top = new List<PointD>();
            top.AddRange(rectP);
            // Evaluation only sides that can be are seen.
            bottom = null;
        }
        else if (GetChart().BarChartItemData.Elevation < 0)
        {
            rectP[0] = new PointD(lengthPlus, sizePlus);
            rectP[1] = new PointD(lengthPlus + sizeZero, sizePlus);
            rectP[2] = GetPointWithDepth(rectP[1], sizeMinus);
            rectP[3] = GetPointWithDepth(rectP[0], sizeMinus);

            bottom = new List<PointD>();
            bottom.AddRange(rectP);
            top = null;
        }

        // Azimuth above zero shows the right side, made from the front right edge; below zero
        // shows the left side, made from the front left edge. Each is pushed back by sizeMinus the
        // same way.
        if (GetChart().BarChartItemData.Azimuth > 0)
        {
            rectP[0] = new PointD(lengthPlus + sizeZero, sizePlus);
            rectP[1] = new PointD(lengthPlus + sizeZero, sizePlus - lengthMinus);
            rectP[2] = GetPointWithDepth(rectP[1], sizeMinus);
            rectP[3] = GetPointWithDepth(rectP[0], sizeMinus);

            right = new List<PointD>();
            right.AddRange(rectP);
            // Evaluation only sides that can be are seen.
            left = null;
        }
        else if (GetChart().BarChartItemData.Azimuth < 0)
        {
            rectP[0] = new PointD(lengthPlus, sizePlus);
            rectP[1] = new PointD(lengthPlus, sizePlus - lengthMinus);
            rectP[2] = GetPointWithDepth(rectP[1], sizeMinus);
            rectP[3] = GetPointWithDepth(rectP[0], sizeMinus);

            left = new List<PointD>();
            left.AddRange(rectP);
            right = null;
        }

        // The front face is always built: the corners run bottom-left, bottom-right, top-right,
        // top-left.
        rectP[0] = new PointD(lengthPlus, sizePlus);
        rectP[1] = new PointD(lengthPlus + sizeZero,sizePlus);
        rectP[2] = new PointD(lengthPlus + sizeZero, sizePlus - lengthMinus);
        rectP[3] = new PointD(lengthPlus, sizePlus - lengthMinus);

        middle = new List<PointD>();
        middle.AddRange(rectP);
    }

    private PointD GetPointWithDepth(PointD point, double depth)
    {
        return dataChartWidget.TransformWithDepth(point, depth);
    }

    /// <summary>
    /// Returns without drawing when the bottom face was not built. When edges are on,
    /// StrokePreserve keeps the path so DrawTopBar can fill the same quadrilateral.
    /// </summary>
    internal void DrawBottomFace(Context context)
    {
        if (bottom == null) return;
        context.LineWidth = 1.0;

        context.MoveTo(bottom[0]);
        context.LineTo(bottom[1]);
        context.LineTo(bottom[2]);
        context.LineTo(bottom[3]);
        context.LineTo(bottom[0]);

        if (GetChart().BarChartItemData.DrawEdge)
        {
            context.SetColor(GetEdgeColor());
            context.StrokePreserve();
        }

        DrawTopBar(context);
    }

    /// <summary>
    /// Same steps as DrawBottomFace but for the top face, which exists only when Elevation is above
    /// zero.
    /// </summary>
    internal void DrawTopFace(Context context)
    {
        if (top == null) return;
        context.LineWidth = 1.0;

        context.MoveTo(top[0]);
        context.LineTo(top[1]);
        context.LineTo(top[2]);
        context.LineTo(top[3]);
        context.LineTo(top[0]);

        if (GetChart().BarChartItemData.DrawEdge)
        {
            context.SetColor(GetEdgeColor());
            context.StrokePreserve();
        }

        DrawTopBar(context);
    }

    /// <summary>
    /// Draws whichever side face was built, at most one of them. The edge is stroked first with the
    /// path preserved, then filled with the Azimuth-shaded colour, so the fill covers the inner
    /// half of the stroke.
    /// </summary>
    internal void DrawSideFaces(Context context)
    {
        if (left != null)
        {
            context.LineWidth = 1.0;
            context.MoveTo(left[0]);
            context.LineTo(left[1]);
            context.LineTo(left[2]);
            context.LineTo(left[3]);
            context.LineTo(left[0]);

            if (GetChart().BarChartItemData.DrawEdge)
            {
                context.SetColor(GetEdgeColor());
                context.StrokePreserve();
            }

            context.SetColor(GetSideColor());
            context.Fill();
        }

        if (right != null)
        {
            context.LineWidth = 1.0;
            context.MoveTo(right[0]);
            context.LineTo(right[1]);
            context.LineTo(right[2]);
            context.LineTo(right[3]);
            context.LineTo(right[0]);

            if (GetChart().BarChartItemData.DrawEdge)
            {
                context.SetColor(GetEdgeColor());
                context.StrokePreserve();
            }

            context.SetColor(GetSideColor());
            context.Fill();
        }
    }

    /// <summary>
    /// Unlike the other faces, this fills first with FillPreserve and then strokes, so the edge is
    /// drawn on top. The gradient runs diagonally from the top-left to the bottom-right corner of
    /// the front face.
    /// </summary>
    internal void DrawFrontFace(Context context)
    {
        // draw middle
        if (middle == null) return;

        context.MoveTo(middle[0]);
        context.LineTo(middle[1]);
        context.LineTo(middle[2]);
        context.LineTo(middle[3]);
        context.LineTo(middle[0]);

        Color middleColor = GetBaseColor(GetItem().Color);

        var linear = new LinearGradient(lengthPlus, sizePlus - lengthMinus, lengthPlus + sizeZero, sizePlus);
        try
        {
            linear.AddColorStop(0, AdjustBrightness(middleColor, GetChart().BarChartItemData.Depth / 2));
            linear.AddColorStop(0.1, middleColor);
            linear.AddColorStop(1, AdjustBrightness(middleColor, GetChart().BarChartItemData.Depth));

            context.SetSource(linear);
            context.FillPreserve();
        }
        finally
        {
            linear.Dispose();
        }

        if (GetChart().BarChartItemData.DrawEdge)
        {
            context.LineWidth = 1.0;
            context.SetColor(GetEdgeColor());
            context.Stroke();
        }
    }

    /// <summary>
    /// Channels are treated as 0..1 values. A negative deep scales each channel by 1 + deep: -0.25
    /// keeps 75%. A positive deep moves each channel toward 1: r 0.4 with deep 0.5 gives 0.4 + 0.6
    /// * 0.5 = 0.7. Alpha is kept unchanged.
    /// </summary>
    internal static Color AdjustBrightness(Color color, float deep)
    {
        // Factor = 0 NOT modified
        // Factor < 0 factor % darker
        // Factor > 0 factor % lighter
        if (deep == 0.0 || float.IsNaN(deep)) return color;

        // Bar color
        double r = color.R;
        double g = color.G;
        double b = color.B;

        if (deep < 0.0)
        {
            deep += 1f;
            r *= deep; g *= deep; b *= deep;
        }
        else
        {
            r = r + ((1 - r) * deep);
            g = g + ((1 - g) * deep);
            b = b + ((1 - b) * deep);
        }

        return new Color(r, g, b, color.A);
    }

    /// <summary>
    /// Brightness is adjusted by the Opacity setting, and the result's alpha is the input alpha
    /// multiplied by the Lightness setting. The Emphasized pair is used for the current item and
    /// the Deemphasized pair otherwise.
    /// </summary>
    public Color GetBaseColor(Color color)
    {
        float a = GetChart().Deemphasized.Lightness;
        float f = GetChart().Deemphasized.Opacity; // Color Deemphasized
        if (GetChart().GetCurrentItem() == GetItem())
        {
            // Color Emphasized
            a = GetChart().Emphasized.Lightness;
            f = GetChart().Emphasized.Opacity;
        }
        Color c = AdjustBrightness(color, f);
        c.A = a * color.A;
        return c;
    }

    /// <summary>
    /// Deeper bars sort first. Ties are then broken by X position, with the direction set by the
    /// sign of Azimuth: with Azimuth above zero, X 10 sorts before X 20. Next comes Y position,
    /// with the direction set by the sign of Elevation, then width, then height.
    /// </summary>
    public int CompareTo(BarGeometry other)
    {
        if (this == other)
            return 0;

        // First compare depth.
        if (lengthZero > other.lengthZero)
            return -1;
        else if (lengthZero < other.lengthZero)
            return 1;

        // Then compare lengthPlus.
        if (lengthPlus < other.lengthPlus)
            return GetChart().BarChartItemData.Azimuth > 0.0 ? -1 : 1;
        else if (lengthPlus > other.lengthPlus)
            return GetChart().BarChartItemData.Azimuth > 0.0 ? 1 : -1;

        // Then compare size.
        if (sizePlus < other.sizePlus)
            return GetChart().BarChartItemData.Elevation > 0.0 ? 1 : -1;
        else if (sizePlus > other.sizePlus)
            return GetChart().BarChartItemData.Elevation > 0.0 ? -1 : 1;

        // then compare width.
        if (sizeZero < other.sizeZero)
            return -1;
        else if (sizeZero > other.sizeZero)
            return 1;

        // finally compare heights.
        if (lengthMinus < other.lengthMinus)
            return -1;
        else if (lengthMinus > other.lengthMinus)
            return 1;

        // Equivalent.
        return 0;
    }

    /// <summary>
    /// Formats the six geometry values with a format pattern and a number format, both taken from
    /// resource strings.
    /// </summary>
    public override string ToString()
    {
        return string.Format(ResourceStrings.GetString(-1829560163), lengthPlus.ToString(ResourceStrings.GetString(-1829560109)), sizePlus.ToString(ResourceStrings.GetString(-1829560109)),
            lengthZero.ToString(ResourceStrings.GetString(-1829560109)), sizeZero.ToString(ResourceStrings.GetString(-1829560109)),
            lengthMinus.ToString(ResourceStrings.GetString(-1829560109)), sizeMinus.ToString(ResourceStrings.GetString(-1829560109)));
    }
}

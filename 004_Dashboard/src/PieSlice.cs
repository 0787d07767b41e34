/*
 * Builds and draws one slice of a tilted pie that has thickness. The constructor first reduces the
 * start angle to within one turn, then creates brushes and a pen from the item colour and the
 * context's label styles. It then builds GraphicsPaths for the base and raised top faces, the two
 * side walls and the rim band, and finally Regions from those paths, so each step reads what the
 * step before it made. The Draw methods paint these prepared objects, and the axis and half tests
 * feed CompareTo, which ranks slices against each other.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Gtk;

sealed class PieSlice : IComparable<PieSlice>
{
    /// <summary>
    /// Shared chart state: geometry settings, label styles and the selected slice; every path,
    /// colour and selection test reads it.
    /// </summary>
    private ChartContext context;
    private ChartSlice item;
    private Rectangle bounds;
    /// <summary>
    /// Radians; every point the paths compute takes x from cos and y from sin of such an angle.
    /// </summary>
    private float startAngle;
    private float sweepAngle;
    private Brush fillBrush;
    private Brush shadowBrush;
    private Brush endBrush;
    private Brush gradientBrush;
    private Pen borderPen;
    private Region combinedRegion;
    private Region pieRegion;
    private Region calloutRegion;
    private Region arcRegion;
    private GraphicsPath outerPath;
    private GraphicsPath innerPath;
    private GraphicsPath startEdgePath;
    private GraphicsPath endEdgePath;
    private GraphicsPath arcPath;
    private GraphicsPath startEdgeOutline;
    private GraphicsPath endEdgeOutline;
    private GraphicsPath arcOutline;

    public PieSlice(ChartContext context, ChartSlice item, Rectangle bounds, float startAngle, float sweepAngle)
    {
        this.context = context;
        this.item = item;
        this.bounds = bounds;
        // The % operator keeps the dividend's sign, so 7 rad becomes about 0.717, while a negative
        // angle stays negative.
        this.startAngle = (float)(startAngle % (Math.PI * 2));
        this.sweepAngle = sweepAngle;
        // The order matters: CreateRegions reads the paths made by CreatePaths, and both brushes
        // and paths need the context and the angles set above.
        CreateResources();
        CreatePaths();
        CreateRegions();
    }

    public ChartSlice GetItem()
    {
        return item;
    }

    public Rectangle GetBounds()
    {
        return bounds;
    }

    /// <summary>
    /// Only stores the value; the gradient brush built from the old bounds stays in use until Reset
    /// recreates it, and the paths never read bounds.
    /// </summary>
    public void SetBounds(Rectangle value)
    {
        bounds = value;
    }

    public float GetStartAngle()
    {
        return startAngle;
    }

    public float GetSweepAngle()
    {
        return sweepAngle;
    }

    public float GetEndAngle()
    {
        // At most one turn is subtracted, so start 5 with sweep 2 gives 7 − 2π ≈ 0.717, and an end
        // of exactly 2π is returned as 2π.
        double end = GetStartAngle() + GetSweepAngle();
        if (end > Math.PI * 2)
        {
            end -= Math.PI * 2;
        }
        return (float)end;
    }

    public float GetNormalizedStart()
    {
        return ToEllipseAngle(GetStartAngle());
    }

    public float GetNormalizedSweep()
    {
        // A full turn is caught first, because its converted end equals its converted start and
        // the difference below would be 0; otherwise the converted start is subtracted from the
        // converted end and the result is wrapped to be non-negative.
        if (Math.Abs(GetSweepAngle() - Math.PI * 2) < 0.0001)
        {
            return (float)(Math.PI * 2);
        }
        double sweep = ToEllipseAngle(GetStartAngle() + GetSweepAngle()) - GetNormalizedStart();
        if (sweep < 0)
        {
            sweep += Math.PI * 2;
        }
        return (float)sweep;
    }

    public SizeF GetCenterOffset()
    {
        // Pushes the slice outward along its middle angle by ExplodeOffset, with the vertical part
        // scaled by TiltSine; an offset of 10 at middle angle 0 gives (10, 0), and at π/2 it gives
        // about (0, 10·TiltSine).
        double middle = GetStartAngle() + GetSweepAngle() / 2;
        double x = GetItem().ExplodeOffset * Math.Cos(middle);
        double y = GetItem().ExplodeOffset * Math.Sin(middle) * context.GetSettings().TiltSine();
        return new SizeF((float)x, (float)y);
    }

    public bool IsSelected()
    {
        // A reference comparison with the context's selected slice; a true result switches
        // GetColor and the border pen to the secondary label style.
        return context.GetSelectedSlice() == GetItem();
    }

    private void CreateResources()
    {
        fillBrush = CreateFillBrush();
        borderPen = CreateBorderPen();
        // The start wall faces the opposite way from the end wall, so its shade is taken at the
        // opposite angle, start − π.
        shadowBrush = CreateShadedBrush((float)(GetStartAngle() - Math.PI));
        endBrush = CreateShadedBrush(GetEndAngle());
        gradientBrush = CreateGradientBrush();
    }

    private void DisposeResources()
    {
        fillBrush.Dispose();
        shadowBrush.Dispose();
        endBrush.Dispose();
        gradientBrush.Dispose();
        borderPen.Dispose();
    }

    /// <summary>
    /// Colours depend on IsSelected and the context styles, which are read only while brushes are
    /// built, so a change shows only after Reset; paths and regions are kept as they are.
    /// </summary>
    public void Reset()
    {
        DisposeResources();
        CreateResources();
    }

    private Brush CreateGradientBrush()
    {
        System.Drawing.Color color = GetColor(GetItem().Color);
        
        // Three stops across the brush width: half the base shade at the left edge, the plain
        // colour at 10%, and the full base shade at the right edge.
        ColorBlend blend = new ColorBlend();
        blend.Colors = new System.Drawing.Color[]
            {
                ShadeColor(color, context.GetSettings().BaseOffset() / 2),
                color,
                ShadeColor(color, context.GetSettings().BaseOffset())
            };
        blend.Positions = new float[]
            {
                0,
                0.1f,
                1,
            };
        // The rectangle is centred on the origin like the pie paths, and InterpolationColors
        // replaces the Blue and White end colours, so only the blend shows.
        return new LinearGradientBrush(new RectangleF(-GetBounds().Width / 2, -GetBounds().Height / 2, GetBounds().Width, GetBounds().Height), System.Drawing.Color.Blue, System.Drawing.Color.White, LinearGradientMode.Horizontal)
        {
            InterpolationColors = blend
        };
    }

    private Brush CreateFillBrush()
    {
        return new SolidBrush(GetColor(GetItem().Color));
    }

    private Brush CreateShadedBrush(float angle)
    {
        // The shade is BaseOffset·(1 − 0.8·cos angle): with BaseOffset −0.5, angle 0 gives −0.1
        // and angle π gives −0.9. The colour first passes through GetColor, so the selection alpha
        // and the style shade apply before this extra shade.
        return new SolidBrush(ShadeColor(GetColor(GetItem().Color), (float)(context.GetSettings().BaseOffset() * (1 - 0.8 * Math.Cos(angle)))));
    }

    private Pen CreateBorderPen()
    {
        // Starts from the raw item colour, not GetColor, so the border keeps the item's own alpha;
        // the style's spacing value is used as the shade amount.
        float shade = context.GetPrimaryLabelStyle().GetSpacing();
        if (IsSelected())
        {
            shade = context.GetSecondaryLabelStyle().GetSpacing();
        }
        return new Pen(ShadeColor(GetItem().Color, shade), 1f);
    }

    public Brush GetFillBrush()
    {
        return fillBrush;
    }

    public Brush GetShadowBrush()
    {
        return shadowBrush;
    }

    public Brush GetEndBrush()
    {
        return endBrush;
    }

    public Brush GetGradientBrush()
    {
        return gradientBrush;
    }

    public Pen GetBorderPen()
    {
        return borderPen;
    }

    public GraphicsPath GetOuterPath()
    {
        return outerPath;
    }

    public GraphicsPath GetInnerPath()
    {
        return innerPath;
    }

    public GraphicsPath GetStartEdgePath()
    {
        return startEdgePath;
    }

    public GraphicsPath GetEndEdgePath()
    {
        return endEdgePath;
    }

    public GraphicsPath GetArcPath()
    {
        return arcPath;
    }

    public GraphicsPath GetStartEdgeOutline()
    {
        return startEdgeOutline;
    }

    public GraphicsPath GetEndEdgeOutline()
    {
        return endEdgeOutline;
    }

    public GraphicsPath GetArcOutline()
    {
        return arcOutline;
    }

    public Region GetCombinedRegion()
    {
        return combinedRegion;
    }

    public Region GetPieRegion()
    {
        return pieRegion;
    }

    public Region GetCalloutRegion()
    {
        return calloutRegion;
    }

    public Region GetArcRegion()
    {
        return arcRegion;
    }

    internal void ReleaseResources()
    {
        DisposeResources();
        DisposeRegions();
    }

    private void DisposeRegions()
    {
        combinedRegion.Dispose();
        pieRegion.Dispose();
        calloutRegion.Dispose();
        arcRegion.Dispose();
    }

    private void CreateRegions()
    {
        pieRegion = new Region(GetOuterPath());
        // A parameterless Region is infinite, so MakeEmpty is needed before Union; without it
        // every union would stay infinite and every hit test would match.
        arcRegion = new Region();
        arcRegion.MakeEmpty();
        // Paths left null by CreatePaths add nothing, so a slice with no visible rim or walls
        // keeps these regions empty.
        if (GetArcPath() != null)
        {
            arcRegion.Union(GetArcPath());
        }
        calloutRegion = new Region();
        calloutRegion.MakeEmpty();
        if (GetStartEdgePath() != null)
        {
            calloutRegion.Union(GetStartEdgePath());
        }
        if (GetEndEdgePath() != null)
        {
            calloutRegion.Union(GetEndEdgePath());
        }
        // Covers the top face plus whichever rim band and walls exist for this slice.
        combinedRegion = new Region();
        combinedRegion.MakeEmpty();
        combinedRegion.Union(pieRegion);
        combinedRegion.Union(arcRegion);
        combinedRegion.Union(calloutRegion);
    }

    private void CreatePaths()
    {
        SizeF offset = GetCenterOffset();
        innerPath = new GraphicsPath();
        // Base pie centred on the offset with semi-axes Diameter() and VerticalExtent(); AddPie
        // takes degrees, so the converted radians are multiplied by 180/π.
        innerPath.AddPie(offset.Width - context.GetSettings().Diameter(), offset.Height - context.GetSettings().VerticalExtent(), 2 * context.GetSettings().Diameter(), 2 * context.GetSettings().VerticalExtent(), (float)(GetNormalizedStart() * 180 / Math.PI), (float)(GetNormalizedSweep() * 180 / Math.PI));
        outerPath = new GraphicsPath();
        // The same pie raised by HorizontalThickness: this is the top face that DrawFill fills and
        // that becomes the pie region.
        outerPath.AddPie(offset.Width - context.GetSettings().Diameter(), -context.GetSettings().HorizontalThickness() + offset.Height - context.GetSettings().VerticalExtent(), 2 * context.GetSettings().Diameter(), 2 * context.GetSettings().VerticalExtent(), (float)(GetNormalizedStart() * 180 / Math.PI), (float)(GetNormalizedSweep() * 180 / Math.PI));
        // A start wall is built only when the start angle lies in [π/2, 3π/2], where cos ≤ 0, and
        // an end wall only when the end angle lies outside (π/2, 3π/2); otherwise the path stays
        // null and its outline field is never set.
        if (GetStartAngle() >= Math.PI / 2 && GetStartAngle() <= Math.PI * 1.5)
        {
            startEdgePath = CreateEdgePath(GetStartAngle(), out startEdgeOutline);
        }
        else
        {
            startEdgePath = null;
        }
        if (GetEndAngle() >= Math.PI * 1.5 || GetEndAngle() <= Math.PI / 2)
        {
            endEdgePath = CreateEdgePath(GetEndAngle(), out endEdgeOutline);
        }
        else
        {
            endEdgePath = null;
        }
        arcPath = CreateArcSidePath(out arcOutline);
    }

    private GraphicsPath CreateEdgePath(float angle, out GraphicsPath outline)
    {
        SizeF offset = GetCenterOffset();
        // The points run from the raised centre down to the base centre, out to the base rim point
        // at the angle, and up to the raised rim point, forming a vertical wall.
        PointF[] points = new PointF[4];
        points[0] = new PointF(offset.Width, offset.Height - context.GetSettings().HorizontalThickness());
        points[1] = new PointF(offset.Width, offset.Height);
        points[2] = new PointF(
            (float)(offset.Width + context.GetSettings().Diameter() * Math.Cos(angle)),
            (float)(offset.Height + context.GetSettings().VerticalExtent() * Math.Sin(angle)));
        points[3] = new PointF(
            points[2].X,
            points[2].Y - context.GetSettings().HorizontalThickness());
        
        GraphicsPath path = new GraphicsPath();
        path.AddPolygon(points);

        // The outline holds only the two vertical edges, and StartFigure keeps them as separate
        // lines instead of joining point 1 to point 2.
        outline = new GraphicsPath();
        outline.AddLine(points[0], points[1]);
        outline.StartFigure();
        outline.AddLine(points[2], points[3]);

        return path;
    }

    /// <summary>
    /// Finds the part of the slice whose angles lie between 0 and π, where sin ≥ 0, and builds a
    /// rim band for it; when no part lies there it returns null with a null outline. points[0] and
    /// points[3] are the rim ends at 0 and π.
    /// </summary>
    private GraphicsPath CreateArcSidePath(out GraphicsPath outline)
    {
        SizeF offset = GetCenterOffset();
        float[] angles = new float[4];
        PointF[] points = new PointF[4];
        bool firstSegment = false;
        bool middleSegment = false;
        bool lastSegment = false;
        bool wholeSegment = false;
        
        angles[0] = 0;
        angles[3] = (float)(Math.PI);
        points[0] = new PointF(
            (float)(offset.Width + context.GetSettings().Diameter()),
            (float)(offset.Height));
        points[3] = new PointF(
            (float)(offset.Width - context.GetSettings().Diameter()),
            (float)(offset.Height));

        // When both ends lie in [π, 2π), only a sweep of at least π can wrap across all of 0..π:
        // start 4 with sweep 6 gives an end near 3.72 and the whole band.
        if (GetStartAngle() >= Math.PI && GetEndAngle() >= Math.PI)
        {
            if (GetSweepAngle() >= Math.PI)
            {
                wholeSegment = true;
            }
            else
            {
                outline = null;
                return null;
            }
        }
        else if (GetEndAngle() >= Math.PI)
        {
            // Start below π, end at or past π: the band runs from the start to π, and angles[1] is
            // set only to fill the array.
            lastSegment = true;
            angles[1] = 0;
            angles[2] = GetStartAngle();
        }
        else if (GetStartAngle() >= Math.PI)
        {
            // A start at or past π wraps round to an end below π, so the band runs from 0 to the
            // end.
            firstSegment = true;
            angles[1] = GetEndAngle();
            angles[2] = (float)Math.PI;
        }
        else if (GetSweepAngle() < Math.PI)
        {
            // Both ends in [0, π) with a sweep under π: the band covers start to end.
            middleSegment = true;
            angles[1] = GetStartAngle();
            angles[2] = GetEndAngle();
        }
        else
        {
            // Both ends below π with a sweep of at least π means the slice wraps past 2π, so it
            // gets two bands, 0 to end and start to π; start 2.5 with sweep 4.5 gives an end near
            // 0.717.
            firstSegment = true;
            lastSegment = true;
            angles[1] = GetEndAngle();
            angles[2] = GetStartAngle();
        }

        // Rim points use the raw angles, and the angles are then converted for AddArc; angles[0]
        // and angles[3] are 0 and π, which the conversion leaves as they are.
        for (int index = 1; index <= 2; index++)
        {
            points[index] = new PointF(
                (float)(offset.Width + context.GetSettings().Diameter() * Math.Cos(angles[index])),
                (float)(offset.Height + context.GetSettings().VerticalExtent() * Math.Sin(angles[index])));
            angles[index] = ToEllipseAngle(angles[index]);
        }

        GraphicsPath path = new GraphicsPath();
        outline = new GraphicsPath();
        if (firstSegment)
        {
            AddArcSegment(path, outline, points[0], points[1], angles[0], angles[1] - angles[0]);
        }
        if (middleSegment)
        {
            AddArcSegment(path, outline, points[1], points[2], angles[1], angles[2] - angles[1]);
        }
        if (lastSegment)
        {
            AddArcSegment(path, outline, points[2], points[3], angles[2], angles[3] - angles[2]);
        }
        if (wholeSegment)
        {
            AddArcSegment(path, outline, points[0], points[3], angles[0], angles[3] - angles[0]);
        }
        return path;
    }

    /// <summary>
    /// Each segment is one closed figure: up the start edge, along the raised rim, down the end
    /// edge, then back along the base rim with a negative sweep, so the fill covers the band
    /// between the two arcs. The outline gets only the two vertical edges.
    /// </summary>
    private void AddArcSegment(GraphicsPath path, GraphicsPath outline, PointF start, PointF end, float angle, float sweep)
    {
        SizeF offset = GetCenterOffset();
        PointF startTop = new PointF(start.X, start.Y - context.GetSettings().HorizontalThickness());
        PointF endTop = new PointF(end.X, end.Y - context.GetSettings().HorizontalThickness());

        path.StartFigure();
        path.AddLine(start, startTop);
        path.AddArc(
            offset.Width - context.GetSettings().Diameter(),
            offset.Height - context.GetSettings().HorizontalThickness() - context.GetSettings().VerticalExtent(),
            2 * context.GetSettings().Diameter(),
            2 * context.GetSettings().VerticalExtent(),
            (float)(angle * 180 / Math.PI),
            (float)(sweep * 180 / Math.PI));
        path.AddLine(endTop, end);
        path.AddArc(
            offset.Width - context.GetSettings().Diameter(),
            offset.Height - context.GetSettings().VerticalExtent(),
            2 * context.GetSettings().Diameter(),
            2 * context.GetSettings().VerticalExtent(),
            (float)((angle + sweep) * 180 / Math.PI),
            (float)(-sweep * 180 / Math.PI));
        outline.StartFigure();
        outline.AddLine(start, startTop);
        outline.StartFigure();
        outline.AddLine(end, endTop);
    }

    internal void DrawOutline(Graphics graphics)
    {
        // Strokes the base pie's border in smooth mode only; nothing is filled here.
        if (context.GetSettings().IsSmooth())
        {
            graphics.DrawPath(GetBorderPen(), GetInnerPath());
        }
    }

    internal void DrawFill(Graphics graphics)
    {
        graphics.FillPath(GetFillBrush(), GetOuterPath());
        if (context.GetSettings().IsSmooth())
        {
            graphics.DrawPath(GetBorderPen(), GetOuterPath());
        }
    }

    internal void DrawEdges(Graphics graphics)
    {
        if (GetStartEdgePath() != null)
        {
            // The start wall uses the brush shaded at start − π, and the end wall uses the one
            // shaded at the end angle.
            graphics.FillPath(GetShadowBrush(), GetStartEdgePath());
            if (context.GetSettings().IsSmooth())
            {
                graphics.DrawPath(GetBorderPen(), GetStartEdgeOutline());
            }
        }
        if (GetEndEdgePath() != null)
        {
            graphics.FillPath(GetEndBrush(), GetEndEdgePath());
            if (context.GetSettings().IsSmooth())
            {
                graphics.DrawPath(GetBorderPen(), GetEndEdgeOutline());
            }
        }
    }

    internal void DrawArc(Graphics graphics)
    {
        if (GetArcPath() != null)
        {
            graphics.FillPath(GetGradientBrush(), GetArcPath());
            if (context.GetSettings().IsSmooth())
            {
                graphics.DrawPath(GetBorderPen(), GetArcOutline());
            }
        }
    }

    public PointF GetLabelPosition()
    {
        // The point at the middle angle, Auxiliary() times the distance from the exploded centre
        // to the rim and raised to the top face; with Auxiliary() at 0.5 it sits halfway out.
        float middle = GetStartAngle() + GetSweepAngle() / 2;

        return new PointF((float)(GetCenterOffset().Width + context.GetSettings().Diameter() * context.GetSettings().Auxiliary() * Math.Cos(middle)),
            (float)(-context.GetSettings().HorizontalThickness() + GetCenterOffset().Height + context.GetSettings().VerticalExtent() * context.GetSettings().Auxiliary() * Math.Sin(middle)));
    }

    internal void DrawLabel(Graphics graphics, Widget widget)
    {
        if (String.IsNullOrEmpty(GetItem().Label) || context.GetSettings().Style() == StrokeSettings.StrokeStyle.None)
        {
            return;
        }
        Pango.FontDescription fontDescription = widget.PangoContext.FontDescription;
        // Pango sizes count 1024 units per point, and the integer division drops the fraction, so
        // both 10240 and 10752 (10.5 pt) give 10.
        Font font = new Font(fontDescription.Family, fontDescription.Size / 1024);
        StringFormat format = new StringFormat();
        format.Alignment = StringAlignment.Center;
        format.LineAlignment = StringAlignment.Center;
        PointF position = GetLabelPosition();

        // Always draws without checking the fit; any other style draws only when the text fits
        // inside the slice.
        if (context.GetSettings().Style() == StrokeSettings.StrokeStyle.Always)
        {
            graphics.DrawString(GetItem().Label, font, SystemBrushes.ControlText, position, format);
            return;
        }

        SizeF size = graphics.MeasureString(GetItem().Label, font, position, format);
        // A box of the measured text size centred on the position, with midpoints rounded away
        // from zero.
        Rectangle area = new Rectangle(
            (int)Math.Round((position.X - size.Width / 2), MidpointRounding.AwayFromZero),
            (int)Math.Round((position.Y - size.Height / 2), MidpointRounding.AwayFromZero),
            (int)Math.Round(size.Width, MidpointRounding.AwayFromZero),
            (int)Math.Round(size.Height, MidpointRounding.AwayFromZero));
        // All four corners must lie inside the top-face region alone; the rim band and the walls
        // do not count.
        if (GetPieRegion().IsVisible(area.Left, area.Top) &&
            GetPieRegion().IsVisible(area.Left, area.Bottom) &&
            GetPieRegion().IsVisible(area.Right, area.Top) &&
            GetPieRegion().IsVisible(area.Right, area.Bottom))
        {
            graphics.DrawString(GetItem().Label, font, SystemBrushes.ControlText, position, format);
        }
    }

    /// <summary>
    /// Turns a parametric angle into the polar angle of its point (Diameter·cos a,
    /// VerticalExtent·sin a), wrapped into [0, 2π). With 100 and 50 and a = π/4, atan2(35.36,
    /// 70.71) ≈ 0.4636 rad (26.6°). Paths pass this value to AddPie and AddArc, while point
    /// coordinates use the raw angle.
    /// </summary>
    private float ToEllipseAngle(float angle)
    {
        double x = context.GetSettings().Diameter() * Math.Cos(angle);
        double result = Math.Atan2(context.GetSettings().VerticalExtent() * Math.Sin(angle), x);
        if (result < 0)
        {
            result += Math.PI * 2;
        }
        return (float)result;
    }

    internal static System.Drawing.Color ShadeColor(System.Drawing.Color color, float shade)
    {
        // Zero and NaN return the colour unchanged. The shade is expected within −1..1, because
        // beyond that the channels leave 0..255 and Color.FromArgb throws.
        if (shade == 0 || Single.IsNaN(shade))
        {
            return color;
        }
        float red = color.R;
        float green = color.G;
        float blue = color.B;
        // A negative shade darkens by scaling with 1 + shade, so −0.25 turns 200 into 150; a
        // positive one moves toward 255, so 0.5 turns 100 into 177 after the int cast drops the
        // .5.
        if (shade < 0)
        {
            shade++;
            red = red * shade;
            green = green * shade;
            blue = blue * shade;
        }
        else
        {
            red += (255 - red) * shade;
            green += (255 - green) * shade;
            blue += (255 - blue) * shade;
        }
        return System.Drawing.Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
    }

    public System.Drawing.Color GetColor(System.Drawing.Color color)
    {
        // The alpha is the style ratio times the input alpha (0.5 × 255 → 127), and FromArgb
        // replaces the alpha that ShadeColor kept; the selected slice uses the secondary style.
        float alpha = context.GetPrimaryLabelStyle().GetRatio();
        float shade = context.GetPrimaryLabelStyle().GetOffset();
        if (IsSelected())
        {
            alpha = context.GetSecondaryLabelStyle().GetRatio();
            shade = context.GetSecondaryLabelStyle().GetOffset();
        }
        return System.Drawing.Color.FromArgb((int)(alpha * color.A), ShadeColor(color, shade));
    }

    public bool CrossesBottomAxis()
    {
        // Tests whether the unwrapped span start..start+sweep passes 3π/2: start 4 with sweep 1
        // gives end 5 > 4.712, so it returns true. A start already past 3π/2 is shifted back one
        // turn, so only a span that wraps round to the next 3π/2 counts.
        double start = GetStartAngle();
        double end = GetStartAngle() + GetSweepAngle();
        if (start > 3 * Math.PI / 2)
        {
            start -= Math.PI * 2;
            end -= Math.PI * 2;
        }
        return start < 3 * Math.PI / 2 && end > 3 * Math.PI / 2;
    }

    public bool IsLeftHalf()
    {
        // Both ends must lie strictly inside (π/2, 3π/2); the sweep is not checked.
        return GetStartAngle() > Math.PI / 2 && GetStartAngle() < 3 * Math.PI / 2 &&
            GetEndAngle() > Math.PI / 2 && GetEndAngle() < 3 * Math.PI / 2;
    }

    public bool IsRightHalf()
    {
        // Both ends must lie outside [π/2, 3π/2], on the side where cos > 0.
        return (GetStartAngle() < Math.PI / 2 || GetStartAngle() > 3 * Math.PI / 2) &&
            (GetEndAngle() < Math.PI / 2 || GetEndAngle() > 3 * Math.PI / 2);
    }

    public bool CrossesTopAxis()
    {
        // The same test at π/2: start 6 with sweep 2 is shifted to −0.283..1.717 and returns true.
        double start = GetStartAngle();
        double end = GetStartAngle() + GetSweepAngle();
        if (start > Math.PI / 2)
        {
            start -= Math.PI * 2;
            end -= Math.PI * 2;
        }
        return start < Math.PI / 2 && end > Math.PI / 2;
    }

    public int CompareTo(PieSlice other)
    {
        // Ranks by axis first: a slice crossing 3π/2 comes before all others, one crossing π/2
        // comes after all others, and two crossing the same axis tie. Two left-half slices then go
        // by descending start angle and two right-half slices by ascending end angle, while any
        // other pair puts the slice that is not left-half first.
        if (this == other)
        {
            return 0;
        }
        bool bottom = CrossesBottomAxis();
        bool left = IsLeftHalf();
        bool right = IsRightHalf();
        bool top = CrossesTopAxis();
        bool otherBottom = other.CrossesBottomAxis();
        bool otherLeft = other.IsLeftHalf();
        bool otherRight = other.IsRightHalf();
        bool otherTop = other.CrossesTopAxis();

        if (bottom && otherBottom)
        {
            return 0;
        }
        if (otherBottom)
        {
            return 1;
        }
        if (bottom)
        {
            return -1;
        }
        if (top && otherTop)
        {
            return 0;
        }
        if (top)
        {
            return 1;
        }
        if (otherTop)
        {
            return -1;
        }
        if (left && otherLeft)
        {
            return -GetStartAngle().CompareTo(other.GetStartAngle());
        }
        if (right && otherRight)
        {
            // Ends below π get a full turn added, so an end just past 0 ranks after one near 2π:
            // 0.3 becomes 6.58, beyond 6.0.
            double end = GetEndAngle() < Math.PI ? GetEndAngle() + 2 * Math.PI : GetEndAngle();
            double otherEnd = other.GetEndAngle() < Math.PI ? other.GetEndAngle() + 2 * Math.PI : other.GetEndAngle();
            return end.CompareTo(otherEnd);
        }
        if (!left)
        {
            return -1;
        }
        return 1;
    }
}

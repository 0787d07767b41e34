/*
 * Draws an interactive pie chart as a GTK widget using System.Drawing. SetupSlices turns the data
 * in Slices into a sorted list of PieSlice objects. The expose handler rebuilds that list or
 * re-lays it out, depending on the dirty flags that RequestRedraw and InvalidateLayout set, then
 * paints it through DrawPieChart, either straight onto the Gdk window or, on Windows, through a
 * PNG-encoded bitmap. Pointer motion on an input-only child window is hit-tested against the
 * slices and updates the selected slice, its tooltip and the selection events. The counter
 * mUpdateFlag is raised by BeginUpdate and during slice setup, and holds back queued draws until
 * it returns to zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Gdk;
using Gtk;
using Warehouse.Component;
using Bitmap = System.Drawing.Bitmap;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

[System.Drawing.ToolboxBitmap(typeof(ChartContext))]
sealed partial class ChartContext : Container
{
    // Variables
    private SliceCollection mData;
    /// <summary>
    /// Shared settings object; Rotation, Inclination, Thickness, Radius and the flag properties
    /// below all read and write through it.
    /// </summary>
    private StrokeSettings mOptions;
    private ChartStyle mLabels;
    private ChartStyle mLabels2;
    /// <summary>
    /// Slice under the pointer, set only by DetermineTip and null when the pointer is over no
    /// slice; button presses act on it.
    /// </summary>
    private ChartSlice mAtPoint;
    /// <summary>
    /// Nesting counter. While it is above zero, RequestRedraw, InvalidateLayout and EndUpdate queue
    /// no draw, and the expose handler neither rebuilds nor re-lays out the slices.
    /// </summary>
    private int mUpdateFlag;
    private ArgsEventHandler mSliceClicked;
    private ArgsEventHandler mSliceHovered;
    private ItemEventHandler mSelectedSliceChanged;
    private EventHandler mSelectionChanged;
    private EventHandler mDataChanged;
    private EventHandler mLayoutChanged;
    private EventHandler mRenderStarted;
    private EventHandler mRenderFinished;
    private EventHandler mAnimationStarted;
    private EventHandler mAnimationStopped;
    private EventHandler mExposed;
    private EventHandler mExposeCompleted;
    /// <summary>
    /// Input-only child window created in OnRealized; it receives the pointer and key events, while
    /// drawing goes to the parent's GdkWindow.
    /// </summary>
    private Gdk.Window mWindow;
    /// <summary>
    /// Box inside the allocation used when centring. Its Left and Top shift the pie, and its Width
    /// and Height are taken from the free room. Drawing, hit testing and tooltip placement all
    /// apply it.
    /// </summary>
    public Gdk.Rectangle padding;
    private readonly LegendToolTip mTooltip;
    /// <summary>
    /// Dirty flags read and cleared by OnExposeEvent. Layout means the slices are rebuilt from the
    /// data, full paint means the existing slices are re-laid out, and paint means a draw is
    /// pending. All three start true, so the first expose builds the slices.
    /// </summary>
    private bool mLayoutRequired = true;
    private bool mPaintRequired = true;
    private bool mFullPaintRequired = true;
    /// <summary>
    /// Slices as last built for the widget, in the sorted order that drawing and hit testing rely
    /// on; SaveImage builds its own list instead.
    /// </summary>
    private List<PieSlice> mSlices = new List<PieSlice>();

    /// <summary>
    /// Each settings object and the tooltip are created with a reference to this chart.
    /// </summary>
    public ChartContext() : base()
    {
        mData = new SliceCollection(this);
        mOptions = new StrokeSettings(this);
        mLabels = new ChartStyle(this);
        mLabels2 = new ChartStyle(this);
        mTooltip = new LegendToolTip(this);
    }

    /// <summary>
    /// Returns the same collection for the widget's lifetime; the Content serialization setting
    /// makes a designer write the collection's items rather than the property itself.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
    public SliceCollection Slices
    {
        get
        {
            return mData;
        }
    }

    public StrokeSettings GetSettings()
    {
        return mOptions;
    }

    public ChartStyle GetPrimaryLabelStyle()
    {
        return mLabels;
    }

    public ChartStyle GetSecondaryLabelStyle()
    {
        return mLabels2;
    }

    public ChartSlice GetSelectedSlice()
    {
        return mAtPoint;
    }

    /// <summary>
    /// Used as the start angle of the first slice in SetupSlices; each later slice starts where the
    /// previous one ends.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DefaultValue(0.0F)]
    [System.ComponentModel.Description("The rotation around the center of the control, in radians.")]
    public float Rotation
    {
        get
        {
            return GetSettings().Angle();
        }
        set
        {
            GetSettings().SetAngle(value);
        }
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DefaultValue(0.5235988F)]
    [System.ComponentModel.Description("The inclination of the control, in radians.")]
    public double Inclination
    {
        get
        {
            return GetSettings().TiltAngle();
        }
        set
        {
            GetSettings().SetTiltAngle(value);
        }
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DefaultValue(10)]
    [System.ComponentModel.Description("The thickness of the pie, in pixels.")]
    public float Thickness
    {
        get
        {
            return GetSettings().Thickness();
        }
        set
        {
            GetSettings().SetThickness(value);
        }
    }

    /// <summary>
    /// Read through Size() but written through ApplySize. With AutoSize on, SetupSlices overwrites
    /// it through SetSize, using the allocation, at each rebuild.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DefaultValue(200)]
    [System.ComponentModel.Description("The radius of the pie, in pixels.")]
    public float Radius
    {
        get
        {
            return GetSettings().Size();
        }
        set
        {
            GetSettings().ApplySize(value);
        }
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DefaultValue(false)]
    [System.ComponentModel.Description("True if the control should size the pie to fit the control.")]
    public bool AutoSize {
        get { return GetSettings().IsEnabled(); }
        set { GetSettings().SetEnabled(value); }
    }

    /// <summary>
    /// Stored in the settings' smooth flag.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DefaultValue(true)]
    [System.ComponentModel.Description("True if the edges of pie slices should be drawn.")]
    public bool ShowEdges {
        get { return GetSettings().IsSmooth(); }
        set { GetSettings().SetSmooth(value); }
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DefaultValue(StrokeSettings.StrokeStyle.FitOnly)]
    [System.ComponentModel.Description("TextDisplayModeTypes.Always if text should always be drawn, TextDisplayModeTypes.Never if text should never be drawn, or TextDisplayModeTypes.FitOnly if text should be drawn only when it fits in the pie slice.")]
    public StrokeSettings.StrokeStyle TextDisplayMode {
        get { return GetSettings().Style(); }
        set { GetSettings().SetStyle(value); }
    }

    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Pie Chart")]
    [System.ComponentModel.DefaultValue(true)]
    [System.ComponentModel.Description("True if tool tips for pie slices should be drawn.")]
    public bool ShowToolTips {
        get { return GetSettings().IsVisible(); }
        set { GetSettings().SetVisible(value); }
    }

    /// <summary>
    /// Width is the pie diameter plus the largest explode offset on each side, plus the given extra
    /// area. Height scales the radius by TiltSine and adds the thickness once. Example with Radius
    /// 200, largest offset 10, TiltSine 0.5, HorizontalThickness 10 and an empty area: width is
    /// 2*(200+10) = 420 and height is 2*(100+10)+10 = 230. The int casts truncate any fractions.
    /// </summary>
    public Size GetPreferredSize(Size areaSize)
    {
        var outerWidth = OuterBoundsWidth();
        var needed = new Size(
            (int) (2 * (Radius + outerWidth) + areaSize.Width),
            (int) (2 * (Radius * GetSettings().TiltSine() + outerWidth) + GetSettings().HorizontalThickness() + areaSize.Height)
        );
        return needed;
    }

    /// <summary>
    /// Largest ExplodeOffset among the slices, or 0 when there are none; it is the margin kept
    /// around the pie on every side.
    /// </summary>
    float OuterBoundsWidth()
    {
        var width = 0f;
        foreach (ChartSlice slice in Slices)
        {
            width = Math.Max(width, slice.ExplodeOffset);
        }
        return width;
    }

    /// <summary>
    /// Inverse of GetPreferredSize: the radius that fits the room boxRect leaves. Horizontal room
    /// is half the free width. Vertical room is half the free height after the thickness, divided
    /// by TiltSine to undo the tilt. Example with rect 500x400, empty box, offset 10, TiltSine 0.5
    /// and thickness 10: horizontal gives 250-10 = 240 and vertical gives ((400-10)/2-10)/0.5 =
    /// 370, so the result is 240. The result is never below 10.
    /// </summary>
    float ComputeAutoRadius(Rectangle rect, Rectangle boxRect)
    {
        var outerWidth = OuterBoundsWidth();
        var projFactor = GetSettings().TiltSine();
        var areaForPieHorz = (rect.Width - boxRect.Width) / 2f;
        var areaForPieVert = (rect.Height - boxRect.Height - GetSettings().HorizontalThickness()) / 2f;
        var r = Math.Min(areaForPieHorz - outerWidth, (areaForPieVert - outerWidth) / projFactor);
        return Math.Max(10, r);
    }

    /// <summary>
    /// Builds one PieSlice per data item. Each slice starts where the previous sweep ended and
    /// sweeps its percentage of a full turn. Example: percentages 0.5, 0.25 and 0.25 with Rotation
    /// 0 give sweeps of π, π/2 and π/2 starting at 0, π and 3π/2. The list is then sorted by
    /// PieSlice's own ordering.
    /// </summary>
    private List<PieSlice> SetupSlices(Rectangle area, Rectangle boxArea)
    {
        int index;
        var tempPieSlices = new List<PieSlice>();
        try
        {
            // Raised while building, so settings changes made here, such as the auto radius, only
            // mark flags instead of queueing draws. The finally block lowers it again on every
            // exit, including the early return.
            mUpdateFlag += 1;
            // With a zero total no slices are built, and only the background is drawn.
            if (Slices.GetTotal() == 0.0)
            {
                return tempPieSlices;
            }

            if (AutoSize)
            {
                GetSettings().SetSize(ComputeAutoRadius(area, boxArea));
            }

            float startAngle = Rotation;

            for (index = 0; index < Slices.Count; index++)
            {
                var newSlice = new PieSlice(this, Slices[index], area, startAngle,
                                                  (float)(Slices[index].GetPercentage() * Math.PI * 2.0));
                tempPieSlices.Add(newSlice);
                // Advances by the sweep the new slice reports, not by the value passed to it.
                startAngle += newSlice.GetSweepAngle();
            }
            // Sorting happens only after all angles are assigned, so it changes draw and hit-test
            // order but not geometry. DrawPieChart and GetItemAtPoint treat index 0 specially.
            tempPieSlices.Sort();
        }
        finally
        {
            mUpdateFlag -= 1;
        }
        return tempPieSlices;
    }

    /// <summary>
    /// Reuses already built slices for a new area: each slice gets the bounds and then Reset,
    /// without the data being read again.
    /// </summary>
    private static void LayoutPieSlices(IList<PieSlice> slices, Rectangle area)
    {
        for (var index = 0; index < slices.Count; index++)
        {
            slices[index].SetBounds(area);
            slices[index].Reset();
        }
    }

    /// <summary>
    /// Releases each slice's resources; the given list is empty afterwards.
    /// </summary>
    private static void DisposePieSlices(ICollection<PieSlice> slices)
    {
        foreach (PieSlice slice in slices)
        {
            slice.ReleaseResources();
        }
        slices.Clear();
    }

    /// <summary>
    /// Makes item the selection and shows or hides the tooltip. On a change it raises
    /// SelectedSliceChanged while GetSelectedSlice still returns the old slice. It then stores the
    /// new slice, raises SelectionChanged and requests a full re-layout. The tooltip content is
    /// rebuilt only on a change, but SlowShow runs on every motion over a slice that has tooltip
    /// text while tooltips are enabled; in every other case the tooltip is hidden.
    /// </summary>
    private void DetermineTip(PieSlice item)
    {
        ChartSlice theDataItem;
        PointF toolTipPoint;
        if (item == null)
        {
            theDataItem = null;
            // Placeholder point: with no slice, mAtPoint ends up null and the tooltip is hidden,
            // so this point never places it.
            toolTipPoint = new PointF(10, 10);
        }
        else
        {
            theDataItem = item.GetItem();
            toolTipPoint = item.GetLabelPosition();
            // Turns the label position, which is relative to the pie centre, into widget
            // coordinates. It adds the allocation origin, the padding origin and half the free
            // size; the vertical half also includes the thickness.
            toolTipPoint.X += Allocation.Left + padding.Left + (Allocation.Width - padding.Width) / 2;
            toolTipPoint.Y += Allocation.Top + padding.Top + (Allocation.Height - padding.Height + GetSettings().HorizontalThickness()) / 2f;
        }
        var updateTooltip = false;
        if (!ReferenceEquals(theDataItem, GetSelectedSlice()))
        {
            OnSelectedSliceChanged(GetSelectedSlice(), theDataItem);
            mAtPoint = theDataItem;

            OnSelectionChanged();
            InvalidateLayout(true);
            updateTooltip = true;
        }
        if (mAtPoint != null && mAtPoint.Tooltip != null && GetSettings().IsVisible()) {
            if (updateTooltip) {
                mTooltip.Clear();
                mTooltip.AddColorRow(mAtPoint.Color.ToCairoColor(), mAtPoint.Tooltip);
                mTooltip.SetPosition(this, new Gdk.Point((int)toolTipPoint.X, (int)toolTipPoint.Y));
            }
            mTooltip.SlowShow();
            return;
        }
        mTooltip.SlowHide();
    }

    /// <summary>
    /// Hit test in pie-centred coordinates. A first slice spanning both the top and bottom axes is
    /// tried first, against its pie and arc regions only. Slices are then tried from last to first
    /// by combined region, so the later slice in the list wins where regions overlap. Returns null
    /// when nothing is hit or no slices are built.
    /// </summary>
    private PieSlice GetItemAtPoint(PointF location)
    {
        if (mSlices.Count == 0)
        {
            return null;
        }
        // Subtracts the padding origin and half the free size, with half the thickness included
        // vertically; the allocation origin that DetermineTip adds is not used here.
        var changedLocation = new PointF(location.X - padding.Left - (Allocation.Width - padding.Width) / 2, location.Y - padding.Top - (Allocation.Height - padding.Height + GetSettings().HorizontalThickness()) / 2f);

        if (mSlices[0].CrossesTopAxis() && mSlices[0].CrossesBottomAxis())
        {
            if (mSlices[0].GetPieRegion().IsVisible(changedLocation)
                || mSlices[0].GetArcRegion().IsVisible(changedLocation))
            {
                return mSlices[0];
            }
        }
        for (var i = mSlices.Count - 1; i >= 0; i += -1)
        {
            if (mSlices[i].GetCombinedRegion().IsVisible(changedLocation))
            {
                return mSlices[i];
            }
        }
        return null;
    }


    /// <summary>
    /// Moves the origin to the pie centre and paints the slices in layers. Slice 0's outline and
    /// edges go first, plus its arc unless it spans both the top and bottom axes. Every other slice
    /// follows in full, then slice 0's held-back arc and its fill. Labels for all slices come last,
    /// so no slice covers them. With no slices only the transform is applied.
    /// </summary>
    private void DrawPieChart(Graphics g, IList<PieSlice> slices, Rectangle rect, Rectangle boxRect)
    {
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        // Same centring offset as DetermineTip and GetItemAtPoint use; the three must agree for
        // hits and tooltips to line up with the drawing.
        g.TranslateTransform((float)(rect.Left + boxRect.Left + (rect.Width - boxRect.Width) / 2), rect.Top + boxRect.Top + (rect.Height - boxRect.Height + GetSettings().HorizontalThickness()) / 2f);

        if (slices.Count == 0)
        {
            return;
        }
        // When the first slice spans both axes, its arc is painted after all the other slices, so
        // it lies over them.
        bool draw = slices[0].CrossesTopAxis() && slices[0].CrossesBottomAxis();
        if (draw) {
            slices[0].DrawOutline(g);
            slices[0].DrawEdges(g);
        } else {
            slices[0].DrawOutline(g);
            slices[0].DrawEdges(g);
            slices[0].DrawArc(g);
        }


        for (var i = 1; i < slices.Count; i++)
        {
            slices[i].DrawOutline(g);
            slices[i].DrawEdges(g);
            slices[i].DrawArc(g);
            slices[i].DrawFill (g);

        }
        if (draw) {
            slices [0].DrawArc (g);
        }
        // Slice 0's fill is painted after every other slice, whichever branch was taken.
        slices[0].DrawFill(g);

        foreach (PieSlice slice in slices)
        {
            slice.DrawLabel(g, this);
        }
    }

    /// <summary>
    /// Saves with no padding box.
    /// </summary>
    public void SaveImage(string path, ImageFormat fmt, Size size)
    {
        SaveImage(path, fmt, size, Rectangle.Empty);
    }

    /// <summary>
    /// Renders the chart to an image file. It builds a fresh slice list for an area of the given
    /// size at the origin, leaving mSlices as it is, paints the slices over a white background and
    /// saves in the given format. With AutoSize on, SetupSlices also writes the fitted radius into
    /// the shared settings.
    /// </summary>
    public void SaveImage(string path, ImageFormat fmt, Size size, Rectangle boxRect)
    {
        List<PieSlice> pieSlices = SetupSlices(new Rectangle(Point.Empty, size), boxRect);
        var image = new Bitmap(size.Width, size.Height);
        try
        {
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.FillRectangle(Brushes.White, 0, 0, size.Width, size.Height);
                DrawPieChart(graphics, pieSlices, new Rectangle(Point.Empty, size), boxRect);
                image.Save(path, fmt);
            }
        }
        finally
        {
            image.Dispose();
        }
        DisposePieSlices(pieSlices);
    }

    /// <summary>
    /// Calls nest and each one is paired with EndUpdate; while the count is above zero, redraw
    /// requests only set flags.
    /// </summary>
    public void BeginUpdate()
    {
        mUpdateFlag += 1;
    }

    public void EndUpdate()
    {
        // Clamped at zero, so an unmatched call cannot make the count negative. A draw is queued
        // only when the outermost call ends and a paint was requested in the meantime.
        mUpdateFlag = Math.Max(0, mUpdateFlag - 1);
        if (mUpdateFlag == 0 && mPaintRequired) {
            QueueDraw();
        }
    }

    /// <summary>
    /// Requests a full rebuild of the slices from the data at the next expose. Inside an update
    /// only the flags are set and a console message is written; EndUpdate then queues the draw.
    /// </summary>
    internal void RequestRedraw()
    {
        mLayoutRequired = true;
        mPaintRequired = true;

        if (mUpdateFlag == 0)
        {
            QueueDraw();
        }
        else
        {
            Console.WriteLine("PieChart::InvalidatedForced while still in layout phase");
        }
    }

    internal void InvalidateLayout()
    {
        InvalidateLayout(false);
    }

    /// <summary>
    /// Requests a repaint. A true argument also marks the built slices to be re-laid out at the
    /// next expose; false only repaints them as they are. The flag is or-ed, so an earlier true
    /// request is kept.
    /// </summary>
    internal void InvalidateLayout(bool partial)
    {
        mPaintRequired = true;
        mFullPaintRequired |= partial;

        if (mUpdateFlag == 0)
        {
            QueueDraw();
        }
    }

    /// <summary>
    /// Lock-free add: combines value with the current delegate and swaps the result in only if the
    /// field still holds the value that was read, retrying otherwise. Concurrent additions and
    /// removals are therefore not lost. Every Add and Remove method below uses the same loop.
    /// </summary>
    public void AddSliceClickedHandler(ArgsEventHandler value)
    {
        ArgsEventHandler temp2, temp1 = mSliceClicked;
        do
        {
            temp2 = temp1;
            ArgsEventHandler temp3 = (ArgsEventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mSliceClicked, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    /// <summary>
    /// Delegate.Remove takes out the last occurrence of value; if value is not subscribed, the
    /// field keeps its current delegate.
    /// </summary>
    public void RemoveSliceClickedHandler(ArgsEventHandler value)
    {
        ArgsEventHandler temp2, temp1 = mSliceClicked;
        do
        {
            temp2 = temp1;
            ArgsEventHandler temp3 = (ArgsEventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mSliceClicked, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddSliceHoveredHandler(ArgsEventHandler value)
    {
        ArgsEventHandler temp2, temp1 = mSliceHovered;
        do
        {
            temp2 = temp1;
            ArgsEventHandler temp3 = (ArgsEventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mSliceHovered, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveSliceHoveredHandler(ArgsEventHandler value)
    {
        ArgsEventHandler temp2, temp1 = mSliceHovered;
        do
        {
            temp2 = temp1;
            ArgsEventHandler temp3 = (ArgsEventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mSliceHovered, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddSelectedSliceChangedHandler(ItemEventHandler value)
    {
        ItemEventHandler temp2, temp1 = mSelectedSliceChanged;
        do
        {
            temp2 = temp1;
            ItemEventHandler temp3 = (ItemEventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mSelectedSliceChanged, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveSelectedSliceChangedHandler(ItemEventHandler value)
    {
        ItemEventHandler temp2, temp1 = mSelectedSliceChanged;
        do
        {
            temp2 = temp1;
            ItemEventHandler temp3 = (ItemEventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mSelectedSliceChanged, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddSelectionChangedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mSelectionChanged;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mSelectionChanged, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveSelectionChangedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mSelectionChanged;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mSelectionChanged, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddDataChangedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mDataChanged;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mDataChanged, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveDataChangedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mDataChanged;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mDataChanged, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddLayoutChangedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mLayoutChanged;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mLayoutChanged, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveLayoutChangedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mLayoutChanged;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mLayoutChanged, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddRenderStartedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mRenderStarted;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mRenderStarted, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveRenderStartedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mRenderStarted;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mRenderStarted, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddRenderFinishedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mRenderFinished;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mRenderFinished, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveRenderFinishedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mRenderFinished;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mRenderFinished, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddAnimationStartedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mAnimationStarted;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mAnimationStarted, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveAnimationStartedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mAnimationStarted;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mAnimationStarted, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddAnimationStoppedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mAnimationStopped;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mAnimationStopped, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveAnimationStoppedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mAnimationStopped;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mAnimationStopped, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddExposedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mExposed;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mExposed, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveExposedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mExposed;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mExposed, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void AddExposeCompletedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mExposeCompleted;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Combine(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mExposeCompleted, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    public void RemoveExposeCompletedHandler(EventHandler value)
    {
        EventHandler temp2, temp1 = mExposeCompleted;
        do
        {
            temp2 = temp1;
            EventHandler temp3 = (EventHandler)System.Delegate.Remove(temp2, value);
            temp1 = System.Threading.Interlocked.CompareExchange(ref mExposeCompleted, temp3, temp2);
        } while (!ReferenceEquals(temp1, temp2));
    }

    /// <summary>
    /// Copies the field to a local first, so a handler removed on another thread between the null
    /// check and the call cannot cause a call on null. Every raise method below does the same.
    /// </summary>
    private void OnSliceClicked(ChartSlice item)
    {
        var handler = mSliceClicked;
        if (handler != null) handler(this, new ChangeArgs(item));
    }

    private void OnSliceHovered(ChartSlice item)
    {
        var handler = mSliceHovered;
        if (handler != null) handler(this, new ChangeArgs(item));
    }

    /// <summary>
    /// Raised by DetermineTip before mAtPoint is updated.
    /// </summary>
    private void OnSelectedSliceChanged(ChartSlice oldDataItem, ChartSlice newDataItem)
    {
        var handler = mSelectedSliceChanged;
        if (handler != null) handler(this, new SelectionArgs(oldDataItem, newDataItem));
    }

    private void OnSelectionChanged()
    {
        var handler = mSelectionChanged;
        if (handler != null) handler(this, EventArgs.Empty);
    }

    internal void OnDataChanged()
    {
        var handler = mDataChanged;
        if (handler != null) handler(this, EventArgs.Empty);
    }

    internal void OnLayoutChanged()
    {
        var handler = mLayoutChanged;
        if (handler != null) handler(this, EventArgs.Empty);
    }

    internal void OnRenderStarted()
    {
        var handler = mRenderStarted;
        if (handler != null) handler(this, EventArgs.Empty);
    }

    internal void OnRenderFinished()
    {
        var handler = mRenderFinished;
        if (handler != null) handler(this, EventArgs.Empty);
    }

    internal void OnAnimationStarted()
    {
        var handler = mAnimationStarted;
        if (handler != null) handler(this, EventArgs.Empty);
    }

    internal void OnAnimationStopped()
    {
        var handler = mAnimationStopped;
        if (handler != null) handler(this, EventArgs.Empty);
    }

    internal void OnExposed()
    {
        var handler = mExposed;
        if (handler != null) handler(this, EventArgs.Empty);
    }

    internal void OnExposeCompleted()
    {
        var handler = mExposeCompleted;
        if (handler != null) handler(this, EventArgs.Empty);
    }


    /// <summary>
    /// The widget has no window of its own: it draws on the parent's GdkWindow. It creates an
    /// input-only child window over its allocation to receive exposure, motion, button, key and
    /// leave events. Setting UserData to this widget's handle routes that window's events to this
    /// widget.
    /// </summary>
    protected override void OnRealized()
    {
        WidgetFlags |= WidgetFlags.Realized | WidgetFlags.NoWindow;
        GdkWindow = Parent.GdkWindow;

        var attr = new WindowAttr
        {
            WindowType = Gdk.WindowType.Child,
            X = Allocation.X,
            Y = Allocation.Y,
            Width = Allocation.Width,
            Height = Allocation.Height,
            Wclass = WindowClass.InputOnly,
            EventMask =
                (int)(Gdk.EventMask.ExposureMask
                | Gdk.EventMask.PointerMotionMask
                | Gdk.EventMask.ButtonPressMask
                | Gdk.EventMask.ButtonReleaseMask
                | Gdk.EventMask.KeyPressMask
                | Gdk.EventMask.KeyReleaseMask
                | Gdk.EventMask.LeaveNotifyMask)
        };


        mWindow = new Gdk.Window(GdkWindow, attr,
                                 Gdk.WindowAttributesType.X | Gdk.WindowAttributesType.Y | Gdk.WindowAttributesType.Wmclass)
        {
            UserData = this.Handle
        };

    }

    protected override void OnUnrealized()
    {
        WidgetFlags &= ~WidgetFlags.Realized;
        // UserData is cleared before Destroy, so the destroyed window no longer refers to this
        // widget.
        mWindow.UserData = IntPtr.Zero;
        mWindow.Destroy();
        mWindow = null;

    }

    /// <summary>
    /// The input window is shown and hidden together with the widget, so it takes events only while
    /// the widget is mapped.
    /// </summary>
    protected override void OnMapped()
    {
        WidgetFlags |= WidgetFlags.Mapped;
        mWindow.Show();
    }

    protected override void OnUnmapped()
    {
        WidgetFlags &= ~WidgetFlags.Mapped;
        mWindow.Hide();
    }

    /// <summary>
    /// Requests a minimum of 10x10 pixels only; the drawing area is whatever gets allocated.
    /// </summary>
    protected override void OnSizeRequested(ref Requisition requisition)
    {
        requisition.Width = 10;
        requisition.Height = 10;
    }

    /// <summary>
    /// Keeps the input window over the new allocation. With AutoSize on, the radius depends on the
    /// size, so the slices are rebuilt.
    /// </summary>
    protected override void OnSizeAllocated(Gdk.Rectangle allocation)
    {
        base.OnSizeAllocated(allocation);
        if (IsRealized) {
            mWindow.MoveResize(allocation);
        }
        if (AutoSize) {
            RequestRedraw ();
        }
    }


    /// <summary>
    /// Every pointer move runs a hit test and updates the selection and the tooltip.
    /// </summary>
    protected override bool OnMotionNotifyEvent(EventMotion ev)
    {
        PieSlice item = GetItemAtPoint(new PointF((float)ev.X, (float)ev.Y));

        DetermineTip(item);
        return base.OnMotionNotifyEvent(ev);
    }

    /// <summary>
    /// A left press (button 1) reports the slice last selected by pointer motion; the press
    /// position itself is not hit-tested.
    /// </summary>
    protected override bool OnButtonPressEvent(EventButton ev)
    {
        var result = base.OnButtonPressEvent(ev);
        if (GetSelectedSlice() != null && ev.Button == 1)
        {
            OnSliceClicked(GetSelectedSlice());
        }
        return result;
    }

    /// <summary>
    /// Brings the slices up to date before painting. A required layout rebuilds them from the data;
    /// otherwise a pending full paint re-lays out the existing ones. Both steps are skipped while
    /// an update is open. All three flags are then cleared and the chart is painted through the
    /// platform's path. Returning true marks the event as handled.
    /// </summary>
    protected override bool OnExposeEvent(EventExpose ev)
    {
        if (mLayoutRequired && mUpdateFlag == 0) {
            DisposePieSlices (mSlices);
            // The old slices are released before the new list replaces them.
            mSlices = SetupSlices (ToRectangle (Allocation), ToRectangle (padding));
        } else if (mPaintRequired && mFullPaintRequired && mUpdateFlag == 0) {
            LayoutPieSlices (mSlices, ToRectangle (Allocation));
        }
        mLayoutRequired = false;
        mPaintRequired = false;
        mFullPaintRequired = false;
        // Windows takes the bitmap path; every other platform draws directly.
        if (Warehouse.Data.PlatformHelper.Platform == Warehouse.Data.PlatformTypes.Windows) {
            OnExposeEventWin32();
        } else {
            OnExposeEventUnix();
        }
        return true;
    }

    /// <summary>
    /// Draws straight onto the Gdk window through a System.Drawing Graphics.
    /// </summary>
    void OnExposeEventUnix()
    {
        using (Graphics g = Gtk.DotNet.Graphics.FromDrawable(GdkWindow)) {
            DrawPieChart (g, mSlices, ToRectangle (Allocation), ToRectangle (padding));
        }
    }

    /// <summary>
    /// Draws into a bitmap the size of the allocation, encodes it as PNG in memory, loads that as a
    /// Pixbuf and renders it to the Gdk window at the top-left corner. The bitmap, the stream and
    /// the pixbuf are each disposed in their own finally block.
    /// </summary>
    void OnExposeEventWin32()
    {
        Rectangle rect = ToRectangle(Allocation);
        var bmp = new Bitmap(rect.Width, rect.Height);
        try
        {
            Graphics gSrc = null;
            try {
                gSrc = Graphics.FromImage(bmp);
                DrawPieChart(gSrc, mSlices, rect, ToRectangle(padding));
            }
            finally
            {
                // Disposal errors of these two types are ignored, and the copy to the window still
                // goes ahead.
                try {
                    if (gSrc != null) {
                        gSrc.Dispose();
                    }
                } catch (global::System.Reflection.TargetInvocationException) {
                } catch (global::System.NullReferenceException) {
                }
            }
            var pngStream = new System.IO.MemoryStream();
            try
            {
                bmp.Save(pngStream, ImageFormat.Png);
                pngStream.Position = 0;

                var pxBuf = new Gdk.Pixbuf(pngStream);
                try
                {
                    pxBuf.RenderToDrawable(GdkWindow, Style.WhiteGC,
                                          0, 0, 0, 0,
                                          bmp.Width, bmp.Height,
                                          Gdk.RgbDither.Max, 0, 0);
                }
                finally
                {
                    ((IDisposable)pxBuf).Dispose();
                }
            }
            finally
            {
                if (pngStream != null)
                {
                    ((IDisposable)pngStream).Dispose();
                }
            }
        }
        finally
        {
            ((IDisposable)bmp).Dispose();
        }
    }

    /// <summary>
    /// Leaving the widget hides the tooltip but keeps the current selection.
    /// </summary>
    protected override bool OnLeaveNotifyEvent(EventCrossing ev)
    {
        mTooltip.SlowHide();
        return base.OnLeaveNotifyEvent(ev);
    }

    private static Rectangle ToRectangle(Gdk.Rectangle rect)
    {
        return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
    }

    /// <summary>
    /// Event data for SelectedSliceChanged: the slice selected before and the one selected after;
    /// either may be null.
    /// </summary>
    public sealed class SelectionArgs : EventArgs
    {
        private ChartSlice mOldDataItem;
        private ChartSlice mNewDataItem;

        public SelectionArgs(ChartSlice oldDataItem, ChartSlice newDataItem)
        {
            mOldDataItem = oldDataItem;
            mNewDataItem = newDataItem;
        }

        public ChartSlice GetOldSlice()
        {
            return mOldDataItem;
        }

        public ChartSlice GetNewSlice()
        {
            return mNewDataItem;
        }
    }

    /// <summary>
    /// Event data for slice clicks and hovers, carrying one slice.
    /// </summary>
    public sealed class ChangeArgs : EventArgs
    {
        private ChartSlice mDataItem;

        public ChangeArgs(ChartSlice dataItem)
        {
            mDataItem = dataItem;
        }

        public ChartSlice GetSlice()
        {
            return mDataItem;
        }
    }

    // The members of the pie chart that its settings and panel call under their own names: the
    // redraws a changed setting asks for, and the zoom of the pie and of its legend.
    /// <summary>How much of its room a part of the chart takes, and how high its texts are.</summary>
    internal sealed class AreaSettings
    {
        /// <summary>
        /// Zoom starts at 1 and the relative text height at 0.
        /// </summary>
        private float zoom = 1f;
        private float relativeTextHeight;

        public float GetZoom() => zoom;

        public void SetZoom(float value) => zoom = value;

        public float GetRelativeTextHeight() => relativeTextHeight;

        public void SetRelativeTextHeight(float value) => relativeTextHeight = value;
    }

    /// <summary>
    /// Separate settings for the pie and for the legend, each kept for the chart's lifetime.
    /// </summary>
    private readonly AreaSettings pieArea = new AreaSettings();
    private readonly AreaSettings legend = new AreaSettings();

    internal AreaSettings GetPieArea() => pieArea;

    internal AreaSettings GetLegend() => legend;

    /// <summary>The slices are built again at the next expose.</summary>
    internal void Reset() => RequestRedraw();

    /// <summary>The slices are laid out again at the next expose.</summary>
    internal void InvalidateLayoutRect() => InvalidateLayout(true);

    /// <summary>
    /// These change notifications only raise LayoutChanged; none of them requests a redraw, which
    /// Reset or InvalidateLayoutRect do.
    /// </summary>
    internal void OnFrameChanged() => OnLayoutChanged();

    internal void OnSizeChanged() => OnLayoutChanged();

    internal void OnThicknessChanged() => OnLayoutChanged();

    internal void OnAngleChanged() => OnLayoutChanged();

    internal void OnTiltAngleChanged() => OnLayoutChanged();

    internal void OnSmoothChanged() => OnLayoutChanged();

    internal void OnStyleChanged() => OnLayoutChanged();

    internal void OnLabelsInfoChanged() => OnLayoutChanged();
}

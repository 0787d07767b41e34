/*
 * Hosts a single child and reserves room around it for padding plus a border, moving the child
 * inward by those amounts. OnAdded stores the child, and both sizing overrides then read it, so a
 * child has to be added before the widget is sized. Drawing happens in three stages. An optional
 * vertical gradient is painted over the whole allocation, then the base draws the child, then dark
 * lines are drawn over the padding strips at the edges.
 */
using Cairo;
using Gdk;
using Gtk;
using MonoDevelop.Components;

internal class PaddedBin : Bin
{
    public
        PaddedBin()
    {
    }

    public
        PaddedBin(int top, int bottom, int left, int right)
    {
        // The constructor sets only padding; the border stays at zero until SetBorder is called.
        SetPadding(top, bottom, left, right);
    }

    public void
        SetPadding(int top, int bottom, int left, int right)
    {
        paddingTop = top;
        paddingBottom = bottom;
        paddingLeft = left;
        paddingRight = right;
    }

    public void
        SetBorder(int top, int bottom, int left, int right)
    {
        // Border widths count in size request and allocation, but the expose code draws its lines
        // from the padding widths alone.
        borderTop = top;
        borderBottom = bottom;
        borderLeft = left;
        borderRight = right;
    }
    
    private Widget child;

    private int paddingTop;
    private int paddingBottom;
    private int paddingLeft;
    private int paddingRight;

    private int borderTop;
    private int borderBottom;
    private int borderLeft;
    private int borderRight;

    private bool showBorder;

    public bool
        GetShowBorder()
    {
        return showBorder;
    }

    public void
        SetShowBorder(bool value)
    {
        showBorder = value;
    }

    protected override void
        OnAdded(Widget widget)
    {
        base.OnAdded(widget);

        // Only the most recent widget passed here is kept for sizing.
        child = widget;
    }

    #region Mínimo Calculado

    protected override void
        OnSizeRequested(ref Requisition requisition)
    {
        // The request is the child's request plus the padding and border on each axis. For
        // example, a 100x20 child with padding 2 and border 1 on every side requests 106x26.
        requisition = child.SizeRequest();
        
        requisition.Width += paddingLeft + paddingRight + borderLeft + borderRight;
        requisition.Height += paddingTop + paddingBottom + borderTop + borderBottom;
    }

    protected override void
        OnSizeAllocated(Gdk.Rectangle allocation)
    {
        // The base call stores the full rectangle in Allocation, which OnExposeEvent reads for its
        // gradient and edge lines.
        base.OnSizeAllocated(allocation); // Keep!

        // The child is inset only if the allocation is wider than all horizontal insets together.
        // For example, a width of 5 against insets of 6 gives the child all 5 pixels at the
        // original X.
        if (allocation.Width > paddingLeft + paddingRight + borderLeft + borderRight)
        {
            allocation.X += paddingLeft + borderLeft;
            allocation.Width -= paddingLeft + paddingRight + borderLeft + borderRight;
        }
        
        if (allocation.Height > paddingTop + paddingBottom + borderTop + borderBottom)
        {
            allocation.Y += paddingTop + borderTop;
            allocation.Height -= paddingTop + paddingBottom + borderTop + borderBottom;
        }

        child.SizeAllocate(allocation);
    }

    #endregion Mínimo Calculado

    #region Desenho

    protected override bool
        OnExposeEvent(EventExpose evnt)
    {
        if (GetShowBorder())
        {
            var bounds = new Gdk.Rectangle(Allocation.X, Allocation.Y, Allocation.Width, Allocation.Height);
            // Converting to HslColor lets the lightness be lowered for the second gradient stop.
            var color = (HslColor) Style.Background(StateType.Normal);
            
            using (var context = CairoHelper.Create(GdkWindow))
            {
                // This path is a rectangle covering the whole allocation, so the gradient fills
                // behind the child as well as the edges.
                context.NewPath();
                context.MoveTo(bounds.X, bounds.Y);
                context.RelLineTo(bounds.Width, 0);
                context.RelLineTo(0, bounds.Height);
                context.RelLineTo(-bounds.Width, 0);
                context.RelLineTo(0, -bounds.Height);
                context.ClosePath();

                using (var gradient = new LinearGradient(bounds.X, bounds.Y, bounds.X, bounds.Bottom))
                {
                    gradient.AddColorStop(0, color);
                    // The bottom stop is 0.1 darker, clamped at zero; a lightness of 0.05 becomes
                    // 0.
                    color.L -= 0.1;
                    if (color.L < 0)
                        color.L = 0;
                    gradient.AddColorStop(1, color);

                    context.SetSource(gradient);
                    context.FillPreserve();
                }
            }
        }

        // The child is drawn after the gradient so it appears on top of it, and before the padding
        // lines so those lines lie over it.
        var handled = base.OnExposeEvent(evnt);

        var gc = Style.DarkGC(StateType.Normal);
        var allocation = Allocation;

        // Each padding pixel gets one full-length line, drawn from the outer edge inward;
        // paddingTop 3 paints rows Y, Y+1 and Y+2.
        for (int i = 0; i < paddingTop; i++)
            GdkWindow.DrawLine(gc, allocation.X, allocation.Y + i, allocation.Right - 1, allocation.Y + i);
        
        for (int i = 0; i < paddingBottom; i++)
            GdkWindow.DrawLine(gc, allocation.X, allocation.Bottom - i - 1, allocation.Right - 1, allocation.Bottom - i - 1);

        for (int i = 0; i < paddingLeft; i++)
            GdkWindow.DrawLine(gc, allocation.X + i, allocation.Y, allocation.X + i, allocation.Bottom - 1);

        for (int i = 0; i < paddingRight; i++)
            GdkWindow.DrawLine(gc, allocation.Right - i - 1, allocation.Y, allocation.Right - i - 1, allocation.Bottom - 1);

        return handled;
    }

    #endregion Desenho
}

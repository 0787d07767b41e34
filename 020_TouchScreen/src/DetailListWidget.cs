/*
 * Custom-drawn GTK widget that flows a list of order tickets top to bottom into fixed-width
 * columns and scrolls them horizontally. Each draw measures row and ticket heights lazily and
 * places tickets into columns, splitting any ticket taller than the visible area. When the column
 * count changes, the draw resizes the horizontal adjustment and queues another draw. The
 * adjustment comes from the parent ScrolledWindow and is reconfigured whenever the allocation, the
 * measurements or the column count change; its Changed signal shows or hides the parent's
 * scrollbar. Pointer motion updates row hover state, and left clicks let rows change their status,
 * optionally copying it to the ticket's other lines. Drawing and input both lock on the ticket
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gdk;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;
using Rectangle = Gdk.Rectangle;

internal sealed class DetailListWidget : CustomEventWindowWidget
{
    private readonly KitchenDisplayPage parentPage;
    /// <summary>
    /// Shared with callers through GetItems and also used as the lock object, so any code that
    /// edits it should lock on it as OnDraw and the event handlers do.
    /// </summary>
    private readonly List<OrderTicket> tickets = new List<OrderTicket>();
    private Rectangle contentArea;
    private Theme theme;
    private Adjustment hadjustment;
    /// <summary>
    /// Number of columns used by the last layout pass; it feeds the adjustment's upper bound.
    /// </summary>
    private int columnCount;
    private int rowHeight;
    private int ticketHeight;
    /// <summary>
    /// Signalled at the end of every draw that completes or shows the connection message; nothing
    /// in this widget resets it.
    /// </summary>
    private readonly ManualResetEvent drawCompleted = new ManualResetEvent(false);

    public DetailListWidget(KitchenDisplayPage parentPage)
    {
        this.parentPage = parentPage;
        CanFocus = true;
    }

    private bool layoutDirty = true;


    public bool IsLayoutDirty() => layoutDirty;


    /// <summary>
    /// Only queues a draw when the widget is mapped and realized; the actual re-measurement happens
    /// lazily at the next draw through EnsureLayoutMeasured.
    /// </summary>
    public void SetLayoutDirty(bool dirty)
    {
        layoutDirty = dirty;
        if (dirty && IsMapped && IsRealized)
        {
            QueueDraw();
        }
    }

    private int GetRowHeight()
    {
        EnsureLayoutMeasured();
        return rowHeight;
    }

    private int GetTicketHeight()
    {
        EnsureLayoutMeasured();
        return ticketHeight;
    }


    public int ComputeColumnCount()
    {
        var orderSize = KitchenDisplayConfig.Addin.OrderWidth;
        // Counts the columns that fit in the content width, plus one for a partly visible column.
        // For example, width 1000 and order width 300 give ceil(1300 / 300) = 5.
        return (int)Math.Ceiling((double)(contentArea.Width + orderSize) / orderSize);
    }


    public List<OrderTicket> GetItems() => tickets;


    public ManualResetEvent GetDrawCompleted() => drawCompleted;


    /// <summary>
    /// Gtk.Global.CheckVersion returns null when the running GTK is at least 2.24.11, so this holds
    /// only on that or newer GTK and only on Linux.
    /// </summary>
    protected override bool UseNewGtkRealization => Gtk.Global.CheckVersion(2, 24, 11) == null && PlatformHelper.Platform == PlatformTypes.Linux;

    private void EnsureLayoutMeasured()
    {
        // Stays dirty while no Pango layout exists yet, so measurement is retried on a later call.
        if (!layoutDirty || layout == null)
        {
            return;
        }
        rowHeight = DetailRow.MeasureHeight(this, layout);
        ticketHeight = OrderTicket.MeasureHeight(this, layout);
        layoutDirty = false;
        // The measured heights change the layout, so an existing adjustment is re-applied with its
        // current values.
        if (hadjustment != null)
        {
            SetScrollAdjustments(null);
        }
    }

    private void UpdateContentArea(Rectangle allocation)
    {
        if (theme == null)
        {
            return;
        }
        // Insets the allocation by the theme border on every side. An 800x600 allocation with
        // border 3 gives a 794x594 area starting 3 pixels in.
        this.contentArea.X = allocation.X + theme.TotalBorderWidth;
        this.contentArea.Y = allocation.Y + theme.TotalBorderWidth;
        this.contentArea.Width = allocation.Width - 2 * theme.TotalBorderWidth;
        this.contentArea.Height = allocation.Height - 2 * theme.TotalBorderWidth;
    }

    protected override void OnSizeRequested(ref Requisition requisition)
    {
        if (theme == null)
        {
            return;
        }
        // Requests only the frame border and leaves the real size to the container; before the
        // first style set, no theme exists and nothing is requested.
        requisition.Width = theme.TotalBorderWidth * 2;
        requisition.Height = theme.TotalBorderWidth * 2;
    }

    protected override void OnSizeAllocated(Rectangle allocation)
    {
        base.OnSizeAllocated(allocation);
        UpdateContentArea(allocation);
        // The page size depends on the content width, so the adjustment must be refreshed after
        // every allocation.
        if (hadjustment != null)
        {
            SetScrollAdjustments(null);
        }
    }

    protected override void OnStyleSet(Style previousStyle)
    {
        base.OnStyleSet(previousStyle);
        layoutDirty = true;
        // A new style can change fonts, so cached row and ticket heights are invalidated along
        // with the theme.
        theme = GtkTheme.CreateTheme(this);
    }

    private void OnHadjustmentChanged(object s, EventArgs e)
    {
        if (!(Parent is ScrolledWindow parentWindow))
        {
            return;
        }
        var adjustment = (Adjustment)s;
        // The scrollbar is needed only when the scroll range is wider than one page. Returning
        // early when visibility already matches avoids a resize loop with the Changed signal.
        var hscrollbarVisible = adjustment.Upper - adjustment.Lower > adjustment.PageSize;
        if (hscrollbarVisible == parentWindow.HScrollbar.Visible)
        {
            return;
        }
        parentWindow.QueueResize();
        parentWindow.HScrollbar.Visible = hscrollbarVisible;
        parentWindow.HScrollbar.QueueResize();
    }

    protected override void OnSetScrollAdjustments(Adjustment hadjustment, Adjustment vadjustment)
    {
        // Requests lacking either adjustment are ignored, so the previous horizontal adjustment
        // stays attached.
        if (hadjustment == null || vadjustment == null)
        {
            return;
        }
        try
        {
            SetScrollAdjustments(hadjustment);
        }
        catch (Exception ex)
        {
            // Reports the error through GLib's unhandled-exception handler, marked
            // non-terminating, instead of letting it escape the GTK signal.
            GLib.ExceptionManager.RaiseUnhandledException(ex, false);
        }
    }

    private void SetScrollAdjustments(Adjustment hadjustment)
    {
        // Handlers are detached first and reattached below, so repeated calls never subscribe
        // twice. Passing null re-applies settings to the adjustment already held.
        if (this.hadjustment != null)
        {
            this.hadjustment.ValueChanged -= OnHadjustmentValueChanged;
            this.hadjustment.Changed -= OnHadjustmentChanged;
        }
        if (hadjustment != null)
        {
            this.hadjustment = hadjustment;
        }
        if (this.hadjustment != null)
        {
            var changed = false;
            // The scroll range covers every laid-out column including the 7-pixel gaps, but never
            // less than the visible width. For example, order width 300 and 4 columns give 1228.
            double upper = Math.Max(contentArea.Width, (KitchenDisplayConfig.Addin.OrderWidth + 7) * columnCount);
            if (this.hadjustment.Upper != upper)
            {
                this.hadjustment.Upper = upper;
                changed = true;
            }
            if (this.hadjustment.StepIncrement != 10)
            {
                this.hadjustment.StepIncrement = 10;
                changed = true;
            }
            if (this.hadjustment.PageSize != contentArea.Width)
            {
                this.hadjustment.PageSize = contentArea.Width;
                changed = true;
            }
            if (this.hadjustment.PageIncrement != contentArea.Width)
            {
                this.hadjustment.PageIncrement = contentArea.Width;
                changed = true;
            }
            // Clamps the value so the view never scrolls past the last page. With upper 1228 and
            // page 1000, the largest value is 228.
            var maxValue = Math.Max(this.hadjustment.Upper - this.hadjustment.PageSize, 0);
            if (this.hadjustment.Value > maxValue)
            {
                this.hadjustment.Value = maxValue;
                changed = true;
            }
            this.hadjustment.ValueChanged += OnHadjustmentValueChanged;
            this.hadjustment.Changed += OnHadjustmentChanged;
            // Handlers are attached before Change is emitted, so OnHadjustmentChanged sees the new
            // range. Change is emitted only when some value actually moved.
            if (changed)
            {
                this.hadjustment.Change();
            }
        }
    }

    private void OnHadjustmentValueChanged(object s, EventArgs e)
    {
        QueueDraw();
    }

    protected override void OnDraw(CustomDrawContext context)
    {
        theme.DrawFrameBackground(context.Context, Allocation, true);
        theme.DrawFrameBorder(context.Context, Allocation);
        // Both messages are drawn on top, but the ticket layout below still runs in either case.
        lock (tickets)
        {
            ApplicationLicenseConsumer licenseConsumer = ApplicationLicenseConsumer.GetInstance();
            if (licenseConsumer == null || licenseConsumer.Status != LicenseConsumerStatus.Completed)
            {
                DrawMessage(context, Translator.GetString("FREE_LICENSE"));
            }
            else if (tickets.Count == 0)
            {
                DrawMessage(context, Translator.GetString("NO_OPERATIONS"));
            }
            try
            {
                using (new TranslationContext(OrderDisplaySettings.GetCurrentProfileSettings().Language))
                {
                    _OnDraw(context);
                }
            }
            catch (Exception ex)
            {
                // Only failures caused by a lost database connection are turned into an on-screen
                // message; every other exception propagates.
                if (!DataHelper.HasException<DbConnectionLostException>(ex))
                {
                    throw;
                }
                DrawMessage(context, Translator.GetString("DATABASE_CONNECTION_FAILURE"));
            }
        }
        drawCompleted.Set();
    }


    private void DrawMessage(CustomDrawContext context, string message)
    {
        // Leaves a 10-pixel margin on each side. Text is centred vertically, so a 40-pixel-high
        // message in a 600-pixel allocation starts at y 280.
        layout.Width = (int)((Allocation.Width - 20) * Pango.Scale.PangoScale);
        layout.Ellipsize = Pango.EllipsizeMode.None;
        layout.Alignment = Pango.Alignment.Center;
        var text = new PangoStyle
        {
            Size = PangoStyle.TextSize.Large,
            Text = message
        }.ToString();
        layout.SetMarkup(text);
        SizeI sizeI = DetailRow.GetMeasureCache().MeasureMarkup(layout, text, Allocation.Width - 20, Pango.EllipsizeMode.None);
        context.SetColor(Colors.Black);
        context.MoveTo(10.0, (Allocation.Height - sizeI.Height) / 2);
        context.ShowLayout();
    }

    private void _OnDraw(CustomDrawContext context)
    {
        context.Rectangle(GtkExtensions.GetRectangleD(contentArea));
        context.Clip();
        // Requires a horizontal adjustment to have been supplied through OnSetScrollAdjustments.
        // With offset 620 and order width 300, column 620 / 307 = 2 is the first visible one.
        int scrollOffset = (int)hadjustment.Value;
        int orderWidth = KitchenDisplayConfig.Addin.OrderWidth;
        int firstVisibleColumn = scrollOffset / (orderWidth + 7);
        int lastVisibleColumn = firstVisibleColumn + ComputeColumnCount();
        int x = contentArea.X - scrollOffset;
        int y = 0;
        int ticketBaseHeight = GetTicketHeight();
        int lineHeight = GetRowHeight();

        // ToArray materialises the tickets to remove before removal starts, because changing the
        // list while SelectMany enumerates it would throw.
        foreach (var ticket in tickets.SelectMany((OrderTicket t) => t.Collapse()).ToArray())
        {
            tickets.Remove(ticket);
        }

        int column = 0;
        for (int i = 0; i < tickets.Count; i++)
        {
            OrderTicket orderTicket = tickets[i];
            int height = orderTicket.CalculateHeight(ticketBaseHeight, lineHeight);
            // y holds the bottom of the current ticket plus the 7-pixel gap. Heights 200 and 250
            // in a 500-pixel area give 207, then 464, so both fit in column 0.
            y += height + 7;
            if (y < contentArea.Height)
            {
                if (firstVisibleColumn <= column && column <= lastVisibleColumn)
                {
                    orderTicket.Draw(context.Context, context.Layout, lineHeight, theme, new Rectangle(x + column * (orderWidth + 7), y - height, orderWidth, height));
                }
                continue;
            }
            // Moves to a new column only when the current one already holds something. A single
            // over-tall ticket at the top of a column stays in place. With a third ticket of
            // height 100, y becomes 571, the earlier bottom 464 is positive, and column 1 begins.
            if (y - height - 7 > 0)
            {
                column++;
            }
            if (height > contentArea.Height)
            {
                // Pieces are inserted right after the ticket so later iterations place them in the
                // following columns. The height is then recomputed for what remains of this
                // ticket.
                OrderTicket[] pieces = orderTicket.Split(contentArea.Height, ticketBaseHeight, lineHeight);
                for (int j = 0; j < pieces.Length; j++)
                {
                    tickets.Insert(i + j + 1, pieces[j]);
                }
                height = orderTicket.CalculateHeight(ticketBaseHeight, lineHeight);
            }
            // Starts the new column with this ticket at the top.
            y = height + 7;
            if (firstVisibleColumn <= column && column <= lastVisibleColumn)
            {
                orderTicket.Draw(context.Context, context.Layout, lineHeight, theme, new Rectangle(x + column * (orderWidth + 7), y - height, orderWidth, height));
            }
        }
        context.ResetClip();
        column = column + 1;
        // column is the last index used, so one is added to get a count. A change widens or
        // narrows the scroll range and needs a redraw with the new adjustment.
        if (column != columnCount)
        {
            columnCount = column;
            SetScrollAdjustments(null);
            QueueDraw();
        }
    }

    protected override bool OnMotionNotifyEvent(EventMotion args)
    {
        bool hoverChanged = false;
        lock (tickets)
        {
            foreach (OrderTicket ticket in tickets)
            {
                foreach (DetailRow row in ticket.GetLines())
                {
                    // The non-short-circuit |= makes every row update its hover state, so a row
                    // the pointer left is cleared too.
                    hoverChanged |= row.UpdateHover(args);
                }
            }
        }
        if (hoverChanged)
        {
            QueueDraw();
        }
        return base.OnMotionNotifyEvent(args);
    }

    protected override bool OnButtonPressEvent(EventButton args)
    {
        try
        {
            // Only single left-button presses are handled; double and triple clicks arrive with
            // other event types.
            if (args.Button == 1 && args.Type == EventType.ButtonPress)
            {
                bool reloadRequested = false;
                bool rowClicked = false;
                bool changeAllStatusesTogether = OrderDisplaySettings.GetCurrentProfileSettings().ChangeAllStatusesTogether;
                OrderStatus? status = null;
                DetailRow clickedRow = null;
                // Takes the page's orders lock before the tickets lock. Other code that holds both
                // should take them in the same order.
                lock (parentPage.GetOrdersLock())
                {
                    lock (tickets)
                    {
                        foreach (OrderTicket current in tickets)
                        {
                            foreach (DetailRow row in current.GetLines())
                            {
                                // Only the first row that handles the click is processed, and the
                                // outer loop ends after the ticket that owns it.
                                if (row.HandleClick(args, ref reloadRequested))
                                {
                                    rowClicked = true;
                                    if (!changeAllStatusesTogether)
                                    {
                                        break;
                                    }
                                    OperationType? operationType = row.GetDetail().OperationType;
                                    // Copying the status to the rest of the ticket applies only to
                                    // rows whose operation type is below 1000. For other rows,
                                    // just the clicked row changes.
                                    if (operationType.HasValue && (int)operationType.Value < 1000)
                                    {
                                        clickedRow = row;
                                        status = row.GetStatus();
                                        break;
                                    }
                                    break;
                                }
                            }
                            if (!rowClicked)
                            {
                                continue;
                            }
                            if (status == null)
                            {
                                break;
                            }
                            // Walks the ticket's source lines rather than GetLines and skips the
                            // clicked row, which already changed.
                            foreach (DetailRow otherRow in current.GetSourceLines())
                            {
                                if (otherRow != clickedRow)
                                {
                                    otherRow.AdvanceStatus(ref reloadRequested, status);
                                }
                            }
                            break;
                        }
                    }
                }
                // Runs after both locks are released.
                if (reloadRequested)
                {
                    parentPage.Reload(false, false);
                }
                if (rowClicked)
                {
                    QueueDraw();
                    // Returning true stops further handling of a click that changed a row; errors
                    // are logged and the event falls through to the base handler.
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
        }
        return base.OnButtonPressEvent(args);
    }
}

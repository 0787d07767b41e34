/*
 * Shows the details of a sale as a scrollable column of custom-drawn rows, one OrderListViewItem
 * per detail. LoadSale builds the rows and pushes the list's theme and font size into them. OnDraw
 * then measures a uniform row height, clamps the scroll offset and lays out only the rows in view.
 * A press records the pointer and the focused row, motion beyond a small threshold drags the
 * offset, and a release without dragging raises RowActivated. A timer makes one row flash a
 * warning message, and each tick is handed to the GTK thread before it touches the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cairo;
using Gtk;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw.Themes;

using Timer = System.Timers.Timer;

namespace Warehouse.Widgets.CustomDraw
{
    public class OrderListView : CustomDrawable
    {
        /// <summary>
        /// Row height in pixels, not counting the 2-pixel gap between rows. It is null until OnDraw
        /// measures it, and FontSize sets it back to null so the next draw measures again.
        /// </summary>
        private int? itemHeight;
        private readonly object parent;
        /// <summary>
        /// Scroll offset in pixels from the top of the list to the top of the clipped drawing area.
        /// Dragging sets it, and OnDraw clamps it.
        /// </summary>
        private int positionY = 0;
        /// <summary>
        /// Set by FocusRow and consumed by the next OnDraw, which scrolls just enough to bring the
        /// focused row fully into view.
        /// </summary>
        private bool scrollToRow = false;
        /// <summary>
        /// True once the list has been drawn since it last became visible. Presses and releases are
        /// ignored while it is false, so hit rows always match what was painted.
        /// </summary>
        private bool hasBeenShown = false;
        private OperationDetail detailToWarnAbout = null;
        private string warningMessage = null;
        /// <summary>
        /// True while the flashing row shows the warning message, false while it shows the plain
        /// highlight.
        /// </summary>
        private bool warnFlashState = false;
        private Timer warnTimer = null;
        private List<OrderListViewItem> drawables = null;
        private int fontSize;
        private int focusedRow = -1;
        /// <summary>
        /// Screen pointer position at the last accepted press. Gdk.Point.Zero means no press is in
        /// progress, which turns off both drag scrolling and over-scroll.
        /// </summary>
        private Gdk.Point movePos = Gdk.Point.Zero;
        /// <summary>
        /// Scroll offset at the moment of the press; the drag distance is applied to it.
        /// </summary>
        private int movePosY = 0;
        /// <summary>
        /// Becomes true once the pointer has moved more than 5 pixels vertically after a press, and
        /// stays true until the next press. While it is true, a release raises no RowActivated.
        /// </summary>
        private bool moved;
        private OrderListTheme theme = OrderListTheme.Default;

        public OrderListView(
            object parent, int fontSize)
            : base(parent, true)
        {
            this.parent = parent;
            this.fontSize = fontSize;
        }

        public List<OrderListViewItem> Items
        {
            get { return drawables; }
        }

        public int FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize == value)
                {
                    return;
                }
                fontSize = value;
                if (drawables != null)
                {
                    foreach (var drawable in drawables)
                    {
                        drawable.FontSize = fontSize;
                    }
                }
                // Makes the next OnDraw measure the row height again with the new size.
                itemHeight = null;
                QueueDrawIdle();
            }
        }

        public int FocusedRow
        {
            get { return focusedRow; }
        }

        public OrderListViewItem FocusedItem
        {
            get 
            {
                // Null when nothing is loaded or the focused index lies outside the list, for
                // example the initial -1.
                if (drawables == null || focusedRow < 0 || focusedRow >= drawables.Count)
                {
                    return null;
                }
                return drawables[focusedRow];
            }
        }

        /// <summary>
        /// Native Gtk.ButtonPressEvent event.
        /// </summary>
        public event ButtonPressEventHandler Pressed;

        /// <summary>
        /// Native Gtk.ButtonReleaseEvent event.
        /// </summary>
        public event ButtonReleaseEventHandler Released;

        /// <summary>
        /// Raised when the user presses and releases the mouse up/down without movement.
        /// </summary>
        public event ButtonPressEventHandler RowActivated;

        public OrderListTheme Theme
        {
            get { return theme; }
            set
            {
                if (theme == null) throw new ArgumentNullException("value");

                if (ReferenceEquals(theme, value)) return;

                theme = value;

                if (drawables != null)
                {
                    foreach (var drawable in drawables)
                    {
                        drawable.Theme = theme;
                    }
                }

                QueueDrawIdle();
            }
        }

        public override void OnDraw(CustomDrawContext context)
        {
            if (!Visible) return;

            if (itemHeight == null)
            {
                itemHeight = OrderListViewItem.CalculateItemHeight(context.Layout, fontSize);
            }

            // Save here and Restore in finally bracket the line width and clip changes, so they
            // don't carry over to later drawing on the same context.
            context.Context.Save();
            try
            {
                var allocation = Allocation;

                // Draw background.
                context.SetColor(theme.BackgroundColor);
                context.RoundedRectangle(
                    allocation, theme.BackgroundBorderRadius, CairoCorners.All, false);
                context.Fill();

                // Draw border.
                context.Context.LineWidth = 1;
                context.SetColor(theme.BackgroundBorderColor);
                var borderAllocation = allocation;
                // Shifting by half a pixel puts the 1-pixel stroke on pixel centres, so Cairo
                // draws it sharp instead of blurring it across two pixels.
                borderAllocation.Offset(-0.5, -0.5);
                context.RoundedRectangle(
                    borderAllocation, theme.BackgroundBorderRadius, CairoCorners.All, false);
                context.Stroke();

                // Items.
                if (drawables != null)
                {
                    // Prepare to draw.
                    allocation.Inflate(-4, -4);
                    // Rows are laid out in the allocation shrunk by 4 pixels per side. Clipping to
                    // that area keeps partly scrolled rows from painting over the border.
                    context.RoundedRectangle(
                        allocation, theme.ItemBorderRadius, CairoCorners.All, false);
                    context.Clip();

                    var itemHeightValue = itemHeight.Value;

                    // Allow a little bit to scroll in both directions outside the list.
                    var overScroll = movePos != Gdk.Point.Zero ? (itemHeightValue / 2) : 0;
                    // While a drag is in progress, the list can be pulled up to half a row past
                    // either end, e.g. 20 pixels for 40-pixel rows. Otherwise scrolling stops
                    // exactly at the top.
                    if (positionY < -overScroll)
                    {
                        positionY = -overScroll;
                    }

                    // Restrain scroll at the end of the list.
                    var totalHeight = (itemHeightValue + 2) * drawables.Count - 2 + overScroll;
                    // Rows are stacked with a stride of row height plus 2 and no gap after the
                    // last row, so 10 rows of 40 pixels take 42 × 10 − 2 = 418 pixels. If the view
                    // would show past that end, the offset is pulled back, e.g. to 218 for a
                    // 200-pixel view. It never goes below 0, so a short list stays at the top.
                    if (totalHeight < positionY + allocation.Height
                        && positionY > 0)
                    {
                        positionY = Math.Max(0, (int)(totalHeight - allocation.Height));
                    }

                    // Fix scroll to beginning of row when scroll has been requested.
                    if (scrollToRow)
                    {
                        // Too far down, move up so the row fits in the screen.
                        var rowY = (itemHeightValue + 2) * focusedRow;
                        // Example with 40-pixel rows and focusedRow 5: rowY is 210, so an offset
                        // of 250 becomes 210.
                        if (rowY < positionY)
                        {
                            positionY = rowY;
                        }

                        // Too far up, move down so the row fits in the screen.
                        var rowEndY = rowY + itemHeightValue;
                        // Same row with offset 0 and a 200-pixel view: the row ends at 250, so the
                        // offset becomes 50.
                        if (rowEndY > positionY + allocation.Height)
                        {
                            positionY = (int)(rowEndY - allocation.Height);
                        }
                        
                        scrollToRow = false;
                    }

                    // Calculate starting item index.
                    var firstVisibleRow = positionY / (itemHeightValue + 2);

                    // Calculate number of visible items.
                    var visibleRowCount = (int)(allocation.Height + 2) / (itemHeightValue + 2);

                    // Draw.
                    for (var i = firstVisibleRow; i < drawables.Count && i < firstVisibleRow + visibleRowCount + 1; i++)
                    {
                        // With offset 100 and stride 42, drawing starts at row 2. A 200-pixel view
                        // gives (200 + 2) / 42 = 4 rows, and one extra covers a row cut off at the
                        // bottom, so rows 2 through 6 are drawn.
                        var drawable = drawables[i];

                        // Allocation is reassigned on every draw from the row index and the scroll
                        // offset. IsFirst and IsLast let only the outer corners of the whole list
                        // be rounded.
                        drawable.Allocation =
                            new RectangleD(
                                allocation.X, 
                                allocation.Y + i * (itemHeightValue + 2) - positionY,
                                allocation.Width, 
                                itemHeightValue);
                        drawable.IsFirst = i == 0;
                        drawable.IsLast = i == drawables.Count - 1;
                        drawable.OnDraw(context);
                    }

                    context.ResetClip();
                }
            }
            finally
            {
                context.Context.Restore();
            }

            hasBeenShown = true;
        }

        public void LoadSale(
            IEnumerable<OperationDetail> allDetails, 
            OperationDetail highLightedDetail,
            string language)
        {
            // Replaces the whole item list. Only the detail that is the same object as
            // highLightedDetail starts highlighted, which also starts its short colour fade.
            drawables = allDetails.Select(
                i => new OrderListViewItem(parent, i, fontSize, language)
                    .Highlight(ReferenceEquals(i, highLightedDetail))).ToList();

            // Each item takes the list's current theme and font size, matching what the Theme and
            // FontSize setters later push.
            foreach (var drawable in drawables)
            {
                drawable.Theme = theme;
                drawable.FontSize = fontSize;
            }

            if (highLightedDetail != null)
            {
                var index = drawables.IndexOf(i => i.IsHighlighted);
                if (index >= 0)
                {
                    // Focusing the highlighted row makes the next draw scroll it into view.
                    FocusRow(index);
                }
            }

            QueueDrawIdle();
        }

        public void WarnDetailStart(
            OperationDetail detail, string message, int interval)
        {
            // The timer is created once and reused. Its Elapsed handler runs off the GTK thread,
            // so it passes the tick to the GTK thread, where the tick is dropped if the timer was
            // stopped in the meantime.
            if (warnTimer == null)
            {
                warnTimer = new Timer
                {
                    AutoReset = true
                };
                warnTimer.Elapsed += (s, args) => Gtk.Application.Invoke(delegate
                {
                    if (warnTimer.Enabled)
                    {
                        WarnTimerTick(s, args);
                    }
                });
            }
            // Each start replaces the warned detail and message and resets the flash state, so the
            // first tick shows the message.
            detailToWarnAbout = detail;
            warningMessage = message;
            warnFlashState = false;
            warnTimer.Interval = interval;
            warnTimer.Enabled = true;
        }

        public void WarnDetailStop()
        {
            if (warnTimer != null)
            {
                warnTimer.Stop();
            }
            // If the last tick left the message showing, one more tick switches the row back to
            // the plain highlight.
            if (warnFlashState)
            {
                WarnTimerTick(null, null);
            }
        }

        /// <summary>
        /// Runs on the GTK thread; timer ticks are passed to it with Gtk.Application.Invoke. Each
        /// tick swaps between a highlight with the message and one without it.
        /// </summary>
        void WarnTimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (detailToWarnAbout == null)
            {
                return;
            }
            // The row is found by reference to the detail object. After LoadSale with new detail
            // objects, the warning finds no row and its ticks do nothing.
            var drawable = drawables.FirstOrDefault(
                i => ReferenceEquals(i.Detail, detailToWarnAbout));
            if (drawable == null)
            {
                return;
            }
            if (warnFlashState)
            {
                drawable.Highlight(true);
                warnFlashState = false;
            }
            else
            {
                drawable.Highlight(true, warningMessage);
                warnFlashState = true;
            }
        }

        public void FocusRow(int row)
        {
            // A negative row clears the focus without requesting a scroll.
            focusedRow = row;

            if (row >= 0)
            {
                scrollToRow = true;
            }
        }

        protected override void OnMotionNotifyEvent(object o, MotionNotifyEventArgs args)
        {
            // Motion only scrolls while a press is in progress.
            if (movePos == Gdk.Point.Zero)
            {
                return;
            }

            var x = 0;
            var y = 0;
            // The pointer is read in screen coordinates from the default display, the same kind of
            // coordinates stored at the press.
            Gdk.Display.Default.GetPointer(out x, out y);
            if (moved || (!moved && Math.Abs(y - movePos.Y) > 5))
            {
                // Moving the pointer down by 30 pixels lowers the offset by 30, so the content
                // follows the pointer. The next OnDraw clamps the result.
                positionY = movePosY - y + movePos.Y;
                moved = true;
            }

            QueueDrawIdle();
        }

        /// <summary>
        /// The press is ignored if the list has not been drawn yet, is inactive, or the event is
        /// not a single press. It is also ignored if the press falls outside EventsAllocation or
        /// another handler has already set RetVal. Setting RetVal to true at the end marks the
        /// event as handled.
        /// </summary>
        protected override void OnButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            // First make sure the item was displayed, and the press is in
            // the proper new and in an active region.
            if (
                !hasBeenShown
                || !EventsAllowed || !Sensitive || !Visible
                || args.Event.Type != Gdk.EventType.ButtonPress
                || (!EventsAllocation.Contains(args.Event.X, args.Event.Y))
                || args.RetVal != null)
            {
                return;
            }

            // Remember position.
            var x = 0;
            var y = 0;
            Gdk.Display.Default.GetPointer(out x, out y);
            // The press origin and the offset at that moment are the base for drag scrolling in
            // OnMotionNotifyEvent.
            movePos = new Gdk.Point(x, y);
            movePosY = positionY;
            moved = false;

            // Focus pressed row.
            if (itemHeight != null)
            {
                // The 4 matches the inset used when rows are drawn. For example, with offset 0, a
                // press 90 pixels below the allocation top and 40-pixel rows gives (90 − 4) / 42 =
                // row 2.
                focusedRow = (int)((args.Event.Y - Allocation.Y + positionY - 4) / (itemHeight.Value + 2));
            }

            // Handlers run through ActOnEvent, so any exception they throw is handled there and
            // never reaches GTK.
            ActOnEvent(() => { if (Pressed != null) Pressed(this, args); });
            
            args.RetVal = true;

            QueueDrawIdle();
        }

        /// <summary>
        /// The drag origin is cleared before the checks, so a drag ends even when the release
        /// itself is ignored.
        /// </summary>
        protected override void OnButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            // Clean up position.
            UnsetOrigin();

            // First make sure the widget was displayed, and the release is in
            // the proper new and in an active region.
            if (
                !hasBeenShown
                || !EventsAllowed || !Sensitive || !Visible
                || args.Event.Type != Gdk.EventType.ButtonRelease
                || (!EventsAllocation.Contains(args.Event.X, args.Event.Y))
                || args.RetVal != null)
            {
                return;
            }

            ActOnEvent(() => { if (Released != null) Released(this, args); });

            // A release without a drag counts as a click. The focused row flashes a short
            // highlight, and RowActivated is raised with empty event args rather than the
            // release's args.
            if (!moved && RowActivated != null)
            {
                var focusedItem = FocusedItem;
                if (focusedItem != null)
                {
                    focusedItem.Highlight(true);
                }
                ActOnEvent(() => { if (RowActivated != null) RowActivated(this, new ButtonPressEventArgs()); });
            }

            args.RetVal = true;

            QueueDrawIdle();
        }

        protected override void OnVisibilityChanged(bool visible)
        {
            base.OnVisibilityChanged(visible);

            if (!visible)
            {
                // Requires a fresh draw before events are accepted again once the list reappears.
                hasBeenShown = false;
            }
        }

        /// <summary>
        /// Hiding ends any drag in progress, so later motion no longer scrolls.
        /// </summary>
        protected override void OnHidden(object sender, EventArgs e)
        {
            UnsetOrigin();
        }

        /// <summary>
        /// Unrealizing ends any drag in progress, as hiding does.
        /// </summary>
        protected override void OnUnrealized(object sender, EventArgs e)
        {
            UnsetOrigin();
        }

        /// <summary>
        /// Runs an event handler while listening for either kind of dialog being shown, so a dialog
        /// opened by the handler ends the drag. Exceptions are not rethrown: a lost database
        /// connection shows its own message, and anything else is logged as uncaught. The finally
        /// block unsubscribes, so the listeners never outlive the call.
        /// </summary>
        private void ActOnEvent(System.Action a)
        {
            try
            {
                Warehouse.Presentation.Dialogs.DialogBase.DialogShown += this.OnDialogShown;
                LayoutDialogBase.DialogShown += this.OnDialogShown;

                a();
            }
            catch (Exception exc)
            {
                if (!Warehouse.Presentation.PresentationDomain.ShowDatabaseConnectionLostMessage(exc))
                {
                    ErrorHandling.LogException(exc, null, ErrorSeverity.Uncaught);
                }
            }
            finally
            {
                LayoutDialogBase.DialogShown -= this.OnDialogShown;
                Warehouse.Presentation.Dialogs.DialogBase.DialogShown -= this.OnDialogShown;
            }
        }

        private void OnDialogShown(object sender, EventArgs e)
        {
            UnsetOrigin();
        }

        private void UnsetOrigin()
        {
            // The early return means a redraw is queued only when a drag actually ends, which also
            // removes the over-scroll allowance.
            if (movePos == Gdk.Point.Zero)
            {
                return;
            }

            movePos = Gdk.Point.Zero;

            QueueDrawIdle();
        }

        /// <summary>
        /// Subscribes the action to Pressed and returns this list so calls can be chained.
        /// </summary>
        public OrderListView OnPressed(Action<OrderListView> action)
        {
            Pressed += (o, args) => action(this);

            return this;
        }
    }
}

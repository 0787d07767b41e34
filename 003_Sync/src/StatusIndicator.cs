/*
 * Gtk widget that draws a pie-shaped progress indicator. Update stores the color, a fill
 * percentage and a three-state connection flag, and queues a redraw for each change. When a hide
 * delay is set, Update also shows the widget and starts a one-shot timer that hides it again.
 * OnExposeEvent paints the background and passes a rectangle inset by one pixel to DrawSymbol,
 * which uses the theme built in OnStyleSet.
 */
using System;
using System.Threading;
using Gdk;
using Gtk;
using Warehouse.Component;

internal sealed class StatusIndicator : EventBox
{
    private ColorD ribbonColor;
    private double fillVolume;
    private bool? connected;
    private Warehouse.Component.ListView.GtkTheme theme;
    private int? delayMs;
    private Timer timer;

    public StatusIndicator()
    {
    }

    public ColorD GetColor()
    {
        return ribbonColor;
    }

    private void SetColor(ColorD value)
    {
        ribbonColor = value;
        QueueDraw();
    }

    public double GetValue()
    {
        return fillVolume;
    }

    /// <summary>
    /// For example, 150 becomes 100 and -5 becomes 0, so the wedge never spans more than a full
    /// circle.
    /// </summary>
    private void SetFillAmount(double value)
    {
        // make sure value is between 0 and 100.
        value = Math.Min(100.0, value);
        value = Math.Max(0, value);
        fillVolume = value;
        QueueDraw();
    }

    public bool? GetState()
    {
        return connected;
    }

    private void SetConnected(bool? value)
    {
        connected = value;
        QueueDraw();
    }

    protected override void OnStyleSet(Style previous_style)
    {
        theme = Warehouse.Component.ListView.GtkTheme.CreateTheme(this);
        base.OnStyleSet(previous_style);
    }

    protected override bool OnExposeEvent(EventExpose ev)
    {
        base.OnExposeEvent(ev);
        //Draws the cell using cairo
        using (Cairo.Context cr = Gdk.CairoHelper.Create(ev.Window))
        {
            using (cr.GetTarget())
            {
                // Allocation is given in parent coordinates, so the origin is reset to draw from
                // the top-left of the widget's own window.
                Gdk.Rectangle rect = Allocation;
                rect.Location = new Gdk.Point(0, 0);

                cr.Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
                cr.SetColor(theme.Colors.GetWidgetColor(Warehouse.Component.ListView.GtkColorClass.Background, StateType.Normal));
                cr.Fill();
                rect.Inflate(-1, -1);

                DrawSymbol(cr, rect);
            }
        }
        return true;
    }

    private void DrawSymbol(Cairo.Context cr, Gdk.Rectangle cell)
    {
        double x, y, radius;

        var halfWidth = cell.Width / 2.0;
        var halfHeight = cell.Height / 2.0;

        x = cell.X + halfWidth;
        y = cell.Y + halfHeight;
        // The shorter half sets the radius so the circle fits the cell; a 40x20 cell gives a
        // center offset of (20,10) and a radius of 10.
        radius = Math.Min(halfHeight, halfWidth);

        cr.MoveTo(x, y);
        cr.LineTo(x, y - radius);
        // The wedge starts at the top (-π/2) and spans fillVolume percent of a full turn; a value
        // of 25 ends at angle 0, which is a quarter circle clockwise.
        cr.Arc(x, y, radius, -Math.PI / 2, ((double)fillVolume * Math.PI * 2 / 100) - Math.PI / 2);
        cr.LineTo(x, y);
        cr.SetColor(ribbonColor);
        cr.Fill();

        Cairo.Color borderColor = ribbonColor.ColorShade(0.9).ToCairoColor();

        cr.Arc(x, y, radius, 0, 2 * Math.PI);
        cr.SetColor(borderColor);
        cr.Stroke();

        // A null flag draws no inner dot. True fills a dot one third of the radius in the border
        // color; false fills it with the background color, so it shows as a hole in the wedge.
        if (connected.HasValue)
        {
            cr.Arc(x, y, radius / 3, 0, 2 * Math.PI);
            cr.SetColor(connected.GetValueOrDefault() ? borderColor : theme.Colors.GetWidgetColor(Warehouse.Component.ListView.GtkColorClass.Background, StateType.Normal));
            cr.Fill();
        }
    }

    public void Update(ColorD color, double progress, bool? conn)
    {
        bool mustDraw = false;

        // set color
        if (!ribbonColor.Equals(color))
        {
            SetColor(color);
            mustDraw = true;
        }

        // calculate circle ribbon
        if (Math.Abs(fillVolume - progress) > 0.00001)
        {
            SetFillAmount(progress);
            mustDraw = true;
        }

        if (this.connected != conn)
        {
            SetConnected(conn);
            mustDraw = true;
        }

        // Show and the hide timer run only when something changed and a delay is set; with no
        // delay, visibility is left as it is.
        if (!mustDraw || !delayMs.HasValue)
        {
            return;
        }

        // ensure the widget to be visible
        Show();
        // Disposing the previous timer restarts the countdown, so the widget hides delayMs after
        // the last change.
        if (this.timer != null)
        {
            this.timer.Dispose();
        }
        this.timer = new Timer(HideFunction, null, delayMs.Value, System.Threading.Timeout.Infinite);
    }

    public void SetHideDelay(int? ms)
    {
        this.delayMs = ms;
    }

    private void HideFunction(object state)
    {
        // The timer fires on a thread-pool thread, so the hide is queued onto the GLib main loop;
        // returning false makes it run once.
        GLib.Timeout.Add(0, () =>
        {
            Hide();
            return false;
        });
    }
}

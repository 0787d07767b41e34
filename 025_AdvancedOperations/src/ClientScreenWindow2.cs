/*
 * Shows an order status board in its own window on a chosen monitor, acting as a client screen in
 * order-status mode. The constructor builds the window, puts the board inside and places the
 * window on the monitor's area. It then maximizes the window on macOS and makes it fullscreen
 * elsewhere. Dispose releases the board and then the window.
 */
using Gtk;
using Warehouse.AdvancedOperations.ClientScreen;
using Warehouse.Data;
using Warehouse.Presentation;

internal sealed class ClientScreenWindow2 : ClientScreenManager
{
    private readonly Gtk.Window window;
    private readonly OrderStatusBoard board;
    private readonly int monitorNumber;

    internal ClientScreenWindow2(int monitor)
    {
        monitorNumber = monitor;
        window = new Gtk.Window(StringResolver.ResolveString(-1290931917))
        {
            IconList = new Gdk.Pixbuf[]
            {
                FormHelper.LoadImage(StringResolver.ResolveString(-1290931937)).Pixbuf,
                FormHelper.LoadImage(StringResolver.ResolveString(-1290931871)).Pixbuf
            },
            WindowPosition = WindowPosition.Center
        };
        board = new OrderStatusBoard();
        board.Show();
        window.Add(board);
        Gdk.Rectangle geometry = Gdk.Screen.Default.GetMonitorGeometry(monitor);
        // The offset puts the window inside the chosen monitor's area, so the later maximize or
        // fullscreen happens on that monitor.
        window.Move(geometry.X + 100, geometry.Y + 100);
        if (PlatformHelper.Platform == PlatformTypes.MacOSX)
        {
            window.Maximize();
        }
        else
        {
            window.Fullscreen();
        }
        window.Show();
    }

    protected override int GetMonitorNumber()
    {
        return monitorNumber;
    }

    protected override ClientScreenViewMode GetViewMode()
    {
        return ClientScreenViewMode.OrderStatuses;
    }

    public override void Dispose()
    {
        // The board is released first, then the window that contains it.
        board.Dispose();
        window?.Hide();
        window?.Dispose();
    }
}

/*
 * Keeps at most one customer-facing screen window open and places it according to
 * ClientScreenConfig.Addin. ApplyDisplayPosition turns the configured position into a monitor
 * index and either shows a screen there or closes the current one. ShowScreen keeps the open
 * window when both monitor and view mode are unchanged; otherwise it disposes it and creates the
 * window type for the view mode. All of these methods share the static activeScreen.
 */
using System;
using Warehouse.AdvancedOperations.ClientScreen;

internal abstract class ClientScreenManager : IDisposable {
    private static ClientScreenManager activeScreen;
    protected abstract int GetMonitorNumber();
    protected abstract ClientScreenViewMode GetViewMode();
    public abstract void Dispose();
    protected ClientScreenManager() {}
    public static void ApplyDisplayPosition() {
        var addin = ClientScreenConfig.Addin;
        if (addin.DisplayPosition == ClientScreenDisplayPosition.None) {
            CloseScreen();
            return;
        }
        var screen = Gdk.Screen.Default;
        if (addin.DisplayPosition == ClientScreenDisplayPosition.SpecifiedMonitor) {
            // Monitor indices are zero-based, so MonitorNumber 2 needs at least three monitors;
            // with fewer, the screen is closed.
            if (screen.NMonitors > addin.MonitorNumber) {
                ShowScreen(addin.MonitorNumber, addin.ViewMode);
            } else {
                CloseScreen();
            }
            return;
        }
        if (addin.DisplayPosition == ClientScreenDisplayPosition.FirstOtherMonitor) {
            if (screen.NMonitors > 1) {
                // The first monitor other than the primary one is index 1, which only exists when
                // there are two or more monitors.
                ShowScreen(1, addin.ViewMode);
            } else {
                CloseScreen();
            }
        }
    }

    private static void ShowScreen(int monitorNum, ClientScreenViewMode viewMode) {
        if (activeScreen?.GetMonitorNumber() == monitorNum && activeScreen?.GetViewMode() == viewMode) {
            return;
        }
        CloseScreen();
        switch (viewMode) {
            case ClientScreenViewMode.OrderStatuses:
                activeScreen = new ClientScreenWindow2(monitorNum);
                break;
            default:
                activeScreen = new ClientScreenWindow(monitorNum);
                break;
        }
    }

    public static void CloseScreen() {
        activeScreen?.Dispose();
        activeScreen = null;
    }

    public static void CloseIfWindowOnMonitor(Gtk.Window window) {
        if (activeScreen == null || window == null) {
            return;
        }
        window.GetPosition(out var x, out var y);
        // The point 10 pixels inside the window's top-left corner decides which monitor the window
        // is on; if that is the screen's monitor, the screen is closed.
        if (Gdk.Screen.Default.GetMonitorAtPoint(x + 10, y + 10) == activeScreen.GetMonitorNumber()) {
            CloseScreen();
        }
    }
}

/*
 * Shows or hides a popup window after a delay. SlowShow and SlowHide store the wanted state and
 * restart a one-shot System.Timers timer, so only the last request made within the interval takes
 * effect. The timer's Elapsed event does not run on the GTK main loop, so the change is queued
 * there through a GLib timeout. SlowShow also subscribes to PageClose on the nearest enclosing
 * WorkBookPage, so the popup hides at once when that page closes.
 */
using System;
using System.Timers;
using Gdk;
using GLib;
using Gtk;
using Pango;
using Warehouse.Component;
using Warehouse.Component.WorkBook;
using Timeout = GLib.Timeout;
using Window = Gtk.Window;
using Timer = System.Timers.Timer;
using WindowType = Gtk.WindowType;

namespace Warehouse.Component {
	
	public partial class CustomToolTip : Window {

		private readonly Container parentControl;
		private Timer slowShowTimer;
		private int slowReactionInterval = 1000;
		private Visible slowAfterVisible;

		private enum Visible
		{
			Show,
			Hide
		}

		/// <summary>The container the tooltip was made for (a derived tooltip refreshes it).</summary>
		protected Container parent => parentControl;

		public CustomToolTip(Container parent) : base(WindowType.Popup) {
			parentControl = parent;
			Name = "tooltip_window";
			Resizable = false;
			BorderWidth = 4;
			AppPaintable = true;
		}

		public int SlowReactionInterval {
			get => slowReactionInterval;
			set => slowReactionInterval = value;
		}

		public void SetPosition(Widget widget, Point point) {
			if (widget == null) {
				throw new ArgumentNullException(nameof(widget));
			}

			// Keeps the popup inside the widget. Example: with a widget 200 wide and a popup 50
			// wide, an X of 180 becomes 150. A popup wider than the widget is pinned to 0.
			point.X = Math.Min(point.X, widget.Allocation.Width - Allocation.Width);
			point.Y = Math.Min(point.Y, widget.Allocation.Height - Allocation.Height);
			point.X = Math.Max(point.X, 0);
			point.Y = Math.Max(point.Y, 0);
			// Adds the widget window's screen origin to turn widget coordinates into screen
			// coordinates for Move.
			widget.GdkWindow.GetOrigin(out var x, out var y);
			x += point.X;
			y += point.Y;
			Move(x, y);
		}

		private WorkBookPage FindParentPage(Container container) {
			var page = container as WorkBookPage;
			if (page != null) {
				return page;
			}
			var parent = container.Parent as Container;
			return parent == null ? null : FindParentPage(parent);
		}

		public void SlowShow() {
			var page = FindParentPage(parentControl);
			if (page != null) {
				// Removing the handler before adding it keeps repeated SlowShow calls from
				// subscribing more than once.
				page.PageClose -= OnParentPage_Close;
				page.PageClose += OnParentPage_Close;
			}
			HandleVisible(Visible.Show);
		}

		private void OnParentPage_Close(object sender, EventArgs e) {
			// Also records Hide, so a timer tick that is still pending does not show the popup
			// again.
			slowAfterVisible = Visible.Hide;
			Hide();
		}

		public void SlowHide() {
			HandleVisible(Visible.Hide);
		}

		private void HandleVisible(Visible state) {
			if (slowShowTimer == null) {
				slowShowTimer = new Timer {AutoReset = false};
				slowShowTimer.Elapsed += OnSlowShowTimer;
			}
			slowShowTimer.Interval = slowReactionInterval;
			slowShowTimer.Stop();
			slowAfterVisible = state;
			slowShowTimer.Start();
		}

		private void OnSlowShowTimer(object sender, ElapsedEventArgs e) {
			Timeout.Add(0, OnTimeout);
		}

		private bool OnTimeout() {
			switch (slowAfterVisible) {
				case Visible.Show:
					Show();
					break;
				case Visible.Hide:
					Hide();
					break;
			}
			// Returning false makes the GLib timeout run only once.
			return false;
		}
	}
}

/*
 * A button that keeps repeating its press handling while held. The first repeat comes RepeatWait
 * ms after the press, and later repeats come every RepeatRate ms (500 and 40 by default). The
 * System.Threading.Timer callback runs on a thread-pool thread. It schedules RaiseOnPressed
 * through ComponentHelper.SafeTimeout with zero delay instead of calling it there. Release
 * disposes the timer. New RepeatWait or RepeatRate values take effect on the next press.
 */
using System.Threading;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw
{
	public class CustomDrawRepeaterButton : CustomDrawButton
	{
		Timer timer;
		int repeatWait = 500;
		int repeatRate = 40;
		public CustomDrawRepeaterButton(object parent, string text = null, int x = 0, int y = 0, Gdk.Pixbuf resource = null, int autoPressAfterSeconds = -1) : base(parent, text, resource, autoPressAfterSeconds, true)
		{
		}
		public int RepeatWait
		{
			get
			{
				return repeatWait;
			}
			set
			{
				repeatWait = value;
			}
		}
		public int RepeatRate
		{
			get
			{
				return repeatRate;
			}
			set
			{
				repeatRate = value;
			}
		}
		protected override void OnPressed(Gtk.ButtonPressEventArgs args)
		{
			base.OnPressed(args);
			// Any earlier timer is disposed so a second press never leaves two timers running.
			timer?.Dispose();
			timer = new Timer(OnTimer, null, RepeatWait, RepeatRate);
		}
		protected override void OnReleased(Gtk.ButtonReleaseEventArgs args)
		{
			base.OnReleased(args);
			if(timer == null)
				return;
			timer.Dispose();
			timer = null;
		}
		void OnTimer(object state)
		{
			ComponentHelper.SafeTimeout(RaiseOnPressed, 0);
		}
		void RaiseOnPressed()
		{
			// This calls base.OnPressed, not the override, so the repeats do not restart the
			// timer.
			base.OnPressed(new Gtk.ButtonPressEventArgs());
		}
	}
}

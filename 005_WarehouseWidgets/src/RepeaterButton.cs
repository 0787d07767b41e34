/*
 * Button that raises RepeatPressed once on press. It raises it again after RepeatWait milliseconds
 * and every RepeatRate milliseconds until release, using a thread-pool timer whose ticks go
 * through ComponentHelper.SafeTimeout.
 */
using System;
using System.Threading;
using Warehouse.Component;

namespace Warehouse.Widgets
{
	/// <summary>
	/// Repeater button.
	/// </summary>
	public class RepeaterButton : Gtk.Button
	{
		private Timer repeatTimer;
		private EventHandler repeatPressed;

		private int repeatWait = 500;
		private int repeatRate = 40;

		public RepeaterButton () : base ()
		{
		}

		public event EventHandler RepeatPressed {
			add { this.repeatPressed += value; }
			remove { this.repeatPressed -= value; }
		}

		public int RepeatWait {
			get { return this.repeatWait; }
			set { this.repeatWait = value; }
		}

		public int RepeatRate {
			get { return this.repeatRate; }
			set { this.repeatRate = value; }
		}

		protected override void OnReleased ()
		{
			base.OnReleased ();

			if (repeatTimer == null)
				return;

			repeatTimer.Dispose ();
			repeatTimer = null;
		}

		protected override void OnPressed ()
		{
			base.OnPressed ();

			LaunchRepeat ();

			// Wait and rate are read here, so changing them affects only later presses.
			repeatTimer = new Timer (OnRepeatTimeout, null, RepeatWait, RepeatRate);
		}

		private void OnRepeatTimeout (object state)
		{
			// Runs on the timer's thread; the event is passed to SafeTimeout with zero delay
			// instead of being raised here.
			ComponentHelper.SafeTimeout (LaunchRepeat, 0);
		}

		private void LaunchRepeat ()
		{
			if (this.repeatPressed != null)
				this.repeatPressed (this, EventArgs.Empty);
		}
	}
}

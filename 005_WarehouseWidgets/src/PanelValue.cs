/*
 * Spin-style numeric input: an entry between an up and a down button, where the entry text is the
 * stored value and is parsed on each read. A button press steps the value once, then a thread-pool
 * timer repeats the step on the GLib main loop until release. Stepping wraps between LowerLimit
 * and UpperLimit and raises Overlapped or Underlapped when it wraps. Any text change, whether
 * typed or made by stepping, raises Changed.
 */
using System;
using System.Threading;
using Gdk;
using GLib;
using Gtk;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;

namespace Warehouse.Widgets
{
	public class PanelValue : HBox
	{
		private EventHandler overlapped;
		private EventHandler underlapped;
		private EventHandler changed;
		/// <summary>
		/// Non-null only while the matching button is held; its release handler disposes and clears
		/// it.
		/// </summary>
		private Timer repeatForwardTimer;
		private Timer repeatBackwardTimer;

		/// <summary>
		/// Milliseconds before the first repeat and between repeats; read at press time, so changes
		/// apply from the next press.
		/// </summary>
		private int repeatWait = 500;
		private int repeatRate = 40;
		private double step = 1.0;
		/// <summary>
		/// Defaults span the int range; stepping up treats the upper limit as exclusive, see
		/// IncValue.
		/// </summary>
		private double upperLimit = Int32.MaxValue;
		private double lowerLimit = Int32.MinValue;
		private int minDigits = 1;

		private readonly Button forwardButton = new Button ();
		private readonly Button backwardButton = new Button ();
		private readonly Entry txtValue = new Entry ();

		#region Constructor

		public PanelValue ()
		{
			InitializeComponent ();
		}

		#endregion

		#region Properties

		public int RepeatWait {
			get { return this.repeatWait; }
			set { this.repeatWait = value; }
		}

		public int RepeatRate {
			get { return this.repeatRate; }
			set { this.repeatRate = value; }
		}

		public double Value {
			get {
				// Parsed from the entry on every read, so typed edits need no separate sync;
				// Validate reports whether the text parses.
				return Number.ParseExpression (this.txtValue.Text);
			}
			set {
				// Left-padded with zeros to MinDigits characters: with MinDigits 2, an edit string
				// of "5" shows as "05".
				this.txtValue.Text = Number.ToEditString (value).PadLeft (MinDigits, '0');
			}
		}

		public double Step {
			get { return this.step; }
			set { this.step = value; }
		}

		public double UpperLimit {
			get { return this.upperLimit; }
			set { this.upperLimit = value; }
		}

		public double LowerLimit {
			get { return this.lowerLimit; }
			set { this.lowerLimit = value; }
		}

		public int MinDigits {
			get { return this.minDigits; }
			set { this.minDigits = value; }
		}

		#endregion

		#region Events

		public event EventHandler Overlapped {
			add { this.overlapped += value; }
			remove { this.overlapped -= value; }
		}

		public event EventHandler Underlapped {
			add { this.underlapped += value; }
			remove { this.underlapped -= value; }
		}

		/// <summary>
		/// Hides any inherited Changed member; raised from the entry's own Changed signal.
		/// </summary>
		public new event EventHandler Changed {

			add { this.changed += value; }
			remove { this.changed -= value; }
		}

		#endregion

		#region Private Methods

		private void InitializeComponent ()
		{
			//
			//	PanelValue
			//	{
			//	  forwardButton
			//	  txtValue
			//	  backwardButton
			//	}
			//
			var tbl = new Table (1, 1, false);

			//
			//	Forward Button
			//
			forwardButton.Add (FormHelper.LoadImage ("Icons.Up.png"));
			forwardButton.Pressed += OnForwardButtonPressed;
			forwardButton.Released += OnForwardButtonReleased;
			// Forward button, entry and backward button sit in rows 0, 1 and 2 of one column, so
			// up is above the entry and down is below it.
			tbl.Attach (forwardButton, 4, 5, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			//
			//	Direct-Entry Area
			//
			this.txtValue.WidthRequest = 20;
			this.txtValue.Text = "0";
			this.txtValue.Changed += OnTxtValueChanged;
			tbl.Attach (this.txtValue, 4, 5, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			//
			//	Backward Button
			//
			backwardButton.Add (FormHelper.LoadImage ("Icons.Down.png"));
			backwardButton.Pressed += OnBackwardButtonPressed;
			backwardButton.Released += OnBackwardButtonReleased;
			tbl.Attach (backwardButton, 4, 5, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			tbl.ShowAll ();
			PackStart (tbl, false, true, 1);
		}

		#endregion

		#region Event Processing

		private void OnTxtValueChanged (object sender, EventArgs e)
		{
			// Also fires when Value's setter rewrites the text during stepping.
			if (this.changed != null)
				this.changed (this, e);
		}

		private void OnBackwardButtonReleased (object sender, EventArgs e)
		{
			if (repeatBackwardTimer == null)
				return;

			repeatBackwardTimer.Dispose ();
			repeatBackwardTimer = null;
		}

		private void OnForwardButtonPressed (object sender, EventArgs e)
		{
			// One step happens at once. The timer adds further steps after repeatWait and then
			// every repeatRate milliseconds; with 500 and 40 that is about 25 steps a second while
			// held.
			IncValue ();
			repeatForwardTimer = new Timer (delegate {
				// The timer callback runs on a thread-pool thread, so the step is queued on the
				// GLib main loop, where the widgets live.
				GLib.Timeout.Add (0, IncValue);
			}, null, repeatWait, repeatRate);
		}

		private bool IncValue ()
		{
			double newValue = Value;
			newValue += this.step;
			// Reaching the upper limit wraps to the lower one: with limits 0 and 60 and step 1, 59
			// becomes 0 and Overlapped fires, so 60 is never shown.
			if (newValue >= this.upperLimit) {
				Value = this.lowerLimit;

				if (this.overlapped != null)
					overlapped (this, EventArgs.Empty);
			} else {
				Value = newValue;
			}
			// Returning false makes each queued GLib timeout run only once.
			return false;
		}

		/// <summary>
		/// Single public step with the same wrap and event behaviour as the forward button.
		/// </summary>
		public void Increase ()
		{
			IncValue ();
		}

		private void OnForwardButtonReleased (object sender, EventArgs e)
		{
			if (repeatForwardTimer == null)
				return;

			repeatForwardTimer.Dispose ();
			repeatForwardTimer = null;
		}

		private void OnBackwardButtonPressed (object sender, EventArgs e)
		{
			DecValue ();
			repeatBackwardTimer = new Timer (OnBackwardButtonPressedCallback, null, repeatWait, repeatRate);
		}

		private void OnBackwardButtonPressedCallback (object state)
		{
			// Same main-loop handoff as the forward timer.
			GLib.Timeout.Add (0, DecValue);
		}

		private bool DecValue ()
		{
			double newValue = Value;
			newValue -= this.step;
			// The lower limit is inclusive: with limits 0 and 60 and step 1, 0 steps to -1, so the
			// value wraps to 59 (upper minus step) and Underlapped fires.
			if (newValue < this.lowerLimit) {
				Value = this.upperLimit - step;

				if (this.underlapped != null)
					underlapped (this, EventArgs.Empty);
			} else {
				Value = newValue;
			}
			return false;
		}

		public void Decrease ()
		{
			DecValue ();
		}

		#endregion
		#region Public Methods

		public bool Validate (bool selectErrors)
		{
			bool isValidExpression = Number.IsValidExpression (this.txtValue.Text);
			if (selectErrors) {
				if (!isValidExpression)
					this.txtValue.SelectRegion (0, this.txtValue.Text.Length);
			}

			return isValidExpression;
		}

		#endregion
	}
}

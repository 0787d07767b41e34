/*
 * Shows a dialog with two progress bars: an overall "value of maxValue" count and a per-step
 * percentage that adds a time-left estimate once a step has run for more than 10 seconds. Callers
 * may update it from any thread, because each update is posted through ComponentHelper.Invoke and
 * skipped once the dialog is disposed. Cancelling is optional: when a ManualResetEvent is passed,
 * the Cancel button sets it. Without one, the button is hidden. Closing the window through the
 * window manager is always refused.
 */
using System;
using System.Threading;
using Glade;
using Gtk;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using Warehouse.Business;

sealed class DoubleProgressDialog : DialogBase
{
	[Widget] private Gtk.Dialog dlgDoubleProgress;
	[Widget] private Gtk.Label lblOverallProgress;
	[Widget] private Gtk.ProgressBar pgbOverallProgress;
	[Widget] private Gtk.Label lblStepProgress;
	[Widget] private Gtk.ProgressBar pgbStepProgress;
	[Widget] private Gtk.Button btnCancel;

	readonly string windowTitle;
	readonly string windowIconFile;
	readonly string overallIndicatorLabel;
	/// <summary>
	/// Shared with the caller; when null, no cancel button is offered and ClickedCancel does
	/// nothing.
	/// </summary>
	readonly ManualResetEvent cancelRequested;
	/// <summary>
	/// Reset whenever a step reports under 0.1 percent, so the time-left estimate measures the
	/// current step only.
	/// </summary>
	DateTime stepProgressStartedOn = DateTime.MinValue;
	/// <summary>
	/// Last percentage actually pushed to the UI. It is read and written on the caller's thread,
	/// before the Invoke.
	/// </summary>
	double oldValue = 0;

	public DoubleProgressDialog(string windowTitle, string windowIconFile, string overallIndicatorLabel, ManualResetEvent cancelRequested = null) 
	{
		this.windowTitle = windowTitle;
		this.windowIconFile = windowIconFile;
		this.overallIndicatorLabel = overallIndicatorLabel;
		this.cancelRequested = cancelRequested;

		Initialize();
	}

	public override Gtk.Dialog DialogControl 
	{
		get 
		{
			return dlgDoubleProgress;
		}
	}

	protected override bool SaveDialogSettings
	{
		get 
		{
			return false;
		}
	}

	protected override void InitializeForm() 
	{
		ComponentHelper.LoadLocalGlade(this, "Involved.Interface.Windows.MassProgressWindow.glade", "dlgDoubleProgress");

		dlgDoubleProgress.Icon = FormHelper.LoadImage(windowIconFile).Pixbuf;

		base.InitializeForm();

		InitializeFormStrings();

		// The handler is attached only when there is an event to signal.
		if (cancelRequested != null)
		{
			btnCancel.Clicked += ClickedCancel;
		}
		else
		{
			btnCancel.Visible = false;
		}
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgDoubleProgress.Title = windowTitle;
		lblOverallProgress.SetText(overallIndicatorLabel);
		lblStepProgress.SetText(String.Empty);

		if (cancelRequested != null)
		{
			btnCancel.SetChildImage(FormHelper.LoadImage("cancel"));
			btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
		}
	}

	public void SetOverallProgress(int value, int maxValue)
	{
		ComponentHelper.Invoke(delegate
		{
			if(disposed) { return; }

			// Example: value 3 and maxValue 12 give 0.25. The clamp keeps values past maxValue at
			// a full bar.
			double newValue = (double)value / (double)maxValue;
			pgbOverallProgress.Fraction = Math.Max(0, Math.Min(1, newValue));
			pgbOverallProgress.Text = String.Format(Translator.GetString("{0} of {1}"), value, maxValue);
		});
	}

	public void SetStepProgress(double ratioInPercentages, string mainMessage)
	{			
		if (ratioInPercentages < 0.1)
		{
			stepProgressStartedOn = DateTime.Now;
		}

		// Throttles redraws: 42.05 after 42.0 is dropped, but any change of 0.1 or more is shown.
		if (Math.Abs(ratioInPercentages - oldValue) < 0.1) { return; }

		oldValue = ratioInPercentages;

		ComponentHelper.Invoke(delegate
		{
			if(disposed) { return; }

			double value = Math.Max(0, Math.Min(100, ratioInPercentages));
			lblStepProgress.SetText(mainMessage);
			pgbStepProgress.Fraction = value / 100.0;
			pgbStepProgress.Text = value.ToString("N0") + "%";
			if (value > 0)
			{
				if ((DateTime.Now - this.stepProgressStartedOn).TotalSeconds > 10)
				{
					// Progress is passed as hundredths of a percent out of 10000. For example,
					// 37.5 percent becomes 3750 of 10000.
					pgbStepProgress.Text += " - " + Translator.ToFriendlyTimeLeftString(this.stepProgressStartedOn, (int)(value * 100), (100 * 100)) + " Time Left";
				}
			}
		});
	}

	[GLib.ConnectBefore]
	protected override void OnDeleteEvent(object sender, Gtk.DeleteEventArgs args)
	{
		// Setting RetVal to true stops the delete event from closing the dialog, so the window
		// cannot be closed from its frame.
		args.RetVal = true;
	}

	private void ClickedCancel(object sender, EventArgs args)
	{
		if (cancelRequested == null) { return; }

		// Disabling the button keeps repeated clicks from setting the event again. The caller sees
		// the request only through the event.
		btnCancel.Sensitive = false;
		btnCancel.SetChildLabelText(Translator.GetString("Cancelling"));
		cancelRequested.Set();
	}
}

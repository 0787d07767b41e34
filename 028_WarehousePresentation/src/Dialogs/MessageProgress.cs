using Gtk;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// A window that shows the progress of a long job the caller runs on the same thread: the
	/// job reports through Progress, ProgressCallback or PulseCallback, which also keep the window
	/// drawn. A cancellable one has a Stop button; pressing it, or closing the window, raises
	/// Response, and the job decides whether to stop.
	/// </summary>
	public class MessageProgress : DialogBase
	{
		readonly Dialog dlgMessageProgress;
		readonly Label lblMessage = new Label { Xalign = 0 };
		readonly ProgressBar prgProgress = new ProgressBar ();
		readonly Button btnStop;
		string progressText;

		public event ResponseHandler Response
		{
			add { dlgMessageProgress.Response += value; }
			remove { dlgMessageProgress.Response -= value; }
		}

		public override Dialog DialogControl
		{
			get { return dlgMessageProgress; }
		}

		public string Message
		{
			get { return lblMessage.Text; }
			set { lblMessage.Text = value ?? string.Empty; ProcessEvents (); }
		}

		public bool MessageWrapping
		{
			get { return lblMessage.Wrap; }
			set { lblMessage.Wrap = value; }
		}

		/// <summary>The done part of the job, from 0 to 1.</summary>
		public double Progress
		{
			get { return prgProgress.Fraction; }
			set
			{
				prgProgress.Fraction = System.Math.Max (0, System.Math.Min (1, value));
				if (!CustomProgressText)
					prgProgress.Text = string.Format ("{0:0}%", prgProgress.Fraction * 100);
				ProcessEvents ();
			}
		}

		/// <summary>When set, the bar shows ProgressText instead of the percentage.</summary>
		public bool CustomProgressText { get; set; }

		public string ProgressText
		{
			get { return progressText; }
			set
			{
				progressText = value;
				if (CustomProgressText)
					prgProgress.Text = value ?? string.Empty;
				ProcessEvents ();
			}
		}

		/// <summary>When set, the Stop button can be pressed only once.</summary>
		public bool DisableStopWhenPressed { get; set; }

		public MessageProgress (string title, string message = null, string icon = null, bool cancellable = true)
		{
			dlgMessageProgress = new Dialog { Name = "dlgMessageProgress", Title = title ?? string.Empty, BorderWidth = 6, Resizable = false };
			if (!string.IsNullOrEmpty (icon))
				dlgMessageProgress.Icon = FormHelper.LoadImage (icon, 16, 16).Pixbuf;
			VBox vbox = new VBox (false, 6) { BorderWidth = 6, WidthRequest = 360 };
			vbox.PackStart (lblMessage, false, true, 0);
			vbox.PackStart (prgProgress, false, true, 0);
			dlgMessageProgress.VBox.PackStart (vbox, true, true, 0);
			dlgMessageProgress.VBox.ShowAll ();
			if (cancellable) {
				btnStop = (Button) dlgMessageProgress.AddButton (Translator.GetString ("Stop"), ResponseType.Cancel);
				btnStop.Clicked += (sender, e) => btnStop.Sensitive = !DisableStopWhenPressed;
			}
			Message = message;
			Initialize ();
		}

		/// <summary>Shows the window without waiting for an answer.</summary>
		public new void Show ()
		{
			dlgMessageProgress.Show ();
			ProcessEvents ();
		}

		public new void Hide ()
		{
			dlgMessageProgress.Hide ();
			ProcessEvents ();
		}

		/// <summary>Moves the bar of a job whose length is not known.</summary>
		public void PulseCallback ()
		{
			prgProgress.Pulse ();
			ProcessEvents ();
		}

		public void ProgressCallback (double progress)
		{
			Progress = progress;
		}

		static void ProcessEvents ()
		{
			while (Application.EventsPending ())
				Application.RunIteration (false);
		}
	}
}

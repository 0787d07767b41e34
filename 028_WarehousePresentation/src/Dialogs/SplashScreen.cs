using System;
using Gdk;
using Gtk;
using Window = Gtk.Window;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The start-up window: the brand's splash picture with a status label and a progress bar.
	/// A program start may lay them out itself through ConstructScreen and show the progress
	/// through ChangeProgress.
	/// </summary>
	public static class SplashScreen
	{
		public static Action<Window, Pixbuf, Label, ProgressBar> ConstructScreen;
		public static Action<Window, double> ChangeProgress;

		static Window splash;
		static Label label;
		static ProgressBar progress;

		public static void ShowSplash (string labelColor)
		{
			if (splash != null)
				return;

			Pixbuf bitmap = FormHelper.LoadImage ("Splash.png", 500, 300).Pixbuf;
			splash = new Window (Gtk.WindowType.Toplevel) {
				Decorated = false,
				WindowPosition = WindowPosition.Center,
				AppPaintable = true,
				TypeHint = WindowTypeHint.Splashscreen,
				Title = Warehouse.Data.DataHelper.ProductFullName ?? string.Empty
			};
			splash.SetSizeRequest (bitmap.Width, bitmap.Height);
			splash.ExposeEvent += (o, args) => {
				splash.GdkWindow.DrawPixbuf (splash.Style.BlackGC, bitmap, 0, 0, 0, 0, -1, -1, RgbDither.None, 0, 0);
			};
			label = new Label ();
			Gdk.Color color = new Gdk.Color ();
			if (!string.IsNullOrEmpty (labelColor) && Gdk.Color.Parse (labelColor, ref color))
				label.ModifyFg (StateType.Normal, color);
			progress = new ProgressBar ();

			if (ConstructScreen != null)
				ConstructScreen (splash, bitmap, label, progress);
			else {
				VBox vbox = new VBox ();
				vbox.PackEnd (label, false, true, 6);
				vbox.PackEnd (progress, false, true, 6);
				splash.Add (vbox);
			}
			splash.ShowAll ();
			ProcessEvents ();
		}

		public static void SetProgress (string message, double fraction)
		{
			if (splash == null)
				return;

			label.Text = message ?? string.Empty;
			if (ChangeProgress != null)
				ChangeProgress (splash, fraction);
			else
				progress.Fraction = fraction;
			ProcessEvents ();
		}

		public static void HideSplash ()
		{
			if (splash == null)
				return;

			splash.Destroy ();
			splash = null;
			ProcessEvents ();
		}

		static void ProcessEvents ()
		{
			while (Application.EventsPending ())
				Application.RunIteration (false);
		}
	}
}

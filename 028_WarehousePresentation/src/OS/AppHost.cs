using GLib;
using Warehouse.Business;
using Warehouse.Data;
using Gtk;

namespace Warehouse.Presentation.OS
{
	/// <summary>
	/// The native application, through GApplication: the menu bar is put where the platform has
	/// it (the global menu bar, app.* actions) and one business application coordinates its windows.
	/// </summary>
	public static class AppHost
	{
		/// <summary>
		/// Precede the application actions ("File > Quit", "Tools > Options") with this.
		/// </summary>
		public const string ActionPrefix = "app";

		/// <summary>
		/// The business application once it is registered; null otherwise.
		/// </summary>
		public static Gtk.Application Application { get; private set; }

		/// <summary>
		/// The menu bar goes to the application (the platform's global bar) rather than to each
		/// widget.
		/// </summary>
		public static bool NativeMenuBar
		{
			// Even with an application registered, the global menu bar is used only on the MacOX
			// platform.
			get { return Application != null && PlatformHelper.Platform == PlatformTypes.MacOX; }
		}

		/// <summary>
		/// Builds and registers the application's instance; when that fails, application actions
		/// go to <see cref="Fallback"/>. Does nothing for later calls.
		/// </summary>
		public static void Init()
		{
			if(Application != null) return;

			try
			{
				// The product name is reduced to letters and digits so it fits an application id;
				// an empty result falls back to "AxisPOS".
				string id = new string(System.Array.FindAll((DataHelper.ProductName ?? "AxisPOS").ToCharArray(), char.IsLetterOrDigit));
				// NonUnique lets several copies of the program run, each registering on its own.
				var application = new Gtk.Application("cloud.synevik." + (id.Length > 0 ? id : "AxisPOS"), ApplicationFlags.NonUnique);
				// Application stays null if registration fails or throws, so actions then go to
				// Fallback.
				if(application.Register(null)) Application = application;
			}
			catch(System.Exception exc)
			{
				ErrorHandling.LogException(exc, ErrorSeverity.Error);
			}
		}

		/// <summary>
		/// Where application actions go when there is no application: on the window, where the
		/// accelerators and mnemonics reach them too.
		/// </summary>
		public static readonly SimpleActionGroup Fallback = new SimpleActionGroup();

		public static void AddAction(SimpleAction action)
		{
			if(Application != null) Application.AddAction(action); else Fallback.Insert(action);
		}

		/// <summary>
		/// Gives a window the application's actions (the global menu bar picks them up), or puts
		/// them on the window when there is none.
		/// </summary>
		public static void AddWindow(Gtk.Window window)
		{
			if(Application != null) Application.AddWindow(window);
			else window.InsertActionGroup(AppHost.ActionPrefix, Fallback);
		}
	}
}

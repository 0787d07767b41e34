using GLib;
using Warehouse.Business;

namespace Warehouse.Component
{
	/// <summary>
	/// Error handling of the GLib main loop.
	/// </summary>
	public static class ErrorHandlingGlib
	{
		/// <summary>
		/// Logs the exceptions that escape a Gtk# callback through ErrorHandling.LogException, with
		/// <paramref name="message"/> above each, instead of letting them end the program.
		/// </summary>
		public static void HookErrors (string message)
		{
			ExceptionManager.UnhandledException += args => ErrorHandling.LogException (args.ExceptionObject as System.Exception, message);
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Opens the on-screen keyboard through the OskHelper program that ships beside the main
	/// program; where it is missing, or no keyboard starts, nothing opens.
	/// </summary>
	public static partial class VirtualKeyboardHelper
	{
		/// <summary>A page for touch input was opened in the container: the keyboard is opened.</summary>
		public static void OnScreenOpened (Gtk.Container container)
		{
			OpenVirtualKeyboard ();
		}

		/// <summary>The last page for touch input was closed; the keyboard runs as a program of its own, which its user closes.</summary>
		public static void OnScreenClosed ()
		{
		}

		public static void OpenVirtualKeyboard ()
		{
			string helper = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "OskHelper.exe");
			if (!File.Exists (helper))
				return;

			try {
				Process.Start (new ProcessStartInfo (helper) { UseShellExecute = false })?.Dispose ();
			} catch (Exception ex) {
				ErrorHandling.LogException (ex, severity: ErrorSeverity.Notice);
			}
		}
	}
}

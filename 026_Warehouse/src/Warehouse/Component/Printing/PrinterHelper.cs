using System;
using System.Collections.Generic;
using Warehouse.Business;

namespace Warehouse.Component.Printing
{
	/// <summary>
	/// The printers of this machine, as the printing service (CUPS) lists them.
	/// </summary>
	public static class PrinterHelper
	{
		/// <summary>
		/// The names of the installed printers; none when the printing service can't be reached.
		/// </summary>
		public static List<string> GetAllInstalledPrinters ()
		{
			return GetPrinters (out _);
		}

		/// <summary>
		/// The printer the service prints to by default, or null.
		/// </summary>
		public static string GetDefaultPrinterName ()
		{
			GetPrinters (out string defaultPrinter);
			return defaultPrinter;
		}

		public static bool IsPrintingAvailable ()
		{
			return GetAllInstalledPrinters ().Count > 0;
		}

		private static List<string> GetPrinters (out string defaultPrinter)
		{
			try {
				return CupsPrinters.GetPrinters (out defaultPrinter);
			} catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) {
				defaultPrinter = null;
				return new List<string> ();
			}
		}
	}
}

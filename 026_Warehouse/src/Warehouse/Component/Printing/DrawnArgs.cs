/*
 * Event data that hands a settable Cairo drawing context to handlers.
 */
using System;
using Cairo;
using Gtk;

namespace Warehouse.Component.Printing
{
	public class DrawnArgs : EventArgs
	{
		public Cairo.Context Cr { get; set; }

		public DrawnArgs()
		{
		}
	}
}

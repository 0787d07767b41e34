/*
 * Event arguments that hold two settable integer values, X and Y.
 */
using System;

namespace Warehouse.Presentation.Widgets
{
	public class GroupsDropArgs : EventArgs
	{
		public int X { get; set; }
		public int Y { get; set; }
	}
}

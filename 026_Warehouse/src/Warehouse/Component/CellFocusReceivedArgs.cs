/*
 * Carries the tree view's child widgets to column focus handlers, which check whether the first
 * one is an Entry.
 */
using System;
using Gtk;

namespace Warehouse.Component
{
	public class CellFocusReceivedArgs: EventArgs
	{
		private Widget[] treeviewChildren;
		
		public Widget[] TreeChildren
		{
			get { return treeviewChildren; }
		}
		
		public CellFocusReceivedArgs(Widget[] treeChildren)
		{
			treeviewChildren = treeChildren;
		}
	}
}

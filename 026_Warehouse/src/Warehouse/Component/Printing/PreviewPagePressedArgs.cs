/*
 * Read-only event data pairing a page number with a Cairo point, both fixed once constructed.
 */
using System;
using Cairo;

namespace Warehouse.Component.Printing
{
	public class PreviewPagePressedArgs : EventArgs
	{
		public int Page { get; }
		public PointD Point { get; }

		public PreviewPagePressedArgs(int page, PointD point)
		{
			Page = page;
			Point = point;
		}
	}
}

using System;

namespace Warehouse.Component.ListView
{
	/// <summary>What a cell draws: its content, and before it its own background.</summary>
	[Flags]
	public enum ListCellRenderMode
	{
		Content = 1,
		Background = 2,
		/// <summary>The cell draws over its content too (RenderForeground).</summary>
		Foreground = 4,
		/// <summary>The cell draws its content from its own top left corner at 0, 0, as its background.</summary>
		FullRow = 8
	}
}

using System;

namespace Warehouse.Component.ListView
{
	/// <summary>What a cell draws: its content, and before it its own background.</summary>
	[Flags]
	public enum ListCellRenderMode
	{
		Content = 1,
		Background = 2
	}
}

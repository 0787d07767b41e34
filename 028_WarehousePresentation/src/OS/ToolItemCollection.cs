using System.Collections.Generic;

namespace Warehouse.Presentation.OS
{
	/// <summary>The buttons of the main toolbar; the main window shows its menu only, so it holds those the parts add.</summary>
	public class ToolItemCollection : List<ToolItemBase>
	{
		/// <summary>The button of the name, or null.</summary>
		public ToolItemBase FindToolItem (string name)
		{
			return Find (item => item.Name == name);
		}
	}
}

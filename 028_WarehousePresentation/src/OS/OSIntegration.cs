using System;

namespace Warehouse.Presentation.OS
{
	/// <summary>
	/// Makes the menu items of the main window for the desktop the program runs on; reached as
	/// PresentationDomain.OSIntegration.
	/// </summary>
	public class OSIntegration
	{
		public MenuItemBase CreateMenuItem (string name, Func<string> text, params MenuItemBase [] subItems)
		{
			return new MenuItemBase (name, text, false, subItems);
		}

		public MenuItemBase CreateCheckMenuItem (string name, Func<string> text)
		{
			return new MenuItemBase (name, text, false, null) { IsCheck = true };
		}

		public MenuItemBase CreateSeparator (string name)
		{
			return new MenuItemBase (name, null, true, null);
		}
	}
}

/*
 * Adds a Dashboard entry to the main menu right after "mnuRepLast", with an icon and a handler
 * that opens the dashboard page. It also registers a matching restriction node at the same
 * position. Initialize returns early when there is no main form or the entry already exists, so
 * the entry is added once.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.OS;

namespace Warehouse.Presentation.Dashboard
{
	/// <summary>
	/// Provides menu to open the dashboard board page.
	/// </summary>
	[Extension("/Warehouse/Presentation/Menu")]
	public class DashboardMenuLauncher : IMenuLauncher
	{
		public const string MenuName = "mnuRepDashboard";

		public void Initialize(FrmMain mainForm)
		{
			string MenuDashboard() => Translator.GetString("Dashboard");

			if (mainForm == null || mainForm.MainMenu.FindMenuItem(MenuName, true) != null)
				return;

			MenuItemBase menu = PresentationDomain.OSIntegration.CreateMenuItem(MenuName, MenuDashboard);
			menu.SetImage("Visualizer.png");
			menu.Activated += (sender, e) => WbpDashboard.Open();
			mainForm.MainMenu.InsertAfter("mnuRepLast", menu, false);
			BusinessDomain.RestrictionTree.InsertAfter("mnuRepLast",
				new RestrictionNode(DashboardMenuLauncher.MenuName, MenuDashboard));
		}
	}
}

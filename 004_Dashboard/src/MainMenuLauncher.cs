/*
 * Adds a Dashboard menu entry to the main window that opens a new DashboardPage, and registers
 * matching Dashboard permission nodes in the restriction tree. Both are inserted after the same
 * anchor. The anchor is the first of two candidate menu items that exists, or a third key when
 * neither is found.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;
using Warehouse.Dashboard;

[Extension("/Warehouse/Presentation/Menu")]
sealed class DashboardMainMenuLauncher : IMenuLauncher
{
	FrmMain main;

	public void Initialize(FrmMain main)
	{
		var watcherReadings = PresentationDomain.OSIntegration
			.CreateMenuItem("Dashboard", () => Translator.GetString("Dashboard"))
			.SetLocalImage("picGenericReport").SetBigToolbarLocalImage("imgDashboard");
		// The handler reads this.main only when activated; it is assigned just below, before the
		// item is inserted into the menu.
		watcherReadings.Activated += delegate
		{
			this.main.AddNewPage(new DashboardPage(), false);
		};

		this.main = main;
		string rank;
		if (main.MainMenu.FindMenuItem(ResourceStrings.Get(-1829557796), true) != null)
			rank = ResourceStrings.Get(-1829557796);
		else if (main.MainMenu.FindMenuItem(ResourceStrings.Get(-1829557960), true) != null)
			rank = ResourceStrings.Get(-1829557960);
		else
			rank = ResourceStrings.Get(-1829557997);
		main.MainMenu.InsertAfter(rank, watcherReadings, false);
		// A Dashboard node with two child permissions, each child and the parent restricted by
		// default for the default BaseUserLevel value.
		BusinessDomain.RestrictionTree.InsertAfter(rank, new RestrictionNode[]
		{
			new RestrictionNode("Dashboard", () => Translator.GetString("Dashboard"),
				new RestrictionNode("dashboard_root_category", () => Translator.GetString("Visibility:"))
					.RestrictByDefaultFor(default(BaseUserLevel)),
				new RestrictionNode("dashboard_agent", () => Translator.GetString("Allow agent contribution"))
					.RestrictByDefaultFor(default(BaseUserLevel))
			).RestrictByDefaultFor(default(BaseUserLevel))
		});
	}
}

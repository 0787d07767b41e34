/*
 * When the host calls Initialize, this adds two main-menu items. The first is a Hub entry, placed
 * before Settings and followed by a separator, that opens the client session manager. The second
 * is a support-information entry, placed after the first of Sales, Purchases or Services that
 * exists, or before Reports otherwise. Two handlers run on each restriction reload. The first
 * allows the support item only when SyncConfiguration holds some support contact. The second then
 * applies the access rules to the menus.
 */
using Gtk;
using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;

[Extension("/Warehouse/Presentation/Menu")]
internal sealed class SyncMainMenuLauncher : IMenuLauncher
{
	/// <summary>
	/// Kept by Initialize so that OnRestrictionsReloaded can find the support item later. It is
	/// null until Initialize runs.
	/// </summary>
	private FrmMain main;

	public SyncMainMenuLauncher()
	{
	}

	public void Initialize(FrmMain main)
	{
		// buffer
		this.main = main;

		// command HubManager
		{
			// menu item
			var menuCommand = PresentationDomain.OSIntegration.CreateMenuItem(
				"{Hub}Hub",
				() => "Edit Hub",
				new MenuItemBase[0])
					.SetLocalImage("ic_warehouse_sync");

			// append
			var result = main.MainMenu.InsertBefore(
				"{Settings}Settings",
				menuCommand,
				true);
			result.Activated += (sender, e) => { 

				// open manager
				ClientSessionHelper.TryManagerOperation(true, false);
			};

			// separator
			var separatorX = PresentationDomain.OSIntegration.CreateSeparator(string.Empty);
			main.MainMenu.InsertBefore("{Settings}Settings", separatorX, false);

			// RestrictionNode
			var rootNode = BusinessDomain.RestrictionTree;
			// The restriction node is looked up by the same "{Hub}Hub" id that was given to the
			// menu item, and is then restricted by default for the administrator level.
			var node = rootNode.FindNode(
				"{Hub}Hub");
			node.RestrictByDefaultFor(BaseUserLevel.Administrator);
		}

		// command InfoOnSale
		var menuIOS = PresentationDomain.OSIntegration.CreateMenuItem(
			"{InfoOnSale}About InfoOnSale",
			() => Translator.GetString("InfoOnSale Support"),
			new MenuItemBase[0]);
		menuIOS.Activated += (object sender, System.EventArgs e) => {
			using (var dlg = new SupportInformationDialog()) {
				dlg.Run();
			}
		};

		// append
		if (main.MainMenu.FindMenuItem(
			"{Sales}Sales", true) != null)
		{
			// Sales is preferred, then Purchases, then Services. Only when none of them exists
			// does the item go before Reports, with a separator of its own.
			main.MainMenu.InsertAfter(
				"{Sales}Sales",
				menuIOS,
				true);
		}
		else if (main.MainMenu.FindMenuItem(
			"{Purchases}Purchases", true) != null)
		{
			main.MainMenu.InsertAfter(
				"{Purchases}Purchases",
				menuIOS,
				true);
		}
		else if (main.MainMenu.FindMenuItem(
			"{Services}Services", true) != null)
		{
			main.MainMenu.InsertAfter(
				"{Services}Services",
				menuIOS,
				true);
		}
		else
		{
			main.MainMenu.InsertBefore(
				"{Reports}Reports",
				menuIOS,
				true);
			var separatorX = PresentationDomain.OSIntegration.CreateSeparator(string.Empty);
			main.MainMenu.InsertBefore("{Reports}Reports", separatorX, false);
		}

		// events
		main.RestrictionsReloaded += OnRestrictionsReloaded;
		// OnRestrictionsReloaded is attached before ApplyRestrictionsToMenus, so the support
		// item's restriction is set before the menus are updated from it; a failure of it is
		// logged, as the host does an add-in's.
		main.RestrictionsReloaded += (sender, e) => PresentationDomain.RunAddin(() => AppAccessManager.ApplyRestrictionsToMenus(sender, e));
	}
	
	/// <summary>
	/// Returns early when the support item is not in the menu. Example: company and telephone are
	/// blank but email is set, so the item is allowed. With all four fields blank or whitespace, it
	/// is restricted for every user.
	/// </summary>
	private void OnRestrictionsReloaded(object sender, System.EventArgs e)
	{
		// menu items
		var menuIOS = main.MainMenu.FindMenuItem(
			"{InfoOnSale}About InfoOnSale",
			true);
		if (menuIOS == null) { return; }

		var appConfiguration = SyncConfiguration.GetInstance();
		bool enable = !string.IsNullOrWhiteSpace(appConfiguration.ICSupportCompany) ||
			 !string.IsNullOrWhiteSpace(appConfiguration.ICSupportTelephone) ||
			 !string.IsNullOrWhiteSpace(appConfiguration.ICSupportEmail) ||
			 !string.IsNullOrWhiteSpace(appConfiguration.ICSupportAddress);
		menuIOS.SetRestrictionForAll(enable ? UserRestrictionState.Allowed : UserRestrictionState.Restricted);
	}
}

using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;

/// <summary>
/// Class responsible for the integration of the add-in menu items.
/// </summary>
[Extension("/Warehouse/Presentation/Menu")]
sealed class WarehouseMainMenuLauncher : IMenuLauncher
{
	FrmMain main;

	/// <summary>
	/// Initializes the menu item.
	/// </summary>
	/// <param name="frmMain">An instance of the main form.</param>
	public void Initialize(FrmMain frmMain)
	{
		main = frmMain;
		var osIntegration = PresentationDomain.OSIntegration;

		// The new item goes after the first menu entry if that entry exists, and after the second
		// entry otherwise.
		string insertAfter = main.MainMenu.FindMenuItem(StringDecoder.GetString(442636518), true) != null
			? StringDecoder.GetString(442636518)
			: StringDecoder.GetString(442636441);

		// The label is given as a delegate, so it is translated each time the menu text is
		// requested.
		main.MainMenu.InsertAfter(insertAfter, osIntegration.CreateMenuItem(StringDecoder.GetString(442636466),
			delegate { return Translator.GetString(StringDecoder.GetString(442636488)); }), true).Activated += PrintServerSetupActivated;

		// Restrictions are re-applied on every reload, because a reload can reset the item's
		// state.
		main.RestrictionsReloaded += RestrictionsReloaded;
	}

	/// <summary>
	/// Shows the print server setup dialog.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">Event arguments.</param>
	private static void PrintServerSetupActivated(object sender, EventArgs e)
	{
		// The dialog is disposed once Run returns, whatever the result of the dialog.
		using (var dialog = new PrintServerSetupDialog())
		{
			dialog.Run();
		}
	}

	/// <summary>
	/// Handler of the event of restrictions reloading.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="e">Event arguments.</param>
	void RestrictionsReloaded(object sender, EventArgs e)
	{
		var config = BusinessDomain.AppConfiguration;
		// The menu item is forbidden for all users only when no cash receipt printer, no customer
		// orders printer and no kitchen printer is configured. Nothing here lifts the restriction
		// again.
		if (!config.CashReceiptPrinterEnabled && !config.CustomerOrdersPrinterEnabled
			&& BusinessDomain.DeviceManager.KitchenPrinters.Count <= 0)
		{
			main.MainMenu.FindMenuItem(StringDecoder.GetString(442636466), true).SetRestrictionForAll(UserRestrictionState.Restricted);
		}
	}
}

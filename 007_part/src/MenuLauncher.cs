/*
 * Add-in menu extension that inserts an item into the main form's menu and opens the fiscal
 * manager dialog when that item is activated. Initialize must run first, because it stores the
 * main form that the restrictions handler uses later. Whenever restrictions reload and neither a
 * cash receipt printer nor a sales data controller is enabled, the item is restricted for all
 * users.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;

[Extension ("/Warehouse/Presentation/Menu")]
internal sealed class MenuLauncher : IMenuLauncher
{
	private FrmMain mainForm;

	public void Initialize (FrmMain main)
	{
		mainForm = main;
		OSIntegration integration = PresentationDomain.OSIntegration;
		mainForm.MainMenu.InsertAfter (LocalizedStrings.Get (1678794094),
			integration.CreateMenuItem (LocalizedStrings.Get (1678794057), () => Translator.GetString (LocalizedStrings.Get (1678794390))),
			true).Activated += OnFiscalManagerActivated;
		mainForm.RestrictionsReloaded += OnRestrictionsReloaded;
	}

	private static void OnFiscalManagerActivated (object sender, EventArgs e)
	{
		// The dialog is opened inside the callback handed to the device manager, not directly, and
		// it is disposed when Run returns.
		BusinessDomain.DeviceManager.TrySalesControllerOrCashReceiptPrinterCommand (() =>
			{
				using (FiscalManagerDialog dialog = new FiscalManagerDialog ())
					dialog.Run ();
			}, MessageButtons.All);
	}

	private void OnRestrictionsReloaded (object sender, EventArgs e)
	{
		if (BusinessDomain.AppConfiguration.CashReceiptPrinterEnabled || BusinessDomain.AppConfiguration.SalesDataControllerEnabled)
			return;

		// The lookup uses the same key that Initialize used to create the item.
		mainForm.MainMenu.FindMenuItem (LocalizedStrings.Get (1678794057), true).SetRestrictionForAll (UserRestrictionState.Restricted);
	}
}

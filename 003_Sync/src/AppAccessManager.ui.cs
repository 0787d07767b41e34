/*
 * Drives the sync-related user flows: entering sync mode, returning to the owner database,
 * offering database switch or reconnection, and opening restrictions while a replica database is
 * active. TryLicensedLogin and TryOwnerLogin each require owner level and a successful
 * re-authorization dialog before calling DatabaseSyncManager, the first also requiring a valid
 * license. PromptLicenseActivation picks one of two background operations, and each runs a
 * DatabaseSyncManager call on a worker while the UI thread pulses a progress dialog, then
 * refreshes the main form. ApplyRestrictionsToMenus sets ReadWrite on restriction nodes, toolbar
 * items and menu items, but only when the current provider is a replica.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Business.Licensing;
using Warehouse.Presentation.Dialogs;
using System.Threading;
using Warehouse.Presentation;
using System.IO;
using Warehouse.Presentation.OS;
using Warehouse.Sync.Common;

internal static class AppAccessManager
{
	/// <summary>
	/// Returns true only after every gate passes in order: an optional explanation, owner level, a
	/// valid license and re-authorization; only then are a replica id ensured and sync started, so
	/// a false return leaves sync untouched.
	/// </summary>
	public static bool TryLicensedLogin()
	{
		if (SyncConfiguration.GetInstance().ShowOfflineModeExplanation)
		{
			// The message joins four translated pieces, the second formatted with the product
			// name; ticking DontAskAgain clears the configuration flag so later calls skip this
			// dialog.
			MessageError messageError = new MessageError(Translator.GetString(StringResources.GetString(-1678092886) + string.Format(Translator.GetString(StringResources.GetString(-1678093236)), DataHelper.ProductName) + StringResources.GetString(-1678060458) + Translator.GetString(StringResources.GetString(-1678093149))), ErrorSeverity.Information)
			{
				Buttons = MessageButtons.OK | MessageButtons.DontAskAgain
			};
			using (messageError)
			{
				messageError.Run();
				if (messageError.RememberChoice)
				{
					SyncConfiguration.GetInstance().ShowOfflineModeExplanation = false;
				}
			}
		}
		if (!BusinessDomain.LoggedInUser.UserLevel.IsOwner)
		{
			MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678093519)), ErrorSeverity.Warning);
			return false;
		}
		WarehouseLicenseConsumer licenseConsumer = WarehouseLicenseConsumer.GetInstance();
		// A null consumer is handled like an invalid one: the user is warned, shown the licensing
		// info dialog, and the login is refused.
		if (licenseConsumer == null || licenseConsumer.Status != LicenseConsumerStatus.Valid)
		{
			MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678093542)), ErrorSeverity.Warning);
			using (LicensingInfoDialog dialog = new LicensingInfoDialog())
				dialog.Run();
			return false;
		}
		// Any response other than Ok, such as closing the dialog, returns false before any sync
		// call is made.
		using (UserLoginBase messageDialog = UserLoginBase.Create(UserLoginBase.LoginAction.Authorize))
		{
			if (messageDialog.Run() != Gtk.ResponseType.Ok)
			{
				return false;
			}
		}
		DatabaseSyncManager.EnsureReplicaId();
		DatabaseSyncManager.StartSync();
		return true;
	}

	/// <summary>
	/// Same owner and re-authorization gates as TryLicensedLogin but without the license check; on
	/// success sync is stopped, then the replica is reset.
	/// </summary>
	public static bool TryOwnerLogin()
	{
		if (!BusinessDomain.LoggedInUser.UserLevel.IsOwner)
		{
			MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678093379)), ErrorSeverity.Warning);
			return false;
		}
		using (UserLoginBase messageDialog = UserLoginBase.Create(UserLoginBase.LoginAction.Authorize))
		{
			if (messageDialog.Run() != Gtk.ResponseType.Ok)
			{
				return false;
			}
		}
		DatabaseSyncManager.StopSync();
		DatabaseSyncManager.ResetReplica();
		return true;
	}

	/// <summary>
	/// Takes at most one action: with no valid license it only warns and shows the licensing
	/// dialog; with a stored replica id it asks to switch databases; otherwise, if the current
	/// database is a replica, it asks to restore the connection. A No answer, or none of these
	/// cases, does nothing.
	/// </summary>
	public static void PromptLicenseActivation()
	{
		WarehouseLicenseConsumer licenseConsumer = WarehouseLicenseConsumer.GetInstance();
		if (licenseConsumer == null || licenseConsumer.Status != LicenseConsumerStatus.Valid)
		{
			MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678093542)), ErrorSeverity.Warning);
			using (LicensingInfoDialog dialog = new LicensingInfoDialog())
				dialog.Run();
		}
		else if (DatabaseSyncManager.LoadReplicaId() != null)
		{
			if (Message.ShowQuestionDialog(Translator.GetString(StringResources.GetString(-1678093439)), Translator.GetString(StringResources.GetString(-1678093710)), string.Empty, StringResources.GetString(-1678077371), MessageButtons.Yes | MessageButtons.No) == Gtk.ResponseType.Yes)
			{
				RunWithProgressDialog();
			}
		}
		else if (DatabaseSyncManager.IsReplicaDatabase(BusinessDomain.DataAccessProvider) && Message.ShowQuestionDialog(Translator.GetString(StringResources.GetString(-1678093779)), Translator.GetString(StringResources.GetString(-1678093793)), string.Empty, StringResources.GetString(-1678077371), MessageButtons.Yes | MessageButtons.No) == Gtk.ResponseType.Yes)
		{
			RunWithProgressAndReport();
		}
	}

	public static void RunWithProgressDialog()
	{
		// The dialog cannot be cancelled, so the wait loop below ends only when the worker sets
		// the event.
		using (MessageProgress dialog = new MessageProgress(Translator.GetString(StringResources.GetString(-1678093439)), Translator.GetString(StringResources.GetString(-1678093585)), (string)null, cancellable: false))
		{
			dialog.Show();
			AutoResetEvent are = new AutoResetEvent(initialState: false);
			DataHelper.FireAndForget(delegate
			{
				// SwitchToDatabase is called with null; the event is set only after it returns.
				DatabaseSyncManager.SwitchToDatabase(null);
				are.Set();
			});
			// WaitOne(100) returns false on each 100 ms timeout, so the dialog is pulsed about ten
			// times a second; work lasting 350 ms gives three pulses before the fourth wait
			// succeeds.
			while (!are.WaitOne(100))
			{
				dialog.PulseCallback();
			}
		}
		// Runs after the dialog is disposed: restrictions are fully reloaded, then the title and
		// status bar are refreshed.
		PresentationDomain.RefreshMainFormRestrictions(fullReload: true);
		PresentationDomain.RefreshMainFormTitleAndStatusBar();
	}

	public static void RunWithProgressAndReport()
	{
		// Written by the worker delegate before it sets the event, so it is read here only after
		// the wait loop has ended.
		bool reconnected = false;
		using (MessageProgress dialog = new MessageProgress(Translator.GetString(StringResources.GetString(-1678093779)), Translator.GetString(StringResources.GetString(-1678093624)), (string)null, cancellable: false))
		{
			dialog.Show();
			AutoResetEvent are = new AutoResetEvent(initialState: false);
			DataHelper.FireAndForget(delegate
			{
				reconnected = DatabaseSyncManager.TryRestoreConnection();
				are.Set();
			});
			while (!are.WaitOne(100))
			{
				dialog.PulseCallback();
			}
		}
		PresentationDomain.RefreshMainFormRestrictions(fullReload: true);
		PresentationDomain.RefreshMainFormTitleAndStatusBar();
		// A failed restore is reported only after the main form has been refreshed.
		if (!reconnected)
		{
			MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678093654)), ErrorSeverity.Warning);
		}
	}

	/// <summary>
	/// Has an EventHandler signature so it can be attached to an event; it returns at once unless
	/// the current data provider is a replica database.
	/// </summary>
	public static void ApplyRestrictionsToMenus(object sender, EventArgs e)
	{
		if (!DatabaseSyncManager.IsReplicaDatabase(BusinessDomain.DataAccessProvider))
		{
			return;
		}
		FrmMain mainForm = PresentationDomain.MainForm;
		MenuItemCollectionBase mainMenu = mainForm.MainMenu;
		ToolItemCollection mainToolbar = mainForm.MainToolbar;
		RestrictionTree restrictionTree = BusinessDomain.RestrictionTree;
		// Walks the direct children of one looked-up node. Most recognized child names set
		// ReadWrite on all their children except one named node; two route their children through
		// GrantReadWrite so toolbar and menu items open too; any unrecognized child is passed to
		// GrantReadWrite itself.
		foreach (RestrictionNode child in restrictionTree.FindNode(StringResources.GetString(-1678093990)).Children)
		{
			string name = child.Name;
			if (name == StringResources.GetString(-1678094008))
			{
				// Unlike GrantReadWrite, this path looks up no toolbar or menu items, and the
				// filtered-out child keeps its current state.
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678092590)))
				{
					childNode.SetRestrictionForAll(UserRestrictionState.ReadWrite);
				}
			}
			else if (name == StringResources.GetString(-1678094042))
			{
				foreach (RestrictionNode childNode in child.Children)
				{
					// Every child but one goes through GrantReadWrite; that one is not opened
					// itself, only its children, minus one named grandchild.
					if (childNode.Name != StringResources.GetString(-1678094231))
					{
						GrantReadWrite(restrictionTree, mainToolbar, mainMenu, childNode.Name);
					}
					else
					{
						foreach (RestrictionNode grandChild in childNode.Children.Where(node => node.Name != StringResources.GetString(-1678092845)))
						{
							grandChild.SetRestrictionForAll(UserRestrictionState.ReadWrite);
						}
					}
				}
			}
			else if (name == StringResources.GetString(-1678094052))
			{
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678092622)))
				{
					childNode.SetRestrictionForAll(UserRestrictionState.ReadWrite);
				}
			}
			else if (name == StringResources.GetString(-1678094071))
			{
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678092655)))
				{
					childNode.SetRestrictionForAll(UserRestrictionState.ReadWrite);
				}
			}
			else if (name == StringResources.GetString(-1678093830))
			{
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678092940)))
				{
					childNode.SetRestrictionForAll(UserRestrictionState.ReadWrite);
				}
			}
			else if (name == StringResources.GetString(-1678093871))
			{
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678092814)))
				{
					childNode.SetRestrictionForAll(UserRestrictionState.ReadWrite);
				}
			}
			else if (name == StringResources.GetString(-1678093923))
			{
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678093034)))
				{
					childNode.SetRestrictionForAll(UserRestrictionState.ReadWrite);
				}
			}
			else if (name == StringResources.GetString(-1678094217))
			{
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678092877)))
				{
					GrantReadWrite(restrictionTree, mainToolbar, mainMenu, childNode.Name);
				}
			}
			else if (name == StringResources.GetString(-1678093876))
			{
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678092971)))
				{
					childNode.SetRestrictionForAll(UserRestrictionState.ReadWrite);
				}
			}
			else if (name == StringResources.GetString(-1678093916))
			{
				foreach (RestrictionNode childNode in child.Children.Where(node => node.Name != StringResources.GetString(-1678093001)))
				{
					childNode.SetRestrictionForAll(UserRestrictionState.ReadWrite);
				}
			}
			else
			{
				GrantReadWrite(restrictionTree, mainToolbar, mainMenu, child.Name);
			}
		}
		// These twelve names are opened after the loop wherever they sit in the tree; a name with
		// no matching node or menu item is passed over by the null checks in GrantReadWrite.
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094269));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094276));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094293));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094334));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094085));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094115));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094136));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094164));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678094203));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678090369));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678090428));
		GrantReadWrite(restrictionTree, mainToolbar, mainMenu, StringResources.GetString(-1678090438));
	}

	/// <summary>
	/// Opens one name in three places: the restriction node, each toolbar item matching one of that
	/// node's restriction names, and the menu item found by the same name. A missing node skips the
	/// first two steps, but the menu lookup still runs.
	/// </summary>
	private static void GrantReadWrite(RestrictionTree root, ToolItemCollection toolbar, MenuItemCollectionBase menu, string nodeName)
	{
		ToolItemCollection tic = toolbar;
		RestrictionNode me = root.FindNode(nodeName);
		me?.SetRestrictionForAll(UserRestrictionState.ReadWrite);
		if (me != null)
		{
			me.GetRestrictionNames().ForEach(delegate(string restrictionName)
			{
				tic.FindToolItem(restrictionName)?.SetRestrictionForAll(UserRestrictionState.ReadWrite);
			});
		}
		menu.FindMenuItem(nodeName, true)?.SetRestrictionForAll(UserRestrictionState.ReadWrite);
	}
}

/*
 * Drives a setup dialog for copying the current database into a new database or into an archive
 * and turns the user's choices into a SyncOptions object. Each list and setting check box carries
 * its EntityKind in its Data, and toggle handlers enforce dependencies: turning on one list forces
 * the lists it depends on to be checked and makes them insensitive until it is turned off again.
 * Two tri-state "select all" boxes mirror their groups, and the updatingLists and updatingSettings
 * flags stop the handlers from re-entering each other while they change boxes in bulk. Ok_Clicked
 * validates the input before responding Ok, and callers then read the result through
 * GetCopySettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Glade;
using Gtk;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

using Warehouse.AdvancedOperations;

internal sealed class DatabaseCopyDialog : DialogBase
{
	#region Constructors

	public DatabaseCopyDialog() : base()
	{
		Initialize();
	}

	#endregion

	#region Properties

	public override Dialog DialogControl
	{
		get
		{
			return dlgDatabaseCopySetup;
		}
	}

	#endregion

	#region Methods

	protected override void InitializeForm()
	{
		// The Glade layout must be loaded first because it binds the [Widget] fields that every
		// later line in this method uses.
		ComponentHelper.LoadLocalGlade(this, "Warehouse.AdvancedOperations.glade", StringResolver.ResolveString(-1290958484));

		dlgDatabaseCopySetup.Icon = FormHelper.LoadImage("DatabaseCopy.png").Pixbuf;

		btnOK.SetChildImage(FormHelper.LoadImage("Accept16.png"));
		btnCancel.SetChildImage(FormHelper.LoadImage("Cancel16.png"));

		base.InitializeForm();

		InitializeFormStrings();

		// Runs after the labels are set, because CopyScope_Toggled, which it calls, overwrites
		// lblDatabaseName.
		InitializeCopyScope();

		btnOK.Clicked += new EventHandler(Ok_Clicked);
		btnCancel.Clicked += (o, @as) => dlgDatabaseCopySetup.Respond(ResponseType.Cancel);
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgDatabaseCopySetup.Title = Translator.GetString("Copy database repository");

		rbnCopyToNewDatabase.Label = Translator.GetString("Copy to new database");
		rbnMoveToArchiveAndCopyToCurrentDatabase.Label = Translator.GetString("Move to archive and copy to current database");
		lblListsToCopy.SetText(Translator.GetString("Copy the following lists..."));
		chkPartners.Label = Translator.GetString("Partners");
		chkItems.Label = Translator.GetString("Items");
		chkItemsAvailability.Label = Translator.GetString("Item holdings");
		chkUsers.Label = Translator.GetString("Users");
		chkLocations.Label = Translator.GetString("Locations");
		chkCurrencies.Label = Translator.GetString("Currencies");
		chkVatGroups.Label = (BusinessDomain.AppConfiguration.UseSalesTaxInsteadOfVAT ? Translator.GetString("Tax rates") : Translator.GetString("VAT groups"));
		chkWorkstations.Label = Translator.GetString("Workstations");
		chkRecipes.Label = Translator.GetString("Recipes");
		chkPriceRules.Label = Translator.GetString("Price rules");
		chkPaymentTypes.Label = Translator.GetString("Payment types");
		chkPaymentAccounts.Label = Translator.GetString("Payment accounts");
		chkPaymentAccountRules.Label = Translator.GetString("Payment account rules");
		chkTurnoverTypes.Label = Translator.GetString("Turnover types");
		chkVouchers.Label = Translator.GetString("Vouchers");
		lblSettingsToCopy.SetText(Translator.GetString("Settings to copy..."));
		chkGeneralSettings.Label = Translator.GetString("General settings");
		chkUserSettings.Label = Translator.GetString("User settings");
		chkWorkstationSettings.Label = Translator.GetString("Workstation settings");
		chkCopyOperations.Label = Translator.GetString("Copy operations");

		btnOK.SetChildLabelText(Translator.GetString("OK"), false);
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"), false);
	}

	private void InitializeCopyScope()
	{
		// Only one radio button is handled because switching a GTK radio group raises Toggled on
		// both buttons, so this handler sees every change.
		rbnCopyToNewDatabase.Toggled += new EventHandler(CopyScope_Toggled);

		// The label has to exist before the CopyScope_Toggled call below writes its Markup.
		descriptionLabel = new WrapLabel() {
			HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left,
			VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment.Top
		};
		descriptionLabel.Show();
		algCloneDescription.Add(descriptionLabel);


		// Called directly to fill the description, label and default name for the radio button
		// that starts active.
		CopyScope_Toggled(null, null);

		listChecks = new CheckButton[] {
			chkPartners, chkItems, chkItemsAvailability, chkUsers, chkLocations, chkCurrencies, chkVatGroups,
			chkWorkstations, chkRecipes, chkPriceRules, chkPaymentTypes, chkPaymentAccounts, chkPaymentAccountRules,
			chkTurnoverTypes, chkVouchers
		};

		chkSelectAllLists.Toggled += new EventHandler(CheckAllLists_Toggled);

		// The EntityKind stored under TAG is read back and cast in GetCopySettings, so every check
		// box in listChecks and settingChecks needs one.
		chkPartners.Data[TAG] = EntityKind.Partners;
		chkPartners.Toggled += new EventHandler(CheckList_Toggled);

		chkItems.Data[TAG] = EntityKind.Items;
		chkItems.Toggled += new EventHandler(CheckList_Toggled);

		chkItemsAvailability.Data[TAG] = EntityKind.ItemsAvailability;
		// Checking item holdings forces Items on and locks it, as Recipes_Toggled does.
		chkItemsAvailability.Toggled += (o, @as) => {

			if (chkItemsAvailability.Active)
				chkItems.Active = true;

			AdjustItems();
			AdjustSelectAll(true);
		};

		chkUsers.Data[TAG] = EntityKind.Users;
		chkUsers.Toggled += new EventHandler(CheckList_Toggled);

		chkLocations.Data[TAG] = EntityKind.Locations;
		chkLocations.Toggled += new EventHandler(CheckList_Toggled);

		chkCurrencies.Data[TAG] = EntityKind.Currencies;
		chkCurrencies.Toggled += new EventHandler(CheckList_Toggled);

		chkVatGroups.Data[TAG] = EntityKind.VatGroups;
		chkVatGroups.Toggled += new EventHandler(CheckList_Toggled);

		chkWorkstations.Data[TAG] = EntityKind.Workstations;
		chkWorkstations.Toggled += new EventHandler(CheckList_Toggled);

		chkRecipes.Data[TAG] = EntityKind.Recipes;
		chkRecipes.Toggled += new EventHandler(Recipes_Toggled);

		chkPriceRules.Data[TAG] = EntityKind.PriceRules;
		chkPriceRules.Toggled += new EventHandler(PriceRules_Toggled);

		chkPaymentTypes.Data[TAG] = EntityKind.PaymentTypes;
		chkPaymentTypes.Toggled += new EventHandler(CheckList_Toggled);

		chkPaymentAccounts.Data[TAG] = EntityKind.PaymentAccounts;
		chkPaymentAccounts.Toggled += new EventHandler(CheckList_Toggled);

		chkPaymentAccountRules.Data[TAG] = EntityKind.PaymentAccountRules;
		chkPaymentAccountRules.Toggled += new EventHandler(PaymentAccountRules_Toggled);

		chkTurnoverTypes.Data[TAG] = EntityKind.TurnoverTypes;
		chkTurnoverTypes.Toggled += new EventHandler(CheckList_Toggled);

		chkVouchers.Data[TAG] = EntityKind.Vouchers;
		chkVouchers.Toggled += new EventHandler(Vouchers_Toggled);

		settingChecks = new CheckButton[] { chkGeneralSettings, chkUserSettings, chkWorkstationSettings };
		chkSelectAllSettings.Toggled += new EventHandler(CheckAllSettings_Toggled);

		chkGeneralSettings.Data[TAG] = EntityKind.GeneralSettings;
		chkGeneralSettings.Toggled += new EventHandler(CheckSetting_Toggled);

		chkUserSettings.Data[TAG] = EntityKind.UserSettings;
		chkUserSettings.Toggled += new EventHandler(UserSettings_Toggled);

		chkWorkstationSettings.Data[TAG] = EntityKind.WorkstationSettings;
		chkWorkstationSettings.Toggled += new EventHandler(WorkstationSettings_Toggled);

		chkCopyOperations.Data[TAG] = EntityKind.Operations;
		chkCopyOperations.Toggled += new EventHandler(Operations_Toggled);

		// Applies the starting state of the operations box to the dependent checks and date field;
		// it comes last because AdjustSelectAll needs listChecks to be filled.
		Operations_Toggled(null, null);

		ChooseFieldHelper.AttachHandlers(txtCopyOperationsSince, btnCopyOperationsSince, DataField.GlobalDateTime);
	}

	private void CopyScope_Toggled(object o, EventArgs @as)
	{
		// Copy mode and archive mode each show their own translated description text in italic
		// dark green.
		descriptionLabel.Markup = (string)(rbnCopyToNewDatabase.Active ? new PangoStyle() { Italic = true, Color = Colors.DarkGreen, Text = Translator.GetString("Solution 1.")} : new PangoStyle() { Italic = true, Color = Colors.DarkGreen, Text = Translator.GetString("Solution 2.") });
		lblDatabaseName.SetText(rbnCopyToNewDatabase.Active ? Translator.GetString("New database name:") : Translator.GetString("Archive database name:"));
		// Replaces whatever the user typed; for a current database named "shop" this gives
		// "shop_2" in copy mode and "shop_arh" in archive mode.
		txtDatabaseName.Text = (rbnCopyToNewDatabase.Active ? BusinessDomain.AppConfiguration.DbDatabase + "_2" : BusinessDomain.AppConfiguration.DbDatabase + "_arh");
		txtDatabaseName.GrabFocus();
	}

	private void CheckAllLists_Toggled(object o, EventArgs @as)
	{
		if (updatingLists)
			return;

		updatingLists = true;

		// Clicking a mixed box ends the mixed state and counts as selecting all lists.
		if (chkSelectAllLists.Inconsistent)
		{
			chkSelectAllLists.Inconsistent = false;
			chkSelectAllLists.Active = true;
		}

		bool isChecked, hasChecked;

		// Checking or clearing one box can change the sensitivity of others through its handler,
		// so the pass repeats while some box was skipped as insensitive and something changed. For
		// example, clearing all with Price rules on: Partners is skipped at first, clearing Price
		// rules makes it sensitive again, and the second pass clears it.
		do {
			isChecked = false;
			hasChecked = false;

			foreach (var chk in listChecks)
			{
				if (chk.Sensitive)
				{
					if (chk.Active != chkSelectAllLists.Active)
					{
						chk.Active = chkSelectAllLists.Active;
						hasChecked = true;
					}
				}
				else
					isChecked = true;
			}
		}
		while (isChecked && hasChecked);

		// Passes false because this method already holds the updatingLists guard.
		AdjustSelectAll(false);
		updatingLists = false;
	}

	private void CheckList_Toggled(object o, EventArgs @as)
	{
		AdjustSelectAll(true);
	}

	private void AdjustPartners()
	{
		// Partners stays locked while any list or operations that depend on it are selected; the
		// other Adjust methods follow the same pattern for their own check box.
		chkPartners.Sensitive = (!chkPaymentAccountRules.Active && !chkPriceRules.Active && !chkCopyOperations.Active);
	}

	private void AdjustItems()
	{
		chkItems.Sensitive = (!chkItemsAvailability.Active && !chkRecipes.Active && !chkPriceRules.Active && !chkCopyOperations.Active);
	}

	private void AdjustUsers()
	{
		chkUsers.Sensitive = (!chkUserSettings.Active && !chkPaymentAccountRules.Active && !chkPriceRules.Active && !chkUserSettings.Active && !chkCopyOperations.Active);
	}

	private void AdjustLocations()
	{
		chkLocations.Sensitive = (!chkPriceRules.Active && !chkPaymentAccountRules.Active && !chkCopyOperations.Active);
	}

	private void AdjustVatGroups()
	{
		chkVatGroups.Sensitive = (!chkPriceRules.Active && !chkCopyOperations.Active);
	}

	private void AdjustWorkstations()
	{
		chkWorkstations.Sensitive = (!chkPriceRules.Active && !chkPaymentAccountRules.Active && !chkCopyOperations.Active && !chkWorkstationSettings.Active);
	}

	private void Recipes_Toggled(object o, EventArgs @as)
	{
		if (chkRecipes.Active)
			chkItems.Active = true;

		AdjustItems();
		AdjustSelectAll(true);
	}

	private void PriceRules_Toggled(object o, EventArgs @as)
	{
		// Price rules need these lists, so they are checked here and then locked by the Adjust
		// calls below. Unchecking Price rules unlocks them but leaves them checked.
		if (chkPriceRules.Active)
		{
			chkPartners.Active = true;
			chkItems.Active = true;
			chkUsers.Active = true;
			chkLocations.Active = true;
			chkVatGroups.Active = true;
			chkWorkstations.Active = true;
			chkPaymentTypes.Active = true;
		}

		AdjustPartners();
		AdjustItems();
		AdjustUsers();
		AdjustLocations();
		AdjustVatGroups();
		AdjustWorkstations();
		AdjustPaymentTypes();

		AdjustSelectAll(true);
	}

	private void AdjustPaymentTypes()
	{
		chkPaymentTypes.Sensitive = (!chkPaymentAccountRules.Active && !chkPriceRules.Active && !chkVouchers.Active && !chkCopyOperations.Active);
	}

	private void AdjustPaymentAccounts()
	{
		chkPaymentAccounts.Sensitive = (!chkPaymentAccountRules.Active && !chkCopyOperations.Active);
	}

	private void AdjustTurnoverTypes()
	{
		chkTurnoverTypes.Sensitive = (!chkPaymentAccountRules.Active && !chkCopyOperations.Active);
	}

	private void PaymentAccountRules_Toggled(object o, EventArgs @as)
	{
		// Payment account rules depend on these seven lists and force them on the same way Price
		// rules do.
		if (chkPaymentAccountRules.Active)
		{
			chkPartners.Active = true;
			chkUsers.Active = true;
			chkLocations.Active = true;
			chkWorkstations.Active = true;
			chkPaymentTypes.Active = true;
			chkPaymentAccounts.Active = true;
			chkTurnoverTypes.Active = true;
		}

		AdjustPartners();
		AdjustUsers();
		AdjustLocations();
		AdjustWorkstations();
		AdjustPaymentTypes();
		AdjustPaymentAccounts();
		AdjustTurnoverTypes();

		AdjustSelectAll(true);
	}

	private void Vouchers_Toggled(object o, EventArgs @as)
	{
		if (chkVouchers.Active)
			chkPaymentTypes.Active = true;

		AdjustPaymentTypes();
		AdjustSelectAll(true);
	}

	private void AdjustSelectAll(bool updateGroups)
	{
		// With updateGroups true the method takes the updatingLists guard itself and does nothing
		// if a bulk update already holds it. Setting chkSelectAllLists.Active below raises
		// CheckAllLists_Toggled, which the guard turns into a no-op.
		if (updateGroups)
		{
			if (updatingLists)
				return;

			updatingLists = true;
		}

		bool anyChecked = false;
		bool anyNotChecked = false;

		foreach (var chk in listChecks)
		{
			if (chk.Active)
				anyChecked = true;
			else
				anyNotChecked = true;
		}

		// Mixed state, such as 3 of the 15 lists checked, shows the box as inconsistent; otherwise
		// it is checked only when all 15 are checked.
		if (anyChecked && anyNotChecked)
			chkSelectAllLists.Inconsistent = true;
		else
		{
			chkSelectAllLists.Inconsistent = false;
			chkSelectAllLists.Active = anyChecked;
		}

		if (updateGroups)
			updatingLists = false;
	}

	private void CheckAllSettings_Toggled(object o, EventArgs @as)
	{
		// Unlike the lists box, toggling this box while it shows the mixed state changes no
		// setting.
		if (updatingSettings || chkSelectAllSettings.Inconsistent)
			return;

		updatingSettings = true;

		foreach (var chk in settingChecks)
		{
			if (chk.Sensitive)
				chk.Active = chkSelectAllSettings.Active;
		}

		AdjustCheckAllSettings(false);
		updatingSettings = false;
	}

	private void CheckSetting_Toggled(object o, EventArgs @as)
	{
		AdjustCheckAllSettings(true);
	}

	/// <summary>
	/// Checking user settings forces Users on and locks it; the lists' select-all box is refreshed
	/// because Users is one of the lists.
	/// </summary>
	private void UserSettings_Toggled(object o, EventArgs @as)
	{
		if (chkUserSettings.Active)
			chkUsers.Active = true;

		AdjustUsers();
		AdjustSelectAll(true);
	}

	private void WorkstationSettings_Toggled(object o, EventArgs @as)
	{
		if (chkWorkstationSettings.Active)
			chkWorkstations.Active = true;

		AdjustWorkstations();
		AdjustSelectAll(true);
	}

	/// <summary>
	/// Works like AdjustSelectAll, but for the three setting boxes and the updatingSettings guard.
	/// </summary>
	private void AdjustCheckAllSettings(bool updateGroups)
	{
		if (updateGroups)
		{
			if (updatingSettings)
				return;

			updatingSettings = true;
		}

		bool anyChecked = false;
		bool anyNotChecked = false;

		foreach (var chk in settingChecks)
		{
			if (chk.Active)
				anyChecked = true;
			else
				anyNotChecked = true;
		}

		if (anyChecked && anyNotChecked)
			chkSelectAllSettings.Inconsistent = true;
		else
		{
			chkSelectAllSettings.Inconsistent = false;
			chkSelectAllSettings.Active = anyChecked;
		}

		if (updateGroups)
			updatingSettings = false;
	}

	private void Operations_Toggled(object o, EventArgs @as)
	{
		bool copyOperations = chkCopyOperations.Active;

		// Copying operations needs every list except Recipes, Price rules, Payment account rules
		// and Vouchers, so these are forced on and locked.
		if (copyOperations)
		{
			chkPartners.Active = true;
			chkItems.Active = true;
			chkItemsAvailability.Active = true;
			chkUsers.Active = true;
			chkLocations.Active = true;
			chkCurrencies.Active = true;
			chkVatGroups.Active = true;
			chkWorkstations.Active = true;
			chkPaymentTypes.Active = true;
			chkPaymentAccounts.Active = true;
			chkTurnoverTypes.Active = true;
		}

		AdjustPartners();
		AdjustItems();
		// Item holdings and currencies have no Adjust method, so only the operations box locks
		// them.
		chkItemsAvailability.Sensitive = !copyOperations;
		AdjustUsers();
		AdjustLocations();
		chkCurrencies.Sensitive = !copyOperations;
		AdjustVatGroups();
		AdjustWorkstations();
		AdjustPaymentTypes();
		AdjustPaymentAccounts();
		AdjustTurnoverTypes();
		AdjustSelectAll(true);
		// The "since" date only matters when operations are copied, so its field and picker button
		// are enabled only then.
		txtCopyOperationsSince.Sensitive = copyOperations;
		btnCopyOperationsSince.Sensitive = copyOperations;
	}

	public SyncOptions GetCopySettings()
	{
		// The result holds the checked lists, then the checked settings, then Operations; the
		// operations box is in neither array, so it is added on its own.
		List<EntityKind> copyScope = listChecks.Where((o) => o.Active).Select((o) => (EntityKind)o.Data[TAG]).ToList();

		copyScope.AddRange(settingChecks.Where((o) => o.Active).Select((o) => (EntityKind)o.Data[TAG]));

		if (chkCopyOperations.Active)
			copyScope.Add(EntityKind.Operations);

		SyncOptions copyArgs = new SyncOptions();

		copyArgs.SetSelectedTables(copyScope.ToArray());
		copyArgs.SetServerName(txtDatabaseName.Text.Trim());
		// Full sync is set only in "move to archive and copy to current database" mode.
		copyArgs.SetIsFullSync(rbnMoveToArchiveAndCopyToCurrentDatabase.Active);
		// The date is taken from the field even when operations are not copied.
		copyArgs.SetFromDate(BusinessDomain.GetDateValue(txtCopyOperationsSince.Text));

		return copyArgs;
	}

	private void Ok_Clicked(object o, EventArgs @as)
	{
		string dbName = txtDatabaseName.Text.Trim();

		// Each check below shows a warning and returns without responding, so the dialog stays
		// open until every check passes.
		if (dbName.Length == 0)
		{
			MessageError.ShowDialog(Translator.GetString("You must specify a name for the database!"), "Warehouse.AdvancedOperations", ErrorSeverity.Warning);
			txtDatabaseName.GrabFocus();
			return;
		}

		if (!DataProvider.IsValidDatabaseName(dbName))
		{
			MessageError.ShowDialog(Translator.GetString("You must specify a valid name for the database!"), "Warehouse.AdvancedOperations", ErrorSeverity.Warning);
			txtDatabaseName.GrabFocus();
			return;
		}

		if (BusinessDomain.DataAccessProvider.CheckDatabaseExists(dbName))
		{
			MessageError.ShowDialog(String.Format(Translator.GetString("Database {0} already exists!"), dbName), "Warehouse.AdvancedOperations", ErrorSeverity.Warning);
			txtDatabaseName.GrabFocus();
			return;
		}

		// A DateTime.MinValue result from GetDateValue is taken as an invalid date, but only when
		// operations are being copied.
		if (chkCopyOperations.Active && BusinessDomain.GetDateValue(txtCopyOperationsSince.Text) == DateTime.MinValue)
		{
			MessageError.ShowDialog(Translator.GetString("You must specify a valid date for the 'Copy operations ... since' field!"), "Warehouse.AdvancedOperations", ErrorSeverity.Warning);
			txtCopyOperationsSince.GrabFocus();
			return;
		}

		// Builds the full options object just to count the selected entity kinds, which include
		// settings and operations as well as lists.
		if (GetCopySettings().GetSelectedTables().Length == 0)
		{
			MessageError.ShowDialog(Translator.GetString("You must select at least one list or setting to copy!"), "Warehouse.AdvancedOperations", ErrorSeverity.Warning);
			return;
		}

		dlgDatabaseCopySetup.Respond(ResponseType.Ok);
	}

	#endregion

	#region Variables

	[Widget] private Dialog dlgDatabaseCopySetup;
	[Widget] private Button btnOK;
	[Widget] private Button btnCancel;
	[Widget] private RadioButton rbnCopyToNewDatabase;
	[Widget] private RadioButton rbnMoveToArchiveAndCopyToCurrentDatabase;
	[Widget] private Label lblDatabaseName;
	[Widget] private Entry txtDatabaseName;
	[Widget] private Alignment algCloneDescription;
	[Widget] private Label lblListsToCopy;
	[Widget] private CheckButton chkSelectAllLists;
	[Widget] private CheckButton chkPartners;
	[Widget] private CheckButton chkItems;
	[Widget] private CheckButton chkItemsAvailability;
	[Widget] private CheckButton chkUsers;
	[Widget] private CheckButton chkLocations;
	[Widget] private CheckButton chkCurrencies;
	[Widget] private CheckButton chkVatGroups;
	[Widget] private CheckButton chkWorkstations;
	[Widget] private CheckButton chkRecipes;
	[Widget] private CheckButton chkPriceRules;
	[Widget] private CheckButton chkPaymentTypes;
	[Widget] private CheckButton chkPaymentAccounts;
	[Widget] private CheckButton chkPaymentAccountRules;
	[Widget] private CheckButton chkTurnoverTypes;
	[Widget] private CheckButton chkVouchers;
	[Widget] private Label lblSettingsToCopy;
	[Widget] private CheckButton chkSelectAllSettings;
	[Widget] private CheckButton chkGeneralSettings;
	[Widget] private CheckButton chkUserSettings;
	[Widget] private CheckButton chkWorkstationSettings;
	[Widget] private CheckButton chkCopyOperations;
	[Widget] private Entry txtCopyOperationsSince;
	[Widget] private Button btnCopyOperationsSince;

	/// <summary>
	/// Key under which each check box stores its EntityKind in its Data.
	/// </summary>
	private static readonly string TAG = StringResolver.ResolveString(-1290958387);

	private WrapLabel descriptionLabel;
	private CheckButton[] listChecks;
	private CheckButton[] settingChecks;
	/// <summary>
	/// Set while the lists' select-all state is being changed in bulk, so the nested Toggled
	/// handlers skip their own select-all updates.
	/// </summary>
	private bool updatingLists;
	/// <summary>
	/// Same guard as updatingLists, for the settings group.
	/// </summary>
	private bool updatingSettings;

	#endregion
}

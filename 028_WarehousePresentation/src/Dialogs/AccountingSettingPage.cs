/*
 * Presents a settings page for shift and cash-book options that edits two settings objects: a
 * named profile that can be switched (ShiftSettingsProfile) and one global set
 * (ShiftSettingsGlobal). The constructor makes sure each store has at least one profile and loads
 * the current ones, then builds the form. InitializeForm binds the widgets from the UI file, fills
 * them through LoadSettingsFromProfile and adds rows for payment types and print-at-close reports.
 * Choice buttons write their pick straight into the in-memory objects, while check boxes are read
 * only in SaveSettings, which commits both objects, stores the selected profile name locally and
 * forces a reload.
 */
using Gtk;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Mono.Addins;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Declared as a Mono.Addins extension at the settings path, which is how this page is
	/// registered.
	/// </summary>
	[Extension("/Warehouse/Presentation/Settings")]
	public class AccountingSettingPage : SettingsPage
	{
		#region Private Fields

		/// <summary>
		/// Profile names shown in cmbProfiles; the "Add new..." entry is always inserted right
		/// after them, at index profilesList.Length.
		/// </summary>
		private string[] profilesList;

		#endregion

		#region UI Components

		[Builder.Object]
		protected Label lblSettingsProfile;
		[Builder.Object]
		protected ComboBox cmbProfiles;
		[Builder.Object]
		protected Button btnRemove;
		[Builder.Object]
		protected ScrolledWindow scrolledwindowAccounting;
		[Builder.Object]
		protected Box vboxAccountingSetting;
		[Builder.Object]
		protected Label lblTitleTip;
		[Builder.Object]
		protected CheckButton chbEnableTip;
		[Builder.Object]
		protected CheckButton chbSelectUser;
		[Builder.Object]
		protected CheckButton chbPrintReceipt;
		[Builder.Object]
		protected CheckButton chbAllowCloseWithOpenTable;
		[Builder.Object]
		protected Label lblTitleGeneral;
		[Builder.Object]
		protected Label lblTitleShift;
		[Builder.Object]
		protected Label lblTransferCBTypeOut;
		[Builder.Object]
		protected Label lblTransferCBTypeIn;
		[Builder.Object]
		protected Label lblAdvancePaymentCBTypeOut;
		[Builder.Object]
		protected Label lblShiftEntity;
		[Builder.Object]
		protected Label lblShiftTransferEntity;
		[Builder.Object]
		protected Label lblShiftPaymentsTypesEnable;
		[Builder.Object]
		protected Label lblTitlePaymentsTypes;
		[Builder.Object]
		protected Label lblShiftDefaultPaymentType;
		[Builder.Object]
		protected Label lblReturnCBType;
		[Builder.Object]
		protected CheckButton chbShiftEnable;
		[Builder.Object]
		protected CheckButton chbAlert24Hours;
		[Builder.Object]
		protected CheckButton chbShowTotalClear;
		[Builder.Object]
		protected CheckButton chbTransferWithdrawal;
		[Builder.Object]
		protected CheckButton chbAllowPrintInOpenShift;
		[Builder.Object]
		protected Button btnTipsCBTypeToUse;
		[Builder.Object]
		protected Button btnTransferCBTypeOut;
		[Builder.Object]
		protected Button btnTransferCBTypeIn;
		[Builder.Object]
		protected Button btnAdvancePaymentCBTypeOut;
		[Builder.Object]
		protected Button btnShiftEntity;
		[Builder.Object]
		protected Button btnShiftTransferEntity;
		[Builder.Object]
		protected Button btnShiftPaymentsTypesEnable;
		[Builder.Object]
		protected Button btnShiftDefaultPaymentType;
		[Builder.Object]
		protected Button btnReturnCBType;
		[Builder.Object]
		protected Box vboxSPaymentsTypesLabels;
		[Builder.Object]
		protected Box vboxPaymentsTypesButtons;
		[Builder.Object]
		protected CheckButton chbEnablePaymentTypesToCashbook;
		[Builder.Object]
		protected Label lblPrintsAtCloseShift;
		[Builder.Object]
		protected Box vboxPrints1;
		[Builder.Object]
		protected Box vboxPrints2;
		[Builder.Object]
		protected Box vboxPrints3;

		/// <summary>
		/// Per-profile settings; the reference is replaced whenever another profile is loaded or
		/// chosen in the combo.
		/// </summary>
		protected ShiftSettingsProfileDB ShiftSettingsProfile;
		/// <summary>
		/// Settings shared by all profiles (tips, cash-book types, payment-type entities); loaded
		/// once in the constructor.
		/// </summary>
		protected ShiftSettingsGlobalDB ShiftSettingsGlobal;
		protected ChooseEditItem itemDialog;

		/// <summary>
		/// Receipt reports found as add-in extension nodes; filled on the first InitializeForm call
		/// only.
		/// </summary>
		private List<ReceiptReport> receiptReports;
		/// <summary>
		/// One check per receipt report, in the same order; Data["name"] holds the report's type
		/// name, matched against ShiftEnablePrintsAtClose.
		/// </summary>
		private List<CheckButton> allPrints;
		#endregion

		#region Constructor

		/// <summary>
		/// Created with the instance and returned unchanged by PageLabel.
		/// </summary>
		protected Gtk.Widget PageLabelTitle = new Label(Translator.GetString("Shift"));

		public AccountingSettingPage()
		{
			ShiftSettingsProfile = new ShiftSettingsProfileDB();
			ShiftSettingsGlobal = new ShiftSettingsGlobalDB();

			// When the store has no profiles yet, an initial one is created and the list is read
			// again, so the combo never starts empty.
			profilesList = ShiftSettingsProfile.ProfileList();
			if (profilesList.Length == 0)
			{
				ShiftSettingsProfile.InitAccountingProfile();
				profilesList = ShiftSettingsProfile.ProfileList();
			}
			// The instance above only served for the lookups; from here on the field holds the
			// loaded current profile.
			ShiftSettingsProfile = ShiftSettingsProfile.LoadCurrentProfile();

			// The global store gets the same treatment: create one if none exists, then load the
			// current one.
			if(ShiftSettingsGlobal.ProfileList().Length == 0)
				{
				ShiftSettingsGlobal.InitAccountingGlobalProfile();
				}
			ShiftSettingsGlobal = ShiftSettingsGlobal.LoadCurrentProfile();

			// Runs last because the form reads profilesList and both loaded settings objects.
			InitializeForm();
		}

		#endregion

		private void BtnTipsCbTypeToUseOnClicked(object sender, System.EventArgs e)
		{
			// Cancel or an empty selection leaves the setting and the label as they are.
			ChooseEditCashbookType cecashbookType = new ChooseEditCashbookType(true);

			if ((ResponseType)cecashbookType.Run() != ResponseType.Ok || cecashbookType.SelectedItems.Length <= 0)
				return;
			
			// The tips cash-book type must have Income as its base type; otherwise an error is
			// shown and nothing changes.
			if(CashbookType.GetById(cecashbookType.SelectedItems[0].Id).BaseType != TurnoverType.Income){
				MessageError.ShowDialog(Warehouse.Business.Translator.GetString("Cashbook type must be a type or child of income"), ErrorSeverity.Critical);
				return;
			}
			ShiftSettingsGlobal.TipsCashbookType = cecashbookType.SelectedItems[0].Id;
			btnTipsCBTypeToUse.Label = cecashbookType.SelectedItems[0].Name;
		}

		private void BtnShiftEntityOnClicked(object sender, System.EventArgs e)
		{
			ChooseEditLocation celocation = new ChooseEditLocation(true);

			if ((ResponseType)celocation.Run() != ResponseType.Ok || celocation.SelectedItems.Length <= 0)
				return;
			
			// Only the in-memory profile changes here; it is written to storage in SaveSettings.
			ShiftSettingsProfile.ShiftEntity = celocation.SelectedItems[0].Id;
			btnShiftEntity.Label = celocation.SelectedItems[0].Name;
		}

		private void BtnShiftTransferEntityOnClicked(object sender, System.EventArgs e)
		{
			ChooseEditLocation celocation = new ChooseEditLocation(true);

			if ((ResponseType)celocation.Run() != ResponseType.Ok || celocation.SelectedItems.Length <= 0)
				return;

			// Same flow as the balance entity, stored in ShiftTransferEntity.
			ShiftSettingsProfile.ShiftTransferEntity = celocation.SelectedItems[0].Id;
			btnShiftTransferEntity.Label = celocation.SelectedItems[0].Name;
		}

		void btnAdvancePaymentCBTypeOutOnClicked(object sender, System.EventArgs e)
		{
			ChooseEditCashbookType cecashbookType = new ChooseEditCashbookType(true);

			if ((ResponseType)cecashbookType.Run() != ResponseType.Ok || cecashbookType.SelectedItems.Length <= 0)
				return;

			// Advance payments need a cash-book type with Expense as its base type.
			if(CashbookType.GetById(cecashbookType.SelectedItems[0].Id).BaseType != TurnoverType.Expense){
				MessageError.ShowDialog(Warehouse.Business.Translator.GetString("Cashbook type must be a type or child of expense"), ErrorSeverity.Critical);
				return;
			}

			ShiftSettingsGlobal.AdvancePaymentCBTypeOut = cecashbookType.SelectedItems[0].Id;
			btnAdvancePaymentCBTypeOut.Label = cecashbookType.SelectedItems[0].Name;
		}

		void btnReturnCBTypeOnClicked(object sender, System.EventArgs e)
		{
			ChooseEditCashbookType cecashbookType = new ChooseEditCashbookType(true);

			if ((ResponseType)cecashbookType.Run() != ResponseType.Ok || cecashbookType.SelectedItems.Length <= 0)
				return;

			// Returns also need an Expense-based cash-book type, checked the same way as advance
			// payments.
			if(CashbookType.GetById(cecashbookType.SelectedItems[0].Id).BaseType != TurnoverType.Expense){
				MessageError.ShowDialog(Warehouse.Business.Translator.GetString("Cashbook type must be a type or child of expense"), ErrorSeverity.Critical);
				return;
			}

			ShiftSettingsGlobal.ReturnCBType = cecashbookType.SelectedItems[0].Id;
			btnReturnCBType.Label = cecashbookType.SelectedItems[0].Name;
		}

		private void InitializeForm()
		{
			// Binds the [Builder.Object] fields from the UI file, so every widget access below
			// must come after this line.
			this.LoadGlade("Dialogs.AccountingSettingPage.ui", "scrolledwindowAccounting");

			Add(scrolledwindowAccounting);			

			// The current profile name is passed as the entry to select.
			cmbProfiles.Load(profilesList, null, null, ShiftSettingsProfile.CurrentProfileName());
			cmbProfiles.InsertText(profilesList.Length, Translator.GetString("Add new..."));
			// Changed is attached only after the combo is loaded, so filling it and selecting the
			// first entry cannot run the handler.
			cmbProfiles.Changed += new System.EventHandler(on_cmbSettingsProfile_valueChanged);
			btnRemove.Clicked += new System.EventHandler(on_btnRemove_clicked);

			lblSettingsProfile.Text = Translator.GetString("Settings profile:");
			btnRemove.Label = Translator.GetString("Remove");
			chbEnableTip.Label = Translator.GetString("Enable");
			chbSelectUser.Label = Translator.GetString("Choose user");
			chbPrintReceipt.Label = Translator.GetString("Print cash receipt");
			chbAllowCloseWithOpenTable.Label = Translator.GetString("Allow close with open table");
			lblTitleTip.Text = Translator.GetString("Tips");
			lblTitleGeneral.Text = Translator.GetString("General");
			lblTransferCBTypeOut.Text = Translator.GetString("Transfer Cash Book type out");
			lblTransferCBTypeIn.Text = Translator.GetString("Transfer Cash Book type in");
			lblTitleShift.Text = Translator.GetString("Shift");
			lblAdvancePaymentCBTypeOut.Text = Translator.GetString("Advanced payment cash book out");
			lblReturnCBType.Text = Translator.GetString("Cash book for return");
			lblShiftEntity.Text = Translator.GetString("Balance entity ");
			lblShiftTransferEntity.Text = Translator.GetString("Transfer entity ");
			lblShiftPaymentsTypesEnable.Text = Translator.GetString("Payments types enable");
            chbEnablePaymentTypesToCashbook.Label = Translator.GetString("Enable payments to cash book");
			lblTitlePaymentsTypes.Text = Translator.GetString("Payment types");
			lblShiftDefaultPaymentType.Text = Translator.GetString("Default payment type");
			chbShiftEnable.Label = Translator.GetString("Enable shift");
			lblPrintsAtCloseShift.Text = Translator.GetString("Enable print report at close shift");
			chbAlert24Hours.Label = Translator.GetString("Alert 24 hours");
			chbShowTotalClear.Label = Translator.GetString("Show total clear");
			chbTransferWithdrawal.Label = Translator.GetString("Transfer withdrawal");
			chbAllowPrintInOpenShift.Label = Translator.GetString("Allow print in open shift");

			btnTipsCBTypeToUse.Clicked += new System.EventHandler(BtnTipsCbTypeToUseOnClicked);
			btnTransferCBTypeOut.Clicked += new System.EventHandler(BtnTransferCBTypeOutOnClicked);
			btnTransferCBTypeIn.Clicked += new System.EventHandler(BtnTransferCBTypeInOnClicked);
			btnAdvancePaymentCBTypeOut.Clicked += new System.EventHandler(btnAdvancePaymentCBTypeOutOnClicked);
			btnShiftEntity.Clicked += new System.EventHandler(BtnShiftEntityOnClicked);
			btnShiftTransferEntity.Clicked += new System.EventHandler(BtnShiftTransferEntityOnClicked);
			btnShiftPaymentsTypesEnable.Clicked += new System.EventHandler(BtnShiftPaymentsTypesEnable_Clicked);
			btnShiftDefaultPaymentType.Clicked += new System.EventHandler(BtnShiftDefaultPaymentType_Clicked);
			btnReturnCBType.Clicked += new System.EventHandler(btnReturnCBTypeOnClicked);

			// LoadSettingsFromProfile also seeds the payment-type map when it is empty, before the
			// loop below tops it up.
			LoadSettingsFromProfile();

			// Every known payment type gets an entry, with the value 1 for any that are missing,
			// so each one has a row below.
			foreach (PaymentType pt in PaymentType.GetAll())
			{
				if (!ShiftSettingsGlobal.PaymentsTypeCashBookEntity.ContainsKey(pt.Id))
				{
					ShiftSettingsGlobal.PaymentsTypeCashBookEntity.Add(pt.Id, 1);
				}
			}

			// Builds one label and one button per map entry; entries whose payment type is not in
			// the cache get no row.
			foreach (var kv in ShiftSettingsGlobal.PaymentsTypeCashBookEntity)
			{
				PaymentType pt = PaymentType.Cache.GetById(kv.Key);
				if (pt != null)
				{
					Label label = new Label(pt.Name);
					label.Xalign = 0;
					label.Yalign = 0.5f;
					label.Xpad = 10;
					vboxSPaymentsTypesLabels.PackStart(label, true, true, 0);


					// The button shows "..." when the stored location id is not found in the
					// cache.
					Location l = Location.Cache.GetById(kv.Value);
					Button button = new Button();
					button.Label = "...";
					// Tags the button with its payment type id, which BtnPTEntityOnClicked reads
					// back to know which map entry to update.
					button.Data["pt"] = kv.Key;
					if (l != null)
						button.Label = l.Name;

					vboxPaymentsTypesButtons.PackStart(button, true, true, 0);
					button.Clicked += new System.EventHandler(BtnPTEntityOnClicked);
				}
			}

			// On short screens the scrolled area fills the height minus 110 pixels; a height of
			// 600 gives a request of 490. Above 650 it is fixed at 640.
			if (ScreenInfo.Height <= 650)
			{
				scrolledwindowAccounting.SetSizeRequest(-1, ScreenInfo.Height - 110);
			}
			else
			{
				scrolledwindowAccounting.SetSizeRequest(-1, 640);
			}

			// Reports are created from the add-in extension nodes only once, since the list is
			// kept in the field.
			if (receiptReports == null)
			{
				receiptReports = new List<ReceiptReport>();
				foreach (TypeExtensionNode node in AddinManager.GetExtensionNodes("/Warehouse/Business/ReceiptReport"))
				{
					ReceiptReport printer = (ReceiptReport)node.CreateInstance();
					receiptReports.Add(printer);

				}
			}

			allPrints = new List<CheckButton>();

			for (int i = 0; i < receiptReports.Count; i++)
			{
				string receiptName = receiptReports[i].GetType().Name;

				CheckButton button = new CheckButton(receiptReports[i].Title);
				button.Data.Add("name", receiptName);
				allPrints.Add(button);


				// Spreads the checks over three columns; with 7 reports, Count/3 is 2 and
				// Count/3*2 is 4, so i 0–2 go to the first column, 3–4 to the second and 5–6 to
				// the third.
				if (i <= receiptReports.Count / 3)
				{
					vboxPrints1.PackStart(button, true, true, 0);
				}
				else if (i <= receiptReports.Count / 3 * 2)
				{
					vboxPrints2.PackStart(button, true, true, 0);
				}
				else
				{
					vboxPrints3.PackStart(button, true, true, 0);
				}


				// A check starts active when its report type name is in the profile's print list.
				if (ShiftSettingsProfile.ShiftEnablePrintsAtClose.Contains(receiptName))
				{
					button.Active = true;
				}

				// Toggled is attached after Active is set, so the initial state does not rebuild
				// the list.
				button.Toggled += new System.EventHandler(ChbPrints_Clicked);

			}

			// The labels, buttons and checks added in code only become visible once ShowAll has
			// run.
			scrolledwindowAccounting.ShowAll();
		}

		[GLib.ConnectBeforeAttribute]
		void ChbPrints_Clicked(object sender, System.EventArgs e)
		{
			// Rebuilds the whole list from every check on each toggle, so it always matches the
			// checks, in allPrints order and with no repeated names.
			ShiftSettingsProfile.ShiftEnablePrintsAtClose.Clear();
			foreach (CheckButton button in allPrints)
			{
				if (button.Active)
				{
					ShiftSettingsProfile.ShiftEnablePrintsAtClose.Add(button.Data["name"].ToString());

				}
			}
		}

		void BtnShiftDefaultPaymentType_Clicked(object sender, System.EventArgs e)
		{
			ChooseEditPaymentType cept = new ChooseEditPaymentType(true, null);

			if ((ResponseType)cept.Run() != ResponseType.Ok || cept.SelectedItems.Length <= 0)
				return;

			PaymentType pt = cept.SelectedItems[0];

			ShiftSettingsProfile.ShiftDefaultPaymentType = pt.Id;
			btnShiftDefaultPaymentType.Label = pt.Name;
		}

		void BtnShiftPaymentsTypesEnable_Clicked(object sender, System.EventArgs e)
		{
			// Opens with the current enabled ids; the choice is taken only on Ok and when at least
			// one id is selected.
			using (ChoosePaymentTypesEnable cptsEnable = new ChoosePaymentTypesEnable(ShiftSettingsProfile.ShiftPaymentsTypesEnable)) {

			if ((ResponseType)cptsEnable.Run() != ResponseType.Ok || cptsEnable.SelectedIds.Count == 0)
				return;

			ShiftSettingsProfile.ShiftPaymentsTypesEnable = cptsEnable.SelectedIds;
			// The button shows how many payment types are enabled, not their names.
			btnShiftPaymentsTypesEnable.Label = cptsEnable.SelectedIds.Count.ToString();
			}
		}

		void BtnTransferCBTypeInOnClicked(object sender, System.EventArgs e)
		{
			using (ChooseEditCashbookType cecashbookType = new ChooseEditCashbookType(true)) {

			if ((ResponseType)cecashbookType.Run() != ResponseType.Ok || cecashbookType.SelectedItems.Length <= 0)
				return;
			
			// Unlike tips, advance payments and returns, the transfer types accept any cash-book
			// type without a base-type check.
			ShiftSettingsGlobal.TransferCBTypeIn = cecashbookType.SelectedItems[0].Id;
			btnTransferCBTypeIn.Label = cecashbookType.SelectedItems[0].Name;
			}
		}

		void BtnTransferCBTypeOutOnClicked(object sender, System.EventArgs e)
		{
			using (ChooseEditCashbookType cecashbookType = new ChooseEditCashbookType(true)) {

			if ((ResponseType)cecashbookType.Run() != ResponseType.Ok || cecashbookType.SelectedItems.Length <= 0)
				return;
			
			ShiftSettingsGlobal.TransferCBTypeOut = cecashbookType.SelectedItems[0].Id;
			btnTransferCBTypeOut.Label = cecashbookType.SelectedItems[0].Name;
			}
		}

		void BtnPTEntityOnClicked(object sender, System.EventArgs e)
		{
			ChooseEditLocation celocation = new ChooseEditLocation(true);

			if ((ResponseType)celocation.Run() != ResponseType.Ok || celocation.SelectedItems.Length <= 0)
				return;

			// Reads back the payment type id stored on the button in InitializeForm; it is parsed
			// from its string form into the long key.
			object modelObject = ((Button)sender).Data["pt"];
			if (modelObject != null)
			{
				long modelId = long.Parse(modelObject.ToString());
				// The indexer replaces the location for an existing key and adds the key if it is
				// missing.
				ShiftSettingsGlobal.PaymentsTypeCashBookEntity[modelId] = celocation.SelectedItems[0].Id;
			}

			((Button)sender).Label = celocation.SelectedItems[0].Name;
		}

		public override Widget PageLabel
		{
			get
			{
				return PageLabelTitle;
			}
		}

		/// <summary>
		/// Ordering value this page reports to the settings host.
		/// </summary>
		public override int Priority => 11;

		public override string PageTitle => Translator.GetString("Shift");

		/// <summary>
		/// Strings are set in InitializeForm, so this override has nothing to do.
		/// </summary>
		public override void InitializeStrings(Settings settings) { }

		/// <summary>
		/// Settings come from the profile objects loaded in the constructor, not from the passed
		/// configuration.
		/// </summary>
		public override void LoadSettings(ConfigurationHolder config, Workstation workstation) { }

		/// <summary>
		/// The configuration argument is ignored; saving always goes through the parameterless
		/// overload.
		/// </summary>
		public override bool SaveSettings(ConfigurationHolder config) => SaveSettings();

		public override bool SaveSettings()
		{
			// Check boxes are copied into the objects only here; choice-button values were already
			// stored by their handlers.
			ShiftSettingsGlobal.IsTipsEnable =  chbEnableTip.Active;
			ShiftSettingsGlobal.SelectUser = chbSelectUser.Active;
			ShiftSettingsGlobal.PrintReceipt = chbPrintReceipt.Active;
			ShiftSettingsGlobal.EnablePaymentTypeToCashbook = chbEnablePaymentTypesToCashbook.Active;
			
			// Shift options below belong to the current profile, not to the global settings.
			ShiftSettingsProfile.ShiftEnable = chbShiftEnable.Active;

			ShiftSettingsProfile.AllowCloseWithOpenTable = chbAllowCloseWithOpenTable.Active;
			ShiftSettingsProfile.Alert24Hours = chbAlert24Hours.Active;
			ShiftSettingsProfile.ShowTotalClear = chbShowTotalClear.Active;
			ShiftSettingsProfile.TransferWithdrawal = chbTransferWithdrawal.Active;
			ShiftSettingsProfile.AllowPrintInOpenShift = chbAllowPrintInOpenShift.Active;

			// Each object is saved under its own category: the profile under its own name, the
			// global set under the fixed NAME.
			CustomConfig.CommitChanges(new ShiftSettingsProfileDB[] { ShiftSettingsProfile, null, null }, ShiftSettingsProfileDB.DEFAULT_CATEGORY_NAME, ShiftSettingsProfile.Name, null);
			CustomConfig.CommitChanges(new ShiftSettingsGlobalDB[] { ShiftSettingsGlobal, null, null }, ShiftSettingsGlobalDB.DEFAULT_CATEGORY_NAME, ShiftSettingsGlobalDB.NAME, null);

			// Records which profile this machine uses, taken from the combo's current selection.
			ShiftLocalProfile shiftLocalProfile = ShiftLocalProfile.DefaultName;
			shiftLocalProfile.DBProfileName = cmbProfiles.GetSelectedText();
			shiftLocalProfile.CommitChanges();

			// Force reloading the current settings profile
			ShiftSettingsProfileDB.CurrentProfile(forceReload: true);
			ShiftSettingsGlobalDB.CurrentProfile(forceReload: true);

			return true;
		}

		private void on_cmbSettingsProfile_valueChanged(object sender, System.EventArgs e)
		{
			// Choosing "Add new..." prompts for a name instead of loading a profile.
			if (cmbProfiles.ActiveText == Translator.GetString("Add new..."))
			{
				using (var messageEntry = new MessageEntry(
					   Translator.GetString("Add New Profile"),
					   "New.png",
					   Translator.GetString("With a new profile you will be able to have another Restaurant settings."),
					   ""))
				{
					var response = messageEntry.Run();
					// A profile is created only when the text is not empty and the dialog ended
					// with Ok.
					if (messageEntry.Text.Length > 0 && response == ResponseType.Ok)
					{
						ShiftSettingsProfile.CreateAccountingDBProfile(messageEntry.Text);
						ShiftSettingsProfile = ShiftSettingsProfile.LoadCurrentProfile();
					}
					// The combo is refilled in every case, with the typed text passed as the entry
					// to select and "Add new..." added again at the end.
					profilesList = ShiftSettingsProfile.ProfileList();
					cmbProfiles.Load(profilesList, null, null, messageEntry.Text);
					cmbProfiles.InsertText(profilesList.Length, Translator.GetString("Add new..."));
				}
			}
			else
			{
				// Loads the chosen profile by name and refreshes the widgets from it.
				ShiftSettingsProfile = ShiftSettingsProfile.GetByName(cmbProfiles.ActiveText);
				LoadSettingsFromProfile();
				// The print checks show the new profile's list. Toggled is held off while they are
				// set, as at start, so the list is not rebuilt from half-set checks.
				foreach (CheckButton button in allPrints)
				{
					button.Toggled -= new System.EventHandler(ChbPrints_Clicked);
					button.Active = ShiftSettingsProfile.ShiftEnablePrintsAtClose.Contains(button.Data["name"].ToString());
					button.Toggled += new System.EventHandler(ChbPrints_Clicked);
				}
			}
			// The profile whose name is the translated "Default Profile" cannot be removed through
			// this button.
			btnRemove.Sensitive = cmbProfiles.ActiveText != Translator.GetString("Default Profile");
		}

		private void on_btnRemove_clicked(object sender, System.EventArgs e)
		{
			// Deletes the stored profile whose name is selected in the combo.
			CustomConfig.Delete(ShiftSettingsProfileDB.DEFAULT_CATEGORY_NAME, cmbProfiles.GetSelectedText());

			// When the deleted profile was the current one, this machine is switched back to the
			// default profile.
			if (ShiftSettingsProfile.CurrentProfileName() == cmbProfiles.GetSelectedText())
			{
				ShiftLocalProfile shiftLocalProfile = ShiftLocalProfile.DefaultName;
				shiftLocalProfile.DBProfileName = Translator.GetString("Default Profile");
				shiftLocalProfile.CommitChanges();
			}

			// The combo is refilled from the store and the default profile is selected.
			cmbProfiles.Load(ShiftSettingsProfile.ProfileList(), null, null, Translator.GetString("Default Profile"));
			cmbProfiles.InsertText(profilesList.Length, Translator.GetString("Add new..."));
		}

		private void LoadSettingsFromProfile()
		{
			// Tips, user choice and receipt printing come from the global settings, so they stay
			// the same across profiles.
			chbEnableTip.Active = ShiftSettingsGlobal.IsTipsEnable;
			chbSelectUser.Active = ShiftSettingsGlobal.SelectUser;
			chbPrintReceipt.Active = ShiftSettingsGlobal.PrintReceipt;

			// Each choice-button label changes only when the stored id is found in its cache;
			// otherwise the button keeps its current text.
			CashbookType cb = CashbookType.Cache.GetById(ShiftSettingsGlobal.TipsCashbookType);
			if(cb != null)
				btnTipsCBTypeToUse.Label = cb.Name;
			
			cb = CashbookType.Cache.GetById(ShiftSettingsGlobal.TransferCBTypeOut);
			if(cb != null)
				btnTransferCBTypeOut.Label = cb.Name;
			
			cb = CashbookType.Cache.GetById(ShiftSettingsGlobal.TransferCBTypeIn);
			if(cb != null)
				btnTransferCBTypeIn.Label = cb.Name;

			cb = CashbookType.Cache.GetById(ShiftSettingsGlobal.AdvancePaymentCBTypeOut);
			if(cb != null)
				btnAdvancePaymentCBTypeOut.Label = cb.Name;

			cb = CashbookType.Cache.GetById(ShiftSettingsGlobal.ReturnCBType);
			if(cb != null)
				btnReturnCBType.Label = cb.Name;

			Location local = Location.Cache.GetById(ShiftSettingsProfile.ShiftTransferEntity);
			if(local != null)
				btnShiftTransferEntity.Label = local.Name;

			local = Location.Cache.GetById(ShiftSettingsProfile.ShiftEntity);
			if(local != null)
				btnShiftEntity.Label = local.Name;
			
			// Shift switches are read from the active profile, so they change when another profile
			// is chosen.
			chbShiftEnable.Active = ShiftSettingsProfile.ShiftEnable;
			chbAllowCloseWithOpenTable.Active = ShiftSettingsProfile.AllowCloseWithOpenTable;

			chbAlert24Hours.Active = ShiftSettingsProfile.Alert24Hours;
			chbShowTotalClear.Active = ShiftSettingsProfile.ShowTotalClear;
			chbTransferWithdrawal.Active = ShiftSettingsProfile.TransferWithdrawal;
			chbAllowPrintInOpenShift.Active = ShiftSettingsProfile.AllowPrintInOpenShift;

			// Seeds the map with every payment type, each with the value 1, when it has no entries
			// at all.
			if(ShiftSettingsGlobal.PaymentsTypeCashBookEntity.Count == 0)
            {
				foreach (PaymentType pt in PaymentType.GetAll())
				{
					ShiftSettingsGlobal.PaymentsTypeCashBookEntity.Add(pt.Id, 1);
				}
            }

			chbEnablePaymentTypesToCashbook.Active = ShiftSettingsGlobal.EnablePaymentTypeToCashbook;

			// Shows the number of enabled payment types, the same format as
			// BtnShiftPaymentsTypesEnable_Clicked.
			btnShiftPaymentsTypesEnable.Label = ShiftSettingsProfile.ShiftPaymentsTypesEnable.Count.ToString();

			PaymentType tmpPt = PaymentType.Cache.GetById(ShiftSettingsProfile.ShiftDefaultPaymentType);
			if(tmpPt != null)
				btnShiftDefaultPaymentType.Label = tmpPt.Name;
		}
	}
}

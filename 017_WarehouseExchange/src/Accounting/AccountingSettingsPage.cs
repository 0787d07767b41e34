/*
 * Builds the accounting settings page, where the user picks an export program and its version, the
 * item tags for purchase and sale accounts, and a set of account numbers. The constructor binds
 * the Glade widgets and collects every registered accounting exporter. LoadSettings copies the
 * accounting configuration into the combos and entries. Along the way it calls cboPrograms_Changed
 * directly, so the version controls and the account-number frame match the chosen program before
 * the saved version is restored. SaveSettings writes the controls back into the same configuration
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;

using Glade;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Settings = Warehouse.Presentation.Dialogs.Settings;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// Mono.Addins discovers this page through the settings extension path, so nothing here
	/// constructs it directly.
	/// </summary>
	[Extension ("/Warehouse/Presentation/Settings")]
	class AccountingSettingsPage : SettingsPage
	{
		#pragma warning disable 169, 649

		/// <summary>
		/// Root container from the Glade layout; the constructor adds it to the page and
		/// InitializeStrings indexes it for search.
		/// </summary>
		[Widget] Alignment algRoot;

		[Widget] Label lblProgram, lblVersion;
		[Widget] ComboBox cboPrograms, cboVersions;

		[Widget] Label lblPurchaseAccountTag, lblSaleAccountTag;
		[Widget] ComboBox cboPurchaseAccountTag, cboSaleAccountTag;

		[Widget] Label lblDefaultPurchaseAccount;
		[Widget] Entry txtDefaultPurchaseAccount;

		[Widget] Label lblDefaultSaleAccount;
		[Widget] Entry txtDefaultSaleAccount;

		[Widget] Label lblReceivablesAccount;
		[Widget] Entry txtReceivablesAccount;

		[Widget] Label lblPayablesAccount;
		[Widget] Entry txtPayablesAccount;

		[Widget] Label lblVatPurchaseAccount;
		[Widget] Entry txtVatPurchaseAccount;

		[Widget] Label lblVatSaleAccount;
		[Widget] Entry txtVatSaleAccount;

		[Widget] Label lblCashAccount;
		[Widget] Entry txtCashAccount;

		[Widget] Label lblBankAccount;
		[Widget] Entry txtBankAccount;

		[Widget] Label lblCardAccount;
		[Widget] Entry txtCardAccount;

		[Widget] Label lblCouponAccount;
		[Widget] Entry txtCouponAccount;

		[Widget] Label lblPurchaseCashAccount;
		[Widget] Entry txtPurchaseCashAccount;

		[Widget] Label lblPurchaseBankAccount;
		[Widget] Entry txtPurchaseBankAccount;

		[Widget] Label lblPurchaseCardAccount;
		[Widget] Entry txtPurchaseCardAccount;

		[Widget] Label lblPurchaseCouponAccount;
		[Widget] Entry txtPurchaseCouponAccount;

		[Widget] Frame frmAccountNumbers;

		#pragma warning restore 169, 649

		/// <summary>
		/// Filled once in the constructor; it is the item source of cboPrograms and the list
		/// LoadSettings searches by ExchangeId.
		/// </summary>
		List <IAccountingExporter> exchangers;

		public AccountingSettingsPage ()
		{
			// Fills the [Widget] fields, so it must run before algRoot or any other widget field
			// is used.
			ComponentHelper.LoadLocalGlade (this);

			Add (algRoot);

			exchangers = AddinManager.GetExtensionObjects <IAccountingExporter> ("/Warehouse/Business/AccountingExport").ToList ();
		}

		public override string PageTitle {
			get { return Translator.GetString ("Settings &Accounting"); }
		}

		public override int Priority {
			get { return 50; }
		}

		public override void InitializeStrings (Settings settings)
		{
			GtkExtensions.SetText (lblProgram, Translator.GetString ("_Program:"));
			GtkExtensions.SetText (lblVersion, Translator.GetString ("_Version:"));
			GtkExtensions.SetText (lblPurchaseAccountTag, Translator.GetString ("_Purchase account tag:"));
			GtkExtensions.SetText (lblSaleAccountTag, Translator.GetString ("S_ale account tag:"));
			GtkExtensions.SetText (lblDefaultPurchaseAccount, Translator.GetString ("_Default purchase account:"));
			GtkExtensions.SetText (lblDefaultSaleAccount, Translator.GetString ("D_efault sale account:"));
			GtkExtensions.SetText (lblReceivablesAccount, Translator.GetString ("Accounts _receivables:"));
			GtkExtensions.SetText (lblPayablesAccount, Translator.GetString ("Accounts pa_yables:"));
			GtkExtensions.SetText (lblVatPurchaseAccount, Translator.GetString ("_VAT on purchases:"));
			GtkExtensions.SetText (lblVatSaleAccount, Translator.GetString ("V_AT on sales:"));
			GtkExtensions.SetText (lblCashAccount, Translator.GetString ("C_ash:"));
			GtkExtensions.SetText (lblBankAccount, Translator.GetString ("Ba_nk:"));
			GtkExtensions.SetText (lblCardAccount, Translator.GetString ("Pa_ymen card:"));
			GtkExtensions.SetText (lblCouponAccount, Translator.GetString ("Voucher:"));
			GtkExtensions.SetText (lblPurchaseCashAccount, Translator.GetString ("C_ash:"));
			GtkExtensions.SetText (lblPurchaseBankAccount, Translator.GetString ("_Bank:"));
			GtkExtensions.SetText (lblPurchaseCardAccount, Translator.GetString ("Pa_yment card:"));
			GtkExtensions.SetText (lblPurchaseCouponAccount, Translator.GetString ("Voucher:"));

			settings.AddToSearchIndex (algRoot);
		}

		public override void LoadSettings (ConfigurationHolder provider, Workstation workstation)
		{
			var config = AccountingConfiguration.GetAddinForConfig (provider);

			// Finds the exporter saved in the configuration; if none matches, for example a saved
			// id whose add-in is no longer registered, it falls back to the one with id "None",
			// and stays null if that is absent too.
			var addin = exchangers.FirstOrDefault (spa => spa.ExchangeId == config.AccountingProgram);

			if (addin == null)
				addin = exchangers.FirstOrDefault (spa => spa.ExchangeId == "None");

			GtkExtensions.Load (cboPrograms, exchangers, null, "ExchangeId", addin);

			// Invoked by hand with null arguments because the handler ignores them; it loads
			// cboVersions for the selected program, which must happen before the saved version is
			// selected below.
			cboPrograms_Changed (null, null);

			// A version is restored only for programs that offer versions; otherwise cboVersions
			// stays hidden and empty.
			if (addin != null && addin.Versions.Count > 0)
			{
				GtkExtensions.SetSelection (cboVersions, config.AccountingProgramVersion);
			}

			var tags = ItemsTag.GetAllFlat (default (GroupType));

			// Placeholder with Id 0 at the top of the list; a saved tag id that no longer exists
			// falls back to it, and SaveSettings writes 0 both for it and for no selection, so the
			// two states round-trip as the same value.
			var noTag = new ItemsTag { Id = 0, Name = Translator.GetString ("None") };

			tags.Insert (0, noTag);

			var purchaseTag = tags.FirstOrDefault (tag => tag.Id == config.AccountingPurchaseTagId) ?? noTag;

			GtkExtensions.Load (cboPurchaseAccountTag, tags, null, "Name", purchaseTag);

			var saleTag = tags.FirstOrDefault (tag => tag.Id == config.AccountingSaleTagId) ?? noTag;

			GtkExtensions.Load (cboSaleAccountTag, tags, null, "Name", saleTag);

			// The two default accounts are integers in the configuration; SaveSettings parses them
			// back and ignores text that does not parse.
			txtDefaultPurchaseAccount.Text = config.AccountingDefaultPurchaseAccount.ToString ();

			txtDefaultSaleAccount.Text = config.AccountingDefaultSaleAccount.ToString ();

			txtReceivablesAccount.Text = config.AccountingReceivablesAccount;

			txtPayablesAccount.Text = config.AccountingPayablesAccount;

			txtVatPurchaseAccount.Text = config.AccountingVatPurchaseAccount;

			txtVatSaleAccount.Text = config.AccountingVatSaleAccount;

			txtCashAccount.Text = config.AccountingCashAccount;

			txtBankAccount.Text = config.AccountingBankAccount;

			txtCardAccount.Text = config.AccountingCardAccount;

			txtCouponAccount.Text = config.AccountingCouponAccount;

			txtPurchaseCashAccount.Text = config.AccountingPurchaseCashAccount;

			txtPurchaseBankAccount.Text = config.AccountingPurchaseBankAccount;

			txtPurchaseCardAccount.Text = config.AccountingPurchaseCardAccount;

			txtPurchaseCouponAccount.Text = config.AccountingPurchaseCouponAccount;
		}

		public override bool SaveSettings (ConfigurationHolder provider)
		{
			var config = AccountingConfiguration.GetAddinForConfig (provider);

			var addin = (IAccountingExporter) cboPrograms.GetSelectedValue ();

			config.AccountingProgram = addin.ExchangeId;

			// Hidden version controls mean the program has no versions, so an empty string is
			// stored instead of a stale selection.
			config.AccountingProgramVersion = cboVersions.Visible ? (string) cboVersions.GetSelectedValue () : string.Empty;

			var purchaseTag = (ItemsTag) cboPurchaseAccountTag.GetSelectedValue ();

			// No selection is stored as 0, the same id as the "None" placeholder.
			config.AccountingPurchaseTagId = purchaseTag != null ? purchaseTag.Id : 0;

			var saleTag = (ItemsTag) cboSaleAccountTag.GetSelectedValue ();

			config.AccountingSaleTagId = saleTag != null ? saleTag.Id : 0;

			int purchaseAccount;
			// On a failed parse, such as "12a" or an empty field, the previous configuration value
			// is kept rather than overwritten.
			if (int.TryParse (txtDefaultPurchaseAccount.Text, out purchaseAccount))
				config.AccountingDefaultPurchaseAccount = purchaseAccount;

			int saleAccount;
			if (int.TryParse (txtDefaultSaleAccount.Text, out saleAccount))
				config.AccountingDefaultSaleAccount = saleAccount;

			config.AccountingReceivablesAccount = txtReceivablesAccount.Text;

			config.AccountingPayablesAccount = txtPayablesAccount.Text;

			config.AccountingVatPurchaseAccount = txtVatPurchaseAccount.Text;

			config.AccountingVatSaleAccount = txtVatSaleAccount.Text;

			config.AccountingCashAccount = txtCashAccount.Text;

			config.AccountingBankAccount = txtBankAccount.Text;

			config.AccountingCardAccount = txtCardAccount.Text;

			config.AccountingCouponAccount = txtCouponAccount.Text;

			config.AccountingPurchaseCashAccount = txtPurchaseCashAccount.Text;

			config.AccountingPurchaseBankAccount = txtPurchaseBankAccount.Text;

			config.AccountingPurchaseCardAccount = txtPurchaseCardAccount.Text;

			config.AccountingPurchaseCouponAccount = txtPurchaseCouponAccount.Text;

			// Reports success on every path; unparsable default accounts are skipped silently
			// instead of failing the save.
			return true;
		}

		/// <summary>
		/// Shows the version controls only when the selected exporter lists at least one version,
		/// reloading cboVersions from that exporter each time. The account-number frame is shown
		/// only for exporters whose UsesAccountNumbers is true. LoadSettings also calls it
		/// directly, so it must not depend on sender or e.
		/// </summary>
		void cboPrograms_Changed (object sender, EventArgs e)
		{
			var addin = (IAccountingExporter) cboPrograms.GetSelectedValue ();

			if (addin == null || addin.Versions.Count == 0)
			{
				lblVersion.Visible = false;
				cboVersions.Visible = false;
			}
			else
			{
				lblVersion.Visible = true;
				cboVersions.Visible = true;

				GtkExtensions.Load (cboVersions, addin.Versions, null, null, true);
			}

			frmAccountNumbers.Visible = addin != null && addin.UsesAccountNumbers;
		}
	}
}

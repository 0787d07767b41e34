/*
 * Builds a modal dialog that records a transfer of money between two cash book positions as a pair
 * of payments: a debit with Sign -1 on the source and a credit with Sign 1 on the destination. The
 * widgets come from a Glade file loaded in InitializeForm, and they are filled from the two
 * payments held in fields. btnOK_Clicked resolves both locations, copies the form into both
 * payments and checks them, and only then responds Ok. A caller reads the payments and the print
 * choice through the getter methods once the dialog has closed; before OK they hold the values set
 * in the constructor.
 */
using System;
using System.Linq;
using Gtk;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.Component;
using Warehouse.AdvancedOperations.Business;

namespace Warehouse.AdvancedOperations
{
	/// <summary>
	/// The widget fields below stay null until InitializeForm loads the Glade file, which binds
	/// them by name, so no member may touch them before that.
	/// </summary>
	sealed class CashBookTransferDialog : DialogBase
	{
		[Widget] Gtk.Dialog dlgNewCashBookTransfer;
		[Widget] Label lblDate;
		[Widget] Entry txtDate;
		[Widget] Button btnDate;
		[Widget] Label lblDescription;
		[Widget] ComboBoxEntry cbeDescription;
		[Widget] Label lblSrcLocation;
		[Widget] Entry txtSrcLocation;
		[Widget] Button btnSrcLocation;
		[Widget] Label lblDstLocation;
		[Widget] Entry txtDstLocation;
		[Widget] Button btnDstLocation;
		[Widget] Label lblSrcPaymentType;
		[Widget] ComboBox cboSrcPaymentType;
		[Widget] Label lblDstPaymentType;
		[Widget] ComboBox cboDstPaymentType;
		[Widget] Label lblSrcPaymentAccount;
		[Widget] ComboBox cboSrcPaymentAccount;
		[Widget] Label lblDstPaymentAccount;
		[Widget] ComboBox cboDstPaymentAccount;
		[Widget] Label lblAmount;
		[Widget] Entry txtAmount;
		[Widget] Alignment algTransferIcon;
		[Widget] Alignment algMoneyPanel;
		[Widget] ToggleButton btnMoney;
		[Widget] CheckButton chkPrintCashOrder;
		[Widget] Button btnOK;
		[Widget] Button btnCancel;
		
		/// <summary>
		/// The constructor creates this pair and the dialog never replaces it. btnOK_Clicked
		/// overwrites its values, and the getters return these same instances.
		/// </summary>
		readonly Payment mDebitPayment;
		readonly Payment mCreditPayment;
		/// <summary>
		/// Starts hidden; btnMoney shows it. Each change of its total is written into txtAmount as
		/// an edit string.
		/// </summary>
		readonly ChooseMoneyPanel mMoneyPanel = new ChooseMoneyPanel (PriceType.Sale) {Visible = false};
		/// <summary>
		/// Kept across OK clicks so that an unchanged typed name needs no second cache lookup. The
		/// source may be set early from the locked location.
		/// </summary>
		Location mDebitLocation, mCreditLocation; 
		
		public CashBookTransferDialog ()
		{
			mDebitPayment = new Payment {PartnerId = 1, Mode = PaymentMode.TransferCashBook, Sign = -1, TurnoverTypeId = 5};
			mCreditPayment = new Payment {PartnerId = 1, Mode = PaymentMode.TransferCashBook, Sign = 1, TurnoverTypeId = 7};
			Initialize ();
		}
		
		public override Gtk.Dialog DialogControl 
		{
			get {return dlgNewCashBookTransfer;}
		}
		
		public Payment GetSourcePayment () 
		{
			return mDebitPayment;
		}
		
		public Payment GetDestinationPayment ()
		{
			return mCreditPayment;
		}
		
		public bool ShouldPrintCashOrder ()
		{
			return chkPrintCashOrder.Active;
		}
		
		/// <summary>
		/// The order matters: the Glade load must run first because every later line uses the bound
		/// widgets.
		/// </summary>
		protected override void InitializeForm ()
		{
			ComponentHelper.LoadLocalGlade (this, "CashTransfer.glade", "dlgNewCashBookTransfer");
			
			btnMoney.Image = ((Image) FormHelper.LoadImage ("mix-32.png"));
			btnOK.SetChildImage (FormHelper.LoadImage ("ok.png"));
			btnCancel.SetChildImage (FormHelper.LoadImage ("cancel.png"));
			algTransferIcon.Add (FormHelper.LoadImage ("default-48.png"));
			algTransferIcon.ShowAll ();
			
			dlgNewCashBookTransfer.Icon = FormHelper.LoadImage ("box-32.png").Pixbuf;
			
			txtDate.Text = BusinessDomain.GetFormattedDate (mDebitPayment.Date);
			
			ChooseFieldHelper.AttachHandlers (txtDate, btnDate, DataField.DocumentDate);
			ChooseFieldHelper.AttachHandlers (txtSrcLocation, btnSrcLocation, DataField.LocationName);
			ChooseFieldHelper.AttachHandlers (txtDstLocation, btnDstLocation, DataField.LocationName);
			cbeDescription.Load (new string[] {mDebitPayment.Description}.Union (Payment.GetRecentDescriptions ()), null, null, mDebitPayment.Description);
			
			// The locked location is looked up only when the debit payment's Id is negative. If a
			// location is locked, the source fields are disabled and show its name.
			bool locked = false;
			if (mDebitPayment.Id < 0)
				locked = Location.TryGetLocked (out mDebitLocation);
			txtSrcLocation.Sensitive = !locked;
			btnSrcLocation.Sensitive = !locked;
			if (mDebitLocation != null)
				txtSrcLocation.Text = mDebitLocation.Name;
			
			cboSrcPaymentType.Load (PaymentType.GetAllPairs (), "Key", "Value", (long) mDebitPayment.TypeId);
			cboDstPaymentType.Load (PaymentType.GetAllPairs (), "Key", "Value", (long) mCreditPayment.TypeId);
			cboSrcPaymentAccount.Load (PaymentAccount.GetAllPairs (), "Key", "Value", mDebitPayment.PaymentAccountId);
			cboDstPaymentAccount.Load (PaymentAccount.GetAllPairs (), "Key", "Value", mCreditPayment.PaymentAccountId);
			
			txtAmount.Text = Currency.ToEditString (mDebitPayment.Quantity, PriceType.Sale);
			
			algMoneyPanel.Add (mMoneyPanel);
			mMoneyPanel.TotalChanged += MoneyPanel_TotalChanged;
			// Setting Active here raises btnMoney_Toggled when the value changes, so the money
			// panel opens in the state saved from the last use.
			btnMoney.Active = BusinessDomain.AppConfiguration.LastChooseMoneyVisible;
			// Printing is preselected only if the checkbox is sensitive and the add-in setting
			// asks for it.
			chkPrintCashOrder.Active = chkPrintCashOrder.Sensitive && Business.Configuration.Addin.PrintCashOrder;
			
			base.InitializeForm ();
			InitializeFormStrings ();
		}
		
		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			btnOK.SetChildLabelText (Translator.GetString ("Ok"));
			btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
			dlgNewCashBookTransfer.Title = Translator.GetString ("New Transfer");
			lblDate.SetText (Translator.GetString ("Date:"));
			lblDescription.SetText (Translator.GetString ("Description:"));
			lblSrcLocation.SetText (Translator.GetString ("From location:"));
			lblDstLocation.SetText (Translator.GetString ("To location:"));
			lblSrcPaymentType.SetText (Translator.GetString ("From:"));
			lblDstPaymentType.SetText (Translator.GetString ("To:"));
			lblSrcPaymentAccount.SetText (Translator.GetString ("From account:"));
			lblDstPaymentAccount.SetText (Translator.GetString ("To account:"));
			lblAmount.SetText (Translator.GetString ("Amount:"));
			chkPrintCashOrder.Label = Translator.GetString ("Print cash order");
		}
		
		/// <summary>
		/// Hiding the panel asks for a 10x10 size, so GTK shrinks the dialog to the smallest size
		/// its contents allow. The choice is saved for the next dialog.
		/// </summary>
		void btnMoney_Toggled (object o, EventArgs e)
		{
			mMoneyPanel.Visible = ((ToggleButton) o).Active;
			if (!mMoneyPanel.Visible)
				dlgNewCashBookTransfer.Resize (10, 10);
			BusinessDomain.AppConfiguration.LastChooseMoneyVisible = btnMoney.Active;
		}
		
		void btnOK_Clicked (object o, EventArgs e)
		{
			// The source location is resolved from the typed name when none was set earlier,
			// for example by the lock, or when the typed name differs from it. A name with no
			// match keeps the dialog open.
			if (mDebitLocation == null || mDebitLocation.Name != txtSrcLocation.Text.Trim ()) {
				mDebitLocation = Location.Cache.GetByName (txtSrcLocation.Text.Trim ());
				if (mDebitLocation == null)
				{
					MessageError.ShowDialog (Translator.GetString ("Source location not exists."), ErrorSeverity.Warning, null, MessageButtons.Ok);
					txtSrcLocation.GrabFocus ();
					return;
				}
			}
			
			// The destination follows the same rule as the source above, with its own error and
			// focus.
			if (mCreditLocation == null || mCreditLocation.Name != txtDstLocation.Text.Trim ()) {
				mCreditLocation = Location.Cache.GetByName (txtDstLocation.Text.Trim ());
				if (mCreditLocation == null)
				{
					MessageError.ShowDialog (Translator.GetString ("Destination location not exists."), ErrorSeverity.Warning, null, MessageButtons.Ok);
					txtDstLocation.GrabFocus ();
					return;
				}
			}
			
			// Both payments are filled before any value is checked, so a rejected click still
			// leaves them changed. The credit copies the debit's date, description and amount.
			mDebitPayment.Date = BusinessDomain.GetDateValue (txtDate.Text);
			mDebitPayment.Description = cbeDescription.Entry.Text;
			mDebitPayment.LocationId = mDebitLocation.Id;
			// The combo values are boxed longs. They must be unboxed as long before being narrowed
			// to int, because a direct cast to int would throw.
			mDebitPayment.TypeId = (int) (long) cboSrcPaymentType.GetSelectedValue ();
			mDebitPayment.PaymentAccountId = (long) cboSrcPaymentAccount.GetSelectedValue ();
			mDebitPayment.Quantity = Currency.ParseExpression (txtAmount.Text, PriceType.Sale);
			
			mCreditPayment.Date = mDebitPayment.Date;
			mCreditPayment.Description = mDebitPayment.Description;
			mCreditPayment.LocationId = mCreditLocation.Id;
			mCreditPayment.TypeId = (int) (long) cboDstPaymentType.GetSelectedValue ();
			mCreditPayment.PaymentAccountId = (long) cboDstPaymentAccount.GetSelectedValue ();
			mCreditPayment.Quantity = mDebitPayment.Quantity;

			if (mDebitPayment.Quantity <= 0)
			{
				MessageError.ShowDialog (Translator.GetString ("Transfer value must be greater than zero."), ErrorSeverity.Warning, null, MessageButtons.Ok);
				txtAmount.GrabFocus ();
				return;
			}
			// Only a full match of location, payment type and account is refused. For example, the
			// same location and type with two different accounts is allowed.
			if (mDebitPayment.LocationId == mCreditPayment.LocationId && mDebitPayment.TypeId == mCreditPayment.TypeId && mDebitPayment.PaymentAccountId == mCreditPayment.PaymentAccountId)
			{
				MessageError.ShowDialog (Translator.GetString ("Same destination and source payments."), ErrorSeverity.Warning, null, MessageButtons.Ok);
				return ;
			}

			// The debit amount is checked against the source account's current balance for the
			// chosen type, rounded to accounting precision. An amount equal to the balance passes;
			// anything above it is refused.
			double balance = Currency.Round (PaymentAccount.GetCurrentBalance (mDebitPayment.PaymentAccountId, mDebitPayment.TypeId), PriceType.Accounting);
			if (mDebitPayment.Quantity > balance)
			{
				MessageError.ShowDialog (Translator.GetString ("Quantity more than existing in payment account specified"), ErrorSeverity.Warning, null, MessageButtons.Ok);
				txtAmount.GrabFocus ();
				return;
			}
			
			// The print choice is saved only on a successful OK, so cancelling or failing a check
			// keeps the old setting.
			Business.Configuration.Addin.PrintCashOrder = chkPrintCashOrder.Active;
			dlgNewCashBookTransfer.Respond (ResponseType.Ok);
		}
		
		void btnCancel_Clicked (object o, EventArgs e)
		{
			dlgNewCashBookTransfer.Respond (ResponseType.Cancel);
		}
		
		void MoneyPanel_TotalChanged (object o, EventArgs e)
		{
			txtAmount.Text = Currency.ToEditString (mMoneyPanel.GetTotal (), PriceType.Sale);
		}
	}
}

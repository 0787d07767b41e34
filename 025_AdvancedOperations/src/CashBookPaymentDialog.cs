/*
 * Edits a new or existing cash book payment in a dialog. Partner and location can be set by
 * autocomplete, by picker buttons or by typed text, and each route writes the same partner and
 * location fields. The OK handler checks partner, location and amount, then copies every field
 * into the payment and responds Ok. The caller then reads GetPayment and GetPrintCashOrder. The
 * turnover type decides whether printing a cash order is allowed.
 */
using System;
using System.Linq;
using Glade;
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

internal sealed class CashBookPaymentDialog : DialogBase
{
	private readonly Payment payment;

	private Partner partner;

	private Location location;

	[Widget] private Dialog dlgEditNewCashBookPayment;

	[Widget] private Label lblDate;
	[Widget] private Entry txtDate;
	[Widget] private Button btnDate;
	[Widget] private Label lblPartner;
	[Widget] private Entry txtPartner;
	[Widget] private Button btnPartner;
	[Widget] private Label lblDescription;
	[Widget] private ComboBoxEntry cbeDescriptions;
	[Widget] private Label lblLocation;
	[Widget] private Entry txtLocation;
	[Widget] private Button btnLocation;
	[Widget] private Label lblTurnoverType;
	[Widget] private ComboBox cboTurnoverType;
	[Widget] private Label lblPaymentType;
	[Widget] private ComboBox cboPaymentType;
	[Widget] private Label lblPaymentAccount;
	[Widget] private ComboBox cboPaymentAccount;
	[Widget] private Label lblAmount;
	[Widget] private Entry txtAmount;
	[Widget] private ToggleButton btnMoney;
	[Widget] private Alignment algChooseMoney;
	[Widget] private CheckButton chkPrintCashOrder;
	[Widget] private Button btnOK;
	[Widget] private Button btnCancel;

	private readonly ChooseMoneyPanel moneyPanel = new ChooseMoneyPanel(PriceType.Purchase) { Visible = true };

	public CashBookPaymentDialog()
	{
		// These are the defaults for a new payment. Sign is replaced on OK by the sign of the
		// chosen turnover type.
		payment = new Payment()
		{
			PartnerId = 1,
			Mode = PaymentMode.AdHoc,
			Sign = 1
		};

		Initialize();
		dlgEditNewCashBookPayment.Title = Translator.GetString("New payment");
	}

	public CashBookPaymentDialog(Payment o)
	{
		payment = o;
		Initialize();
	}

	public override Dialog DialogControl
	{
		get { return dlgEditNewCashBookPayment; }
	}

	public override string HelpFile
	{
		get { return "vpl_dodajna_pl.htm"; }
	}

	public Payment GetPayment()
	{
		return payment;
	}

	public bool GetPrintCashOrder()
	{
		return chkPrintCashOrder.Active;
	}

	protected override void InitializeForm()
	{
		this.LoadLocalGlade("AdvancedOperations", "Glade.PurchaseAdvacedPayment.glade");

		btnMoney.Image = FormHelper.LoadImage("ArrowUp");

		btnOK.SetChildImage(FormHelper.LoadImage("Ok"));
		btnCancel.SetChildImage(FormHelper.LoadImage("Cancel"));

		dlgEditNewCashBookPayment.Icon = FormHelper.LoadImage("Payment").Pixbuf;

		txtDate.Text = BusinessDomain.GetFormattedDate(payment.Date);
		ChooseFieldHelper.AttachHandlers(txtDate, btnDate, DataField.Date);

		var txtPartnerHandler = new EntryAutoComplete<Partner>(nameof(Partner.Name));
		txtPartnerHandler.Entry = txtPartner;
		txtPartnerHandler.SourceModel = Partner.GetForAutoComplete();
		txtPartnerHandler.Selected += txtPartner_Selected;
		// The picker button sets partner directly, so OK does not need a name lookup when the text
		// still matches.
		ChooseFieldHelper.AttachHandlers(txtPartner, btnPartner, DataField.PartnerName, (o, _) => partner = (Partner)o);

		var txtLocationHandler = new EntryAutoComplete<Location>(nameof(Location.Name));
		txtLocationHandler.Entry = txtLocation;
		txtLocationHandler.SourceModel = Location.GetForAutoComplete();
		txtLocationHandler.Selected += txtLocation_Selected;
		ChooseFieldHelper.AttachHandlers(txtLocation, btnLocation, DataField.LocationName, (o, _) => location = (Location)o);

		bool isPartnerLocked = false;
		// A locked partner applies only when payment.Id < 0. TryGetLocked also fills partner
		// through its out parameter.
		if (payment.Id < 0) isPartnerLocked = Partner.TryGetLocked(out partner);
		txtPartner.Sensitive = !isPartnerLocked;
		btnPartner.Sensitive = !isPartnerLocked;
		// When nothing is locked, the partner falls back to the one stored on the payment.
		if (partner is null && payment.PartnerId > 0)
			partner = Partner.Cache.GetById(payment.PartnerId);
		if (partner != null) txtPartner.Text = partner.Name;

		// The current description is put first, and Union drops it from the recent list if it
		// appears there too.
		cbeDescriptions.Load(new[] { payment.Description }.Union(Payment.GetRecentDescriptions()), null, null, payment.Description);

		// The payment's location; a locked location below can still replace it.
		if (payment.LocationId > 0)
			location = Location.Cache.GetById(payment.LocationId);
		bool isLocationLocked = false;
		// The assignment inside the condition lets a locked location replace the payment's
		// location. The fields are locked only when TryGetLocked succeeds and returns a non-null
		// location.
		if (payment.Id < 0) isLocationLocked = Location.TryGetLocked(out Location locked) && (location = locked) != null;
		txtLocation.Sensitive = !isLocationLocked;
		btnLocation.Sensitive = !isLocationLocked;
		if (location != null) txtLocation.Text = location.Name;

		cboTurnoverType.Load(CashbookType.GetAll(), "Id", "Name", payment.TurnoverTypeId);
		cboPaymentType.Load(PaymentType.GetAllPairs(), "Key", "Value", (long) payment.TypeId);
		cboPaymentAccount.Load(PaymentAccount.GetAllPairs(), "Key", "Value", payment.PaymentAccountId);
		txtAmount.Text = Currency.ToEditString(payment.Quantity, PriceType.Purchase);
		algChooseMoney.Add(moneyPanel);
		moneyPanel.TotalChanged += TotalRowsPanel_TotalChanged;
		btnMoney.Active = BusinessDomain.AppConfiguration.LastChooseMoneyVisible;
		// The box starts checked only if it is enabled, the saved setting is on and the payment is
		// new. The call below can still clear it.
		chkPrintCashOrder.Active = chkPrintCashOrder.Sensitive && Addin.PrintCashOrder && payment.Id < 0;

		// This applies the turnover-type printing rule once, to the initial selection.
		cboTypes_Changed(cboTurnoverType, EventArgs.Empty);

		base.InitializeForm();
		InitializeFormStrings();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		btnOK.SetChildLabelText(Translator.GetString("OK"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));

		dlgEditNewCashBookPayment.Title = Translator.GetString("Add payment");
		lblDate.SetText(Translator.GetString("Date:"));
		lblPartner.SetText(Translator.GetString("Partner:"));
		lblDescription.SetText(Translator.GetString("Description:"));
		lblLocation.SetText(Translator.GetString("Location:"));
		lblTurnoverType.SetText(Translator.GetString("Turnover type:"));
		lblPaymentType.SetText(Translator.GetString("Payment type:"));
		lblPaymentAccount.SetText(Translator.GetString("Payment account:"));
		lblAmount.SetText(Translator.GetString("Amount:"));
		chkPrintCashOrder.Label = Translator.GetString("_Print Cash Order");
	}

	private void cboTypes_Changed(object o, EventArgs a)
	{
		var turnoverType = CashbookType.Cache.GetById(cboTurnoverType.GetSelectedValue<long>());
		// Purchase turnover types disable cash order printing. A missing turnover type gives null,
		// which compares unequal, so printing stays enabled.
		chkPrintCashOrder.Sensitive = turnoverType?.BaseType != TurnoverType.Purchase;
		if (!chkPrintCashOrder.Sensitive) chkPrintCashOrder.Active = false;
	}

	private void btnMoney_Toggled(object o, EventArgs a)
	{
		// Hiding the money panel and resizing to 10x10 shrinks the dialog to its minimum size.
		algChooseMoney.Visible = ((ToggleButton)o).Active;
		if (!algChooseMoney.Visible)
			dlgEditNewCashBookPayment.Resize(10, 10);
		// Saving the toggle state means the next dialog opens with the panel shown or hidden the
		// same way.
		BusinessDomain.AppConfiguration.LastChooseMoneyVisible = btnMoney.Active;
	}

	private void btnOK_Clicked(object o, EventArgs a)
	{
		// The name is looked up again if nothing was selected or the text was edited after a
		// selection. For example, if "Acme" is chosen and then changed to "Acme Ltd", the names
		// differ and "Acme Ltd" is looked up by its trimmed text.
		if (partner is null || partner.Name != txtPartner.Text)
		{
			partner = Partner.Cache.GetByName(txtPartner.Text.Trim());
			if (partner is null)
			{
				MessageError.ShowDialog(Translator.GetString("Please select existing partner."));
				txtPartner.GrabFocus();
				return;
			}
		}

		if (location is null || location.Name != txtLocation.Text)
		{
			location = Location.Cache.GetByName(txtLocation.Text.Trim());
			if (location is null)
			{
				MessageError.ShowDialog(Translator.GetString("Please select existing location."));
				txtLocation.GrabFocus();
				return;
			}
		}

		// The amount text is parsed as an expression. A zero or negative result is rejected.
		double quantity = Currency.ParseExpression(txtAmount.Text, PriceType.Purchase);
		if (quantity <= 0)
		{
			MessageError.ShowDialog(Translator.GetString("Please enter valid amount!"));
			txtAmount.GrabFocus();
			return;
		}

		// Fields are written only after every check has passed, so a rejected OK leaves the
		// payment unchanged.
		payment.Date = BusinessDomain.GetDateValue(txtDate.Text);
		payment.PartnerId = partner.Id;
		payment.Description = cbeDescriptions.Entry.Text;
		payment.LocationId = location.Id;
		payment.TurnoverTypeId = cboTurnoverType.GetSelectedValue<long>();
		payment.TypeId = (int) cboPaymentType.GetSelectedValue<long>();
		payment.PaymentAccountId = cboPaymentAccount.GetSelectedValue<long>();
		payment.Quantity = quantity;
		// This depends on TurnoverTypeId having been set above, since the sign is read from that
		// turnover type.
		payment.Sign = payment.TurnoverType.DefaultPaymentSign;
		// The checkbox state is remembered as the default for later dialogs.
		Addin.PrintCashOrder = chkPrintCashOrder.Active;

		dlgEditNewCashBookPayment.Respond(ResponseType.Ok);
	}

	private void btnCancel_Clicked(object o, EventArgs a)
	{
		dlgEditNewCashBookPayment.Respond(ResponseType.Cancel);
	}

	private void txtPartner_Selected(object o, EntryAutoCompleteSelectedEventArgs<Partner> a)
	{
		partner = a.SelectedEntity;
	}

	private void partner_Selected(object o, string arg)
	{
		partner = (Partner)o;
	}

	private void txtLocation_Selected(object o, EntryAutoCompleteSelectedEventArgs<Location> a)
	{
		location = a.SelectedEntity;
	}

	private void location_Selected(object o, string arg)
	{
		location = (Location)o;
	}

	private void TotalRowsPanel_TotalChanged(object o, EventArgs a)
	{
		// Each change in the money panel total overwrites the amount text.
		txtAmount.Text = Currency.ToEditString(moneyPanel.GetTotal(), PriceType.Purchase);
	}

}

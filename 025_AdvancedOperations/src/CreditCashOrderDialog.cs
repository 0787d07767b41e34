/*
 * Collects the fields of a credit cash order for printing. The fields are prefilled from either a
 * cash book entry or a payment, and the filled CreditCashOrder is handed back through GetDocument
 * after OK. Each constructor creates the document and calls Initialize, which loads the Glade
 * layout, before writing the number, date, description and amount into the entries. The put-on,
 * address, ID, issued-on and issued-by values are remembered in the add-in configuration:
 * InitializeForm loads them and btnOK_Clicked stores the new ones. A toggleable money panel can
 * compute the amount, and whether it shows is kept in the application configuration.
 */
using System;
using Gtk;
using Warehouse.AdvancedOperations.Business.Documents;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Glade;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;


internal sealed class CreditCashOrderDialog : DialogBase
{
	[Widget]
	private Dialog dlgPrintCreditCashOrder;
	[Widget]
	private Table tblMain;
	[Widget]
	private Label lblNumber;
	[Widget]
	private Label lblDate;
	[Widget]
	private Label lblPutOn;
	[Widget]
	private Label lblAddress;
	[Widget]
	private Label lblID;
	[Widget]
	private Label lblIssuedOn;
	[Widget]
	private Label lblBy;
	[Widget]
	private Label lblFor;
	[Widget]
	private Label lblAmount;
	[Widget]
	private Entry txtDate;
	[Widget]
	private Button btnDate;
	[Widget]
	private Entry txtNumber;
	[Widget]
	private Entry txtPutOn;
	[Widget]
	private ToggleButton tbtnMoney;
	[Widget]
	private Entry txtAddress;
	[Widget]
	private Entry txtID;
	[Widget]
	private Entry txtIssuedOn;
	[Widget]
	private Button btnIssuedOn;
	[Widget]
	private Entry txtBy;
	[Widget]
	private Entry txtFor;
	[Widget]
	private Entry txtAmount;
	[Widget]
	private Button btnDocument;
	[Widget]
	private Button btnCancel;

	private readonly CreditCashOrder document;
	/// <summary>
	/// Starts hidden. The tbtnMoney toggle shows or hides it, and its TotalChanged event overwrites
	/// the amount entry.
	/// </summary>
	private readonly ChooseMoneyPanel moneyPanel = new ChooseMoneyPanel(PriceType.SalePrice){Visible = false};

	public CreditCashOrderDialog(CashBookEntry entry)
	{
		document = new CreditCashOrder();
		// Initialize must run before the entries are written, because the [Widget] fields are only
		// bound when the Glade layout loads.
		Initialize();

		txtNumber.Text = Operation.GetFormattedOperationNumber(entry.Number);
		txtDate.Text = BusinessDomain.GetFormattedDate(entry.Date);
		txtFor.Text = entry.Description;
		// The entry amount is written as an edit string using purchase price formatting, the same
		// rules btnOK_Clicked uses to parse it back.
		txtAmount.Text = Currency.ToEditString(entry.Amount, PriceType.PurchasePrice);
	}

	public CreditCashOrderDialog(Payment payment)
	{
		document = new CreditCashOrder();
		Initialize();

		// For a payment, its OperationId is formatted as the order number.
		txtNumber.Text = Operation.GetFormattedOperationNumber(payment.OperationId);
		txtDate.Text = BusinessDomain.GetFormattedDate(payment.Date);
		txtFor.Text = payment.Description;
		txtAmount.Text = Currency.ToEditString(payment.Quantity, PriceType.PurchasePrice);
	}

	public override Dialog DialogControl
	{
		get
		{
			return dlgPrintCreditCashOrder;
		}
	}

	public CreditCashOrder GetDocument()
	{
		return document;
	}

	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, "ReportDialogs.glade", "dlgPrintCreditCashOrder");
		tbtnMoney.Image = FormHelper.LoadImage("Money.gif");

		btnDocument.SetChildImage(FormHelper.LoadImage("icon.printer.small.gif"));
		btnCancel.SetChildImage(FormHelper.LoadImage("Small.Icons.Cancel.gif"));
		dlgPrintCreditCashOrder.Icon = FormHelper.LoadImage("icon.receipt.small.gif").Pixbuf;

		// Each date entry gets the handlers that tie it to its date button.
		ChooseFieldHelper.AttachHandlers(txtDate, btnDate, DataField.CurrentDate);
		ChooseFieldHelper.AttachHandlers(txtIssuedOn, btnIssuedOn, DataField.CurrentDate);

		// Puts the panel in columns 0 to 2 and rows 8 to 9 of tblMain, filling in both directions
		// with no padding.
		tblMain.Attach(moneyPanel, 0u, 2u, 8u, 9u, 
			AttachOptions.Fill, AttachOptions.Fill, 0u, 0u);
		moneyPanel.TotalChanged += moneyPanel_TotalChanged;

		tbtnMoney.Active = BusinessDomain.AppConfiguration.LastChooseMoneyVisible;

		base.InitializeForm();
		InitializeFormStrings();

		// Runs after the base initialisation and the strings, and fills the entries with the
		// values the last OK stored.
		txtPutOn.Text = Addin.CreditCashOrderPutOn;
		txtAddress.Text = Addin.CreditCashOrderAddress;
		txtID.Text = Addin.CreditCashOrderID;
		txtIssuedOn.Text = Addin.CreditCashOrderIssuedOn;
		txtBy.Text = Addin.CreditCashOrderIssuedBy;
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		btnDocument.SetChildLabelText(Translator.GetString("_Print"));
		btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));

		dlgPrintCreditCashOrder.Title = Translator.GetString("Credit Cash Order");
		lblNumber.SetText(Translator.GetString("N°:"));
		lblDate.SetText(Translator.GetString("Date:"));
		lblPutOn.SetText(Translator.GetString("Put on:"));
		lblAddress.SetText(Translator.GetString("Address:"));
		lblID.SetText(Translator.GetString("ID:"));
		lblIssuedOn.SetText(Translator.GetString("Issued on:"));
		lblBy.SetText(Translator.GetString("By:"));
		lblFor.SetText(Translator.GetString("For:"));
		lblAmount.SetText(Translator.GetString("Amount:"));
	}

	private void tbtnMoney_Toggled(object o, EventArgs ea)
	{
		moneyPanel.Visible = tbtnMoney.Active;
		if (!moneyPanel.Visible)
		{
			// Hiding the panel asks for a 10×10 window, so the dialog shrinks to the smallest size
			// its remaining content allows.
			dlgPrintCreditCashOrder.Resize(10, 10);
		}
		BusinessDomain.AppConfiguration.LastChooseMoneyVisible = tbtnMoney.Active;
	}

	private void btnOK_Clicked(object o, EventArgs ea)
	{
		// Text fields are trimmed, the date is parsed through GetDateValue, and the amount is
		// parsed as an expression under purchase price rules.
		document.DocumentNumber = txtNumber.Text.Trim();
		document.Date = BusinessDomain.GetDateValue(txtDate.Text);
		document.PutOn = txtPutOn.Text.Trim();
		document.SupplierAddress = txtAddress.Text.Trim();
		document.ID = txtID.Text.Trim();
		document.IssuedOn = txtIssuedOn.Text.Trim();
		document.IssuedBy = txtBy.Text.Trim();
		document.For = txtFor.Text.Trim();
		document.TotalPlusVat = Currency.ParseExpression(txtAmount.Text, PriceType.PurchasePrice);

		// The trimmed header values are saved so the next dialog opens with them.
		Addin.CreditCashOrderPutOn = document.PutOn;
		Addin.CreditCashOrderAddress = document.SupplierAddress;
		Addin.CreditCashOrderID = document.ID;
		Addin.CreditCashOrderIssuedOn = document.IssuedOn;
		Addin.CreditCashOrderIssuedBy = document.IssuedBy;

		dlgPrintCreditCashOrder.Respond(ResponseType.Ok);
	}

	private void btnCancel_Clicked(object o, EventArgs ea)
	{
		dlgPrintCreditCashOrder.Respond(ResponseType.Cancel);
	}

	private void moneyPanel_TotalChanged(object o, EventArgs ea)
	{
		// Every total change from the panel replaces whatever was typed in the amount entry.
		txtAmount.Text = Currency.ToEditString(moneyPanel.GetTotal(), PriceType.PurchasePrice);
	}
}

/*
 * A Glade-based dialog that records a money audit. The user enters counted cash for a payment type
 * and account, the expected balance is fetched in the background, and the difference becomes a
 * Payment in MoneyAudit mode. InitializeForm fills the widgets from the pre-built payment and
 * wires change handlers: a type or account change re-queries the balance, and a counted-amount
 * change recomputes the difference. OK stays disabled until a balance has loaded. On OK the
 * payment is filled in and the dialog responds Ok, leaving callers to read GetPayment and
 * ShouldPrintCashOrder.
 */
using System;
using System.Linq;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Configuration = Warehouse.AdvancedOperations.Business.Configuration;

internal sealed class NewMoneyAuditDialog : DialogBase
{
    /// <summary>
    /// Holds the locked location when one is found, or the location resolved from the typed name on
    /// OK; null means none has been chosen yet.
    /// </summary>
    private Location location;

    [Widget]
    private Gtk.Dialog dlgNewMoneyAudit;
    [Widget]
    private Gtk.Label lblDate;
    [Widget]
    private Gtk.Entry txtDate;
    [Widget]
    private Gtk.Button btnDate;
    [Widget]
    private Gtk.Label lblDescription;
    [Widget]
    private Gtk.ComboBoxEntry cbeDescription;
    [Widget]
    private Gtk.Label lblLocation;
    [Widget]
    private Gtk.Entry txtLocation;
    [Widget]
    private Gtk.Button btnLocation;
    [Widget]
    private Gtk.Label lblPaymentType;
    [Widget]
    private Gtk.ComboBox cboPaymentType;
    [Widget]
    private Gtk.Label lblPaymentAccount;
    [Widget]
    private Gtk.ComboBox cboPaymentAccount;
    [Widget]
    private Gtk.Label lblExpectedAmount;
    [Widget]
    private Gtk.Label lblExpectedAmountValue;
    [Widget]
    private Gtk.Label lblDifferenceAmount;
    [Widget]
    private Gtk.Label lblDifferenceAmountValue;
    [Widget]
    private Gtk.Label lblCountedAmount;
    [Widget]
    private Gtk.Entry txtCountedAmount;
    [Widget]
    private Gtk.ToggleButton btnCountedMoney;
    [Widget]
    private Gtk.Alignment algMoneyPanel;
    [Widget]
    private Gtk.CheckButton chkPrintCashOrder;
    [Widget]
    private Gtk.Button btnOK;
    [Widget]
    private Gtk.Button btnCancel;

    public override Gtk.Dialog DialogControl
    {
        get { return dlgNewMoneyAudit; }
    }

    public Payment GetPayment()
    {
        return newPayment;
    }

    public bool ShouldPrintCashOrder()
    {
        return chkPrintCashOrder.Active;
    }

    protected override void InitializeForm()
    {
        this.LoadLocalGlade(StringResolver.ResolveString(-1290968953), "frmNewMoneyAudit.glade");

        btnCountedMoney.Image = FormHelper.LoadImage("Images.list_show.png");
        btnOK.SetChildImage(FormHelper.LoadImage("Images.ok.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("Images.cancel.png"));
        dlgNewMoneyAudit.Icon = FormHelper.LoadLocalImage("Images.new_money_audit.png").Pixbuf;

        txtDate.Text = BusinessDomain.GetFormattedDate(newPayment.Date);
        ChooseFieldHelper.AttachHandlers(txtDate, btnDate, DataField.Date, null, null);
        ChooseFieldHelper.AttachHandlers(txtLocation, btnLocation, DataField.FromLocationName, null, null);
        // The payment's own description is listed first, followed by recent descriptions; Union
        // drops any repeat of it.
        cbeDescription.Load(new [] {newPayment.Description}.Union(Payment.GetRecentDescriptions()), null, null, newPayment.Description);

        var lockLocation = false;
        // Only a new payment, one with a negative Id, looks for a locked location; when one is
        // locked, the location entry and button are disabled.
        if (newPayment.Id < 0) lockLocation = Location.TryGetLocked(out location);
        txtLocation.Sensitive = !lockLocation;
        btnLocation.Sensitive = !lockLocation;
        if (location != null) txtLocation.Text = location.Name;

        cboPaymentType.Load(PaymentType.GetAllPairs(), "Key", "Value", (long) newPayment.TypeId);
        cboPaymentType.Changed += OnPaymentTypeChanged;
        cboPaymentAccount.Load(PaymentAccount.GetAllPairs(), "Key", "Value", newPayment.PaymentAccountId);
        // Changing the account, like changing the type, starts a fresh background balance query.
        cboPaymentAccount.Changed += (sender, e) => RefreshBalance();
        txtCountedAmount.Text = Currency.ToEditString(newPayment.Quantity, PriceType.Common);
        txtCountedAmount.Changed += OnCountedAmountChanged;
        // The count panel starts hidden, and when its total changes it writes that total into the
        // counted-amount entry.
        algMoneyPanel.Add(chooseMoneyPanel);
        chooseMoneyPanel.TotalChanged += OnMoneyTotalChanged;
        btnCountedMoney.Active = BusinessDomain.AppConfiguration.LastChooseMoneyVisible;
        // Print cash order is preselected only when the checkbox is enabled and the add-in setting
        // is on.
        chkPrintCashOrder.Active = chkPrintCashOrder.Sensitive && Configuration.Addin.PrintCashOrder;

        base.InitializeForm();
        InitializeFormStrings();
        // OK stays disabled until a balance result reaches UpdateAmounts, which enables it.
        btnOK.Sensitive = false;
        RefreshBalance();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        btnOK.SetChildLabelText(Translator.GetString("new_money_audit.ok_button"));
        btnCancel.SetChildLabelText(Translator.GetString("new_money_audit.cancel_button"));
        dlgNewMoneyAudit.Title = Translator.GetString("new_money_audit.dialog.title");
        lblDate.SetText(Translator.GetString("new_money_audit.date_label"));
        lblDescription.SetText(Translator.GetString("new_money_audit.description_label"));
        lblLocation.SetText(Translator.GetString("new_money_audit.location_label"));
        lblPaymentType.SetText(Translator.GetString("new_money_audit.payment_type_label"));
        lblPaymentAccount.SetText(Translator.GetString("new_money_audit.payment_account_label"));
        lblExpectedAmount.SetText(Translator.GetString("new_money_audit.expected_amount_label"));
        lblDifferenceAmount.SetText(Translator.GetString("new_money_audit.difference_amount_label"));
        lblCountedAmount.SetText(Translator.GetString("new_money_audit.counted_amount_label"));
        chkPrintCashOrder.Label = Translator.GetString("new_money_audit.print_cash_order");
    }

    private void RefreshBalance()
    {
        // LoadBalance runs through DataHelper.FireAndForget and touches widgets only inside
        // ComponentHelper.Invoke blocks.
        DataHelper.FireAndForget(LoadBalance);
    }

    private void LoadBalance()
    {
        var paymentTypeId = 0L;
        var paymentAccountId = 0L;
        // Each query takes a ticket from balanceRequest, and a result whose ticket is no longer
        // current is discarded. For example, if queries 1 and 2 are both in flight, query 1's
        // result finds balanceRequest at 2 and is ignored.
        var request = 0;
        ComponentHelper.Invoke(() =>
        {
            lblExpectedAmountValue.SetText("-");
            lblDifferenceAmountValue.SetText("-");
            balanceLoaded = false;
            btnOK.Sensitive = false;
            request = ++balanceRequest;
            paymentTypeId = (long) cboPaymentType.GetSelectedValue();
            paymentAccountId = (long) cboPaymentAccount.GetSelectedValue();
        }, true, true);
        // Uses the ids captured by the first Invoke block, so that block must have run before this
        // call.
        var balance = PaymentAccount.GetCurrentBalance(paymentAccountId, paymentTypeId);
        ComponentHelper.Invoke(() =>
        {
            if (request != balanceRequest) return;
            expectedBalance = balance;
            balanceLoaded = true;
            UpdateAmounts();
        }, false, false);
    }

    private void UpdateAmounts()
    {
        // The counted text is parsed as an expression. The difference is counted minus expected,
        // rounded for display: counted 120 and expected 100 shows 20.
        var countedBalance = Currency.ParseExpression(txtCountedAmount.Text, PriceType.Common);
        lblExpectedAmountValue.SetText(Currency.ToString(expectedBalance, PriceType.Presentation));
        lblDifferenceAmountValue.SetText(Currency.ToString(Currency.Round(countedBalance - expectedBalance, PriceType.Presentation), PriceType.Presentation));
        btnOK.Sensitive = balanceLoaded;
    }

    private void btnMoney_Toggled(object o, EventArgs @as)
    {
        chooseMoneyPanel.Visible = ((Gtk.ToggleButton) o).Active;
        // Requesting 10x10 lets the dialog shrink back to its minimum size once the panel is
        // hidden.
        if (!chooseMoneyPanel.Visible) dlgNewMoneyAudit.Resize(10, 10);
        BusinessDomain.AppConfiguration.LastChooseMoneyVisible = btnCountedMoney.Active;

    }

    private void btnOK_Clicked(object o, EventArgs @as)
    {
        // When no location was locked or resolved earlier, the typed name is trimmed and looked up
        // in the cache; an unknown name shows an error and keeps the dialog open.
        if (location == null)
        {
            location = Location.Cache.GetByName(txtLocation.Text.Trim());
            if (location == null)
            {
                MessageError.ShowDialog(Translator.GetString("exceptions.select_location"), ErrorSeverity.Medium, null, MessageButtons.Ok);
                txtLocation.GrabFocus();
                return;
            }
        }

        // Holds the rounded difference between counted and expected, not the counted amount
        // itself.
        var countedBalance = Currency.Round(Currency.ParseExpression(txtCountedAmount.Text, PriceType.Common) - expectedBalance, PriceType.Presentation);
        newPayment.Date = BusinessDomain.GetDateValue(txtDate.Text);
        newPayment.Description = cbeDescription.Entry.Text;
        newPayment.LocationId = location.Id;
        newPayment.TypeId = (int) (long) cboPaymentType.GetSelectedValue();
        newPayment.PaymentAccountId = (long) cboPaymentAccount.GetSelectedValue();
        // The sign of the difference goes to Sign and its magnitude to Quantity; a positive
        // difference gets turnover type 7, while zero or negative gets 5. Example: counted 95 and
        // expected 100 gives -5, so Sign -1, Quantity 5, turnover type 5.
        newPayment.Sign = Math.Sign(countedBalance);
        newPayment.Quantity = Math.Abs(countedBalance);
        newPayment.TurnoverTypeId = newPayment.Sign > 0 ? 7 : 5;

        // A non-zero difference needs Yes to the confirmation, and any other answer returns with
        // the dialog still open; the payment fields set above keep their new values.
        if (!Number.IsZero(countedBalance) &&
            Message.ShowQuestionDialog(Translator.GetString("new_money_audit.already_entered_money_message"),
                Translator.GetString("new_money_audit.already_entered_money_secondary_message"), string.Empty,
                "Images.new_money_audit.png", MessageButtons.Yes | MessageButtons.No) != Gtk.ResponseType.Yes) return;

        // The checkbox choice is saved as the add-in default only when the audit is accepted.
        Configuration.Addin.PrintCashOrder = chkPrintCashOrder.Active;
        dlgNewMoneyAudit.Respond(Gtk.ResponseType.Ok);
    }

    private void btnCancel_Clicked(object o, EventArgs @as)
    {
        dlgNewMoneyAudit.Respond(Gtk.ResponseType.Cancel);
    }

    private void OnPaymentTypeChanged(object sender, EventArgs e)
    {
        RefreshBalance();
    }

    private void OnCountedAmountChanged(object sender, EventArgs e)
    {
        UpdateAmounts();
    }

    private void OnMoneyTotalChanged(object sender, EventArgs e)
    {
        // Setting the text fires the entry's Changed handler, so the difference is recomputed as
        // well.
        txtCountedAmount.Text = Currency.ToEditString(chooseMoneyPanel.GetTotal(), PriceType.Common);
    }

    /// <summary>
    /// Stays hidden until the counted-money toggle shows it.
    /// </summary>
    private readonly ChooseMoneyPanel chooseMoneyPanel = new ChooseMoneyPanel(PriceType.Common) {Visible = false};
    /// <summary>
    /// Created in the constructor with partner 1 and MoneyAudit mode. InitializeForm reads its
    /// date, description, type, account and quantity, so it must exist before form setup.
    /// </summary>
    private readonly Payment newPayment;
    private double expectedBalance;
    private bool balanceLoaded;
    /// <summary>
    /// Incremented for each balance query; LoadBalance compares its ticket against this value to
    /// drop stale results.
    /// </summary>
    private int balanceRequest;

    public NewMoneyAuditDialog()
    {
        newPayment = new Payment {PartnerId = 1, Mode = PaymentMode.MoneyAudit};
        Initialize();
    }
}

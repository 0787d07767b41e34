/*
 * Adds an invoice section to the payment dialog: a partner-picking button, a "Personal printer"
 * check box, an "Internal invoice" check box and a copy-count spinner. Initialize must run first,
 * because it stores the operation and builds every widget. The check boxes and the spinner write
 * straight into application configuration, and PrepareSettings later copies the chosen partner and
 * copy options into the payment settings. Picking a different partner rewrites the operation's
 * partner and reapplies price rules. It then raises OperationTotalChanged so the host can refresh
 * totals.
 */
using System;
using Gdk;
using Gtk;
using HBox = Gtk.HBox;
using VBox = Gtk.VBox;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Widget = Gtk.Widget;
using Warehouse.Component.Documenting;
using PresentationStrings = Warehouse.Presentation.Resources.Strings;

[Mono.Addins.Extension("/Warehouse/Presentation/PaymentWidget")]
internal sealed class InvoiceReceiptPaymentWidget : IPaymentWidget
{
    #region Fields

    /// <summary>
    /// The label sits inside the invoice button; ShowPartner rewrites its markup whenever the
    /// partner changes.
    /// </summary>
    private readonly WrapLabel label = new WrapLabel
    {
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>
    /// The partner chosen for the invoice. Null means none is chosen, which also lets partially
    /// paid sales be saved.
    /// </summary>
    private Partner partner;
    private Operation operation;
    private Button buttonInvoice;
    private CheckButton chcInPaymentExternalCopy;
    private HBox invoiceExternalCopy;
    private CheckButton chcExternalCopy;
    private SpinButton spinInvoiceCopyCount;
    /// <summary>
    /// Records whether the button may appear at all, apart from the check box, so that toggling the
    /// box can show it again.
    /// </summary>
    private bool invoiceButtonVisible;
    private VBox mainWidget;

    #endregion

    #region Constructors

    public InvoiceReceiptPaymentWidget()
    {
    }

    #endregion

    #region Properties

    public int Order
    {
        get { return 1; }
    }

    public Widget MainWidget
    {
        // The host gets the button as the main widget, while visibility is tied to the container
        // holding the check boxes.
        get { return buttonInvoice; }
    }

    public Widget VisibilityWidget
    {
        get { return mainWidget; }
    }

    public bool AllowPartiallyPaidSalesToBeSaved
    {
        get { return partner == null; }
    }

    #endregion

    #region Events

    public event System.Action OperationTotalChanged;

    #endregion

    #region Methods

    public void Initialize(Operation o)
    {
        operation = o;

        // show invoice button
        buttonInvoice = new Button();
        buttonInvoice.Clicked += ButtonInvoice_Clicked;
        buttonInvoice.Add(label);
        label.Show();
        // The button qualifies only when a cash receipt printer or customer order printer exists
        // and the operation allows cash receipts. Its type must be neither a loyalty card request
        // nor a value voucher input, and the user must have the right to change the partner when
        // printing invoices.
        buttonInvoice.Visible = (BusinessDomain.DeviceManager.CashReceiptPrinterDriver != null || BusinessDomain.DeviceManager.CustomerOrderPrinter != null)
                && o.AllowCashReceipt
                && !o.OperationType.IsIn(OperationType.LoyaltyCardRequest, OperationType.ValueVoucherInput)
                && BusinessDomain.RestrictionTree.HasAccess(PresentationStrings.AllowChangePartnerWhenPrintingInvoice);

        // An operation that already has child documents never offers the button, even if the check
        // box is toggled later.
        bool hasChildDocuments = o.GetAllChildDocuments(true).Count > 0;

        invoiceButtonVisible = buttonInvoice.Visible && !hasChildDocuments;

        // The hide happens after eligibility is stored, so a button hidden only by the
        // configuration switch can still be brought back by the check box.
        if (!BusinessDomain.AppConfiguration.ShowInPaymentPrintInvoiceReceipt || hasChildDocuments)
            buttonInvoice.Hide();

        ConfigurationHolder config = BusinessDomain.AppConfiguration;
        VBox content = new VBox { Spacing = 2 };
        mainWidget = content;

        // chebox for External copy
        chcInPaymentExternalCopy = new CheckButton
        {
            Label = Translator.GetString("Personal printer"),
            Active = config.ShowInPaymentPrintInvoiceReceipt
        };
        // The outer box starts from ShowInPaymentPrintInvoiceReceipt. Toggling it writes that
        // setting back and enables or disables the nested controls.
        chcInPaymentExternalCopy.Toggled += ToggleRButtonChanged;
        chcInPaymentExternalCopy.Show();
        content.PackStart(chcInPaymentExternalCopy, false, false, 0);

        // Container for CheckBox and Spin Button
        invoiceExternalCopy = new HBox { Spacing = 4 };

        // CehckBox Eksterna kopija
        Alignment alignment = new Alignment(0.0f, 0.5f, 1.0f, 1.0f)
        {
            LeftPadding = 20
        };
        // Starts from ShowInPaymentPrintInvoiceCopy and is enabled only while the outer box is on.
        chcExternalCopy = new CheckButton
        {
            Label = Translator.GetString("Internal invoice"),
            Active = config.ShowInPaymentPrintInvoiceCopy,
            Sensitive = config.ShowInPaymentPrintInvoiceReceipt
        };

        // CheclBox Eksterna kopija priklucana chekboksu
        chcExternalCopy.Toggled += OnButtonToggledExternalCopy;
        chcExternalCopy.Show();
        alignment.Add(chcExternalCopy);
        alignment.ShowAll();
        invoiceExternalCopy.PackStart(alignment, false, false, 0);

        // SpinButton Br. kopija
        spinInvoiceCopyCount = new SpinButton(1, 100, 1)
        {
            Value = config.ShowInPaymentPrintInvoiceCopyCount,
            Sensitive = config.ShowInPaymentPrintInvoiceCopy && config.ShowInPaymentPrintInvoiceReceipt
        };

        // The range is 1 to 100 in steps of 1. Each change is saved to configuration at once, so
        // PrepareSettings reads the latest count. The spinner is enabled only while both boxes are
        // on.
        spinInvoiceCopyCount.ValueChanged += (o1, e) => BusinessDomain.AppConfiguration
                .ShowInPaymentPrintInvoiceCopyCount = spinInvoiceCopyCount.ValueAsInt;

        spinInvoiceCopyCount.Show();
        invoiceExternalCopy.PackEnd(spinInvoiceCopyCount, false, false, 0);

        invoiceExternalCopy.ShowAll();
        content.PackStart(invoiceExternalCopy, false, false, 0);

        content.ShowAll();
        ShowPartner();
    }

    private void ButtonInvoice_Clicked(object sender, EventArgs e)
    {
        // A valid license is required before partner selection; otherwise an error is shown and
        // nothing changes.
        LicenseStatusConsumer manager = LicenseStatusConsumer.GetInstance();
        if (manager?.Status != LicenseConsumerStatus.Correct)
        {
            LicenseManager.ShowErrorDialog(Translator.GetString("The License not found!"));
            return;
        }

        Partner partner;
        // The dialog starts from the operation's current partner. Cancelling yields null, which
        // clears any earlier choice.
        using (ChooseNewPartner chooseNewPartner = new ChooseNewPartner(Partner.Cache.GetById(operation.PartnerId)))
            partner = chooseNewPartner.Run() == ResponseType.Ok ? chooseNewPartner.Selected : null;

        this.partner = partner;
        ShowPartner();

        // Operation fields change only when a different partner is picked; picking the same
        // partner only updates the caption.
        if (partner != null && partner.Id != operation.PartnerId)
        {
            Partner oldPartner = Partner.Cache.GetById(operation.PartnerId);
            operation.PartnerId = partner.Id;
            operation.PartnerName = partner.Name;
            operation.PartnerName2 = partner.Name2;

            // The callback asks the user, and the price fix runs only on Yes.
            operation.ReapplyPriceRulesOnPartnerChanged(oldPartner, (line1, fixPricesAction) =>
            {
                if (Message.ShowQuestionDialog(Translator.GetString(PresentationStrings.QuestionDefaultPriceDescriptionDialog), line1, string.Empty, PresentationStrings.Yes) == ResponseType.Yes)
                    fixPricesAction();
            });

            // Raised only after a real partner change.
            OperationTotalChanged?.Invoke();
        }
    }

    private void ToggleRButtonChanged(object sender, EventArgs e)
    {
        BusinessDomain.AppConfiguration.ShowInPaymentPrintInvoiceReceipt = chcInPaymentExternalCopy.Active;
        // Example: with the box on and the button eligible, the button shows. Turning the box off
        // hides it and drops the chosen partner, so PrepareSettings passes null.
        buttonInvoice.Visible = chcInPaymentExternalCopy.Active && invoiceButtonVisible;
        chcExternalCopy.Sensitive = chcInPaymentExternalCopy.Active;
        spinInvoiceCopyCount.Sensitive = chcInPaymentExternalCopy.Active && chcExternalCopy.Active;

        if (!buttonInvoice.Visible)
            partner = null;
    }

    private void OnButtonToggledExternalCopy(object o, EventArgs e)
    {
        BusinessDomain.AppConfiguration.ShowInPaymentPrintInvoiceCopy = chcExternalCopy.Active;
        spinInvoiceCopyCount.Sensitive = chcExternalCopy.Active && chcInPaymentExternalCopy.Active;
    }

    private void ShowPartner()
    {
        string caption;
        if (partner != null)
            caption = Translator.GetString("Personal and ") + (string) new PangoStyle
                    {
                        Text = partner.Name,
                        Bold = true,
                        Size = PangoStyle.TextSize.Large
                    };
        else
            caption = (string) new PangoStyle
                {
                    Text = Translator.GetString("Personal"),
                    Size = PangoStyle.TextSize.Large
                };

        label.Markup = caption;
        // If the label was already touch-friendly, the flag is cleared and the treatment is
        // applied again to the new markup.
        if (ComponentHelper.GetIsTouchFriendly(label))
        {
            ComponentHelper.SetIsTouchFriendly(label, false);
            ComponentHelper.MakeTouchFriendly(label);
        }
    }

    public void PrepareSettings(PaymentSettings o)
    {
        // The copy options come from configuration rather than from the widgets. The two agree
        // because every toggle and spinner change writes through.
        o.InvoiceReceiptPartner = partner;
        o.PrintInvoiceCopy = BusinessDomain.AppConfiguration.ShowInPaymentPrintInvoiceCopy;
        o.InvoiceCopyCount = BusinessDomain.AppConfiguration.ShowInPaymentPrintInvoiceCopyCount;
    }

    #endregion
}

/*
 * Builds and runs a Gtk dialog that edits the shared HotelLinkConfiguration.Addin settings object.
 * The constructor loads the layout, sets the texts and copies the stored settings into the
 * widgets. Picking a hotel system type decides which fields, buttons and notebook page are shown.
 * The two enable checkboxes decide which widgets can be edited. SaveSettings copies the widgets
 * back into the settings and checks them. It is called with confirm false before each sub-editor
 * opens, and with confirm true from OK, which is the only path that persists the configuration,
 * reinitializes payment processors and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Each field marked with WidgetAttribute is filled from the glade layout in InitializeForm. No
/// widget field may be used before that load has run.
/// </summary>
internal sealed class HotelLinkSetupDialog : DialogBase
{
    [WidgetAttribute]
    private Gtk.Dialog dlgHotelLinkSetup;
    [WidgetAttribute]
    private Gtk.Button btnOK;
    [WidgetAttribute]
    private Gtk.Button btnCancel;
    [WidgetAttribute]
    private Gtk.Label lblHotelSystemType;
    [WidgetAttribute]
    private Gtk.ComboBox cboHotelSystemType;
    [WidgetAttribute]
    private Gtk.Notebook nbkFunctions;
    [WidgetAttribute]
    private Gtk.Label lblSendBills;
    [WidgetAttribute]
    private Gtk.CheckButton chkSendBillsEnabled;
    [WidgetAttribute]
    private Gtk.Label lblServer;
    [WidgetAttribute]
    private Gtk.Entry txtServer;
    [WidgetAttribute]
    private Gtk.Label lblPort;
    [WidgetAttribute]
    private Gtk.SpinButton spnPort;
    [WidgetAttribute]
    private Gtk.Label lblAccessKey;
    [WidgetAttribute]
    private Gtk.Entry txtAccessKey;
    [WidgetAttribute]
    private Gtk.Label lblAccessSecret;
    [WidgetAttribute]
    private Gtk.Entry txtAccessSecret;
    [WidgetAttribute]
    private Gtk.Label lblPaymentType;
    [WidgetAttribute]
    private Gtk.Entry txtPaymentType;
    [WidgetAttribute]
    private Gtk.Button btnPaymentType;
    [WidgetAttribute]
    private Gtk.Label lblNumberOfReceiptCopies;
    [WidgetAttribute]
    private Gtk.ComboBox cboNumberOfReceiptCopies;
    [WidgetAttribute]
    private Gtk.Button btnEditSelectedService;
    [WidgetAttribute]
    private Gtk.Button btnEditItemGroupToAccountingCategoriesMap;
    [WidgetAttribute]
    private Gtk.Button btnEditSelectedOutlet;
    [WidgetAttribute]
    private Gtk.Alignment algSendBillsDescription;
    [WidgetAttribute]
    private Gtk.Label lblPrintCashReceipts;
    [WidgetAttribute]
    private Gtk.CheckButton chkPrintCashReceiptsEnabled;
    [WidgetAttribute]
    private Gtk.Label lblXMLInvoicesFolder;
    [WidgetAttribute]
    private Gtk.Entry txtXMLInvoicesFolder;
    [WidgetAttribute]
    private Gtk.Button btnXMLInvoicesFolder;
    [WidgetAttribute]
    private Gtk.Label lblSoftwareBaseFolder;
    [WidgetAttribute]
    private Gtk.Entry txtSoftwareBaseFolder;
    [WidgetAttribute]
    private Gtk.Button btnSoftwareBaseFolder;
    [WidgetAttribute]
    private Gtk.Frame frmPaymentTypesMapping;
    [WidgetAttribute]
    private Gtk.Label lblPaymentTypesMapping;
    [WidgetAttribute]
    private Gtk.Label lblCashPayment;
    [WidgetAttribute]
    private Gtk.Entry txtCashPayment;
    [WidgetAttribute]
    private Gtk.CheckButton chkPrintWhenCashUsed;
    [WidgetAttribute]
    private Gtk.Label lblBankPayment;
    [WidgetAttribute]
    private Gtk.Entry txtBankPayment;
    [WidgetAttribute]
    private Gtk.CheckButton chkPrintWhenBankUsed;
    [WidgetAttribute]
    private Gtk.Label lblCardPayment;
    [WidgetAttribute]
    private Gtk.Entry txtCardPayment;
    [WidgetAttribute]
    private Gtk.CheckButton chkPrintWhenCardUsed;
    [WidgetAttribute]
    private Gtk.Label lblCouponPayment;
    [WidgetAttribute]
    private Gtk.Entry txtCouponPayment;
    [WidgetAttribute]
    private Gtk.CheckButton chkPrintWhenCouponUsed;
    [WidgetAttribute]
    private Gtk.Frame frmVATGroupsMapping;
    [WidgetAttribute]
    private Gtk.Label lblVATGroupsMapping;
    [WidgetAttribute]
    private Gtk.Label lblVATGroupA;
    [WidgetAttribute]
    private Gtk.Entry txtVATGroupA;
    [WidgetAttribute]
    private Gtk.Label lblVATGroupB;
    [WidgetAttribute]
    private Gtk.Entry txtVATGroupB;
    [WidgetAttribute]
    private Gtk.Label lblVATGroupC;
    [WidgetAttribute]
    private Gtk.Entry txtVATGroupC;
    [WidgetAttribute]
    private Gtk.Label lblVATGroupD;
    [WidgetAttribute]
    private Gtk.Entry txtVATGroupD;
    [WidgetAttribute]
    private Gtk.Alignment algPrintCashReceiptsDescription;
    /// <summary>
    /// Holds the payment types chosen for bill sending. Null means the payment type entry was
    /// edited by hand since the last pick or load. In that case SaveSettings rebuilds the list from
    /// the entry text.
    /// </summary>
    private PaymentType[] selectedPaymentTypes;
    /// <summary>
    /// Everything is built from base.Initialize, so a new instance is ready to run with the stored
    /// settings already shown.
    /// </summary>
    public HotelLinkSetupDialog()
    {
        base.Initialize();
    }
    /// <summary>
    /// Hands the base class the glade-loaded dialog, which is the window that gets run and receives
    /// the OK or Cancel response.
    /// </summary>
    public override Dialog DialogControl
    {
        get
        {
            return dlgHotelLinkSetup;
        }
    }
    protected override void InitializeForm()
    {
        // Binds the glade widgets to the fields above. The icon, button images, strings and
        // bindings that follow all touch those fields, so this call must come first.
        ComponentHelper.LoadLocalGlade(this, StringResolver.ResolveString(-1290980295), StringResolver.ResolveString(-1290980229));
        dlgHotelLinkSetup.Icon = FormHelper.LoadImage(StringResolver.ResolveString(-1290942923)).Pixbuf;
        btnOK.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290942948)));
        btnCancel.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290942871)));
        // The base form setup runs after the icon and button images are set. Texts and settings
        // bindings come after it, so they work on the fully initialized form.
        base.InitializeForm();
        InitializeFormStrings();
        BindSettings();
        // OK closes the dialog only through OnOkClicked, after validation and saving. Cancel
        // responds at once and writes nothing, although a sub-editor may already have changed the
        // in-memory settings.
        btnOK.Clicked += this.OnOkClicked;
        btnCancel.Clicked += (sender, e) =>
        {
            dlgHotelLinkSetup.Respond(ResponseType.Cancel);
        };
    }
    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgHotelLinkSetup.Title = Translator.GetString(StringResolver.ResolveString(-1290983216));
        // These are only the default captions. OnHotelSystemTypeChanged may later replace the
        // server, key, secret and folder captions with labels supplied by the selected processor.
        lblHotelSystemType.SetText(Translator.GetString(StringResolver.ResolveString(-1290980285), StringResolver.ResolveString(-1290989235)));
        lblSendBills.SetText(Translator.GetString(StringResolver.ResolveString(-1290979922)));
        chkSendBillsEnabled.Label = Translator.GetString(StringResolver.ResolveString(-1290972566));
        lblServer.SetText(Translator.GetString(StringResolver.ResolveString(-1290979905)));
        lblPaymentType.SetText(Translator.GetString(StringResolver.ResolveString(-1290975193)));
        lblNumberOfReceiptCopies.SetText(Translator.GetString(StringResolver.ResolveString(-1290979955)));
        // The explanatory note is created in code as an italic wrapping label and added to its
        // placeholder alignment. It is shown explicitly because it is added after the layout was
        // loaded.
        var sendBillsNote = new WrapLabel
        {
            Markup = (string)new PangoStyle
            {
                Italic = true,
                Text = string.Format(StringResolver.ResolveString(-1290942521), Translator.GetString(StringResolver.ResolveString(-1290942677)), Translator.GetString(StringResolver.ResolveString(-1290979939)), Translator.GetString(StringResolver.ResolveString(-1290979895)), Translator.GetString(StringResolver.ResolveString(-1290980029)))
            }
        };
        sendBillsNote.Show();
        algSendBillsDescription.Add(sendBillsNote);
        lblPrintCashReceipts.SetText(Translator.GetString(StringResolver.ResolveString(-1290980658)));
        chkPrintCashReceiptsEnabled.Label = Translator.GetString(StringResolver.ResolveString(-1290972566));
        lblPaymentTypesMapping.SetText(Translator.GetString(StringResolver.ResolveString(-1290980656)));
        // The four payment mapping captions share one translated format string. Only the base
        // payment type name passed in differs.
        lblCashPayment.SetText(string.Format(Translator.GetString(StringResolver.ResolveString(-1290980812), StringResolver.ResolveString(-1290980849)), PaymentType.GetBasePaymentTypeName(BasePaymentType.Cash)));
        lblBankPayment.SetText(string.Format(Translator.GetString(StringResolver.ResolveString(-1290980812), StringResolver.ResolveString(-1290980849)), PaymentType.GetBasePaymentTypeName(BasePaymentType.Bank)));
        lblCardPayment.SetText(string.Format(Translator.GetString(StringResolver.ResolveString(-1290980812), StringResolver.ResolveString(-1290980849)), PaymentType.GetBasePaymentTypeName(BasePaymentType.Card)));
        lblCouponPayment.SetText(string.Format(Translator.GetString(StringResolver.ResolveString(-1290980812), StringResolver.ResolveString(-1290980849)), PaymentType.GetBasePaymentTypeName(BasePaymentType.Coupon)));
        chkPrintWhenCashUsed.Label = Translator.GetString(StringResolver.ResolveString(-1290980840));
        chkPrintWhenBankUsed.Label = Translator.GetString(StringResolver.ResolveString(-1290980840));
        chkPrintWhenCardUsed.Label = Translator.GetString(StringResolver.ResolveString(-1290980840));
        chkPrintWhenCouponUsed.Label = Translator.GetString(StringResolver.ResolveString(-1290980840));
        lblVATGroupsMapping.SetText(Translator.GetString(StringResolver.ResolveString(-1290980792)));
        lblVATGroupA.SetText(Translator.GetString(StringResolver.ResolveString(-1290980783)) + StringResolver.ResolveString(-1290980447));
        lblVATGroupB.SetText(Translator.GetString(StringResolver.ResolveString(-1290980783)) + StringResolver.ResolveString(-1290980421));
        lblVATGroupC.SetText(Translator.GetString(StringResolver.ResolveString(-1290980783)) + StringResolver.ResolveString(-1290980467));
        lblVATGroupD.SetText(Translator.GetString(StringResolver.ResolveString(-1290980783)) + StringResolver.ResolveString(-1290980473));
        var printReceiptsNote = new WrapLabel()
        {
            Markup = (string)new PangoStyle
            {
                Italic = true,
                Text = string.Format(StringResolver.ResolveString(-1290980455), Translator.GetString(StringResolver.ResolveString(-1290942677)), Translator.GetString(StringResolver.ResolveString(-1290979939)), Translator.GetString(StringResolver.ResolveString(-1290980377)))
            }
        };
        printReceiptsNote.Show();
        algPrintCashReceiptsDescription.Add(printReceiptsNote);
        btnOK.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290943061)));
        btnCancel.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290943042)));
    }
    protected void BindSettings()
    {
        // Reads and later writes the single shared configuration instance. Edits made through
        // SaveSettings therefore land on the same object that OnOkClicked saves.
        var settings = HotelLinkConfiguration.Addin;
        var types = PaymentProcessorProvider.GetCurrent().GetProcessorTypes();
        // Fills the combo with the processor types available from the current provider. It selects
        // the one whose link type matches the stored type.
        cboHotelSystemType.Load(types, null, StringResolver.ResolveString(-1290980504), true);
        cboHotelSystemType.SetSelection(types.IndexOf(type => type.GetLinkType() == settings.Type));
        // The Changed handler is attached only after the initial selection is set. It is then
        // called once by hand so visibility and labels match the loaded type.
        cboHotelSystemType.Changed += this.OnHotelSystemTypeChanged;
        OnHotelSystemTypeChanged(null, null);
        chkSendBillsEnabled.Active = settings.SendBillsEnabled;
        chkSendBillsEnabled.Toggled += this.OnSendBillsToggled;
        // Called once with null arguments so widget sensitivity matches the loaded checkbox state,
        // before any toggle happens.
        OnSendBillsToggled(null, null);
        txtServer.Text = settings.Server;
        spnPort.Value = settings.Port;
        txtAccessKey.Text = settings.AccessKey;
        txtAccessSecret.Text = settings.AccessSecret;
        // Stored ids that no longer resolve in the payment type cache are dropped silently. For
        // example, ids {3, 9} where 9 is gone give a single selected type.
        selectedPaymentTypes = settings.PaymentTypeIds.Select(id => PaymentType.Cache.GetById(id)).Where(paymentType => paymentType != null).ToArray();
        txtPaymentType.Text = string.Join(StringResolver.ResolveString(-1290987335), selectedPaymentTypes.Select(paymentType => paymentType.Name));
        // Any typing in the entry discards the picked list. That forces SaveSettings to parse the
        // text instead.
        txtPaymentType.Changed += (sender, e) => selectedPaymentTypes = null;
        // Two callbacks are registered. One stores a single picked type. The other stores several
        // picked types and rewrites the entry with their names.
        ChooseFieldHelper.AttachHandlers(txtPaymentType, btnPaymentType, DataField.PaymentTypeName,
            (item, text) => selectedPaymentTypes = new[] { (PaymentType)item },
            (items, texts) =>
            {
                selectedPaymentTypes = items.Cast<PaymentType>().ToArray();
                txtPaymentType.Text = string.Join(StringResolver.ResolveString(-1290987335), selectedPaymentTypes.Select(paymentType => paymentType.Name));
            });
        // Offers the keys 0, 1 and 2 and preselects the stored ReceiptCopies value. SaveSettings
        // reads the selected key back as an int.
        cboNumberOfReceiptCopies.Load(new Dictionary<int, string>
            {
                { 0, Translator.GetString(StringResolver.ResolveString(-1290980490), StringResolver.ResolveString(-1290980514)) },
                { 1, Translator.GetString(StringResolver.ResolveString(-1290981204), StringResolver.ResolveString(-1290980514)) },
                { 2, Translator.GetString(StringResolver.ResolveString(-1290981213), StringResolver.ResolveString(-1290980514)) }
            }, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), settings.ReceiptCopies);
        btnEditSelectedService.Clicked += this.OnEditSelectedServiceClicked;
        btnEditSelectedOutlet.Clicked += this.OnEditSelectedOutletClicked;
        btnEditItemGroupToAccountingCategoriesMap.Clicked += this.OnEditAccountingCategoriesMapClicked;
        chkPrintCashReceiptsEnabled.Active = settings.PrintCashReceiptsEnabled;
        chkPrintCashReceiptsEnabled.Toggled += this.OnPrintCashReceiptsToggled;
        // Synchronizes the printing page's sensitivity with the loaded checkbox, like the
        // bill-sending call above.
        OnPrintCashReceiptsToggled(null, null);
        txtXMLInvoicesFolder.Text = settings.CashReceiptsFolder;
        btnXMLInvoicesFolder.Clicked += this.OnChooseXMLInvoicesFolderClicked;
        txtSoftwareBaseFolder.Text = settings.HotelSoftwareBaseFolder;
        btnSoftwareBaseFolder.Clicked += this.OnChooseSoftwareBaseFolderClicked;
        // These handlers are attached before the mapping texts are assigned. Each print-when-used
        // checkbox can only be edited while its mapping entry holds non-whitespace text.
        txtCashPayment.Changed += (sender, e) => chkPrintWhenCashUsed.Sensitive = !string.IsNullOrWhiteSpace(txtCashPayment.Text);
        txtBankPayment.Changed += (sender, e) => chkPrintWhenBankUsed.Sensitive = !string.IsNullOrWhiteSpace(txtBankPayment.Text);
        txtCardPayment.Changed += (sender, e) => chkPrintWhenCardUsed.Sensitive = !string.IsNullOrWhiteSpace(txtCardPayment.Text);
        txtCouponPayment.Changed += (sender, e) => chkPrintWhenCouponUsed.Sensitive = !string.IsNullOrWhiteSpace(txtCouponPayment.Text);
        // Every mapping entry gets a fixed text first and then the stored mapping. The Changed
        // handlers above run on these assignments and set each checkbox's initial sensitivity.
        txtCashPayment.Text = StringResolver.ResolveString(-1290933214);
        txtBankPayment.Text = StringResolver.ResolveString(-1290933214);
        txtCardPayment.Text = StringResolver.ResolveString(-1290933214);
        txtCouponPayment.Text = StringResolver.ResolveString(-1290933214);
        txtCashPayment.Text = settings.CashPaymentMapping;
        txtBankPayment.Text = settings.BankPaymentMapping;
        txtCardPayment.Text = settings.CardPaymentMapping;
        txtCouponPayment.Text = settings.CouponPaymentMapping;
        // The print flags are restored after the mappings. A checkbox can therefore be active
        // while insensitive if its mapping is empty.
        chkPrintWhenCashUsed.Active = settings.CashPaymentPrinting;
        chkPrintWhenBankUsed.Active = settings.BankPaymentPrinting;
        chkPrintWhenCardUsed.Active = settings.CardPaymentPrinting;
        chkPrintWhenCouponUsed.Active = settings.CouponPaymentPrinting;
        txtVATGroupA.Text = settings.VATGroupAMapping;
        txtVATGroupB.Text = settings.VATGroupBMapping;
        txtVATGroupC.Text = settings.VATGroupCMapping;
        txtVATGroupD.Text = settings.VATGroupDMapping;
    }
    private void OnHotelSystemTypeChanged(object sender, EventArgs e)
    {
        // The selected combo value is cast straight to HotelLinkPaymentProcessor. The combo must
        // only ever hold processor types.
        var type = (HotelLinkPaymentProcessor)cboHotelSystemType.GetSelectedValue();
        lblServer.Visible = type.UsesEndpointUrl;
        // A null label from the processor leaves the caption unchanged. It keeps the default text
        // or whatever the previously selected type set.
        if (type.EndpointUrlLabel != null)
        {
            lblServer.SetText(type.EndpointUrlLabel);
        }
        txtServer.Visible = type.UsesEndpointUrl;
        lblPort.Visible = type.UsesEndpointPort;
        spnPort.Visible = type.UsesEndpointPort;
        // The spinner is reset only when the processor reports a positive default port. Zero or
        // negative defaults keep the current value.
        if (type.DefaultEndpointPort > default(int))
        {
            spnPort.Value = type.DefaultEndpointPort;
        }
        lblAccessKey.Visible = type.UsesCommunicationKey;
        if (type.CommunicationKeyLabel != null)
        {
            lblAccessKey.SetText(type.CommunicationKeyLabel);
        }
        txtAccessKey.Visible = type.UsesCommunicationKey;
        lblAccessSecret.Visible = type.UsesCommunicationSecret;
        if (type.CommunicationSecretLabel != null)
        {
            lblAccessSecret.SetText(type.CommunicationSecretLabel);
        }
        txtAccessSecret.Visible = type.UsesCommunicationSecret;
        // Each optional button is shown only when the processor reports support for it. A non-null
        // value from the named processor method becomes the button caption.
        btnEditSelectedService.Visible = type.SupportsRefund();
        if (type.GetRefundUrl() != null)
        {
            btnEditSelectedService.Label = type.GetRefundUrl();
        }
        btnEditSelectedOutlet.Visible = type.RequiresCardData();
        if (type.GetCardTerminalId() != null)
        {
            btnEditSelectedOutlet.Label = type.GetCardTerminalId();
        }
        btnEditItemGroupToAccountingCategoriesMap.Visible = type.IsPrepaymentSupported();
        if (type.GetEditItemGroupToAccountingCategoryMapButtonLabel() != null)
        {
            btnEditItemGroupToAccountingCategoriesMap.Label = type.GetEditItemGroupToAccountingCategoryMapButtonLabel();
        }
        // The second notebook page exists only for processors where IsVoidAllowed is true. For
        // others the page is hidden and the folder captions below are left untouched.
        nbkFunctions.GetNthPage(1).Visible = type.IsVoidAllowed();
        if (!type.IsVoidAllowed())
        {
            return;
        }
        // The values of GetVoidReason and GetApiKey are used only as captions for the two folder
        // labels when they are not null.
        if (type.GetVoidReason() != null)
        {
            lblXMLInvoicesFolder.SetText(type.GetVoidReason());
        }
        if (type.GetApiKey() != null)
        {
            lblSoftwareBaseFolder.SetText(type.GetApiKey());
        }
    }
    private void OnSendBillsToggled(object sender, EventArgs e)
    {
        var enabled = chkSendBillsEnabled.Active;
        // Turns the whole bill-sending group on or off together. The visibility set by the
        // processor type is separate and stays unchanged.
        lblServer.Sensitive = enabled;
        txtServer.Sensitive = enabled;
        lblPort.Sensitive = enabled;
        spnPort.Sensitive = enabled;
        lblAccessKey.Sensitive = enabled;
        txtAccessKey.Sensitive = enabled;
        lblAccessSecret.Sensitive = enabled;
        txtAccessSecret.Sensitive = enabled;
        lblPaymentType.Sensitive = enabled;
        txtPaymentType.Sensitive = enabled;
        btnPaymentType.Sensitive = enabled;
        lblNumberOfReceiptCopies.Sensitive = enabled;
        cboNumberOfReceiptCopies.Sensitive = enabled;
        btnEditSelectedService.Sensitive = enabled;
        btnEditSelectedOutlet.Sensitive = enabled;
        btnEditItemGroupToAccountingCategoriesMap.Sensitive = enabled;
    }
    private void OnPrintCashReceiptsToggled(object sender, EventArgs e)
    {
        var enabled = chkPrintCashReceiptsEnabled.Active;
        // The two mapping frames switch as whole groups, so every entry and checkbox inside
        // follows this checkbox too.
        lblXMLInvoicesFolder.Sensitive = enabled;
        txtXMLInvoicesFolder.Sensitive = enabled;
        lblSoftwareBaseFolder.Sensitive = enabled;
        txtSoftwareBaseFolder.Sensitive = enabled;
        frmPaymentTypesMapping.Sensitive = enabled;
        frmVATGroupsMapping.Sensitive = enabled;
    }
    private void OnEditSelectedServiceClicked(object sender, EventArgs e)
    {
        var type = (HotelLinkPaymentProcessor)cboHotelSystemType.GetSelectedValue();
        // Opens nothing unless the type supports this editor and the current form passes
        // SaveSettings without confirmation. The processor is therefore asked for its list only
        // after the settings reflect the form.
        if (!type.SupportsRefund() || !SaveSettings(false))
        {
            return;
        }
        var areas = type.GetExtraParameters();
        // An empty list from GetExtraParameters shows an error instead of an empty selection
        // dialog.
        if (areas.Count == 0)
        {
            MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290981236)));
            return;
        }
        // The dialog is disposed when the using block ends. Its response is ignored here.
        using (var dialog = new ServiceSelectionDialog(areas))
        {
            dialog.Run();
        }
    }
    private void OnEditSelectedOutletClicked(object sender, EventArgs e)
    {
        var type = (HotelLinkPaymentProcessor)cboHotelSystemType.GetSelectedValue();
        // Follows the same save-then-query pattern as the service editor. RequiresCardData gates
        // the outlet editor, and GetResponseFields supplies its list.
        if (!type.RequiresCardData() || !SaveSettings(false))
        {
            return;
        }
        var areas = type.GetResponseFields();
        if (areas.Count == 0)
        {
            MessageError.ShowDialog(StringResolver.ResolveString(-1290981170));
            return;
        }
        using (var dialog = new OutletEditDialog(areas))
        {
            dialog.Run();
        }
    }
    private void OnEditAccountingCategoriesMapClicked(object sender, EventArgs e)
    {
        var type = (HotelLinkPaymentProcessor)cboHotelSystemType.GetSelectedValue();
        // The map editor opens only if prepayment is supported and the in-memory settings were
        // saved without confirmation.
        if (!type.IsPrepaymentSupported() || !SaveSettings(false))
        {
            return;
        }
        CustomConfig config;
        // FindAccountingCategory returns the map to edit and, through the out parameter, the
        // config record it came from. That record is written back after the dialog.
        var map = type.FindAccountingCategory(out config);
        var categories = type.GetErrorMappings();
        if (categories.Count == 0)
        {
            MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290981361)));
            return;
        }
        using (var dialog = new EditNewItemGroupToAccountingCategoryMap(map, categories))
        {
            if (type.GetEditNewItemGroupToAccountingCategoryMapDialogTitle() != null)
            {
                dialog.DialogControl.Title = type.GetEditNewItemGroupToAccountingCategoryMapDialogTitle();
            }
            // Any response other than Ok leaves both the map and the config record unchanged. The
            // using block still disposes the dialog.
            if (dialog.Run() != ResponseType.Ok)
            {
                return;
            }
        }
        // The record is committed only when SetJsonData reports success.
        if (config.SetJsonData(map))
        {
            config.CommitChanges();
        }
    }
    private void OnChooseXMLInvoicesFolderClicked(object sender, EventArgs e)
    {
        // The text from GetMerchantId becomes the folder chooser's title. When it is null the
        // button does nothing.
        var title = ((HotelLinkPaymentProcessor)cboHotelSystemType.GetSelectedValue()).GetMerchantId();
        if (title == null)
        {
            return;
        }
        string folder = null;
        // The chooser starts at the current entry text. The entry changes only when a folder was
        // actually chosen.
        if (!PresentationDomain.OSIntegration.ChooseFolder(title, txtXMLInvoicesFolder.Text, ref folder))
        {
            return;
        }
        txtXMLInvoicesFolder.Text = folder;
    }
    private void OnChooseSoftwareBaseFolderClicked(object sender, EventArgs e)
    {
        // Works like the invoices folder picker, except that GetCurrencyCode supplies the title
        // for the software base folder.
        var title = ((HotelLinkPaymentProcessor)cboHotelSystemType.GetSelectedValue()).GetCurrencyCode();
        if (title == null)
        {
            return;
        }
        string folder = null;
        if (!PresentationDomain.OSIntegration.ChooseFolder(title, txtSoftwareBaseFolder.Text, ref folder))
        {
            return;
        }
        txtSoftwareBaseFolder.Text = folder;
    }
    private void OnOkClicked(object sender, EventArgs e)
    {
        // On a failed check SaveSettings has already shown an error and focused the offending
        // field. The dialog then stays open.
        if (!SaveSettings(true))
        {
            return;
        }
        // The configuration is persisted before the payment processors are reinitialized, and only
        // then does the dialog respond Ok.
        BusinessDomain.AppConfiguration.Save(HotelLinkConfiguration.Addin, true);
        BusinessDomain.ReinitializePaymentProcessors();
        dlgHotelLinkSetup.Respond(ResponseType.Ok);
    }
    /// <summary>
    /// Returns false when a check fails or the processor declines. The values assigned before the
    /// failing check stay in the shared settings object even then. The confirm argument is passed
    /// only to ConfirmReceiptPrint.
    /// </summary>
    private bool SaveSettings(bool confirm)
    {
        var type = (HotelLinkPaymentProcessor)cboHotelSystemType.GetSelectedValue();
        var settings = HotelLinkConfiguration.Addin;
        // These values are written even while bill sending is disabled. Server and payment type
        // ids are written only inside the enabled branch.
        settings.Type = type.GetLinkType();
        settings.SendBillsEnabled = chkSendBillsEnabled.Active;
        settings.Port = spnPort.ValueAsInt;
        settings.AccessKey = txtAccessKey.Text;
        settings.AccessSecret = txtAccessSecret.Text;
        settings.ReceiptCopies = (int)cboNumberOfReceiptCopies.GetSelectedValue();
        if (settings.SendBillsEnabled)
        {
            // The server is required only when its entry is visible for the selected type.
            if (txtServer.Visible && string.IsNullOrWhiteSpace(txtServer.Text))
            {
                ShowInvalidSettingsError();
                txtServer.GrabFocus();
                return false;
            }
            // A null selection means the entry was edited by hand. The names are split on ';' and
            // looked up in the cache, and unknown names are dropped. For example, "Cash;Foo" with
            // no type named Foo keeps only Cash, and an empty result fails validation.
            if (selectedPaymentTypes == null)
            {
                if (!string.IsNullOrWhiteSpace(txtPaymentType.Text))
                {
                    selectedPaymentTypes = txtPaymentType.Text.Split(';').Select(name => PaymentType.Cache.GetByName(name)).Where(paymentType => paymentType != null).ToArray();
                }
                if (selectedPaymentTypes == null || selectedPaymentTypes.Length == 0)
                {
                    ShowInvalidSettingsError();
                    txtPaymentType.GrabFocus();
                    return false;
                }
            }
            settings.Server = txtServer.Text;
            settings.PaymentTypeIds = selectedPaymentTypes.Select(paymentType => paymentType.Id).ToArray();
            // The processor gets the last say. A false result aborts the save after server and
            // payment types were already stored.
            if (!type.ConfirmReceiptPrint(confirm))
            {
                return false;
            }
        }
        // The printing fields are stored whether or not printing is enabled. Only the folder
        // checks below depend on it.
        settings.PrintCashReceiptsEnabled = chkPrintCashReceiptsEnabled.Active;
        settings.CashReceiptsFolder = txtXMLInvoicesFolder.Text;
        settings.HotelSoftwareBaseFolder = txtSoftwareBaseFolder.Text;
        settings.CashPaymentMapping = txtCashPayment.Text;
        settings.BankPaymentMapping = txtBankPayment.Text;
        settings.CardPaymentMapping = txtCardPayment.Text;
        settings.CouponPaymentMapping = txtCouponPayment.Text;
        settings.CashPaymentPrinting = chkPrintWhenCashUsed.Active;
        settings.BankPaymentPrinting = chkPrintWhenBankUsed.Active;
        settings.CardPaymentPrinting = chkPrintWhenCardUsed.Active;
        settings.CouponPaymentPrinting = chkPrintWhenCouponUsed.Active;
        settings.VATGroupAMapping = txtVATGroupA.Text;
        settings.VATGroupBMapping = txtVATGroupB.Text;
        settings.VATGroupCMapping = txtVATGroupC.Text;
        settings.VATGroupDMapping = txtVATGroupD.Text;
        if (settings.PrintCashReceiptsEnabled && nbkFunctions.GetNthPage(1).Visible)
        {
            // The folder checks apply only to visible fields on the printing page. That page is
            // hidden when the processor does not allow it, and then no folder is checked.
            if (txtXMLInvoicesFolder.Visible && string.IsNullOrWhiteSpace(txtXMLInvoicesFolder.Text))
            {
                ShowInvalidSettingsError();
                txtXMLInvoicesFolder.GrabFocus();
                return false;
            }
            if (txtSoftwareBaseFolder.Visible && string.IsNullOrWhiteSpace(txtSoftwareBaseFolder.Text))
            {
                ShowInvalidSettingsError();
                txtSoftwareBaseFolder.GrabFocus();
                return false;
            }
        }
        // The watcher is always stopped, so a change of type or disabling printing takes effect.
        // It is started again only for Warehouse.AdvancedOperations.HotelLink.HotelLinkType.ProtelApi with printing enabled.
        CashReceiptImporter.StopWatcher();
        // When the watcher is restarted, the importer's config file must be written first. If
        // writing fails the save reports failure and the watcher stays stopped.
        if (settings.Type == Warehouse.AdvancedOperations.HotelLink.HotelLinkType.ProtelApi && settings.PrintCashReceiptsEnabled)
        {
            if (!CashReceiptImporter.WriteConfigFile())
            {
                return false;
            }
            CashReceiptImporter.StartWatcher(false);
        }
        return true;
    }
    /// <summary>
    /// Shares one translated error message across all validation failures. The caller then moves
    /// focus to the field that failed.
    /// </summary>
    private static void ShowInvalidSettingsError()
    {
        MessageError.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290981282)));
    }
}

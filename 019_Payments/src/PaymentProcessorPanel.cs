/*
 * Edits one PaymentProcessor entity in a GTK panel built from an embedded Glade layout. The
 * constructor copies the entity's values into the widgets and wires the handlers. Changing the
 * processor type looks up its PaymentProcessorInfo in BusinessDomain.AllPaymentProcessors, shows
 * only the fields that type uses and, when the call has a non-null sender, loads that type's
 * defaults; Update then rebuilds the description text and the link button. ReadProcessor writes
 * the widget values back into the same entity, and IsValid validates that result and moves focus
 * to the field that failed. The _paymentTypes field links the payment-type entry, the chooser
 * callbacks and ReadProcessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using HBox = Gtk.HBox;
using Table = Gtk.Table;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Presentation;

#pragma warning disable 8632  // Disable warning: "The annotation for nullable reference types should only be used in code within a '#nullable' annotations context."

/// <summary>
/// Settings panel for one payment processor; the caller embeds it and reads the edited entity back
/// through ReadProcessor.
/// </summary>
internal sealed class PaymentProcessorPanel : EventBox
{
    /// <summary>
    /// The entity being edited. ReadProcessor changes and returns this same instance instead of
    /// building a new one.
    /// </summary>
    private readonly PaymentProcessor _entity;
    /// <summary>
    /// Payment types already resolved for the entry text. Null means the text was edited by hand,
    /// so ReadProcessor must look the types up again by name.
    /// </summary>
    private PaymentType[]? _paymentTypes;

    [Glade.WidgetAttribute]
    private Table tblPanelPaymentsRoot;
    [Glade.WidgetAttribute]
    private CheckButton chkEnabled;
    [Glade.WidgetAttribute]
    private Table tblSettings;
    [Glade.WidgetAttribute]
    private Label lblName;
    [Glade.WidgetAttribute]
    private Entry txtName;
    [Glade.WidgetAttribute]
    private Label lblProcessorType;
    [Glade.WidgetAttribute]
    private ComboBox cboProcessorType;
    [Glade.WidgetAttribute]
    private Label lblPaymentType;
    [Glade.WidgetAttribute]
    private HBox hboPaymentType;
    [Glade.WidgetAttribute]
    private Entry txtPaymentType;
    [Glade.WidgetAttribute]
    private Button btnPaymentType;
    [Glade.WidgetAttribute]
    private Label lblSerialPort;
    [Glade.WidgetAttribute]
    private ComboBox cboSerialPort;
    [Glade.WidgetAttribute]
    private Label lblBaudRate;
    [Glade.WidgetAttribute]
    private ComboBox cboBaudRate;
    [Glade.WidgetAttribute]
    private Label lblEndpointUrl;
    [Glade.WidgetAttribute]
    private Entry txtEndpointUrl;
    [Glade.WidgetAttribute]
    private Label lblMerchantId;
    [Glade.WidgetAttribute]
    private Entry txtMerchantId;
    [Glade.WidgetAttribute]
    private Label lblMerchantKey;
    [Glade.WidgetAttribute]
    private Entry txtMerchantKey;
    [Glade.WidgetAttribute]
    private Label lblLocationId;
    [Glade.WidgetAttribute]
    private Entry txtLocationId;
    [Glade.WidgetAttribute]
    private Entry txtCommunicationKey;
    [Glade.WidgetAttribute]
    private Label lblCommunicationKey;
    [Glade.WidgetAttribute]
    private Entry txtCommunicationSecret;
    [Glade.WidgetAttribute]
    private Label lblCommunicationSecret;
    [Glade.WidgetAttribute]
    private Label lblTerminalId;
    [Glade.WidgetAttribute]
    private Entry txtTerminalId;
    [Glade.WidgetAttribute]
    private Label lblPrintReceipts;
    [Glade.WidgetAttribute]
    private ComboBox cboPrintReceipts;
    [Glade.WidgetAttribute]
    private CheckButton chkPrintReceiptsOnTerminal;
    [Glade.WidgetAttribute]
    private Frame frmPaymentsView;
    [Glade.WidgetAttribute]
    private Label lblPaymentsView;
    [Glade.WidgetAttribute]
    private CheckButton chkShowPhoneNumber;
    [Glade.WidgetAttribute]
    private CheckButton chkShowConfirmation;
    [Glade.WidgetAttribute]
    private CheckButton chkShowClientName;
    [Glade.WidgetAttribute]
    private Alignment algLowerText;
    [Glade.WidgetAttribute]
    private Button btnLink;

    /// <summary>
    /// A null entity becomes a new processor that starts enabled. When enabled is false the toggle
    /// handler is never attached, so switching the check box does not show or hide the settings.
    /// </summary>
    public PaymentProcessorPanel(PaymentProcessor? entity, bool enabled)
    {
        if (entity == null)
        {
            entity = new PaymentProcessor
            {
                Enabled = true
            };
        }

        // Store instance variables.
        _entity = entity;

        // Load Glade resource.
        ComponentHelper.LoadLocalGlade(this, "Warehouse.UI.GTK.Payments.PaymentProcessorForm.glade");

        // Attach root panel.
        Add(tblPanelPaymentsRoot);

        // Main configuration.
        chkEnabled.Label = Translator.GetString("Enabled");
        // Set before the toggle handler is attached, so this assignment does not run the handler a
        // second time.
        chkEnabled.Active = entity.Enabled;

        if (enabled)
        {
            chkEnabled.Toggled += ChkEnabledOnToggled;
            // Runs the handler once by hand so the settings table matches the initial check state.
            // The description area it fills is rebuilt again by the type handler at the end of the
            // constructor.
            ChkEnabledOnToggled(null, null);
        }

        lblName.SetText(Translator.GetString("Payment processor name"));
        txtName.Text = entity.Name;

        lblProcessorType.SetText(Translator.GetString("Type"));
        // Only selectable processor types are listed, sorted by display name. The key is TypeName
        // and the shown text is DisplayTypeName, and the entity's current TypeName is preselected.
        cboProcessorType.Load(BusinessDomain.AllPaymentProcessors.Where(x => x.IsSelectable)
                                                 .OrderBy(x => x.DisplayTypeName)
                                                 .Select(x => new KeyValuePair<string, string>(x.TypeName, x.DisplayTypeName)),
                              "Key",
                              "Value",
                              entity.TypeName);

        // User changes arrive with the combo as a non-null sender, so picking a type in the UI
        // loads that type's defaults into the fields.
        cboProcessorType.Changed += ChkProcessorTypeOnToggled;

        lblSerialPort.SetText(Translator.GetString("Serial port"));
        cboSerialPort.Load(SerialDeviceConnector.GetSerialPortNames(), selectedValue: entity.SerialPort);

        // Payment type.
        lblPaymentType.SetText(Translator.GetString("Payment type"));
        // Ids that the cache no longer knows resolve to null and are dropped, so deleted payment
        // types disappear from the text shown.
        _paymentTypes = entity.PaymentTypeIds.Select(x => PaymentType.Cache.GetById(x)).Where(x => x != null).ToArray();
        txtPaymentType.Text = string.Join(";", _paymentTypes.Select(x => x.Name));
        // Attached after the text is first set, so the initial fill keeps the resolved array. Any
        // later edit clears it, and ReadProcessor then resolves the names again.
        txtPaymentType.Changed += (_, _) => _paymentTypes = null;

        // The first callback handles a single entity chosen from the field; the second receives a
        // multi-selection and replaces the whole list.
        ChooseFieldHelper.AttachHandlers(txtPaymentType, btnPaymentType, DataField.PaymentType, ChoosePaymentTypeOnEntitySelected, (selection, _) =>
        {
            _paymentTypes = selection.Cast<PaymentType>().ToArray();
            // Setting the text here can also raise Changed and clear the array just assigned. The
            // names written are the same ones ReadProcessor resolves later, so the result stays
            // the same.
            txtPaymentType.Text = string.Join(";", _paymentTypes.Select(x => x.Name));
        });

        // Serial communications.
        lblBaudRate.SetText(Translator.GetString("Baud rate"));
        cboBaudRate.Load(SerialDeviceConnector.GetAllSpeeds(), selectedValue: entity.BaudRate);

        // Payment communications.
        txtEndpointUrl.Text = entity.EndpointUrl ?? string.Empty;
        txtMerchantId.Text = entity.MerchantId ?? string.Empty;
        txtMerchantKey.Text = entity.MerchantKey ?? string.Empty;
        txtLocationId.Text = entity.LocationId ?? string.Empty;
        txtCommunicationKey.Text = entity.CommunicationKey ?? string.Empty;
        txtCommunicationSecret.Text = entity.CommunicationSecret ?? string.Empty;
        txtTerminalId.Text = entity.TerminalId ?? string.Empty;

        // Payment options.
        lblPrintReceipts.SetText(Translator.GetString("Print receipts"));
        // Keys are the integer values of PaymentProcessorPrintReceipts, so the stored enum is cast
        // to int to preselect it.
        cboPrintReceipts.Load(Translator.GetAllPaymentProcessorPrintedReceipts(), "Key", "Value", (int) entity.PrintReceipts);

        chkPrintReceiptsOnTerminal.Label = Translator.GetString("Also print receipts on external terminal");
        chkPrintReceiptsOnTerminal.Active = entity.PrintReceiptsOnTerminal;

        // Payment customer view.
        lblPaymentsView.SetText(Translator.GetString("Customer-facing payment view"));

        chkShowPhoneNumber.Label = Translator.GetString("Show phone number requested", Translator.GetString("on payment page"));
        chkShowPhoneNumber.Active = entity.ShowPhoneNumber;

        chkShowConfirmation.Label = Translator.GetString("Enable merchant confirmation", Translator.GetString("on payment page"));
        chkShowConfirmation.Active = entity.ShowConfirmation;

        chkShowClientName.Label = Translator.GetString("Show client name", Translator.GetString("on payment page"));
        chkShowClientName.Active = entity.ShowClientName;

        // Misc.
        btnLink.Clicked += BtnLinkOnClicked;

        // A new entity (Id < 0) gets a non-null dummy sender, so the type's defaults fill the
        // fields. An existing one passes null, so its stored values stay and only an empty name is
        // filled in.
        ChkProcessorTypeOnToggled(entity.Id < 0 ? new object() : null, null);
    }

    #region Public methods

    /// <summary>
    /// Hide/show the name field.
    /// </summary>
    public void SetNameVisible(bool visible)
    {
        // Both the label and the entry are toggled so no label is left standing alone.
        lblName.Visible = visible;
        txtName.Visible = visible;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// When checked, the settings are shown and the description and link are refreshed for the
    /// current type. When unchecked, the settings are hidden, the description area is replaced by a
    /// fixed hint, and the link is hidden.
    /// </summary>
    private void ChkEnabledOnToggled(object? sender, EventArgs args)
    {
        if (chkEnabled.Active)
        {
            tblSettings.Visible = true;

            var type = (string?) cboProcessorType.GetSelectedValue()!;
            Update(BusinessDomain.AllPaymentProcessors.FirstOrDefault(x => x.TypeName == type));
        }
        else
        {
            tblSettings.Visible = false;
            // The old child is removed first because the alignment holds only one child, and Add
            // would fail otherwise.
            algLowerText.DestroyChild();
            algLowerText.Add(new WrapLabel
            {
                Text = "Unclick the box to disable this payment processor.",
                HorizontalAlignment = HorizontalAlignment.Left
            });

            // ShowAll is needed because a widget added after the panel is shown stays hidden until
            // it is shown itself.
            algLowerText.ShowAll();
            btnLink.Visible = false;
        }
    }

    /// <summary>
    /// Shared by the combo's Changed event and the constructor. A non-null sender means "apply this
    /// type's defaults", and null means "keep the values already loaded". An unknown type gives
    /// info == null, which hides every type-specific field.
    /// </summary>
    private void ChkProcessorTypeOnToggled(object? sender, EventArgs args)
    {
        var type = (string?) cboProcessorType.GetSelectedValue()!;
        var info = BusinessDomain.AllPaymentProcessors.FirstOrDefault(x => x.TypeName == type);

        // Example: an existing entity with an empty name and null sender gets its DisplayTypeName
        // as the name. A user type change never overwrites the name.
        if (string.IsNullOrWhiteSpace(txtName.Text) && sender == null && _entity != null)
        {
            txtName.Text = _entity.DisplayTypeName ?? string.Empty;
        }

        // Each block below follows the same pattern: it shows a label and its field only if the
        // type uses them, and it takes the label text from the info so each processor can use its
        // own wording.
        if (info != null && info.UsesPaymentType)
        {
            lblPaymentType.Visible = true;
            hboPaymentType.Visible = true;
        }
        else
        {
            lblPaymentType.Visible = false;
            hboPaymentType.Visible = false;
        }

        if (info != null && info.UsesSerialPort)
        {
            lblSerialPort.Visible = true;
            cboSerialPort.Visible = true;
        }
        else
        {
            lblSerialPort.Visible = false;
            cboSerialPort.Visible = false;
        }

        if (info != null && info.UsesBaudRate)
        {
            lblBaudRate.Visible = true;
            cboBaudRate.Visible = true;

            // The default baud rate is applied only on a user change or for a new entity, and only
            // if the type defines one, so a stored rate survives loading.
            if (sender != null)
            {
                var baudRate = info.DefaultBaudRate;

                if (baudRate.HasValue)
                {
                    cboBaudRate.SetSelection(baudRate.Value);
                }
            }
        }
        else
        {
            lblBaudRate.Visible = false;
            cboBaudRate.Visible = false;
        }

        if (info != null && info.UsesEndpointUrl)
        {
            lblEndpointUrl.SetText(info.EndpointUrlLabel);
            lblEndpointUrl.Visible = true;
            txtEndpointUrl.Visible = true;

            // A type default replaces the text only when one exists. With a null default, the
            // value typed earlier stays even after the type changes.
            if (sender != null &&
                info.DefaultEndpointUrl != null)
            {
                txtEndpointUrl.Text = info.DefaultEndpointUrl;
            }
        }
        else
        {
            lblEndpointUrl.Visible = false;
            txtEndpointUrl.Visible = false;
        }

        if (info != null && info.UsesMerchantId)
        {
            lblMerchantId.SetText(info.MerchantIdLabel);
            lblMerchantId.Visible = true;
            txtMerchantId.Visible = true;
        }
        else
        {
            lblMerchantId.Visible = false;
            txtMerchantId.Visible = false;
        }

        if (info != null && info.UsesMerchantKey)
        {
            lblMerchantKey.SetText(info.MerchantKeyLabel);
            lblMerchantKey.Visible = true;
            txtMerchantKey.Visible = true;
        }
        else
        {
            lblMerchantKey.Visible = false;
            txtMerchantKey.Visible = false;
        }

        if (info != null && info.UsesLocationId)
        {
            lblLocationId.SetText(info.LocationIdLabel);
            lblLocationId.Visible = true;
            txtLocationId.Visible = true;
            
            // Same rule as the endpoint: a null DefaultLocationId leaves the current text as it
            // is.
            if (sender != null &&
                info.DefaultLocationId != null)
            {
                txtLocationId.Text = info.DefaultLocationId;
            }
        }
        else
        {
            lblLocationId.Visible = false;
            txtLocationId.Visible = false;
        }

        if (info != null && info.UsesCommunicationKey)
        {
            lblCommunicationKey.SetText(info.CommunicationKeyLabel);
            lblCommunicationKey.Visible = true;
            txtCommunicationKey.Visible = true;
            
            if (sender != null &&
                info.DefaultCommunicationKey != null)
            {
                txtCommunicationKey.Text = info.DefaultCommunicationKey;
            }
        }
        else
        {
            lblCommunicationKey.Visible = false;
            txtCommunicationKey.Visible = false;
        }

        if (info != null && info.UsesCommunicationSecret)
        {
            lblCommunicationSecret.SetText(info.CommunicationSecretLabel);
            lblCommunicationSecret.Visible = true;
            txtCommunicationSecret.Visible = true;
            
            if (sender != null &&
                info.DefaultCommunicationSecret != null)
            {
                txtCommunicationSecret.Text = info.DefaultCommunicationSecret;
            }
        }
        else
        {
            lblCommunicationSecret.Visible = false;
            txtCommunicationSecret.Visible = false;
        }

        if (info != null && info.UsesTerminalId)
        {
            lblTerminalId.SetText(info.TerminalIdLabel);
            lblTerminalId.Visible = true;
            txtTerminalId.Visible = true;
            
            if (sender != null &&
                info.DefaultTerminalId != null)
            {
                txtTerminalId.Text = info.DefaultTerminalId;
            }
        }
        else
        {
            lblTerminalId.Visible = false;
            txtTerminalId.Visible = false;
        }

        if (info != null && info.UsesPrintReceiptTypes)
        {
            lblPrintReceipts.Visible = true;
            cboPrintReceipts.Visible = true;

            // The receipt mode always has a default, so every user type change resets this
            // selection.
            if (sender != null)
            {
                cboPrintReceipts.SetSelection(info.DefaultPrintReceiptType);
            }
        }
        else
        {
            lblPrintReceipts.Visible = false;
            cboPrintReceipts.Visible = false;
        }

        if (info != null && info.UsesPrintReceiptsOnTerminal)
        {
            chkPrintReceiptsOnTerminal.Visible = true;

            if (sender != null)
            {
                // As with the receipt mode, a type change always resets this box to the type's
                // default.
                chkPrintReceiptsOnTerminal.Active = info.DefaultPrintReceiptsOnTerminal;
            }
        }
        else
        {
            chkPrintReceiptsOnTerminal.Visible = false;
        }

        // Refreshes the description and link for the new type; with a null info both are cleared.
        Update(info);

        if (info != null)
        {
            // The frame is shown if at least one of its three options applies, so an empty frame
            // is never left visible.
            frmPaymentsView.Visible = info.UsesShowPhoneNumber || info.UsesShowConfirmation || info.UsesShowClientName;
            chkShowPhoneNumber.Visible = info.UsesShowPhoneNumber;
            chkShowConfirmation.Visible = info.UsesShowConfirmation;
            chkShowClientName.Visible = info.UsesShowClientName;
        }
        else
        {
            frmPaymentsView.Visible = false;
            chkShowPhoneNumber.Visible = false;
            chkShowConfirmation.Visible = false;
            chkShowClientName.Visible = false;
        }
    }

    /// <summary>
    /// Always clears the description area first. If the type has no description, the area stays
    /// empty rather than keeping the previous type's text.
    /// </summary>
    private void Update(PaymentProcessorInfo? info)
    {
        algLowerText.DestroyChild();

        if (info != null && info.UsesDescription)
        {
            algLowerText.Add(new WrapLabel
            {
                Text = info.Description,
                HorizontalAlignment = HorizontalAlignment.Left
            });

            algLowerText.ShowAll();
        }

        if (info != null && info.UsesLink)
        {
            btnLink.SetChildLabelText(info.LinkText, false);
            // The URL is stored on the button so the click handler can read it without looking up
            // the type again.
            btnLink.Data["LinkUrl"] = info.LinkUrl;
            btnLink.Visible = true;
        }
        else
        {
            btnLink.Visible = false;
        }
    }

    /// <summary>
    /// Opens the URL stored by Update; the button is visible only after Update has stored one.
    /// </summary>
    private void BtnLinkOnClicked(object? sender, EventArgs args)
    {
        // ReSharper disable once AssignNullToNotNullAttribute
        ComponentHelper.OpenUrlInBrowser((string)btnLink.Data["LinkUrl"]);
    }

    #endregion

    #region Public members

    /// <summary>
    /// ReadProcessor runs first, so even a failed validation has already written the widget values
    /// into the entity.
    /// </summary>
    public bool IsValid()
    {
        // ValidateCallback is called for each error and reports the error and moves focus; its
        // result decides whether validation goes on.
        return ReadProcessor().Validate(ValidateCallback, null);
    }

    public PaymentProcessor ReadProcessor()
    {
        // Rebuilt only after a hand edit cleared the cache. For example, "Cash;Card" is split on
        // ';' and looked up by name, and unknown names are dropped. Blank text gives an empty
        // array, so the entity ends up with no payment type ids.
        _paymentTypes ??= !string.IsNullOrWhiteSpace(txtPaymentType.Text) ? txtPaymentType.Text.Split(';').Select(x => PaymentType.Cache.GetByName(x)).Where(x => x != null).ToArray() : Array.Empty<PaymentType>();

        // Fields hidden for the current type are still copied, so values typed under a previously
        // chosen type are saved too.
        _entity!.Enabled = chkEnabled.Active;
        _entity.Name = txtName.Text;
        _entity.PaymentTypeIds = _paymentTypes.Select(x => x.Id).ToArray();
        _entity.TypeName = (string?) cboProcessorType.GetSelectedValue()!;
        _entity.DisplayTypeName = cboProcessorType.GetSelectedText();
        _entity.SerialPort = (string?) cboSerialPort.GetSelectedValue();
        // The selected value is unboxed straight to int, so a baud rate must be selected when this
        // runs.
        _entity.BaudRate = (int) cboBaudRate.GetSelectedValue()!;
        _entity.EndpointUrl = txtEndpointUrl.Text;
        _entity.MerchantId = txtMerchantId.Text;
        _entity.MerchantKey = txtMerchantKey.Text;
        _entity.LocationId = txtLocationId.Text;
        _entity.CommunicationKey = txtCommunicationKey.Text;
        _entity.CommunicationSecret = txtCommunicationSecret.Text;
        _entity.TerminalId = txtTerminalId.Text;
        // The combo stores the enum as a boxed int, so it is unboxed to int before the cast to the
        // enum.
        _entity.PrintReceipts = (PaymentProcessorPrintReceipts) (int) cboPrintReceipts.GetSelectedValue()!;
        _entity.PrintReceiptsOnTerminal = chkPrintReceiptsOnTerminal.Active;
        _entity.ShowPhoneNumber = chkShowPhoneNumber.Active;
        _entity.ShowConfirmation = chkShowConfirmation.Active;
        _entity.ShowClientName = chkShowClientName.Active;

        return _entity;
    }

    /// <summary>
    /// A single chosen entity replaces the list with just that one payment type.
    /// </summary>
    private void ChoosePaymentTypeOnEntitySelected(object sender, string id)
    {
        _paymentTypes = new[] { (PaymentType) sender };
    }

    /// <summary>
    /// Shows the error through FormHelper and then moves focus to the widget behind the code.
    /// NoName and InvalidType both focus the name entry, and any code not listed leaves focus
    /// unchanged.
    /// </summary>
    private bool ValidateCallback(ValidationErrorArgs args)
    {
        var result = FormHelper.SimpleValidationCallback(args);

        switch ((PaymentProcessor.ValidationCodes) args.Code)
        {
            case PaymentProcessor.ValidationCodes.NoName:
            case PaymentProcessor.ValidationCodes.InvalidType:
                txtName.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoPaymentType:
                txtPaymentType.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoMerchantId:
                txtMerchantId.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoMerchantKey:
                txtMerchantKey.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoLocationId:
                txtLocationId.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoTerminalId:
                txtTerminalId.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoEndpointUrl:
                txtEndpointUrl.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoCommunicationKey:
                txtCommunicationKey.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoCommunicationSecret:
                txtCommunicationSecret.GrabFocus();
                break;
            case PaymentProcessor.ValidationCodes.NoSerialPort:
                cboSerialPort.GrabFocus();
                break;
        }

        return result;
    }

    #endregion
}

/*
 * Edits the loyalty-provider part of a touch-screen configuration in a glade-built dialog. The
 * provider is chosen by code, with an empty provider as fallback, and its Supports/Get...Text
 * pairs decide which rows are visible and how they are labelled. ConvertToModel copies the
 * settings into the widgets, and the partner and discount-item fields each track a chosen object
 * that any typing clears. btnOK_Clicked validates the visible fields, then writes every value back
 * to the settings object and responds Ok. Cancel responds without touching the settings.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using pff = Warehouse.Resources.LocalizedResources.FormsPopupResources;
using p = Warehouse.Resources.LocalizedResources.TouchScreenResources;

internal sealed class LoyaltyProviderDialog : Warehouse.Presentation.Dialogs.DialogBase {

    /// <summary>
    /// The settings object is read when the form loads and written only when OK passes validation.
    /// </summary>
    readonly TouchScreenConfig currentSettings;
    readonly LoyaltyProvider _features;
    /// <summary>
    /// Set by a picker selection or by a name match on OK, and cleared by any edit of the entry
    /// text; null means no valid choice.
    /// </summary>
    Partner chosenPartner = null;
    Item chosenDiscountItem = null;
#pragma warning disable 649
    /// <summary>
    /// These fields are bound to the same-named widgets of the glade file that InitializeForm
    /// loads; warning 649 is suppressed because no C# code assigns them.
    /// </summary>
    [Glade.Widget] Gtk.Dialog dlgConfigureLoyaltyProvider;
    [Glade.Widget] Gtk.Button btnOK;
    [Glade.Widget] Gtk.Button btnCancel;
    [Glade.Widget] Gtk.Label lblUserName;
    [Glade.Widget] Gtk.Entry txtUserName;
    [Glade.Widget] Gtk.Label lblPassword;
    [Glade.Widget] Gtk.Entry txtPassword;
    [Glade.Widget] Gtk.Label lblPartner;
    [Glade.Widget] Gtk.HBox hboPartner;
    [Glade.Widget] Gtk.Entry txtPartner;
    [Glade.Widget] Gtk.Button btnPartner;
    [Glade.Widget] Gtk.Label lblDiscountItem;
    [Glade.Widget] Gtk.HBox hboDiscountItem;
    [Glade.Widget] Gtk.Entry txtDiscountItem;
    [Glade.Widget] Gtk.Button btnDiscountItem;
    [Glade.Widget] Gtk.CheckButton chkAllowStickersExchange;
    [Glade.Widget] Gtk.Label lblStickersExchangeRate;
    [Glade.Widget] Gtk.SpinButton spnStickersExchangeRate;
    [Glade.Widget] Gtk.Label lblStickersExchangeLimit;
    [Glade.Widget] Gtk.SpinButton spnStickersExchangeLimit;
#pragma warning restore 649

    public LoyaltyProviderDialog(TouchScreenConfig model, string loyaltyProviderType) {
        currentSettings = model;
        // An unknown or unmatched code falls back to EmptyTextProvider, so _features is never
        // null.
        _features = LoyaltyProvider.GetProviders().FirstOrDefault(id => id.GetCode() == loyaltyProviderType) ?? new EmptyTextProvider();
        Initialize();
    }

    public override Gtk.Dialog DialogControl {
        get { return dlgConfigureLoyaltyProvider; }
    }

    public override string HelpFile {
        get { return "Help/touch-panel-settings.html#settings-discounts-loyalty-schemes"; }
    }

    protected override void InitializeForm() {
        ComponentHelper.LoadLocalGlade(this, "configureLoyaltyProvider.glade", "dlgConfigureLoyaltyProvider");
        dlgConfigureLoyaltyProvider.Icon = FormHelper.LoadImage("warehouse.png").Pixbuf;
        btnOK.SetChildImage(FormHelper.LoadImage("OK_button.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("Cancel_button.png"));
        base.InitializeForm();
        InitializeFormStrings();
        // The widgets are filled before the Changed handlers are attached, so loading the saved
        // partner and item names does not clear the objects just loaded.
        ConvertToModel();
        txtPartner.Changed += TxtPartner_Changed;
        // A picker selection arrives in TxtPartner_CustomObjectSelected with the chosen Partner as
        // sender.
        ChooseFieldHelper.AttachHandlers(txtPartner, btnPartner, DataField.Partner, TxtPartner_CustomObjectSelected, null);
        txtDiscountItem.Changed += (s, e) => chosenDiscountItem = null;
        ChooseFieldHelper.AttachHandlers(txtDiscountItem, btnDiscountItem, DataField.SaleItem_NewThisPosition, TxtDiscountItem_CustomObjectSelected, null);
        dlgConfigureLoyaltyProvider.Shown += DlgConfigureLoyaltyProvider_Shown;
    }

    protected override void InitializeFormStrings() {
        base.InitializeFormStrings();
        dlgConfigureLoyaltyProvider.Title = Translator.GetString(p.configureLoyaltyProvider);
        // Each label's visibility and text follow one provider feature; ConvertToModel applies the
        // same feature to the matching input widget.
        lblUserName.Visible = _features.SupportsFeatureA();
        lblUserName.SetText(_features.GetFeatureAText());
        lblPassword.Visible = _features.SupportsFeatureB();
        lblPassword.SetText(_features.GetFeatureBText());
        lblPartner.Visible = _features.SupportsFeatureC();
        lblPartner.SetText(_features.GetFeatureCText());
        lblDiscountItem.Visible = _features.SupportsFeatureD();
        lblDiscountItem.SetText(_features.GetFeatureDText());
        lblStickersExchangeRate.Visible = _features.SupportsFeatureF();
        lblStickersExchangeRate.SetText(_features.GetFeatureFText());
        lblStickersExchangeLimit.Visible = _features.SupportsFeatureG();
        lblStickersExchangeLimit.SetText(_features.GetFeatureGText());
        btnOK.SetChildLabelText(Translator.GetString(pff.ok));
        btnCancel.SetChildLabelText(Translator.GetString(pff.cancel));
    }

    void ConvertToModel() {
        txtUserName.Visible = _features.SupportsFeatureA();
        txtUserName.Text = currentSettings.LoyaltyProviderUserName;

        txtPassword.Visible = _features.SupportsFeatureB();
        txtPassword.Text = currentSettings.LoyaltyProviderPassword;

        hboPartner.Visible = _features.SupportsFeatureC();
        // An id of zero or less is treated as unset. An id missing from the cache leaves the entry
        // empty and chosenPartner null.
        if (currentSettings.LoyaltyProviderPartnerId > 0) {
            chosenPartner = Partner.Cache.GetById(currentSettings.LoyaltyProviderPartnerId);
            if (chosenPartner != null) {
                txtPartner.Text = chosenPartner.Name;
            }
        }

        hboDiscountItem.Visible = _features.SupportsFeatureD();
        if (currentSettings.LoyaltyProviderDiscountItemId > 0) {
            chosenDiscountItem = Item.Cache.GetById(currentSettings.LoyaltyProviderDiscountItemId);
            if (chosenDiscountItem != null) {
                txtDiscountItem.Text = chosenDiscountItem.Name;
            }
        }

        chkAllowStickersExchange.Visible = _features.SupportsFeatureE();
        chkAllowStickersExchange.Label = _features.GetFeatureEText();
        chkAllowStickersExchange.Active = currentSettings.LoyaltyProviderAllowStickersExchange;
        // Active is set before the handler is attached, so the handler is called once directly to
        // make the spin buttons' sensitivity match the saved value.
        chkAllowStickersExchange.Toggled += ChkAllowStickersExchange_Toggled;
        ChkAllowStickersExchange_Toggled(null, null);

        spnStickersExchangeRate.Visible = _features.SupportsFeatureF();
        spnStickersExchangeRate.Value = currentSettings.LoyaltyProviderStickersExchangeRate;

        spnStickersExchangeLimit.Visible = _features.SupportsFeatureG();
        spnStickersExchangeLimit.Value = currentSettings.LoyaltyProviderStickersExchangeLimit;
    }

    void ChkAllowStickersExchange_Toggled(object sender, EventArgs e) {
        bool enabled = chkAllowStickersExchange.Active;
        // Rate and limit are editable only while exchange is allowed, but btnOK_Clicked saves
        // their values either way.
        spnStickersExchangeRate.Sensitive = enabled;
        spnStickersExchangeLimit.Sensitive = enabled;
    }

    void UpdatePartner(Partner partner) {
        if (partner == null) {
            chosenPartner = null;
        } else {
            // Setting Text raises Changed, which clears chosenPartner, so the check below finds it
            // null and stores partner. If the text were set after the assignment, the choice would
            // be lost.
            txtPartner.Text = partner.Name;
            if (chosenPartner == null || partner.Id != chosenPartner.Id) {
                chosenPartner = partner;
            }
        }
    }

    void UpdateDiscountItem(Item item) {
        if (item == null) {
            chosenDiscountItem = null;
        } else {
            // Same order as in UpdatePartner: the text change clears chosenDiscountItem through
            // the lambda in InitializeForm before it is reassigned.
            txtDiscountItem.Text = item.Name;
            if (chosenDiscountItem == null || item.Id != chosenDiscountItem.Id) {
                chosenDiscountItem = item;
            }
        }
    }

    /// <summary>
    /// Checks run in order, and the first failure shows an error, focuses its field and returns,
    /// leaving the dialog open and the settings unchanged.
    /// </summary>
    void btnOK_Clicked(object sender, EventArgs e) {
        if (_features.SupportsFeatureA() && String.IsNullOrWhiteSpace(txtUserName.Text)) {
            Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Translator.GetString("Field {0} is required"), ErrorSeverity.Error);
            txtUserName.GrabFocus();
            return;
        }
        if (_features.SupportsFeatureB() && String.IsNullOrWhiteSpace(txtPassword.Text)) {
            Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Translator.GetString("Field {0} is required"), ErrorSeverity.Error);
            txtPassword.GrabFocus();
            return;
        }
        // Called for every provider with the entered text, even when the user name and password
        // rows are hidden.
        if (!_features.IsSameAccount(txtUserName.Text, txtPassword.Text)) {
            Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Translator.GetString("Credentials are invalid"), ErrorSeverity.Error);
            txtPassword.GrabFocus();
            return;
        }
        // Text typed without using the picker is resolved by name lookup. If nothing matches, the
        // partner stays null and the required check below fails when that feature is on.
        if (chosenPartner == null && !String.IsNullOrWhiteSpace(txtPartner.Text)) {
            Partner tmpPartner = Partner.Cache.GetByName(txtPartner.Text);
            if (tmpPartner != null) UpdatePartner(tmpPartner);
        }
        if (_features.SupportsFeatureC() && chosenPartner == null) {
            Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Translator.GetString("Field {0} is required"), ErrorSeverity.Error);
            txtPartner.GrabFocus();
            return;
        }
        if (chosenDiscountItem == null && !String.IsNullOrWhiteSpace(txtDiscountItem.Text)) {
            Item tmpDiscountItem = Item.Cache.GetByName(txtDiscountItem.Text);
            if (tmpDiscountItem != null) UpdateDiscountItem(tmpDiscountItem);
        }
        if (_features.SupportsFeatureD()) {
            if (chosenDiscountItem == null) {
                Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Translator.GetString("Field {0} is required"), ErrorSeverity.Error);
                txtDiscountItem.GrabFocus();
                return;
            }
            // The item must also be marked IsDiscount, not just be present.
            if (!chosenDiscountItem.IsDiscount) {
                Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Translator.GetString("Selected item is not a discount item"), ErrorSeverity.Error);
                txtDiscountItem.GrabFocus();
                return;
            }
        }
        currentSettings.LoyaltyProviderUserName = txtUserName.Text;
        currentSettings.LoyaltyProviderPassword = txtPassword.Text;
        // A missing partner or item is stored as -1, which ConvertToModel reads back as unset
        // because it only looks up ids above zero.
        currentSettings.LoyaltyProviderPartnerId = chosenPartner != null ? chosenPartner.Id : -1;
        currentSettings.LoyaltyProviderDiscountItemId = chosenDiscountItem != null ? chosenDiscountItem.Id : -1;
        currentSettings.LoyaltyProviderAllowStickersExchange = chkAllowStickersExchange.Active;
        currentSettings.LoyaltyProviderStickersExchangeRate = spnStickersExchangeRate.ValueAsInt;
        currentSettings.LoyaltyProviderStickersExchangeLimit = spnStickersExchangeLimit.ValueAsInt;
        dlgConfigureLoyaltyProvider.Respond(Gtk.ResponseType.Ok);
    }

    void btnCancel_Clicked(object sender, EventArgs e) {
        dlgConfigureLoyaltyProvider.Respond(Gtk.ResponseType.Cancel);
    }

    /// <summary>
    /// Any edit, including one made by UpdatePartner, drops the chosen partner until a selection or
    /// OK's name lookup sets it again.
    /// </summary>
    void TxtPartner_Changed(object sender, EventArgs e) {
        chosenPartner = null;
    }

    void TxtPartner_CustomObjectSelected(object sender, string customData) {
        UpdatePartner((Partner)sender);
    }

    void TxtDiscountItem_CustomObjectSelected(object sender, string customData) {
        UpdateDiscountItem((Item)sender);
    }

    void DlgConfigureLoyaltyProvider_Shown(object sender, EventArgs e) {
        txtUserName.GrabFocus();
    }


}

/*
 * Modal settings dialog for an order statuses board. The constructor takes the current partner,
 * user and location tag filters, finished-order options and custom status labels, and the getters
 * return them after the dialog closes. The tag ids change as soon as a tag chooser closes, even if
 * the dialog is later cancelled. The check box, max-age combo and label texts are copied back only
 * by the OK handler.
 */
using System;
using System.Collections.Generic;

using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class OrderStatusesSettingsDialog : DialogBase
{
    /// <summary>
    /// Glade binds each [Widget] field by matching its name to a widget in the loaded layout, so a
    /// renamed field is left unbound.
    /// </summary>
    [Widget] private Dialog dlgOrderStatusesViewSettings = null;

    [Widget] private Button btnOK;
    [Widget] private Button btnCancel;

    [Widget] private Label lblFilter;
    [Widget] private Label lblShowOrdersFromPartners;
    [Widget] private Button btnShowOrdersFromPartnerTags;
    [Widget] private Label lblShowOrdersFromUsers;
    [Widget] private Button btnShowOrdersFromUserTags;
    [Widget] private Label lblShowOrdersFromLocations;
    [Widget] private Button btnShowOrdersFromLocationTags;

    [Widget] private Label lblOrderView;
    [Widget] private CheckButton chkShowFinishedOrdersToo;
    [Widget] private ComboBox cboFinishedOrdersMaxAge;

    [Widget] private Label lblCustomPreparingLabel;
    [Widget] private Entry txtCustomPreparingLabel;

    [Widget] private Label lblCustomReadyLabel;
    [Widget] private Entry txtCustomReadyLabel;

    /// <summary>
    /// These are working copies of the settings. They start with the constructor arguments, are
    /// changed by the tag choosers and the OK handler, and are what the getters return.
    /// </summary>
    private long partnerTagId;
    private long userTagId;
    private long locationTagId;
    private bool showFinishedOrdersToo;
    private int finishedOrdersMaxAge;
    private string customPreparingLabel;
    private string customReadyLabel;

    public OrderStatusesSettingsDialog(long partnerTagId, long userTagId, long locationTagId,
        bool showFinishedOrdersToo, int finishedOrdersMaxAge, string customPreparingLabel, string customReadyLabel)
    {
        this.partnerTagId = partnerTagId;
        this.userTagId = userTagId;
        this.locationTagId = locationTagId;
        this.showFinishedOrdersToo = showFinishedOrdersToo;
        this.finishedOrdersMaxAge = finishedOrdersMaxAge;
        this.customPreparingLabel = customPreparingLabel;
        this.customReadyLabel = customReadyLabel;
        // The fields are assigned before this call because CreateSettingsControls reads them to
        // fill the controls when the form is built.
        Initialize();
    }

    public override Dialog DialogControl
    {
        get { return dlgOrderStatusesViewSettings; }
    }

    protected override bool SaveDialogSettings
    {
        get { return false; }
    }

    public long GetPartnersTagId() => partnerTagId;
    public long GetUsersTagId() => userTagId;
    public long GetLocationsTagId() => locationTagId;
    public bool GetShowFinishedOrders() => showFinishedOrdersToo;
    public int GetFinishedOrdersMaxAge() => finishedOrdersMaxAge;
    public string GetCustomPreparingLabel() => customPreparingLabel;
    public string GetCustomReadyLabel() => customReadyLabel;

    protected override void InitializeForm()
    {
        // Loads the layout and fills the [Widget] fields. It must run before any widget below is
        // used.
        ComponentHelper.LoadLocalGlade(this, nameof(ExtensionsIds), nameof(dlgOrderStatusesViewSettings));

        dlgOrderStatusesViewSettings.Icon = FormHelper.LoadImage("Shortcut.Main.png").Pixbuf;
        ComponentHelper.DisableTouchFriendly(dlgOrderStatusesViewSettings);

        btnOK.SetChildImage(FormHelper.LoadImage("Button.Ok.png"), null);
        btnCancel.SetChildImage(FormHelper.LoadImage("Button.Cancel.png"), null);

        base.InitializeForm();

        btnOK.Clicked += DlgOrderStatusesViewSettings_Confirm;
        // Cancel only responds. None of the pending control values are copied into the fields.
        btnCancel.Clicked += (o, e) => { dlgOrderStatusesViewSettings.Respond(ResponseType.Cancel); };

        InitializeFormStrings();

        CreateSettingsControls();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgOrderStatusesViewSettings.Title = Translator.GetString("StatusesBoardSettings");
        lblFilter.SetText(Translator.GetString("Filter"));
        lblShowOrdersFromPartners.SetText(Translator.GetString("ShowOrdersFromPartners"));
        lblShowOrdersFromUsers.SetText(Translator.GetString("ShowOrdersFromUsers", "Orders"));
        lblShowOrdersFromLocations.SetText(Translator.GetString("ShowOrdersFromLocations"));
        lblOrderView.SetText(Translator.GetString("OrderView"));
        chkShowFinishedOrdersToo.Label = Translator.GetString("ShowFinishedOrders", "Orders");
        btnOK.SetChildLabelText(Translator.GetString("DlgSalesOptions_BtnOk"));
        btnCancel.SetChildLabelText(Translator.GetString("DlgSalesOptions_BtnCancel"));
        lblCustomPreparingLabel.SetText(Translator.GetString("CustomPreparingStsLabel"));
        lblCustomReadyLabel.SetText(Translator.GetString("CustomReadyStsLabel"));

    }

    /// <summary>
    /// Fills every control from the working fields and wires the three tag buttons, each of which
    /// refreshes its own caption after its chooser closes.
    /// </summary>
    private void CreateSettingsControls()
    {
        SetPartnerTags();
        // The first selected tag's id is kept only on Ok with a selection. Any other result sets
        // the id to 0, meaning no tag filter, so cancelling the chooser also clears an earlier
        // choice. The chooser is disposed before the caption refresh.
        btnShowOrdersFromPartnerTags.Clicked += (object sender, EventArgs e) =>
        {
            using (var dlg = new ChooseEditPartnersTag(partnerTagId, true))
                partnerTagId = dlg.Run() == ResponseType.Ok && dlg.SelectedItems.Length > 0
                    ? dlg.SelectedItems[0].Id : 0;
            SetPartnerTags();
        };

        SetUserTags();
        btnShowOrdersFromUserTags.Clicked += (object sender, EventArgs e) =>
        {
            using (var dlg = new ChooseEditUsersTag(userTagId, true))
                userTagId = dlg.Run() == ResponseType.Ok && dlg.SelectedItems.Length > 0
                    ? dlg.SelectedItems[0].Id : 0;
            SetUserTags();
        };

        SetLocationTags();
        btnShowOrdersFromLocationTags.Clicked += (object sender, EventArgs e) =>
        {
            using (var dlg = new ChooseEditLocationsTag(locationTagId, true))
                locationTagId = dlg.Run() == ResponseType.Ok && dlg.SelectedItems.Length > 0
                    ? dlg.SelectedItems[0].Id : 0;
            SetLocationTags();
        };

        chkShowFinishedOrdersToo.Active = showFinishedOrdersToo;

        // The keys are ages in minutes and the values are display texts. For example, key 90 shows
        // the xMinutesAgo text formatted with 90.
        var durations = new Dictionary<int, string>
        {
            { 30, string.Format(Translator.GetString("xMinutesAgo"), 30) },
            { 60, string.Format(Translator.GetString("xMinutesAgo"), 60) },
            { 90, string.Format(Translator.GetString("xMinutesAgo"), 90) },
            { 120, string.Format(Translator.GetString("xMinutesAgo"), 120) },
        };
        // Binds Key as the item value and Value as the shown text, passing the stored age as the
        // value to select.
        cboFinishedOrdersMaxAge.Load(durations, "Key", "Value", finishedOrdersMaxAge);

        // Null labels are shown as empty text, so confirming stores an empty string, not null.
        txtCustomPreparingLabel.Text = this.customPreparingLabel ?? string.Empty;
        txtCustomReadyLabel.Text = this.customReadyLabel ?? string.Empty;

    }

    /// <summary>
    /// An id of 0 or less skips the cache and shows the all-tags caption. A lookup that yields null
    /// falls back to the same caption. Otherwise the tag name is shortened with Trim(20, true) and
    /// shown in bold through PangoStyle.
    /// </summary>
    private void SetPartnerTags()
    {
        PartnersTag tag = null;
        if (partnerTagId > 0)
        {
            tag = PartnersTag.Cache.GetById(partnerTagId);
        }
        btnShowOrdersFromPartnerTags.SetChildLabelText(tag == null
            ? Translator.GetString("AllTagsAndNoTags") // No tag
            : (string) new PangoStyle(tag.Name.Trim(20, true), true) { Bold = true }, true);
    }
    /// <summary>
    /// Same rule as SetPartnerTags, applied to user tags and the user tag cache.
    /// </summary>
    private void SetUserTags()
    {
        UsersTag tag = null;
        if (userTagId > 0)
        {
            tag = UsersTag.Cache.GetById(userTagId);
        }
        btnShowOrdersFromUserTags.SetChildLabelText(tag == null
            ? Translator.GetString("AllTagsAndNoTags") // No tag
            : (string) new PangoStyle(tag.Name.Trim(20, true), true) { Bold = true }, true);
    }
    /// <summary>
    /// Same rule as SetPartnerTags, applied to location tags and the location tag cache.
    /// </summary>
    private void SetLocationTags()
    {
        LocationsTag tag = null;
        if (locationTagId > 0)
        {
            tag = LocationsTag.Cache.GetById(locationTagId);
        }
        btnShowOrdersFromLocationTags.SetChildLabelText(tag == null
            ? Translator.GetString("AllTagsAndNoTags") // No tag
            : (string) new PangoStyle(tag.Name.Trim(20, true), true) { Bold = true }, true);
    }

    /// <summary>
    /// Copies the non-tag controls into the fields and then responds Ok. The tag ids were already
    /// set by their choosers.
    /// </summary>
    private void DlgOrderStatusesViewSettings_Confirm(object sender, EventArgs e)
    {
        showFinishedOrdersToo = chkShowFinishedOrdersToo.Active;
        // The cast expects the combo to have a selected int key. That is one of 30, 60, 90 or 120.
        finishedOrdersMaxAge = (int) cboFinishedOrdersMaxAge.GetSelectedValue();
        customPreparingLabel = txtCustomPreparingLabel.Text;
        customReadyLabel = txtCustomReadyLabel.Text;
        dlgOrderStatusesViewSettings.Respond(ResponseType.Ok);
    }

}

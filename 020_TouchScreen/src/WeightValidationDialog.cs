/*
 * Edits the weight-validation settings of a kiosk settings object: the scale used to weigh sold
 * items, whether items under a minimum weight are refused or accepted, and the automatic learning
 * of product weights. The constructor loads the Glade dialog, fills its labels and copies the
 * current settings into the widgets through LoadData. The chosen scale is kept in a pending id and
 * shown on its button, and nothing is written back to the settings object until OK runs SaveData.
 * Cancel responds without touching the settings.
 */
using System.Globalization;
using Glade;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class WeightValidationDialog : DialogBase
{
    #region Widgets

    [Widget] private Gtk.Dialog dlgWeightValidationSettings = null;

    [Widget] private Gtk.Label lblWeightValidationScale = null;
    [Widget] private Gtk.Button btnWeightValidationScale = null;

    [Widget] private Gtk.Alignment algWeightValidationScaleDescription = null;

    [Widget] private Gtk.RadioButton rbnDoNotAllowSale = null;
    [Widget] private Gtk.RadioButton rbnAcceptAnyWeightAbove = null;
    [Widget] private Gtk.Entry txtAcceptAnyWeightAbove = null;

    [Widget] private Gtk.CheckButton chkLearnWeight = null;
    [Widget] private Gtk.Table tblLearnWeight = null;
    [Widget] private Gtk.Label lblSamplesToLearnFrom = null;
    [Widget] private Gtk.SpinButton spnLearnRate = null;
    [Widget] private Gtk.Label lblSamples = null;
    [Widget] private Gtk.Label lblToleranceForLearnedWeight = null;
    [Widget] private Gtk.SpinButton spnToleranceForLearnedWeight = null;

    [Widget] private Gtk.Button btnOK = null;
    [Widget] private Gtk.Button btnCancel = null;

    #endregion

    /// <summary>
    /// Settings object passed in by the caller; SaveData changes it in place, so the caller sees
    /// the new values after an OK response.
    /// </summary>
    private readonly KioskSettings devices;
    /// <summary>
    /// Pending scale choice, kept apart from the settings so that picking a scale and then
    /// cancelling leaves the settings unchanged; null means no scale.
    /// </summary>
    private long? validationScaleId;

    #region Constructors

    public WeightValidationDialog(KioskSettings devices)
    {
        #region Initialize fields

        this.devices = devices;

        #endregion

        #region Initialize widgets

        ComponentHelper.LoadLocalGlade(this, "Warehouse.TouchScreen.CommonObjects.Widgets.AttachedDevices.glade",
            "dlgWeightValidationSettings");

        dlgWeightValidationSettings.Title = Translator.GetString("Weight validation");

        lblWeightValidationScale.SetText(Translator.GetString("Scale for weight validation"));

        WrapLabel lbl = new WrapLabel();
        lbl.Markup = new PangoStyle
        {
            Size = PangoStyle.TextSize.Small,
            Text = Translator.GetString("During product sale, the system weighs the product on the validation scale."
                                        + " If there is difference with defined product weight,"
                                        + " the system can\'nt proceed with the sale.")
        };
        lbl.Show();
        algWeightValidationScaleDescription.Add(lbl);

        rbnDoNotAllowSale.Label = Translator.GetString("Do not allow sale");
        rbnAcceptAnyWeightAbove.Label = Translator.GetString("Accept all items with weight above");

        chkLearnWeight.Label =
            Translator.GetString(
                "If selected, system will automatically learn product weight based on weighing scale");

        lblSamplesToLearnFrom.SetText(Translator.GetString("Learn from {0} samples", "context"));
        lblSamples.SetText(Translator.GetString("samples"));

        lblToleranceForLearnedWeight.SetText(Translator.GetString("During sale tolerance to learned weigth is"));

        // Widgets are filled before the Toggled handlers are attached, so setting Active while
        // loading does not fire them; the explicit call afterwards applies the starting
        // sensitivity.
        LoadData();

        rbnAcceptAnyWeightAbove.Toggled += delegate { OnAcceptWeightOptionChanged(); };
        chkLearnWeight.Toggled += delegate { OnAcceptWeightOptionChanged(); };
        OnAcceptWeightOptionChanged();

        btnOK.SetChildLabelText(Translator.GetString("OK"));
        btnCancel.SetChildLabelText(Translator.GetString("Cancel"));

        btnOK.SetChildImage(FormHelper.LoadImage("Button.OK.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("Button.Cancel.png"));

        // Saving comes before Respond so the settings are already updated when the caller's Run
        // returns Ok.
        btnOK.Clicked += delegate
        {
            SaveData();
            dlgWeightValidationSettings.Respond(Gtk.ResponseType.Ok);
        };

        btnCancel.Clicked += OnBtnCancelClicked;

        #endregion
    }

    #endregion

    #region Properties

    public override Gtk.Dialog DialogControl
    {
        get { return dlgWeightValidationSettings; }
    }

    #endregion

    #region Methods

    #region GUI

    private void LoadData()
    {
        validationScaleId = devices.ValidationScaleId;
        btnWeightValidationScale_Refresh();

        // Attached here rather than in the constructor; LoadData is called once, so the handler is
        // added once.
        btnWeightValidationScale.Clicked += OnBtnWeightValidationScaleClicked;

        rbnAcceptAnyWeightAbove.Active = devices.AcceptItemsWithoutWeight;
        txtAcceptAnyWeightAbove.Text = devices.MinimalAcceptedItemWeight.ToString(CultureInfo.InvariantCulture);

        chkLearnWeight.Active = devices.AutoLearnWeight;
        spnLearnRate.Value = devices.AutoLearnWeightSamples;
        spnToleranceForLearnedWeight.Value = devices.AutoLearnWeightTolerance;
    }

    /// <summary>
    /// Weight entry and learning are only editable when items above a weight are accepted.
    /// chkLearnWeight.Sensitive is set before the table reads it. For example, with "Do not allow
    /// sale" chosen and learning checked, the checkbox is disabled and so is the learning table.
    /// </summary>
    private void OnAcceptWeightOptionChanged()
    {
        txtAcceptAnyWeightAbove.Sensitive = rbnAcceptAnyWeightAbove.Active;
        chkLearnWeight.Sensitive = rbnAcceptAnyWeightAbove.Active;
        tblLearnWeight.Sensitive = chkLearnWeight.Active && chkLearnWeight.Sensitive;
    }

    private void SaveData()
    {
        devices.ValidationScaleId = validationScaleId;
        devices.AcceptItemsWithoutWeight = rbnAcceptAnyWeightAbove.Active;
        // The entry is parsed as a quantity expression, while LoadData writes it with the
        // invariant culture.
        devices.MinimalAcceptedItemWeight = Quantity.ParseExpression(txtAcceptAnyWeightAbove.Text);
        devices.AutoLearnWeight = chkLearnWeight.Active;
        // The spin value is a double and is cast to int for the sample count.
        devices.AutoLearnWeightSamples = (int)spnLearnRate.Value;
        devices.AutoLearnWeightTolerance = spnToleranceForLearnedWeight.ValueAsInt;
    }

    /// <summary>
    /// Opens the device chooser on the current scale and takes the first selected device. Three
    /// checks follow in order: enabled, not an itemized weight-measuring device, and an electronic
    /// scale driver. A failed check shows an error and clears the device, so the later checks are
    /// skipped.
    /// </summary>
    private void OnBtnWeightValidationScaleClicked(object sender, System.EventArgs args)
    {
        Device device = null;
        using (ChooseEditDevice dlg = new ChooseEditDevice(true, validationScaleId))
        {
            if (dlg.Run() == Gtk.ResponseType.Ok && dlg.SelectedItems.Length > 0)
            {
                device = dlg.SelectedItems[0];
            }
        }

        if (device != null && !device.Enabled)
        {
            MessageError.ShowDialog(Translator.GetString("Weight scale for validation is not enabled."));
            device = null;
        }

        if (device != null && device.MeasureWeight)
        {
            MessageError.ShowDialog(Translator.GetString("Weight scale for validation can not be itemized device."));
            device = null;
        }

        if (device != null && !device.DriverInfo.IsElectronicScaleMeasuringDriver)
        {
            MessageError.ShowDialog(Translator.GetString("Only electronic scales are supported for weight validation."));
            device = null;
        }

        // A rejected device, a cancelled chooser or an empty selection all leave null here, which
        // clears the pending scale.
        validationScaleId = device?.Id;
        btnWeightValidationScale_Refresh();
    }

    /// <summary>
    /// Shows the pending scale on its button as bold text. If there is no id, or Device.GetById
    /// finds no device for it, the button shows "no scale defined" in red.
    /// </summary>
    private void btnWeightValidationScale_Refresh()
    {
        Device device = null;
        if (validationScaleId.HasValue)
        {
            device = Device.GetById(validationScaleId.Value);
        }

        Gtk.Button btn = btnWeightValidationScale;
        btn.SetChildLabelText(device != null
            ? new PangoStyle
            {
                Bold = true,
                Text = device.Name.Trim(20, true),
                Color = KioskSettings.IsWeightMeasurementMissing(device) ? Colors.Black : Colors.Red
            }
            : new PangoStyle
            {
                Bold = true,
                Text = Translator.GetString("no scale defined", "context"),
                Color = Colors.Red
            }, true);
    }

    /// <summary>
    /// Only responds Cancel; the settings object is left as it was.
    /// </summary>
    private void OnBtnCancelClicked(object sender, System.EventArgs args)
    {
        dlgWeightValidationSettings.Respond(Gtk.ResponseType.Cancel);
    }

    #endregion

    #endregion
}

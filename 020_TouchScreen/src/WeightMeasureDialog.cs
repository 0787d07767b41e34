/*
 * Gets an item's weight for an order detail, either from the electronic scale or by manual entry.
 * Once the form is built, a debounced call reads the scale. If a hardware error ends without a
 * retry, the weight button becomes clickable so the user can type a number instead. Both paths
 * store the result in the nullable weight field and call UpdateWeightControl, which shows the
 * value with its unit and enables OK only for an acceptable weight. Strings are translated in the
 * culture given to the constructor.
 */
using System;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using ResponseType = Gtk.ResponseType;
using Item = Warehouse.Business.Entities.Item;

internal sealed class WeightMeasureDialog : DialogBase
{
    /// <summary>
    /// Order detail being weighed; it supplies the item name, the item id, the unit name and the
    /// price passed to the scale.
    /// </summary>
    private readonly RestaurantOrderDetail d;
    private readonly string culture;
    private DebounceHelper timer;
    /// <summary>
    /// Null until a scale reading or a manual entry succeeds; shown as "-" while null.
    /// </summary>
    private double? weight;

    [Widget]
    private Dialog dlgMeasureWeight;
    [Widget]
    private Label lblItemName;
    [Widget]
    private Button btnWeight;
    [Widget]
    private Label lblWeight;
    [Widget]
    private Label lblManualMeasure;
    [Widget]
    private Label lblStatus;
    [Widget]
    private Button btnOK;
    [Widget]
    private Button btnCancel;

    public WeightMeasureDialog(RestaurantOrderDetail detail, string culture)
    {
        this.d = detail;
        this.culture = culture;
        Initialize();
    }

    public override Gtk.Dialog DialogControl
    {
        get { return dlgMeasureWeight; }
    }

    protected override bool SaveDialogSettings
    {
        get { return false; }
    }

    public double? GetMeasuredWeight()
    {
        return this.weight;
    }

    protected override void InitializeForm()
    {
        ComponentHelper.LoadLocalGlade(this, "Warehouse.TouchScreen.Dialogs.glade", "dlgMeasureWeight");

        dlgMeasureWeight.Icon = FormHelper.LoadImage("pincode.png").Pixbuf;
        dlgMeasureWeight.Title = Translator.GetString("Mesure du poids");

        btnOK.Clicked += this.BtnOKActivatedEventHandler;
        btnCancel.Clicked += delegate(object sender, EventArgs e) { dlgMeasureWeight.Respond(ResponseType.Cancel); };
        lblItemName.SetText(d.ItemName2);

        btnWeight.Clicked += this.BtnWeightActivatedEventHandler;
        this.UpdateWeightControl();

        btnOK.SetChildImage(FormHelper.LoadImage("dialog-yes.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("dialog-no.png"));

        base.InitializeForm();

        // The form strings are set inside the culture's translation context, so the labels follow
        // the given culture.
        using (new TranslationContext(culture))
            InitializeFormStrings();

        // The debounce helper delays the scale read by 100 after Signal, so the read runs later
        // instead of inside this method.
        timer = new GtkDebounceHelper(delegate { GetScaleWeight(); }, 100); //must wait for entire contruction of widget before starting the GetScaleWeight call
        timer.Signal();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        lblManualMeasure.SetText(Translator.GetString("Toucher la balance pour mesurer à partir de cet appareil"));
        btnOK.SetChildLabelText(Translator.GetString("OK"));
        btnCancel.SetChildLabelText(Translator.GetString("Annuler"));
    }

    private void GetScaleWeight()
    {
        using (new TranslationContext(culture))
        {
            lblStatus.Markup = new PangoStyle { Text = Translator.GetString("Lecture de la balance en cours..."), Bold = true };
            // Pending UI events are processed so that the status text is drawn before the scale
            // call starts.
            ComponentHelper.ProcessUIEvents();

            HardwareErrorResponse hardwareErrorResponse = default(HardwareErrorResponse);

            // Loops while the device manager's error handler asks for a retry. The flag is reset
            // on each pass, so a successful read ends the loop.
            do
            {
                hardwareErrorResponse.Retry = false;

                try
                {
                    this.weight = BusinessDomain.DeviceManager.GetWeightFromElectronicScale(this.d.PriceOutPlusVAT);
                    this.UpdateWeightControl();
                }
                catch (Warehouse.Business.Devices.HardwareErrorException ex)
                {
                    hardwareErrorResponse = BusinessDomain.DeviceManager.HandleHardwareError(ex);
                    if (!hardwareErrorResponse.Retry)
                    {
                        // Without a retry the method stops here, leaves the weight unchanged and
                        // switches to manual entry.
                        lblStatus.Markup = new PangoStyle { Text = Translator.GetString("Veuillez toucher la lecture du poids affichée sur l'interface de la balance."), Bold = true, Color = Colors.Red };
                        btnWeight.Relief = ReliefStyle.Normal; //make normal so the use can tell that he is able to 'click'
                        lblManualMeasure.Visible = true;
                        return;
                    }
                }
            } while (hardwareErrorResponse.Retry);

            lblStatus.Markup = new PangoStyle { Text = Translator.GetString("Poids de l'article capté"), Bold = true, Color = Colors.DarkGreen};
        }
    }

    private void BtnWeightActivatedEventHandler(object sender, EventArgs e)
    {
        using (ChooseNumber frm = new ChooseNumber(null, false, true, culture, null))
        {
            using (new TranslationContext(culture))
            frm.DialogControl.Title = Translator.GetString("Mesure du poids");

            // Cancelling the number chooser leaves the current weight as it was.
            if (frm.Run() != ResponseType.Ok)
                return;

            this.weight = frm.GetNumber();

            this.UpdateWeightControl();
        }
    }

    private void UpdateWeightControl()
    {
        String unitSymbol;

        if (!String.IsNullOrWhiteSpace(culture))
        {
            // With a culture set, the unit symbol comes from the item's localized MUnit value for
            // that culture, with the detail's unit name passed as the suggested value.
            Item i = Item.Cache.GetById(this.d.ItemId);

            unitSymbol = LocalizationSet.Cache.GetForEntity<Item>(i.Id).GetSuggestedPropertyValue(() => i.MUnit, this.d.MUnitName, culture);
        }
        else
            unitSymbol = this.d.MUnitName;

        this.lblWeight.SetText((this.weight.HasValue ? Quantity.ToString(this.weight.Value) : "-") + " " + unitSymbol);

        // A null weight does not compare as greater than 0, so OK stays disabled until a value
        // exists, unless zero weights are allowed.
        bool isEnabled = TouchScreenConfiguration.AllowMeasureZeroWeight || (this.weight > 0);

        this.btnOK.Sensitive = isEnabled;

        // With zero weights not allowed, a reading of 0 disables OK and shows the error, while a
        // null weight only disables OK without a message.
        if (!isEnabled && this.weight.HasValue)
            MessageError.ShowDialog(Translator.GetString("Vous devez mesurer un poids plus grand que 0.00 g / ml."));
    }

    private void BtnOKActivatedEventHandler(object sender, EventArgs e)
    {
        dlgMeasureWeight.Respond(ResponseType.Ok);
    }

    public override void Dispose()
    {
        // The debounce timer is disposed before the base dialog.
        this.timer.Dispose();
        this.timer = null;

        base.Dispose();
    }
}

/*
 * Modal chooser that shows one large button per loyalty option and reports which one the user
 * picked. The constructor loads the glade form and then packs the option buttons into vboOptions.
 * Clicking a button stores its option and responds Ok, while Close responds Cancel without
 * touching the selection. Callers read the choice through GetSelectedOption after the dialog
 * returns.
 */
using System;
using System.Collections.Generic;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation;

internal sealed class LoyaltyOptionDialog : DialogBase
{
    #region Properties

    public override Dialog DialogControl => dlgChooseLoyaltyOption;
    protected override bool SaveDialogSettings => false;

    #endregion Properties

    #region Fields

    [Widget] private Dialog dlgChooseLoyaltyOption;

    [Widget] private VBox vboOptions;
    [Widget] private Button btnClose;
    /// <summary>
    /// Stays null until an option button is clicked or SetSelectedOption is called.
    /// </summary>
    LoyaltyOption selectedOption;

    #endregion Fields

    #region Constructors

    public LoyaltyOptionDialog(IEnumerable<LoyaltyOption> options)
    {
        Initialize();

        // Must follow Initialize, since it packs buttons into vboOptions, which is bound when the
        // glade form loads.
        LoadFormOptions(options);
    }

    #endregion Constructors

    #region Methods

    public LoyaltyOption GetSelectedOption() => this.selectedOption;
    public void SetSelectedOption(LoyaltyOption option) => this.selectedOption = option;

    protected override void InitializeForm()
    {
        // Loading the glade file first fills the Widget fields used by the following lines.
        ComponentHelper.LoadLocalGlade(this, "LoyaltyChooser.glade", "dlgChooseLoyaltyOption");

        dlgChooseLoyaltyOption.Icon = FormHelper.LoadImage("Icons.24x24.keymanager-expenses.ico").Pixbuf;

        btnClose.SetChildImage(FormHelper.LoadImage("Icons.16x16.dialog_cancel.png"));

        base.InitializeForm();
        InitializeFormStrings();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgChooseLoyaltyOption.Title = Translator.GetString("Choose Loyalty Company");

        btnClose.SetChildLabelText(Translator.GetString("Close"));
    }

    private void LoadFormOptions(IEnumerable<LoyaltyOption> options)
    {
        foreach (var option in options)
        {
            var button = new Button(CreateCompanyButton(option));
            // The foreach variable is fresh on each iteration, so each handler selects its own
            // option.
            button.Clicked += delegate
            {
                SetSelectedOption(option);
                dlgChooseLoyaltyOption.Respond(ResponseType.Ok);
            };
            button.ShowAll();
            // Buttons expand and fill, so the options share the box's spare height.
            vboOptions.PackStart(button, true, true, 0);
        }
    }

    private Alignment CreateCompanyButton(LoyaltyOption option)
    {
        var optionDetailsBox = new VBox
        {
            Spacing = 20
        };

        optionDetailsBox.PackStart(new Label
        {
            Markup = new PangoStyle
            {
                Size = PangoStyle.TextSize.XLarge,
                Bold = true,
                Text = option.GetLabel()
            },
            Xalign = 0f,

        });

        var hbox = new HBox
        {
            Spacing = 4
        };
        hbox.PackStart(FormHelper.LoadImage("Icons.48x48.warning48.png"), false, true, 10);
        hbox.PackStart(optionDetailsBox, true, true, 10);

        // Scale factors of 1 let the row fill the whole button, with a 4-pixel border on each
        // side.
        var alignment = new Alignment(0, 0, 1, 1)
        {
            TopPadding = 4,
            BottomPadding = 4,
            LeftPadding = 4,
            RightPadding = 4
        };

        alignment.Add(hbox);

        return alignment;
    }

    private void btnClose_Clicked(object sender, EventArgs e)
    {
        dlgChooseLoyaltyOption.Respond(ResponseType.Cancel);
    }
    #endregion Methods
}

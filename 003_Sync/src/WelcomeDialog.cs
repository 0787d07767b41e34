/*
 * Shows a welcome window with the application logo and two labels created in code. A check box
 * state is saved as the welcome-display setting. InitializeForm loads the Glade layout, images and
 * click handler, then the strings, then resizes the window to 500 by 300. Once the window is
 * realized, the Continue button gets focus. Continue stores the check box state in
 * SyncConfiguration and then responds with Ok.
 */
using Gtk;
using Glade;
using System;

using Warehouse.Business;
using Warehouse.Business.Resources;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class WelcomeDialog: DialogBase
{
    [Widget]
    private Dialog dlgWelcome;
    [Widget]
    private Alignment algImage;
    [Widget]
    private CheckButton chkShowNextTime;
    [Widget]
    private Button btnContinue;
    [Widget]
    private VBox vboContent;

    public WelcomeDialog()
    {
        Initialize();
    }

    public override Gtk.Dialog DialogControl
    {
        get { return this.dlgWelcome; }
    }

    public override string HelpFile
    {
        get
        {
            return ApplicationHelpFile.WelcomeForm;
        }
    }

    protected override bool SaveDialogSettings => false;

    protected override void InitializeForm()
    {
        ComponentHelper.LoadLocalGlade(this, GladeNames.WelcomeDialog);

        this.dlgWelcome.Icon = FormHelper.LoadLocalImage(ImageResourceNames.ApplicationIcon).Pixbuf;
        this.btnContinue.SetChildImage(FormHelper.LoadImage(ImageResourceNames.ButtonOK));

        // The logo is loaded from the local resources and added to algImage.
        Gtk.Image imgSyderiaLogo = FormHelper.LoadLocalImage(ImageResourceNames.ApplicationSplashScreenLogo);
        imgSyderiaLogo.Show();
        this.algImage.Add(imgSyderiaLogo);

        this.btnContinue.Clicked += this.BtnContinue_Clicked;

        // The base initialization runs after the widgets and handlers are set up, and before the
        // strings are applied.
        base.InitializeForm();
        this.InitializeFormStrings();

        this.dlgWelcome.Resize(500, 300);
        this.dlgWelcome.Realized += this.DlgWelcome_Realized;
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        this.dlgWelcome.Title = Translator.GetString("Welcome");

        // These labels are created here rather than in the Glade file, so each call packs two more
        // into vboContent. The heading does not expand, while the loading text expands and fills
        // the remaining space.
        WrapLabel lblPleaseWait = new WrapLabel { HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Center, Markup = new PangoStyle { Size = PangoStyle.TextSize.Large, Bold = true, Text = Translator.GetString("Welcome to") } };
        lblPleaseWait.Show();
        this.vboContent.PackStart(lblPleaseWait, false, true, 0);

        WrapLabel lblLoading = new WrapLabel { Markup = new PangoStyle { Size = PangoStyle.TextSize.Medium, Text = string.Format(Translator.GetString("Please wait while loading {0}..."), DataHelper.ProductName) } };
        lblLoading.Show();
        this.vboContent.PackStart(lblLoading, true, true, 0);

        this.chkShowNextTime.Label = Translator.GetString("Show this welcome message next time you start the application.");

        this.btnContinue.SetChildLabelText(Translator.GetString("Continue"));
    }

    private void BtnContinue_Clicked(object? sender, EventArgs e)
    {
        // The setting changes only when Continue is clicked, so closing the window any other way
        // leaves it as it was.
        SyncConfiguration.GetInstance().ICDisplayWelcome = this.chkShowNextTime.Active;
        this.dlgWelcome.Respond(ResponseType.Ok);
    }

    private void DlgWelcome_Realized(object? sender, EventArgs e)
    {
        this.btnContinue.GrabFocus();
    }
}

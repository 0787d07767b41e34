/*
 * Asks whether to split the bill evenly and lets the user choose how many parts. The counter
 * starts at 2, and the up and down buttons change it. After each change, UpdateCounter refreshes
 * the label and enables a button only while a step in its direction stays between 2 and the
 * maximum. Yes responds Ok and No responds Cancel; the caller then reads GetSplitCount.
 */
using System;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Data;

internal sealed class SplitBillDialog : DialogBase
{
    /// <summary>
    /// Upper bound for the counter; the up button is disabled once the count reaches it.
    /// </summary>
    private readonly int maxNumberOfSplits;
    /// <summary>
    /// The starting value 2 is also the lower bound: the down button is disabled at 2.
    /// </summary>
    private int numberOfSplits = 2;
    private WrapLabel lblContent;

    [Widget]
    private Dialog dlgSplitBillEvenly;
    [Widget]
    private Alignment algDialogMessage;
    [Widget]
    private Alignment algDialogIcon;
    [Widget]
    private Label lblSplits;
    [Widget]
    private Label lblSplitsValue;
    [Widget]
    private Button btnSplitsDown;
    [Widget]
    private Button btnSplitsUp;
    [Widget]
    private Button btnYes;
    [Widget]
    private Button btnNo;

    public SplitBillDialog(int maxNumberOfSplits)
    {
        this.maxNumberOfSplits = maxNumberOfSplits;

        Initialize();
    }

    public override Dialog DialogControl
    {
        get { return dlgSplitBillEvenly; }
    }

    protected override bool SaveDialogSettings
    {
        get { return false; }
    }

    public int GetSplitCount()
    {
        return this.numberOfSplits;
    }

    protected override void InitializeForm()
    {
        // Loads the dialog and its [Widget] fields from the glade resource; every widget use below
        // depends on this running first.
        ComponentHelper.LoadLocalGlade(this, "Warehouse.TouchScreen.Main.glade", "dlgSplitBillEvenly");

        dlgSplitBillEvenly.Icon = FormHelper.LoadLocalImage("logo.ico").Pixbuf;
        dlgSplitBillEvenly.Title = Translator.GetString("Confirmation");

        Image imgIcon = FormHelper.LoadImage("dialog-question.png");
        algDialogIcon.Add(imgIcon);
        imgIcon.Show();

        lblContent = new WrapLabel()
        {
            Markup = new PangoStyle()
            {
                Bold = true,
                Size = PangoStyle.TextSize.Larger,
                Text = Translator.GetString("Désirez vous ventiler l’addition en note équitable?")
            }
        };
        lblContent.Show();
        algDialogMessage.Add(lblContent);

        lblSplits.SetText(Translator.GetString("Nb divisions: "));

        // Runs before the buttons are wired so that their first sensitivity matches the starting
        // count; with a maximum of 4, up is enabled and down is disabled at 2.
        UpdateCounter();

        btnSplitsUp.SetChildImage(FormHelper.LoadImage("list-up.png"));
        btnSplitsUp.Clicked += BtnSplitsUpClickedEventHandler;

        btnSplitsDown.SetChildImage(FormHelper.LoadImage("list-down.png"));
        btnSplitsDown.Clicked += delegate(object sender, EventArgs e)
        {
            numberOfSplits--;
            UpdateCounter();
        };

        btnYes.SetChildImage(FormHelper.LoadImage("dialog-yes.png"));
        btnYes.SetChildLabelText(Translator.GetString("Oui"));
        btnYes.Clicked += BtnYesClickedEventHandler;

        btnNo.SetChildImage(FormHelper.LoadImage("dialog-no.png"));
        btnNo.SetChildLabelText(Translator.GetString("Non"));
        btnNo.Clicked += delegate(object sender, EventArgs e)
        {
            dlgSplitBillEvenly.Respond(ResponseType.Cancel);
        };

        // Base initialization runs last, after all widgets are configured.
        base.InitializeForm();
    }

    private void UpdateCounter()
    {
        lblSplitsValue.SetText(numberOfSplits.ToString());
        // With a maximum of 3: at 2, up is enabled and down disabled; after one up click the count
        // is 3, up is disabled and down is enabled.
        btnSplitsUp.Sensitive = numberOfSplits < maxNumberOfSplits;
        btnSplitsDown.Sensitive = numberOfSplits > 2;
    }

    private void BtnSplitsUpClickedEventHandler(object sender, EventArgs e)
    {
        numberOfSplits++;
        UpdateCounter();
    }

    private void BtnYesClickedEventHandler(object sender, EventArgs e)
    {
        dlgSplitBillEvenly.Respond(ResponseType.Ok);
    }
}

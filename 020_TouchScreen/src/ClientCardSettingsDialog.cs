/*
 * Edits four custom client card screen messages on a shared KioskSettings object through a Glade
 * dialog. The constructor loads the layout and translated labels, then LoadOptions fills the text
 * views and hooks each to one shared localization set. OK saves the view texts and the serialized
 * localization back into the settings and responds Ok; Cancel responds without saving. Pressing
 * the OK accelerator while a message view has focus inserts a line break instead, and a flag makes
 * the following click skip the save.
 */
using System;
using Gtk;
using Warehouse.Component;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class ClientCardSettingsDialog : DialogBase
{
#pragma warning disable 649
    [Glade.Widget]
    Dialog dlgClientCardScreenSettings;
    [Glade.Widget]
    Label lblCustomMainMessage;
    [Glade.Widget]
    TextView txvCustomMainMessage;
    [Glade.Widget]
    Label lblCustomSubMessage;
    [Glade.Widget]
    TextView txvCustomSubMessage;
    [Glade.Widget]
    Label lblCustomEnterManuallyMessage;
    [Glade.Widget]
    TextView txvCustomEnterManuallyMessage;
    [Glade.Widget]
    Label lblCustomContinueWithoutCardMessage;
    [Glade.Widget]
    TextView txvCustomContinueWithoutCardMessage;
    [Glade.Widget]
    Button btnOK;
    [Glade.Widget]
    Button btnCancel;
#pragma warning restore 649

    /// <summary>
    /// The caller's settings object, changed in place by SaveOptions only when OK completes.
    /// </summary>
    readonly KioskSettings settings;
    /// <summary>
    /// One localization set shared by all four message views; it is parsed from the settings on
    /// load and written back as JSON on save.
    /// </summary>
    LocalizationSet clientCardLocalization;
    /// <summary>
    /// Set by the accelerator handler when it inserted a line break, so the next OK click is
    /// consumed instead of closing the dialog.
    /// </summary>
    bool lineBreakInserted;

    public ClientCardSettingsDialog(KioskSettings settings)
    {
        this.settings = settings;

        ComponentHelper.LoadLocalGlade(
            this,
            StringDecoder.Decode(-56690528),
            StringDecoder.Decode(-56690449));

        dlgClientCardScreenSettings.Title = Translator.GetString(StringDecoder.Decode(-56690483));

        lblCustomMainMessage.SetText(Translator.GetString(StringDecoder.Decode(-56690378)));
        lblCustomSubMessage.SetText(Translator.GetString(StringDecoder.Decode(-56690420)));
        lblCustomEnterManuallyMessage.SetText(Translator.GetString(StringDecoder.Decode(-56690323)));
        lblCustomContinueWithoutCardMessage.SetText(Translator.GetString(StringDecoder.Decode(-56690351)));

        // Runs after the Glade widgets exist, since it writes into their buffers.
        LoadOptions();

        btnOK.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56699001)), false);
        btnCancel.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56712948)), false);
        btnOK.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56712989)), null);
        btnCancel.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56712970)), null);

        btnOK.AccelCanActivate += btnOK_AccelCanActivate;
        btnOK.Clicked += btnOK_Clicked;
        btnCancel.Clicked += btnCancel_Clicked;
    }

    public override Dialog DialogControl
    {
        get { return dlgClientCardScreenSettings; }
    }

    void LoadOptions()
    {
        clientCardLocalization = LocalizationSet.FromJson(settings.CustomClientCardLocalizationString);

        // Each view shows the base setting text, and FormHelper.LocalizeEntry ties it to the
        // per-language values kept in the shared set.
        txvCustomMainMessage.Buffer.Text = settings.CustomClientCardMainMessage;
        FormHelper.LocalizeEntry(txvCustomMainMessage, () => settings.CustomClientCardMainMessage, clientCardLocalization, null, false, false);

        txvCustomSubMessage.Buffer.Text = settings.CustomClientCardSubMessage;
        FormHelper.LocalizeEntry(txvCustomSubMessage, () => settings.CustomClientCardSubMessage, clientCardLocalization, null, false, false);

        txvCustomEnterManuallyMessage.Buffer.Text = settings.CustomClientCardEnterManuallyMessage;
        FormHelper.LocalizeEntry(txvCustomEnterManuallyMessage, () => settings.CustomClientCardEnterManuallyMessage, clientCardLocalization, null, false, false);

        txvCustomContinueWithoutCardMessage.Buffer.Text = settings.CustomClientCardContinueWithoutCardMessage;
        FormHelper.LocalizeEntry(txvCustomContinueWithoutCardMessage, () => settings.CustomClientCardContinueWithoutCardMessage, clientCardLocalization, null, false, false);
    }

    void SaveOptions()
    {
        settings.CustomClientCardMainMessage = txvCustomMainMessage.Buffer.Text;
        settings.CustomClientCardSubMessage = txvCustomSubMessage.Buffer.Text;
        settings.CustomClientCardEnterManuallyMessage = txvCustomEnterManuallyMessage.Buffer.Text;
        settings.CustomClientCardContinueWithoutCardMessage = txvCustomContinueWithoutCardMessage.Buffer.Text;
        settings.CustomClientCardLocalizationString = clientCardLocalization.ToJson();
    }

    /// <summary>
    /// ConnectBefore makes this run before default handling of the OK accelerator. The views are
    /// checked in order and only the first focused one gets Environment.NewLine at its cursor; if
    /// none has focus the flag is cleared and the click saves normally.
    /// </summary>
    [GLib.ConnectBefore]
    void btnOK_AccelCanActivate(object o, AccelCanActivateArgs args)
    {
        lineBreakInserted = true;
        if (txvCustomMainMessage.HasFocus)
        {
            txvCustomMainMessage.Buffer.InsertAtCursor(Environment.NewLine);
            return;
        }
        if (txvCustomSubMessage.HasFocus)
        {
            txvCustomSubMessage.Buffer.InsertAtCursor(Environment.NewLine);
            return;
        }
        if (txvCustomEnterManuallyMessage.HasFocus)
        {
            txvCustomEnterManuallyMessage.Buffer.InsertAtCursor(Environment.NewLine);
            return;
        }
        if (txvCustomContinueWithoutCardMessage.HasFocus)
        {
            txvCustomContinueWithoutCardMessage.Buffer.InsertAtCursor(Environment.NewLine);
            return;
        }
        lineBreakInserted = false;
    }

    void btnOK_Clicked(object sender, EventArgs e)
    {
        // A click that follows an inserted line break only resets the flag, leaving the dialog
        // open with nothing saved.
        if (lineBreakInserted)
        {
            lineBreakInserted = false;
            return;
        }

        SaveOptions();
        dlgClientCardScreenSettings.Respond(ResponseType.Ok);
    }

    void btnCancel_Clicked(object sender, EventArgs e)
    {
        // SaveOptions is not called, so the settings keep their previous values.
        dlgClientCardScreenSettings.Respond(ResponseType.Cancel);
    }
}

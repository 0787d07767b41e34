/*
 * Draws a dimmed full-screen overlay with a rounded panel, an entry that is masked for passwords,
 * and a pinpad for typing the identification. The pad's submit button, the Enter key and a
 * recognized identification all submit by raising PositivePressed with the entry text. Handlers
 * report Success or an ErrorMessage. On failure the dialog stays open with the error shown and the
 * entry cleared; on success it hides. Cancel raises NegativePressed and hides.
 */
using System;

using Cairo;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.TouchScreen.Kiosk;
using Warehouse.Widgets.CustomDraw;

sealed class PinpadIdentificationDialog : LayoutIdentificationDialogBase
{
    readonly KioskSettings kioskSettings;
    readonly Color dimmerColor;
    readonly RoundedBackground background;
    readonly TextEntry digitDisplay;
    readonly Pinpad digitPad;
    readonly RoundedError roundedError;

    bool visible = false;

    /// <summary>
    /// Private, reachable only through the Add and Remove handler methods.
    /// </summary>
    event EventHandler<DialogPositiveEventArgs> PositivePressed;
    event EventHandler NegativePressed;

    public PinpadIdentificationDialog(LayoutBase layout, KioskSettings kioskSettings, Color dimmerColor, bool identificationIsPassword, string entryPlaceholderText = null) : base(layout)
    {
        this.kioskSettings = kioskSettings;
        this.dimmerColor = dimmerColor;

        background = new RoundedBackground(this) { Color = kioskSettings.GetMessageTheme().PanelBgColor };
        digitDisplay = identificationIsPassword ? new PasswordEntry(this) : new TextEntry(this);
        // Digits come from the pinpad, bound to this entry through Entry below, so tapping the
        // entry opens no virtual keyboard.
        digitDisplay.OpenVirtualKeyboardOnClick = false;
        digitDisplay.PlaceholderText = entryPlaceholderText;
        digitPad = new Pinpad(this, Translator.GetString("Submit"), Translator.GetString("Cancel"), 30,
                              kioskSettings.GetButtonTheme(), kioskSettings.GetSubActionButtonTheme(),
                              kioskSettings.GetClearImage(), kioskSettings.GetBackImage())
        { Entry = digitDisplay };
        digitPad.PositivePressed += digitPad_PositivePressed;
        digitPad.NegativePressed += digitPad_NegativePressed;
        roundedError = new RoundedError(this, cornerRadius: 5);
    }

    public override bool Visible
    {
        get => visible;
        set
        {
            // Repeating the same value is a no-op, so OnVisibilityChanged and the redraw fire only
            // on a real change.
            if (visible == value)
                return;

            visible = value;
            digitDisplay.Visible = digitPad.Visible = value;
            OnVisibilityChanged(value);

            // Showing makes the panel opaque in dark mode and 80% opaque otherwise; hiding also
            // hides any error so it does not reappear on the next show.
            if (value)
            {
                background.Alpha = kioskSettings.Mode == ScreenMode.Dark ? 1 : 0.8;
            }
            else
                roundedError.Visible = false;

            QueueDrawIdle();
        }
    }

    public string GetIdentification() => digitDisplay.Text;
    public void SetIdentification(string text) => digitDisplay.Text = text;
    public void SetPlaceholder(string placeHolder) => digitDisplay.PlaceholderText = placeHolder;

    public void SetPositiveButtonText(string text) => digitPad.PositiveButton.Text = text;
    public void SetNegativeButtonText(string text) => digitPad.NegativeButton.Text = text;

    public void AddPositiveHandler(EventHandler<DialogPositiveEventArgs> action) => PositivePressed += action;
    public void RemovePositiveHandler(EventHandler<DialogPositiveEventArgs> action) => PositivePressed -= action;
    public void AddNegativeHandler(EventHandler action) => NegativePressed += action; 
    public void RemoveNegativeHandler(EventHandler action) => NegativePressed -= action;

    void digitPad_PositivePressed(object sender, EventArgs e)
    {
        // Every handler shares this args object; Success and ErrorMessage are read after all of
        // them have run.
        var positiveArgs = new DialogPositiveEventArgs { Identification = digitDisplay.Text };
        PositivePressed?.Invoke(this, positiveArgs);

        // On failure the error covers the panel and the entry is cleared for a new try.
        if (!positiveArgs.Success)
        {
            Visible = true;
            roundedError.Text = positiveArgs.ErrorMessage;
            roundedError.Visible = true;
            digitDisplay.Text = string.Empty;
        }
        else
        {
            Visible = false;
            digitDisplay.Text = string.Empty;
        }
    }
    void digitPad_NegativePressed(object sender, EventArgs e)
    {
        // Handlers run while the entry still holds its text.
        NegativePressed?.Invoke(this, EventArgs.Empty);
        Visible = false;
        digitDisplay.Text = string.Empty;
    }

    protected override void RecalculateWindowSizes(CustomDrawContext g)
    {
        // Clearing the flag makes OnDraw recompute only when asked again.
        recalculateWindowSizesRequested = false;

        if (Allocation.IsPortrait)
            RecalculateWindowSizesPortrait();
        else
            RecalculateWindowSizesLandscape();
    }
    void RecalculateWindowSizesLandscape()
    {
        var rect = Allocation;
        var innerRect = rect;
        // Proportions follow a 1024x768 screen: there the panel is inset 301 pixels left and right
        // and 80 top and bottom, leaving 422 by 608.
        innerRect.Inflate(-(rect.Width / 4.0) - rect.Width * 45.0 / 1024.0, -(rect.Height * 80.0 / 768.0));
        background.Allocation = innerRect;
        innerRect.Inflate(-(rect.Width * 28.0 / 1024.0), -(rect.Height * 22.0 / 768.0));
        // The entry takes a top strip of 73/768 of the screen height, and the pad gets what
        // remains after a 10-unit gap.
        digitDisplay.Allocation = innerRect.CutFromTop(rect.Height * 73.0 / 768.0);
        innerRect.CutFromTop(10.0);
        digitPad.Allocation = innerRect;
        // The error box spans the panel, and its button lies over the submit button.
        roundedError.Allocation = background.Allocation;
        roundedError.ButtonAllocation = digitPad.PositiveButton.Allocation;
    }
    void RecalculateWindowSizesPortrait()
    {
        var rect = Allocation;
        var innerRect = rect;
        // Portrait uses a 768x1024 reference: 165/768 of the width off each side, 213/1024 of the
        // height above and 137/1024 below.
        innerRect.Inflate(-(rect.Width * 165.0 / 768.0), 0.0);
        var marginTop = rect.Height * 213.0 / 1024.0;
        var marginBottom = rect.Height * 137.0 / 1024.0;
        innerRect.Y += marginTop;
        innerRect.Height -= marginTop + marginBottom;
        background.Allocation = innerRect;
        innerRect.Inflate(-(rect.Width * 28.0 / 1024.0), -(rect.Height * 22.0 / 768.0));
        digitDisplay.Allocation = innerRect.CutFromTop(rect.Height * 73.0 / 768.0);
        innerRect.CutFromTop(10.0);
        digitPad.Allocation = innerRect;
        roundedError.Allocation = background.Allocation;
        roundedError.ButtonAllocation = digitPad.PositiveButton.Allocation;
    }

    public override void OnDraw(CustomDrawContext g)
    {
        if (!visible)
            return;

        if (recalculateWindowSizesRequested)
            RecalculateWindowSizes(g);

        // The dimmer covers the whole allocation at 0.9 alpha, whatever alpha dimmerColor has.
        g.SetSourceRGBA(dimmerColor.R, dimmerColor.G, dimmerColor.B, 0.9);
        g.Rectangle(Allocation.X, Allocation.Y, Allocation.Width, Allocation.Height);
        g.Fill();

        background.OnDraw(g);
        digitDisplay.OnDraw(g);
        digitPad.OnDraw(g);
        roundedError.OnDraw(g);
        // The pad stays insensitive while an error shows.
        digitPad.Sensitive = !roundedError.Visible;
    }

    public override void OnKeyPressEvent(object o, Gtk.KeyPressEventArgs args)
    {
        // The entry sees each key first. Enter then submits and is marked handled; other keys
        // restart the pad's auto-close.
        digitDisplay.OnKeyPressEvent(o, args);
        var key = args.Event.Key;
        if (key == Gdk.Key.Return || key == Gdk.Key.KP_Enter)
        {
            digitPad_PositivePressed(digitPad, EventArgs.Empty);
            args.RetVal = true;
            return;
        }
        digitPad.RestartAutoClose();
    }

    public override void OnIdentificationRecognized(object sender, IdentificationReadArgs e)
    {
        // A recognized identification fills the entry and is submitted at once through the submit
        // path.
        digitDisplay.Text = e.Identification;
        digitPad_PositivePressed(digitPad, EventArgs.Empty);
    }
}

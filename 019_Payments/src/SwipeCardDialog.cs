/*
 * A modal GTK dialog that collects keystrokes from a card reader that types into the keyboard,
 * then hands the collected text to subscribers. Each printable key is appended to a buffer and
 * signals the debounce helper. Enter, or the helper firing, calls ProcessScannedData. Once at
 * least 16 characters have arrived, the cardSwiped handlers get the data with the payment. The
 * dialog responds Ok only when a handler marks the data as processed, or when no handler is
 * attached. The cancel button only raises the cancelled event, and SetMessage and SetStatus let
 * callers update the text while the dialog stays open.
 */
using System;
using System.IO.Ports;
using System.Text;
using Gdk;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using EventArgs = System.EventArgs;
using KeyPressEventArgs = Gtk.KeyPressEventArgs;

internal sealed class SwipeCardDialog : DialogBase, ITouchFriendlyCustomizable
{
    /// <summary>
    /// Filled by the key handler and emptied after every ProcessScannedData call, whatever the
    /// outcome.
    /// </summary>
    private readonly StringBuilder scannedData = new StringBuilder();
    private readonly Payment payment;
    private readonly bool useOriginalQuantity;
    private WrapLabel lblMessage;
    private DebounceHelper debounceHelper;

    [Widget]
    private Dialog dlgSwipeCard;
    [Widget]
    private Label lblTotalAmount;
    [Widget]
    private Label lblStatus;
    [Widget]
    private Alignment algMessage;
    [Widget]
    private Label lblSpacer;
    [Widget]
    private HSeparator hspButtons;
    [Widget]
    private Button btnCancel;


    /// <summary>
    /// Private delegates exposed through the Add/Remove methods instead of C# event syntax.
    /// </summary>
    private EventHandler<CardSwipedEventArgs> cardSwiped;
    private EventHandler cancelled;

    public SwipeCardDialog(Payment payment, bool useOriginalQuantity = false)
    {
        this.payment = payment;
        this.useOriginalQuantity = useOriginalQuantity;
        Initialize();
    }
    public void AddCardSwiped(EventHandler<CardSwipedEventArgs> handler)
    {
        cardSwiped += handler;
    }
    public void RemoveCardSwiped(EventHandler<CardSwipedEventArgs> handler)
    {
        cardSwiped -= handler;
    }
    public void AddCancelled(EventHandler handler)
    {
        cancelled += handler;
    }
    public void RemoveCancelled(EventHandler handler)
    {
        cancelled -= handler;
    }

    public void SetButtonsVisible(bool visible)
    {
        hspButtons.Visible = visible;
        btnCancel.Visible = visible;
    }
    public void SetCancelEnabled(bool enabled)
    {
        btnCancel.Sensitive = enabled;
    }
    public void SetCancelText(string text)
    {
        btnCancel.SetChildLabelText(text, false);
    }

    public override Dialog DialogControl => dlgSwipeCard;

    public override string HelpFile => @"Button3F5Reader";

    protected override bool SaveDialogSettings => false;

    protected override void InitializeForm()
    {
        this.LoadLocalGlade("kl.glade", "dlgSwipeCard");

        dlgSwipeCard.Icon = FormHelper.LoadImage("InnerIcon.Payment").Pixbuf;
        dlgSwipeCard.Title = Translator.GetString("Swipe Card");
        dlgSwipeCard.KeyPressEvent += DlgSwipeCard_KeyPressEvent;
        dlgSwipeCard.Deletable = false;

        btnCancel.Clicked += BtnCancel_Clicked;

        lblMessage = new WrapLabel
        {
            Markup = new PangoStyle
            {
                Size = PangoStyle.TextSize.Medium,
                Text = Translator.GetString("Swipe the card on the card terminal to finish the payment.")
            },
            HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left
        };
        lblMessage.Show();
        algMessage.Add(lblMessage);

        // useOriginalQuantity picks OriginalQuantity over Quantity for the amount shown.
        lblTotalAmount.SetText(string.Format(Translator.GetString("Amount: {0}"), Currency.ToString(useOriginalQuantity ? payment.OriginalQuantity : payment.Quantity)));
        lblStatus.SetText(Translator.GetString("Insert the card on the chip terminal..."));
        btnCancel.SetChildImage(FormHelper.LoadImage("Action.Cancel"), null);

        base.InitializeForm();
        InitializeFormStrings();

        // The first Signal schedules one pass while the buffer is still empty. That pass only
        // clears the buffer and resets the status text.
        debounceHelper = new GtkDebounceHelper(ProcessScannedData, 100);
        debounceHelper.Signal();
    }

    /// <summary>
    /// ConnectBefore runs this handler ahead of the default handlers, so reader keystrokes are seen
    /// before the dialog's widgets act on them.
    /// </summary>
    [GLib.ConnectBefore]
    private void DlgSwipeCard_KeyPressEvent(object sender, KeyPressEventArgs e)
    {
        var key = e.Event.Key;
        if ((key == Gdk.Key.KP_Enter) || (key == Gdk.Key.Return))
        {
            // Enter ends the input, so the pending debounce is stopped and the buffer is processed
            // at once.
            debounceHelper.Stop();
            ProcessScannedData();
            return;
        }

        // Keys with no Unicode character, such as Shift or the arrow keys, map to '\0' and are
        // ignored.
        var characterInformation = (char)Keyval.ToUnicode((uint)key);
        if (characterInformation == '\0')
        {
            return;
        }

        // Ctrl and Alt combinations are shortcuts, not reader input, so they are not added to the
        // buffer.
        if ((e.Event.State & (KeyShortcuts.ControlModifier | KeyShortcuts.AltModifier)) != 0)
        {
            return;
        }

        scannedData.Append(characterInformation);
        debounceHelper.Signal();

        lblStatus.SetText(Translator.GetString("Reading..."));
    }

    private void ProcessScannedData()
    {
        try
        {
            // Returning here still runs the finally block, so input shorter than 16 characters is
            // discarded rather than kept for the next pass.
            if (scannedData.Length < 16)
            {
                return;
            }

            var handler = cardSwiped;
            if (handler != null)
            {
                var args = new CardSwipedEventArgs
                {
                    ScannedData = scannedData.ToString(), Payment = payment
                };
                handler.Invoke(this, args);
                // A handler that leaves Processed false keeps the dialog open. The buffer is still
                // cleared, so the next swipe starts fresh.
                if (!args.Processed)
                {
                    return;
                }
            }
        }
        finally
        {
            // Also runs when a handler throws. In that case Respond is skipped and the exception
            // propagates.
            scannedData.Clear();
            lblStatus?.SetText(Translator.GetString("Insert the card on the chip terminal..."));
        }

        // Reached only when there are no handlers or a handler set Processed.
        dlgSwipeCard.Respond(ResponseType.Ok);
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        btnCancel.SetChildLabelText(Translator.GetString("_Cancel"));
    }
    public void SetMessage(string message)
    {
        // Blank or whitespace-only text hides the message label instead of showing an empty one.
        if (string.IsNullOrWhiteSpace(message))
        {
            lblMessage.Hide();
        }
        else
        {
            lblMessage.Markup = new PangoStyle
            {
                Size = PangoStyle.TextSize.Medium,
                Text = message
            };
            lblMessage.Show();
        }

        // Lets pending UI events run so the new text can be shown before the caller continues.
        ComponentHelper.ProcessUIEvents();
    }
    public void SetStatus(string status)
    {
        lblStatus.Markup = new PangoStyle
        {
            Size = PangoStyle.TextSize.Medium,
            Bold = true,
            Text = status
        };

        ComponentHelper.ProcessUIEvents();
    }
    public void MakeForTouchFriendly()
    {
        lblSpacer.WidthRequest = 420;
        FormHelper.MakeButtonBigger(btnCancel);
    }
    public override void Dispose()
    {
        debounceHelper.Dispose();
        debounceHelper = null;
        base.Dispose();
    }
    /// <summary>
    /// Forwards the button as the sender. Closing the dialog is left to the cancelled listeners.
    /// </summary>
    private void BtnCancel_Clicked(object sender, EventArgs e)
    {
        // Disabling the button first stops repeated clicks from raising cancelled more than once.
        btnCancel.Sensitive = false;
        cancelled?.Invoke(sender, e);
    }
}

using System;
using System.Threading;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Payment UI controller that drives the card prompt through SwipeCardDialog on the UI thread.
/// </summary>
sealed class PaymentPromptController : PaymentUIController
{
  SwipeCardDialog PaymentDialog;

  /// <summary>
  /// Installs the PaymentPromptController as the controller handling the payment UI interactions.
  /// </summary>
  public static void Install()
  {
    // Installing twice keeps the existing controller rather than replacing it.
    if (Controller is PaymentPromptController)
    {
      return;
    }

    Controller = new PaymentPromptController();
  }

  /// <summary>
  /// Shows the request amount dialog and waits for input response and guaranties cleaning the dialog at the end.
  /// </summary>
  /// <param name="payment">Payment object to be shown on dialog.</param>
  /// <param name="hideButtonsAction">Action that receives a stop event and a callback closing the dialog with a result.</param>
  /// <param name="initiateButtons">Indicates whether to add ok and cancel buttons to the dialog.</param>
  /// <param name="parseKeyPress">Indicates whether to show the dialog buttons.</param>
  /// <param name="paymentType">Indicates the type of payment being processed.</param>
  /// <param name="timeout">Timeout in milliseconds. If greater than zero, shows a countdown on the cancel button.</param>
  /// <returns>Returns success if the dialog was confirmed, otherwise canceled.</returns>
  public override PaymentProcessorResult ShowPromptAndWait(
    Payment payment,
    Action<ManualResetEvent, Action<bool>> hideButtonsAction,
    bool initiateButtons = false,
    bool parseKeyPress = true,
    BasePaymentType paymentType = BasePaymentType.Card,
    int timeout = 0)
  {
    ResponseType response = ResponseType.Close;

    // The whole dialog lifetime runs inside ComponentHelper.Invoke, so the dialog is created and
    // run from the UI context.
    ComponentHelper.Invoke(
      () =>
      {
        // The current transaction is captured here so the background worker can reuse it, then
        // clear it when it finishes.
        TransactionContext transaction = TransactionContext.GetCurrent(BusinessDomain.DataAccessProvider);
        ManualResetEvent stopDialogProcessingEvent = new ManualResetEvent(false);

        using (SwipeCardDialog paymentDialog = new SwipeCardDialog(payment, initiateButtons))
        {
          paymentDialog.SetButtonsVisible(parseKeyPress);

          System.Threading.Timer countdownTimer = null;

          // The countdown only runs when buttons are shown. Timeout is in milliseconds and
          // truncates to whole seconds, so 2500 gives 2. Values below 1000 give 0, and the first
          // tick then enables Cancel straight away.
          if (timeout > 0 & parseKeyPress)
          {
            int remainingSeconds = timeout / 1000;

            void UpdateCountdown(object state)
            {
              ComponentHelper.Invoke(() =>
              {
                // Timer ticks can still be queued after the dialog closes, so a missing control
                // means there is nothing left to update.
                if (paymentDialog.DialogControl == null)
                {
                  return;
                }

                // Cancel stays disabled until the count reaches zero, then it is enabled and the
                // timer is stopped. For example, a timeout of 3000 enables Cancel on the third
                // tick.
                if (--remainingSeconds <= 0)
                {
                  paymentDialog.SetCancelEnabled(true);
                  paymentDialog.SetCancelText(Translator.GetString(ResourceStrings.GetLocalizedString(1533559509)));
                  countdownTimer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }
                else
                {
                  paymentDialog.SetCancelText(string.Format(Translator.GetString(ResourceStrings.GetLocalizedString(1533595006)), remainingSeconds));
                }
              }, false, false);
            }

            // Cancel starts disabled and shows the full count before the first tick fires one
            // second later.
            paymentDialog.SetCancelEnabled(false);
            paymentDialog.SetCancelText(string.Format(Translator.GetString(ResourceStrings.GetLocalizedString(1533595006)), remainingSeconds));

            countdownTimer = new System.Threading.Timer(UpdateCountdown, null, 1000, 1000);
          }

          DataHelper.FireAndForget(() =>
          {
            try
            {
              TransactionContext.SetCurrent(transaction, BusinessDomain.DataAccessProvider);

              hideButtonsAction(
                stopDialogProcessingEvent,
                (success) =>
                {
                  // The worker reports a result by answering the running dialog on the UI thread.
                  // Ok maps to Success; anything else, including Close, maps to Canceled.
                  ComponentHelper.Invoke(() => { paymentDialog.DialogControl?.Respond(success ? ResponseType.Ok : ResponseType.Cancel); }, false, false);
                });
            }
            finally
            {
              TransactionContext.SetCurrent(null, BusinessDomain.DataAccessProvider);
            }
          });

          // A user cancel sets the stop event so the worker can abandon its work.
          paymentDialog.AddCancelled((s, e) => stopDialogProcessingEvent.Set());
          response = paymentDialog.Run();
          // The timer is disposed before the dialog is disposed, so fewer ticks reach a closed
          // dialog.
          countdownTimer?.Dispose();
          stopDialogProcessingEvent.Set(); // make sure it's always set even after cancelling from UI
        }
      });

    return response == ResponseType.Ok ? PaymentProcessorResult.Success : PaymentProcessorResult.Canceled;
  }

  /// <summary>
  /// Shows the payment prompt dialog.
  /// </summary>
  /// <param name="payment">Payment object to be shown on dialog.</param>
  /// <param name="parseKeyPress">Not used.</param>
  /// <param name="initiateButtons">Indicates whether to add ok and cancel buttons to the dialog.</param>
  /// <param name="parseKeyResponse">Indicates whether to show the dialog buttons.</param>
  /// <param name="stopProcessingEvent">Manual reset event which is set when the dialog is cancelled.</param>
  /// <param name="paymentType">Indicates the type of payment being processed.</param>
  public override void ShowPrompt(
    Payment payment,
    bool parseKeyPress,
    bool initiateButtons = false,
    bool parseKeyResponse = true,
    ManualResetEvent stopProcessingEvent = null,
    BasePaymentType paymentType = BasePaymentType.Card)
  {
    // The dialog is kept in a field so the title, message and hide calls can reach it later.
    // Calling this again replaces the field without disposing the previous dialog.
    PaymentDialog = new SwipeCardDialog(payment, initiateButtons);
    PaymentDialog.SetButtonsVisible(parseKeyResponse);

    if (stopProcessingEvent != null)
    {
      PaymentDialog.AddCancelled((s, a) => stopProcessingEvent.Set());
    }

    PaymentDialog.DialogControl.Show();
  }

  /// <summary>
  /// Shows a card image on the payment prompt dialog.
  /// </summary>
  /// <param name="cardImage">Card image to be shown on dialog.</param>
  public override void SetPromptImage(CardImage cardImage)
  {
  }

  /// <summary>
  /// Shows or hides the amount entry on the payment prompt dialog.
  /// </summary>
  /// <param name="visible">Indicates whether the amount is visible.</param>
  public override void SetAmountVisible(bool visible)
  {
  }

  /// <summary>
  /// Sets the title of the payment prompt dialog.
  /// </summary>
  /// <param name="promptTitle">Title getter.</param>
  public override void SetPromptTitle(Func<string> promptTitle)
  {
    // Does nothing when no prompt is shown or no getter is given.
    PaymentDialog?.SetMessage(promptTitle?.Invoke());
  }

  /// <summary>
  /// Sets the message of the payment prompt dialog.
  /// </summary>
  /// <param name="promptMessage">Message getter.</param>
  public override void SetPromptMessage(Func<string> promptMessage, BasePaymentType paymentType = BasePaymentType.Card)
  {
    PaymentDialog?.SetStatus(promptMessage?.Invoke());
  }

  /// <summary>
  /// Hides the payment prompt dialog.
  /// </summary>
  public override void HidePrompt()
  {
    PaymentDialog?.Dispose();
    PaymentDialog = null;
  }

  /// <summary>
  /// Shows a warning message on a dialog.
  /// </summary>
  /// <param name="message">Message to be shown.</param>
  /// <param name="severity">Severity of warning/ error.</param>
  public override void ShowWarningMessage(Func<string> message, ErrorSeverity severity = ErrorSeverity.Low)
  {
    ComponentHelper.Invoke(() => MessageError.ShowDialog(message.Invoke(), severity));
  }

  /// <summary>
  /// Shows a message on a dialog when license is downgraded.
  /// </summary>
  /// <param name="message">Message to be shown.</param>
  public override void DisplayLicenseLimitationWarning(Func<string> message)
  {
    LicenseManager.ShowErrorDialog(message());
  }

  /// <summary>
  /// Selects the first chip application.
  /// </summary>
  /// <param name="applications">Available chip applications.</param>
  /// <param name="indexCallback">Callback receiving the selected index.</param>
  public override void ShowApplicationChipSelectionPrompt(string[] applications, Action<int> indexCallback)
  {
    // There is no selection UI; the first application is always chosen, even if the array is
    // empty.
    indexCallback(0);
  }

  public override void ProcessUI()
  {
    ComponentHelper.ProcessUIEvents();
  }
}

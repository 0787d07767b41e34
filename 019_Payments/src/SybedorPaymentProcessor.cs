/*
 * Charges card sales on a pinpad and, in an end-of-day pass, voids approved sales on the pad that
 * no saved payment records. ProcessPayment filters payments and passes only sales to
 * ProcessPaymentInternal, which opens a session through Connect, starts the sale and waits on a
 * manual-reset event while pumping the UI. Connect wires three session handlers: the tags handler
 * stores the pad's result and sets the event, the prompt handler updates the payment prompt, and
 * the selection handler lets the user pick a card application. An approved sale gets the
 * processor's prefix plus the pad's reference number as its transaction number, which
 * ProcessPayment and DoReversePayments both match on. Disconnect removes the handlers and closes
 * the session and connector in the finally block of each run.
 */
using System;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Payments.Processors.Sybedor;
using Warehouse.Presentation;

internal abstract partial class SybedorPaymentProcessor : LicensedProcessorBase
{
    /// <summary>
    /// Link to the pad that Connect hands to each new session and that the tags handler logs
    /// through, so it must be set before Connect runs.
    /// </summary>
    protected DeviceConnector DeviceConnector;
    /// <summary>
    /// Session of the current run, replaced on every Connect and closed by Disconnect.
    /// </summary>
    private PinpadSession processor;
    /// <summary>
    /// Last result tags from the pad, written by OnRecPaymentPerformResponse just before it sets
    /// the event; a waiting loop reads it only after the event is set, so it sees that write.
    /// </summary>
    private Tlv[] paymentStatus;
    /// <summary>
    /// Manual-reset, so it stays signalled until the next Reset; each run resets it before sending
    /// a command, otherwise a signal left over from an earlier response would end the next wait at
    /// once.
    /// </summary>
    private readonly ManualResetEvent paymentStatusResponseSync = new ManualResetEvent(false);
    /// <summary>
    /// Marks transaction numbers this processor wrote: ProcessPayment skips payments whose number
    /// starts with it, and DoReversePayments looks up saved payments by it plus the pad's reference
    /// number.
    /// </summary>
    protected abstract string GetTransactionPrefix();
    protected abstract bool IsPinpadCompatible();

    /// <summary>
    /// Both flags are fixed at true for every subclass.
    /// </summary>
    public override bool IsSelectable
    {
        get
        {
            return true;
        }
    }

    public override bool UsesPaymentType
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Each call makes and opens a new session, then subscribes the result, prompt and
    /// application-selection handlers that Disconnect later removes.
    /// </summary>
    protected virtual void Connect()
    {
        this.processor = new PinpadSession(this.DeviceConnector);
        this.processor.Open();
        this.processor.AddTagsReceivedHandler(new PinpadSession.TagsReceivedHandler(this.OnRecPaymentPerformResponse));
        this.processor.AddStatusHandler(new PinpadSession.StatusHandler(OnUpdateUserMessage));
        this.processor.AddStringsReceivedHandler(new PinpadSession.StringsReceivedHandler(OnChipPanSelectRequired));
        return;
    }

    /// <summary>
    /// Removal passes new delegates, which match the ones Connect added because delegates compare
    /// equal by target and method. This runs in the finally block of both pad runs, so it is
    /// reached after success, failure and exceptions alike.
    /// </summary>
    public override void Disconnect()
    {
        if (this.processor != null)
        {
            this.processor.RemoveTagsReceivedHandler(new PinpadSession.TagsReceivedHandler(this.OnRecPaymentPerformResponse));
            this.processor.RemoveStatusHandler(new PinpadSession.StatusHandler(OnUpdateUserMessage));
            this.processor.RemoveStringsReceivedHandler(new PinpadSession.StringsReceivedHandler(OnChipPanSelectRequired));
            this.processor.Close();
        }

        // The connector is disconnected only while it reports being connected.
        if (this.DeviceConnector != null && this.DeviceConnector.IsConnected)
        {
            this.DeviceConnector.Disconnect();
        }

        base.Disconnect();
        return;
    }

    public override PaymentProcessorResult ProcessPayment(Payment rawPayment)
    {
        // Returns NotProcessed for a payment that is null, already saved (Id above zero), not
        // outgoing, has a non-positive sign or zero quantity, has a type outside the configured
        // TypesIDs, or already holds this processor's prefix, meaning it was charged before. The
        // TypesIDs entry must hold a long array, or the cast throws.
        if (rawPayment == null
            || rawPayment.Id > 0
            || rawPayment.Mode != Warehouse.Business.Entities.PaymentMode.Out
            || rawPayment.Sign <= 0
            || rawPayment.Quantity.IsZero()
            || !((long[])this.connectParams[PaymentProcessorParameters.TypesIDs]).Contains(rawPayment.TypeId)
            || (rawPayment.TransactionNumber != null && rawPayment.TransactionNumber.StartsWith(this.GetTransactionPrefix())))
        {
            return PaymentProcessorResult.NotProcessed;
        }

        if (this.CheckLicense())
        {
            return PaymentProcessorResult.Processed;
        }

        // Only sales reach the pad; every other operation type is cancelled.
        if (rawPayment.OperationType == Warehouse.Data.OperationType.Sale)
        {
            return this.ProcessPaymentInternal(rawPayment);
        }

        return PaymentProcessorResult.Cancelled;
    }

    /// <summary>
    /// Charges a sale's payment on the pad: opens the pad, starts the sale for the amount and waits
    /// for the result tags, pumping the payment prompt. An approved sale carries the processor's
    /// prefix and the pad's reference number and its slip is printed; anything else fails it.
    /// </summary>
    private PaymentProcessorResult ProcessPaymentInternal(Payment payment)
    {
        // The prompt is shown before any pad work and hidden in the finally block, so it goes away
        // on every exit.
        PaymentUIController.Controller.ShowPrompt(payment, false, false, false, null, BasePaymentType.Card);
        try
        {
            // The hooks run in this order around Connect; both are empty here and can be
            // overridden.
            this.OnBeforeConnect();
            this.Connect();
            this.OnAfterConnect();
            // Clearing the last result and resetting the event before StartSale keeps a response
            // from an earlier run from being read as this sale's.
            this.paymentStatus = null;
            this.paymentStatusResponseSync.Reset();
            this.processor.StartSale(payment.Quantity, string.Empty);
            // Polls every 10 ms and pumps the UI meanwhile so the prompt keeps updating; the loop
            // ends only when OnRecPaymentPerformResponse sets the event.
            while (!this.paymentStatusResponseSync.WaitOne(10))
            {
                PaymentUIController.Controller.ProcessUI();
            }

            // A null tag set, meaning the handler received nothing, counts the same as a result
            // that was not approved.
            TransactionResponse3 response = this.paymentStatus == null ? null : new TransactionResponse3(this.paymentStatus);
            if (response == null || response.GetTransactionResult() != TRANSACTION_RESULT.APPROVED)
            {
                BusinessDomain.FeedbackProvider.TrackEvent("Payment", "PaymentProcess", "Failed");
                return PaymentProcessorResult.Failed;
            }

            // For example, a prefix of "SB" and a reference number of "000123" give "SB000123",
            // the form that ProcessPayment and DoReversePayments later match on.
            payment.TransactionNumber = this.GetTransactionPrefix() + response.GetReferenceNumber();
            BusinessDomain.FeedbackProvider.TrackEvent("Payment", "PaymentProcess", "Success");
            // The slip goes to the cash receipt printer when one is set, otherwise to the customer
            // order printer if that is a kitchen printer; with neither, nothing is printed and the
            // sale still returns Processed.
            if (BusinessDomain.DeviceManager.CashReceiptPrinterDriver != null)
            {
                EmitPrintReceipt_v1(BusinessDomain.DeviceManager, BusinessDomain.DeviceManager.CashReceiptPrinterDriver, new[] { this.paymentStatus });
            }
            else if (BusinessDomain.DeviceManager.CustomerOrderPrinter is IKitchenPrinterController kitchenPrinter)
            {
                EmitPrintReceipt(BusinessDomain.DeviceManager, kitchenPrinter, new[] { this.paymentStatus });
            }

            return PaymentProcessorResult.Processed;
        }
        catch (Exception ex)
        {
            // Any exception during the run is logged and shown to the user, and the payment fails.
            ErrorHandling.LogException(ex, ErrorSeverity.Error);
            PaymentUIController.Controller.ShowWarningMessage(() => ex.Message, ErrorSeverity.Error);
            return PaymentProcessorResult.Failed;
        }
        finally
        {
            // Runs after the return value is chosen, so the session closes and the prompt hides
            // before the result reaches the caller.
            this.Disconnect();
            PaymentUIController.Controller.HidePrompt();
        }
    }

    /// <summary>
    /// The end of day's check of the pad: each approved sale the pad keeps that no later void on the
    /// pad undid and that no saved payment carries (this processor's prefix and the sale's reference
    /// number) is voided on the pad, waiting for the pad's result each time.
    /// </summary>
    public void DoReversePayments()
    {
        try
        {
            this.OnBeforeConnect();
            this.Connect();
            this.OnAfterConnect();
            // Every tag group kept on the pad; each one is checked against this whole set.
            Tlv[][] records = this.processor.ReadAllTagGroups();
            foreach (Tlv[] record in records)
            {
                TransactionResponse3 sale = new TransactionResponse3(record);
                // A sale is skipped when IsVoidableAndUnique rejects it against all the records,
                // or when a saved payment already carries its prefixed reference number.
                if (!sale.IsVoidableAndUnique(records) || Payment.GetByTransactionNumber(this.GetTransactionPrefix() + sale.GetReferenceNumber()).Length > 0)
                {
                    continue;
                }

                // The void reuses the sale's void type, base amount, reference number and
                // authorization code; the wait ends when the pad's response sets the event, but
                // that response is not examined here.
                this.paymentStatusResponseSync.Reset();
                this.processor.SendCommand(sale.GetVoidType(), sale.GetBaseAmount(), 0, sale.GetReferenceNumber(), sale.GetAuthorizationCode(), 0, string.Empty);
                while (!this.paymentStatusResponseSync.WaitOne(10))
                {
                    PaymentUIController.Controller.ProcessUI();
                }
            }
        }
        catch (Exception ex)
        {
            // An exception ends the loop, so later sales in the list are not voided on this run;
            // it is only logged, with no message to the user.
            ErrorHandling.LogException(ex, ErrorSeverity.Error);
        }
        finally
        {
            this.Disconnect();
        }
    }

    protected virtual void OnBeforeConnect()
    {
    }

    protected virtual void OnAfterConnect()
    {
    }

    private void OnRecPaymentPerformResponse(Tlv[] response)
    {
        // A null tag set is logged as empty text; storing the tags before Set keeps the waiting
        // loop from reading a stale value.
        this.DeviceConnector.LogTextData("OnRecPaymentPerformResponse: " + ((response != null) ? string.Join(",", response.Select(t => t.ToString())) : string.Empty));
        this.paymentStatus = response;
        this.paymentStatusResponseSync.Set();
    }

    /// <summary>
    /// Maps each pad prompt state to whether the amount shows, which card image appears and which
    /// localized message is displayed; messages are passed as lambdas rather than as finished text.
    /// </summary>
    private static void OnUpdateUserMessage(PinpadPromptState type)
    {
        switch (type)
        {
            case PinpadPromptState.REMOVE_CARD:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_REMOVE_CARD_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.INSERT_CARD:
                PaymentUIController.Controller.SetAmountVisible(true);
                PaymentUIController.Controller.SetPromptImage(CardImage.INSERT_CHIP);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_INSERT_CARD_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.HAS_PIN_PPRESENTED:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_HAS_PIN_PRESENTED_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.CONTINUE_CONTACTLESS:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_CONTINUE_CONTACTLESS_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.RETRY_CONTACTLESS:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_RETRY_CONTACTLESS_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.ONLINE_SUCCESSFUL:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_ONLINE_SUCCESSFUL_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.ONLINE_DECLINED:
                PaymentUIController.Controller.SetAmountVisible(true);
                PaymentUIController.Controller.SetPromptImage(CardImage.INSERT_CHIP);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_ONLINE_DECLINED_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.MULTIPLE_CARDS:
                PaymentUIController.Controller.SetAmountVisible(true);
                PaymentUIController.Controller.SetPromptImage(CardImage.ENTER_PIN);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_MULTIPLE_CARDS_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.CARD_BLOCKED:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_CARD_BLOCKED_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.DECLINED:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.INSERT_CHIP);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_CARD_DECLINED_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.INSERT_SWIPE:
                PaymentUIController.Controller.SetAmountVisible(true);
                PaymentUIController.Controller.SetPromptImage(CardImage.ENTER_PIN);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_INSERT_SWIPE_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.EMV_FAILED:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_EMV_FAILED_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.EMV_MALFUNCTION:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_EMV_MALFUNCTION_MESSAGE"), BasePaymentType.Card);
                break;

            case PinpadPromptState.CLOSE_READER_INSERT_CHIP:
                PaymentUIController.Controller.SetAmountVisible(false);
                PaymentUIController.Controller.SetPromptImage(CardImage.REMOVE_CARD);
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString("PINPAD_STATUS_UPDATE_CLOSE_READER_INSERT_CHIP_MESSAGE"), BasePaymentType.Card);
                break;

            // Any other state only replaces the message, built from an empty key, and leaves the
            // amount and image as they were.
            default:
                PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString(string.Empty), BasePaymentType.Card);
                break;
        }
    }

    /// <summary>
    /// Shows the PANs the card offers and, once one is chosen, sets the session's operating mode to
    /// its index. A PinpadException whose code is DT_ENONE is ignored, while other codes and any
    /// other exception become a warning, so no exception leaves the callback.
    /// </summary>
    private static void OnChipPanSelectRequired(PinpadSession processor, string[] pans)
    {
        PaymentUIController.Controller.ShowApplicationChipSelectionPrompt(pans, (index) =>
        {
            try
            {
                processor.SetOperatingMode((byte)index);
            }
            catch (PinpadException e)
            {
                if (e.errorCode != PPErrors.DT_ENONE)
                {
                    PaymentUIController.Controller.ShowWarningMessage(() => "Failed to select application - error code " + e.errorCode + ": " + Language.GetPinPadError(e.errorCode), ErrorSeverity.Medium);
                }
            }
            catch (Exception e)
            {
                PaymentUIController.Controller.ShowWarningMessage(() => "Failed to select application: " + e.Message, ErrorSeverity.Medium);
            }
        });
    }

    /// <summary>
    /// Prints only if the printer supports all three non-fiscal commands it uses, and otherwise
    /// returns without printing. The text is formatted to the printer's line width first, then
    /// open, print and close run together inside TryDeviceCommand.
    /// </summary>
    private static void EmitPrintReceipt_v1(DeviceManagerBase deviceManager, ICashReceiptPrinterController printer, Tlv[][] receipt)
    {
        ICashReceiptPrinterController cashReceiptPrinterController = printer;
        if (!cashReceiptPrinterController.SupportedCommands.Contains(DeviceCommands.NonFiscalPrintText) || !cashReceiptPrinterController.SupportedCommands.Contains(DeviceCommands.NonFiscalEnd) || !cashReceiptPrinterController.SupportedCommands.Contains(DeviceCommands.NonFiscalBegin))
        {
            return;
        }

        ReceiptBuilder textGenerator = new ReceiptBuilder();
        string customerReceipt = textGenerator.FormatSummary(cashReceiptPrinterController.NonFiscalTextCharsPerLine, receipt, false);
        deviceManager.TryDeviceCommand(delegate
        {
            cashReceiptPrinterController.OpenNonFiscal(false);
            cashReceiptPrinterController.PrintTextNonFiscal(customerReceipt);
            cashReceiptPrinterController.CloseNonFiscal();
        }, false, true);
    }

    /// <summary>
    /// Needs free-text printing; the paper cut runs only when the printer supports it, so printers
    /// without a cutter still print the slip.
    /// </summary>
    private static void EmitPrintReceipt(DeviceManagerBase deviceManager, IKitchenPrinterController printer, Tlv[][] receipt)
    {
        if (!printer.SupportedCommands.Contains(DeviceCommands.KitchenPrintFreeText))
        {
            return;
        }

        ReceiptBuilder textGenerator = new ReceiptBuilder();
        string customerReceipt = textGenerator.FormatSummary(printer.TextCharsPerLine, receipt, false);
        deviceManager.TryDeviceCommand(delegate
        {
            printer.PrintFreeText(customerReceipt);
            if (printer.SupportedCommands.Contains(DeviceCommands.KitchenPaperCut))
            {
                printer.PaperCut();
            }
        }, false, true);
    }
}

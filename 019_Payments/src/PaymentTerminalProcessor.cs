/*
 * Drives a card payment terminal for credit card payments. ProcessPayment only screens unsaved
 * payments. Once a payment is saved, PaymentCommitted sends it to the terminal as a sale, a refund
 * or a cancellation, chosen by its operation type, its stored transaction number and its
 * quantities. Each terminal call runs inside a prompt from PaymentUIController, and a successful
 * call writes an "ARC3;card;message" transaction number back to the payment and prints the receipt
 * text. One connection object is built lazily from connectParams and shared by every call until
 * Disconnect drops it, while ReconnectTerminal and RunSyncAndWait run terminal work on a
 * background task and keep the calling thread pumping UI events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class PaymentTerminalProcessor : ReceiptPrinterBase
{
    /// <summary>
    /// Created by Connection on first access and reset to null by Disconnect, so all terminal calls
    /// between connects share one instance.
    /// </summary>
    private CallSiteCache _connection;

    private CallSiteCache Connection
    {
        get
        {
            // Built on first use, so after Disconnect the next access builds a new instance with
            // the URL then held in connectParams.
            if (_connection == null)
            {
                _connection = new CallSiteCache();
                _connection.EnableLogging()
                    .WithClientName(ResourceStrings.GetLocalizedString(1533592704))
                    .WithClientId(ResourceStrings.GetLocalizedString(1533592730))
                    .WithUrl((string)connectParams[PaymentProcessorParameters.Connection]);
            }

            return _connection;
        }
    }

    public override bool IsSelectable => true;
    public override string TypeName => "Seller.Payments.BNA.Arcus.Processor";
    public override string DisplayTypeName => "Seller.Payments.BNA.Arcus.Processor";
    public override bool UsesPaymentType => true;

    public override bool UsesLocationId => true;
    public override string LocationIdLabel => "$Entity.PaymentProcessor.Arcus.LocationId";

    /// <summary>
    /// With the default All, PrintResponse prints both the receipt text and the notes text of each
    /// response.
    /// </summary>
    public override bool UsesPrintReceiptTypes => true;
    public override PaymentProcessorPrintReceipts DefaultPrintReceiptType =>
        PaymentProcessorPrintReceipts.All;

    /// <summary>
    /// Only screens the payment before it is saved. It accepts a payment with no Id yet (Id &lt;=
    /// 0), a non-zero quantity and a positive sign, except that CashInput is accepted with any
    /// sign. Nothing is sent to the terminal here; that happens in PaymentCommitted, which requires
    /// Id &gt; 0.
    /// </summary>
    public override PaymentProcessorResult ProcessPayment(Payment payment)
    {
        if (!ResponsibleForPayment(payment) ||
            payment.Id > 0 ||
            Number.IsZero(payment.Quantity) ||
            (payment.Sign <= 0 && payment.OperationType != OperationType.CashInput))
        {
            return PaymentProcessorResult.UNPROCESSED;
        }

        // When CheckLicense returns true, the payment stays unprocessed even though it passed the
        // screening above.
        if (CheckLicense())
        {
            return PaymentProcessorResult.UNPROCESSED;
        }

        return PaymentProcessorResult.PROCESSED;
    }

    /// <summary>
    /// Runs after the payment is saved. The license check comes first, then responsibility and a
    /// positive Id; only after these is the terminal contacted.
    /// </summary>
    public override PaymentProcessorResult PaymentCommitted(Payment payment)
    {
        if (CheckLicense())
        {
            return PaymentProcessorResult.UNPROCESSED;
        }

        if (!ResponsibleForPayment(payment) || payment.Id <= 0)
        {
            return PaymentProcessorResult.UNPROCESSED;
        }

        // No transaction number means the terminal has not handled this payment yet, so CashOutput
        // is charged as a sale and CashInput is refunded. Other operation types fall through to
        // the deletion check, which cannot match because the number lacks the ARC3 prefix.
        if (string.IsNullOrWhiteSpace(payment.TransactionNumber))
        {
            if (payment.OperationType == OperationType.CashOutput)
            {
                return PaymentSale(payment);
            }

            if (payment.OperationType == OperationType.CashInput)
            {
                return PaymentVoid(payment);
            }
        }

        // A payment that already holds an ARC3 transaction and whose quantity dropped to zero from
        // a non-zero original is treated as deleted. For example, Quantity 0 with OriginalQuantity
        // 25 cancels the terminal transaction.
        if (payment.TransactionNumber != null &&
            payment.TransactionNumber.StartsWith("ARC3;") &&
            Number.IsZero(payment.Quantity) &&
            !Number.IsZero(payment.OriginalQuantity))
        {
            return PaymentDeleting(payment);
        }

        return PaymentProcessorResult.UNPROCESSED;
    }

    /// <summary>
    /// Claims only payments in credit card mode.
    /// </summary>
    private bool ResponsibleForPayment(Payment payment)
    {
        if (payment == null || payment.Mode != PaymentMode.CreditCard)
        {
            return false;
        }

        long[] activeTypes = (long[])connectParams[PaymentProcessorParameters.ResponsibleTypes];
        // A non-empty ResponsibleTypes list restricts the processor to those payment type ids. An
        // empty list falls back to any type whose base type is Bank.
        if (activeTypes.Length > 0)
        {
            return activeTypes.Contains(payment.TypeId);
        }

        return payment.Type.BaseType == BasePaymentType.Bank;
    }

    /// <summary>
    /// Runs the sale inside a prompt. The lambda reports through callback whether the payment was
    /// confirmed, and ShowPromptAndWait turns that into the result.
    /// </summary>
    private PaymentProcessorResult PaymentSale(Payment payment)
    {
        // Set inside the lambda and read after the prompt returns; only the COMException warning
        // depends on it.
        Exception error = null;
        PaymentProcessorResult result = PaymentUIController.Controller
            .ShowPromptAndWait(payment, (completed, callback) =>
            {
                bool confirmed = false;
                try
                {
                    Currency currency = Currency.Default;
                    // Converts to minor units: 12.5 with 2 minor digits gives 1250. Math.Round
                    // rounds exact midpoints to the even neighbour.
                    var quantity = (long)Math.Round(payment.Quantity * Math.Pow(10d, currency.MinorUnitDigits));
                    TransactionSummary response = Connection.Sale(payment.OperationId, quantity, completed);
                    // A null response and an unsuccessful one are handled alike, and the
                    // GetCardHolder text, when present, is shown to the user.
                    if (response?.IsSuccessful() != true)
                    {
                        FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                            DisplayTypeName, ResourceStrings.GetLocalizedString(1533574318));

                        if (!string.IsNullOrWhiteSpace(response?.GetCardHolder()))
                        {
                            PaymentUIController.Controller.ShowWarningMessage(() => response.GetCardHolder(),
                                ErrorSeverity.Information);
                        }

                        // Returning here still runs finally, which reports confirmed as false.
                        return;
                    }

                    // The terminal authorised less than was requested, and the user is asked on
                    // the UI thread whether to continue. For example, 800 minor units against 1000
                    // gives newAmount 8, and on Yes the payment quantity becomes 8.
                    if (response.GetAmount() < quantity)
                    {
                        ComponentHelper.Invoke(() =>
                        {
                            var newAmount = response.GetAmount() / Math.Pow(10d, currency.MinorUnitDigits);
                            if (Message.ShowQuestionDialog(
                                Translator.GetString("$Status.PartialAmountAuthorised", null),
                                string.Format(Translator.GetString("$Status.AmountX", null), Currency.ToString(newAmount)),
                                string.Empty, "Button.Continue.Label", MessageButtons.Cancel) == MessageResult.Yes)
                            {
                                payment.Quantity = newAmount;
                                confirmed = true;
                            }
                        }, true, true);

                        // Called whether or not the user accepted, passing that decision along
                        // with the response.
                        Connection.Void(response, confirmed, completed);
                    }
                    else
                    {
                        confirmed = true;
                    }

                    // After a declined partial amount, the transaction number is cleared and
                    // saved, so the payment carries no terminal reference.
                    if (!confirmed)
                    {
                        payment.TransactionNumber = null;
                        payment.CommitChanges(true);

                        FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                            DisplayTypeName, ResourceStrings.GetLocalizedString(1533574318));

                        return;
                    }

                    // Stored as ARC3;card;message. PaymentDeleting strips the five-character
                    // prefix and takes the field after the next semicolon, so a semicolon inside
                    // the card number would shift the field it reads.
                    payment.TransactionNumber = string.Concat("ARC3;", response.GetCardNumber(), ";", response.GetResponseMessage());
                    payment.CommitChanges(true);

                    PrintResponse(response);

                    FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                        DisplayTypeName, ResourceStrings.GetLocalizedString(1533574277));

                    confirmed = true;
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
                    error = ex;
                }
                finally
                {
                    // Runs in finally, so the prompt is answered after success, early returns and
                    // exceptions alike.
                    callback(confirmed);
                }
            }, false, true, BasePaymentType.Bank, 0);

        // Anything other than PROCESSED becomes FAILED, so a cancelled or declined sale is
        // reported as a failure.
        if (result == PaymentProcessorResult.PROCESSED)
        {
            return result;
        }

        // Only a COMException caught in the lambda adds a warning for the user; other exceptions
        // are just logged.
        if (error is COMException)
        {
            PaymentUIController.Controller.ShowWarningMessage(
                () => Translator.GetString(ResourceStrings.GetLocalizedString(1533601852), null),
                ErrorSeverity.Warning);
        }

        return PaymentProcessorResult.FAILED;
    }

    /// <summary>
    /// Refunds a CashInput payment through the terminal. Unlike PaymentSale, it returns the
    /// prompt's result unchanged.
    /// </summary>
    private PaymentProcessorResult PaymentVoid(Payment payment)
    {
        PaymentProcessorResult result = PaymentUIController.Controller
            .ShowPromptAndWait(payment, (completed, callback) =>
            {
                bool vlt = false;
                try
                {
                    Currency currency = Currency.Default;
                    var quantity = (long)Math.Round(payment.Quantity * Math.Pow(10d, currency.MinorUnitDigits));
                    TransactionSummary response = Connection.Refund(payment.OperationId, quantity, completed);
                    if (response?.IsSuccessful() != true)
                    {
                        FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                            DisplayTypeName, ResourceStrings.GetLocalizedString(1533550953));

                        if (!string.IsNullOrWhiteSpace(response?.GetCardHolder()))
                        {
                            PaymentUIController.Controller.ShowWarningMessage(() => response.GetCardHolder(),
                                ErrorSeverity.Information);
                        }

                        return;
                    }

                    payment.TransactionNumber = string.Concat("ARC3;", response.GetCardNumber(), ";", response.GetResponseMessage());
                    payment.CommitChanges(true);

                    PrintResponse(response);

                    vlt = true;
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
                }
                finally
                {
                    // Any failure, including an exception or a null response, clears and saves the
                    // transaction number, so the payment keeps no terminal reference after a
                    // failed refund.
                    if (vlt)
                    {
                        FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                            DisplayTypeName, "$Success.OperationCancelled");
                    }
                    else
                    {
                        FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                            DisplayTypeName, ResourceStrings.GetLocalizedString(1533550953));
                        payment.TransactionNumber = null;
                        payment.CommitChanges(true);
                    }

                    callback(vlt);
                }
            }, false, true, BasePaymentType.Bank, 0);

        return result;
    }

    /// <summary>
    /// Cancels the terminal transaction stored on the payment. Its own guards check only the card
    /// mode and the ARC3 prefix, not ResponsibleForPayment or CheckLicense, so the ResponsibleTypes
    /// filter does not apply on this path.
    /// </summary>
    public override PaymentProcessorResult PaymentDeleting(Payment payment)
    {
        if (payment == null || payment.Mode != PaymentMode.CreditCard || payment.TransactionNumber == null ||
            !payment.TransactionNumber.StartsWith("ARC3;"))
        {
            return PaymentProcessorResult.UNPROCESSED;
        }

        PaymentProcessorResult result = PaymentUIController.Controller
            .ShowPromptAndWait(payment, (completed, callback) =>
            {
                bool vlt = false;
                try
                {
                    // Substring(5) drops "ARC3;", and the split yields the card, then the message.
                    // For example, "ARC3;1234;OK" gives ["1234", "OK"], and "OK" is passed to
                    // Cancel. A number without a second field makes index 1 throw, which the catch
                    // logs and the callback reports as false.
                    string[] operationData = payment.TransactionNumber.Substring(5).Split(';');

                    TransactionSummary response = Connection.Cancel(operationData[1], completed);
                    // Success is judged by HasApprovedCode here rather than IsSuccessful. The
                    // stored transaction number is left unchanged whatever the outcome.
                    if (response?.HasApprovedCode() != true)
                    {
                        FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                            DisplayTypeName, ResourceStrings.GetLocalizedString(1533602149));

                        if (!string.IsNullOrWhiteSpace(response?.GetCardHolder()))
                        {
                            PaymentUIController.Controller.ShowWarningMessage(() => response.GetCardHolder(),
                                ErrorSeverity.Information);
                        }

                        return;
                    }

                    PrintResponse(response);

                    FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                        DisplayTypeName, ResourceStrings.GetLocalizedString(1533550882));

                    vlt = true;
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
                }
                finally
                {
                    callback(vlt);
                }
            }, false, true, BasePaymentType.Bank, 0);

        return result;
    }

    /// <summary>
    /// Blocks the caller until the reconnect finishes, while the work itself runs through
    /// DataHelper.FireAndForget.
    /// </summary>
    public void ReconnectTerminal()
    {
        var completed = new ManualResetEvent(false);
        DataHelper.FireAndForget(() =>
        {
            bool vlt = false;
            try
            {
                TransactionSummary response = Connection.Reconnect(null);
                if (response?.HasApprovedCode() != true)
                {
                    FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                        DisplayTypeName, ResourceStrings.GetLocalizedString(1533602167));

                    if (!string.IsNullOrWhiteSpace(response?.GetCardHolder()))
                    {
                        PaymentUIController.Controller.ShowWarningMessage(() => response.GetCardHolder(),
                            ErrorSeverity.Information);
                    }

                    return;
                }

                PrintResponse(response);

                vlt = true;
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
            }
            finally
            {
                FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                    DisplayTypeName, vlt ? ResourceStrings.GetLocalizedString(1533602138) : ResourceStrings.GetLocalizedString(1533602167));
                // Set in finally so the wait loop below ends after success, failure, early return
                // or exception.
                completed.Set();
            }
        });

        // Polls every millisecond and pumps UI events between polls, so the interface keeps
        // responding during the wait.
        while (!completed.WaitOne(1))
        {
            ComponentHelper.ProcessUIEvents();
        }
    }

    /// <summary>
    /// Follows the same pattern as ReconnectTerminal but calls Synchronize. The outcome surfaces
    /// only through FeedbackProvider, a shown message and any printed response.
    /// </summary>
    public void RunSyncAndWait()
    {
        var completed = new ManualResetEvent(false);
        DataHelper.FireAndForget(() =>
        {
            bool vlt = false;
            try
            {
                TransactionSummary response = Connection.Synchronize(null);
                if (response?.HasApprovedCode() != true)
                {
                    FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                        DisplayTypeName, ResourceStrings.GetLocalizedString(1533574235));

                    if (!string.IsNullOrWhiteSpace(response?.GetCardHolder()))
                    {
                        PaymentUIController.Controller.ShowWarningMessage(() => response.GetCardHolder(),
                            ErrorSeverity.Information);
                    }

                    return;
                }

                PrintResponse(response);

                vlt = true;
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
            }
            finally
            {
                FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347),
                    DisplayTypeName, vlt ? ResourceStrings.GetLocalizedString(1533574207) : ResourceStrings.GetLocalizedString(1533574235));
                completed.Set();
            }
        });

        while (!completed.WaitOne(1))
        {
            ComponentHelper.ProcessUIEvents();
        }
    }

    /// <summary>
    /// Collects receipt text as lines. The receipt is kept when the setting is All or Merchant, and
    /// the notes when it is All or Customer. "A\r\n\r\nB" becomes ["A", "B"] because empty entries
    /// are removed.
    /// </summary>
    private void PrintResponse(TransactionSummary response)
    {
        var printReceiptType =
            (PaymentProcessorPrintReceipts)connectParams[PaymentProcessorParameters.PrintReceiptTypes];
        var responses = new List<string[]>();
        if (!string.IsNullOrWhiteSpace(response.GetReceipt()) &&
            printReceiptType.IsIn(PaymentProcessorPrintReceipts.All, PaymentProcessorPrintReceipts.Merchant))
        {
            responses.Add(response.GetReceipt().Split(new char[] { '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries));
        }

        if (!string.IsNullOrWhiteSpace(response.GetNotes()) &&
            printReceiptType.IsIn(PaymentProcessorPrintReceipts.All, PaymentProcessorPrintReceipts.Customer))
        {
            responses.Add(response.GetNotes().Split(new char[] { '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries));
        }

        // With nothing to print, the device lock is never touched.
        if (responses.Count == 0)
        {
            return;
        }

        ComponentHelper.SafeRepeat(() =>
        {
            // Tries the device lock without waiting. The delegate returns true only when the lock
            // is busy and false once the lines have been printed, and SafeRepeat is given 1000u
            // along with it.
            if (!DeviceManager.FinalizeOperationLock.WaitOne(0))
            {
                return true;
            }

            try
            {
                foreach (string[] formattedResponse in responses)
                {
                    PrintFreeTextLines(formattedResponse, false);
                }
            }
            finally
            {
                // Released in finally so a printing error still frees the lock for other
                // operations.
                DeviceManager.FinalizeOperationLock.Release();
            }

            return false;
        }, 1000u);
    }

    /// <summary>
    /// Closes and forgets the connection before the base teardown, so the next terminal call builds
    /// a fresh one.
    /// </summary>
    public override void Disconnect()
    {
        _connection?.Close();
        _connection = null;
        base.Disconnect();
    }
}

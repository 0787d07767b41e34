/*
 * Card sale processor that drives a payment terminal through GatewayClient while a blocking prompt
 * is shown. ProcessPayment first filters out payments it should not handle, then checks the
 * license and three stored connection settings. It then runs a callback inside ShowPromptAndWait.
 * The callback resolves a terminal id, pairing first and saving the result if needed, starts the
 * sale, and polls its status every three seconds. Polling ends on success, failure, user
 * cancellation or a 70-second limit. Only success calls result(true) and stamps TransactionNumber
 * with a resource prefix, which the first guard later uses to skip that payment.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Presentation;

internal sealed class GatewayPaymentProcessor : LicensedProcessorBase
{
    public override string TypeName { get { return ResourceStrings.GetLocalizedString(1533591843); } }
    public override string DisplayTypeName { get { return ResourceStrings.GetLocalizedString(1533591859); } }

    public override bool IsSelectable { get { return true; } }
    public override bool UsesPaymentType { get { return true; } }
    /// <summary>
    /// The merchant key setting is read as the gateway access token in ProcessPayment.
    /// </summary>
    public override bool UsesMerchantKey { get { return true; } }

    public override string MerchantKeyLabel { get { return ResourceStrings.GetLocalizedString(1533552486); } }

    /// <summary>
    /// The merchant id setting becomes the GatewayClient terminal id.
    /// </summary>
    public override bool UsesMerchantId { get { return true; } }
    public override string MerchantIdLabel { get { return ResourceStrings.GetLocalizedString(1533591826); } }

    /// <summary>
    /// The terminal id setting holds a pairing code until pairing succeeds; SetTerminalId then
    /// overwrites it with the returned id.
    /// </summary>
    public override bool UsesTerminalId { get { return true; } }
    public override string TerminalIdLabel { get { return ResourceStrings.GetLocalizedString(1533592319); } }

    public override bool UsesLink { get { return true; } }
    public override string LinkUrl { get { return ResourceStrings.GetLocalizedString(1533592264); } }
    public override string LinkText { get { return ResourceStrings.GetLocalizedString(1533592248); } }

    public override PaymentProcessorResult ProcessPayment(Payment parms)
    {
        // ContinueProcessing passes the payment on to other handling. It is returned for null
        // input, a positive Id, a mode other than Sale, a non-positive Sign, zero quantity, or a
        // type not in the configured list. It is also returned when the transaction number already
        // carries this processor's success prefix.
        if (parms == null || parms.Id > 0 || parms.Mode != PaymentMode.Sale || parms.Sign <= 0 || Number.IsZero(parms.Quantity) || !((long[])connectParams[PaymentProcessorParameters.TypeId]).Contains(parms.TypeId)
            || (parms.TransactionNumber != null && parms.TransactionNumber.StartsWith(ResourceStrings.GetLocalizedString(1533591854))))
            return PaymentProcessorResult.ContinueProcessing;

        // A true result from CheckLicense fails the payment before any setting is read.
        if (CheckLicense())
            return PaymentProcessorResult.Failed;

        // Only Sales operations are charged; other operation types pass through.
        if (parms.OperationType != OperationType.Sales)
            return PaymentProcessorResult.ContinueProcessing;

        // Each of the three settings must be non-empty. A missing one shows its own warning and
        // fails without opening the prompt.
        var accessToken = (string)connectParams[PaymentProcessorParameters.MerchantKey];
        if (string.IsNullOrEmpty(accessToken))
        {
            PaymentUIController.Controller.ShowWarningMessage(
                () => Translator.GetString(ResourceStrings.GetLocalizedString(1533595532)), ErrorSeverity.Warning);
            return PaymentProcessorResult.Failed;
        }

        var terminalId = (string)connectParams[PaymentProcessorParameters.MerchantId];
        if (string.IsNullOrEmpty(terminalId))
        {
            PaymentUIController.Controller.ShowWarningMessage(
                () => Translator.GetString(ResourceStrings.GetLocalizedString(1533595499)), ErrorSeverity.Warning);
            return PaymentProcessorResult.Failed;
        }

        var pairingCode = (string)connectParams[PaymentProcessorParameters.TerminalId];
        if (string.IsNullOrEmpty(pairingCode))
        {
            PaymentUIController.Controller.ShowWarningMessage(
                () => Translator.GetString(ResourceStrings.GetLocalizedString(1533595480)), ErrorSeverity.Warning);
            return PaymentProcessorResult.Failed;
        }

        return PaymentUIController.Controller.ShowPromptAndWait(parms, (ev, result) =>
        {
            try
            {
                // A new client is made for each payment and holds only the two credentials.
                var api = new GatewayClient(accessToken, terminalId);

                // Either the stored value itself or an id obtained by pairing; null means pairing
                // failed.
                var jpTerminalId = DetermineTerminalId(api, pairingCode);
                if (jpTerminalId == null)
                {
                    PaymentUIController.Controller.ShowWarningMessage(
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533595441)), ErrorSeverity.Warning);
                    return;
                }

                // Falls back to a resource currency name when no default currency is set.
                var currency = Currency.Default?.Name ?? ResourceStrings.GetLocalizedString(1533554520);
                // Converts to minor units with Math.Round's default to-even rounding: 19.99
                // becomes 1999, and a midpoint such as 0.125 × 100 = 12.5 becomes 12.
                var amount = (long)Math.Round(parms.Quantity * 100);
                // Built from the current time and the first 8 characters of a new GUID. The same
                // value is later passed to GetStatus, so both calls must use this one string.
                var clientId = string.Format(ResourceStrings.GetLocalizedString(1533591884), DateTime.Now, Guid.NewGuid().ToString().Substring(0, 8));

                PaymentUIController.Controller.SetPromptMessage(
                    () => Translator.GetString(ResourceStrings.GetLocalizedString(1533591772)), BasePaymentType.Card);

                PaymentUIController.Controller.SetPromptImage(CardImage.None);
                PaymentUIController.Controller.SetAmountVisible(true);

                // A null reply means the gateway call failed, and the prompt ends without a
                // charge.
                if (api.InitiateSale(jpTerminalId, amount, currency, clientId) == null)
                {
                    PaymentUIController.Controller.ShowWarningMessage(
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533591732)), ErrorSeverity.Warning);
                    return;
                }

                PaymentUIController.Controller.SetPromptMessage(
                    () => Translator.GetString(ResourceStrings.GetLocalizedString(1533591617)), BasePaymentType.Card);
                // The limit is checked only between waits, so a run can exceed 70 seconds by up to
                // one 3-second wait plus one status call.
                var timeout = DateTime.Now.AddSeconds(70);

                while (DateTime.Now < timeout)
                {
                    // A signalled event means the user cancelled the prompt, so the sale is
                    // cancelled on the terminal before returning.
                    if (ev.WaitOne(3000))
                    {
                        api.CancelTransaction(jpTerminalId);
                        return;
                    }

                    // A null status, whether from a request error or a parse error, is treated as
                    // not yet known, and polling continues.
                    var status = api.GetStatus(clientId);
                    if (status != null)
                    {
                        if (status.IsSuccessful)
                        {
                            // This is the prefix the first guard checks, so a completed payment is
                            // not charged twice.
                            parms.TransactionNumber = ResourceStrings.GetLocalizedString(1533591854) + status.TransactionCode;
                            result(true);
                            return;
                        }

                        // A failed status ends the loop without a call to CancelTransaction,
                        // unlike the cancel and time-limit paths.
                        if (status.IsFailed)
                        {
                            PaymentUIController.Controller.ShowWarningMessage(
                            () => Translator.GetString(ResourceStrings.GetLocalizedString(1533591555)), ErrorSeverity.Warning);
                            return;
                        }
                    }
                }

                // Reached only when the time limit passes with no final status, and the sale is
                // cancelled before the warning.
                api.CancelTransaction(jpTerminalId);

                PaymentUIController.Controller.ShowWarningMessage(
                    () => Translator.GetString(ResourceStrings.GetLocalizedString(1533592010)), ErrorSeverity.Warning);
            }
            catch (Exception ex)
            {
                // Any unexpected exception in the callback is logged and shown as a warning;
                // result(true) is not called on this path.
                ErrorHandling.LogException(ex, null, ErrorSeverity.Error);

                PaymentUIController.Controller.ShowWarningMessage(
                    () => Translator.GetString(ResourceStrings.GetLocalizedString(1533591997)), ErrorSeverity.Warning);
            }
        }, false, true, BasePaymentType.Card, 30000);
    }

    /// <summary>
    /// A value starting with the resource prefix, compared case-insensitively, is already a
    /// terminal id and returns with no network call. Anything else is sent as a pairing code.
    /// </summary>
    string DetermineTerminalId(GatewayClient api, string terminalId)
    {
        if (terminalId.StartsWith(ResourceStrings.GetLocalizedString(1533592215), StringComparison.OrdinalIgnoreCase))
            return terminalId;

        PaymentUIController.Controller.SetPromptMessage(
            () => Translator.GetString(ResourceStrings.GetLocalizedString(1533591919)), BasePaymentType.Card);
        PaymentUIController.Controller.SetPromptImage(CardImage.None);

        var retval = api.InitiateTerminalPairing(terminalId);
        if (retval?.Id == null)
            return null;

        // Saved before returning, so later payments read the id and skip pairing.
        SetTerminalId(retval.Id);
        return retval.Id;
    }

    void SetTerminalId(string terminalId)
    {
        var orgTerminal = terminalId;
        // The in-memory setting is updated first, so this instance uses the new id even if the
        // save below fails.
        connectParams[PaymentProcessorParameters.TerminalId] = orgTerminal;

        try
        {
            // Only the first stored processor of this type whose TerminalId differs is updated. If
            // none differ, nothing is committed.
            var cp = PaymentProcessor.GetAll().FirstOrDefault(p => p.TypeName == TypeName && p.TerminalId != orgTerminal);

            if (cp != null)
            {
                cp.TerminalId = orgTerminal;
                cp.CommitChanges();
            }
        }
        catch (Exception ex)
        {
            // Save errors are logged and swallowed, and the payment continues with the in-memory
            // id.
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
        }
    }
}

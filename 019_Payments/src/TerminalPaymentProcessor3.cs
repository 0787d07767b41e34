using System;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Presentation;

[Mono.Addins.Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class TerminalPaymentProcessor3 : SerialPaymentTerminal
{
    public override string TypeName => "Max Itau";
    public override string DisplayTypeName => "Max Itau";

    public override string DefaultLocationId => "Itau";

    protected override int NextMessageNumber() => 100;

    public override PaymentProcessorResult ProcessPayment(Payment payment)
    {
        // A transaction number starting with "<" marks a payment this processor has already
        // charged, so it is not charged again.
        if (payment == null || payment.Id > 0 || payment.Mode != PaymentMode.Enter || payment.Sign <= 0 || payment.Quantity.IsZero() || !((long[])connectParams[PaymentProcessorParameters.AllowedPaymentTypes]).Contains(payment.TypeId) || (payment.TransactionNumber?.StartsWith("<") ?? false))
        {
            return PaymentProcessorResult.No;
        }

        // A true result from CheckLicense is taken here to mean the payment is not handled.
        if (CheckLicense())
        {
            return PaymentProcessorResult.No;
        }

        if (payment.OperationType == OperationType.Sale)
        {
            return ProcessSale(payment);
        }

        return PaymentProcessorResult.NotSupported;
    }

    private PaymentProcessorResult ProcessSale(Payment salePayment)
    {
        var payment = salePayment;
        var result = PaymentUIController.Controller.ShowPromptAndWait(payment, (disableCancel, setPromptResult) =>
            {
                bool success = false;
                try
                {
                    var currency = Currency.Default;
                    // Amount in minor units, e.g. 12.34 with two minor digits becomes 1234.
                    var amountInCents = Math.Round(payment.Quantity * Math.Pow(10, currency.MinorUnitDigits));

                    var input = new DeviceMessage();
                    input.GetFrame().SetMode(MessageKind.Request);
                    input.GetFrame().SetOperation(ControlCode.SaleTransaction);
                    input.SetField(FieldKey.Amount, amountInCents.ToString(CultureInfo.InvariantCulture));
                    input.SetField(FieldKey.CurrencyCode, Str.PadOrTrimLeft(currency.Code, 3, ' '));
                    var output = ExecuteRequest(disableCancel, input);
                    if (!ShowResponseError(disableCancel, output))
                    {
                        BusinessDomain.FeedbackProvider.TrackEvent("Card payment", "Max Itau", "Failed payment at card terminal");
                        return;
                    }

                    // Stored with a leading "<" so the guard in ProcessPayment skips the payment
                    // later; the fields are separated by backslashes.
                    payment.TransactionNumber = "<" + output.GetFieldText(FieldKey.ApprovalCode) + @"\" + output.GetFieldText(FieldKey.TerminalId) + @"\" + output.GetFieldText(FieldKey.PanStart);

                    BusinessDomain.FeedbackProvider.TrackEvent("Card payment", "Max Itau", "Successful payment at card terminal");
                    success = true;
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogException(ex, null, ErrorSeverity.Low);
                }
                finally
                {
                    // Always reports to the prompt, even after an exception, so the waiting UI is
                    // released.
                    setPromptResult(success);
                }
            },
            false,
            true,
            BasePaymentType.Card,
            30000);

        // Clears the marker set inside the callback so a failed attempt can be retried.
        if (result == PaymentProcessorResult.Failed)
        {
            payment.TransactionNumber = null;
        }

        return result;
    }
}

/*
 * Takes eligible payments through the Iute service: it asks the cashier for the customer's phone
 * number, creates a remote order through IuteApiClient, then polls the order status until it is
 * committed, fails, times out or the progress dialog is closed. The client is built from
 * connectParams on first use and reused until Disconnect disposes it. A ManualResetEvent, set by
 * the dialog's Response handler, is passed to every client call and wait, so closing the dialog
 * interrupts them. The transaction number tracks progress with prefixes: IUTE: while pending,
 * IuteK: once committed, IuteF: on failure.
 */
using Gtk;
using static Warehouse.Business.BusinessDomain;
using System;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Payments.Processors.Iute.Models;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Mono.Addins;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class IutePaymentProcessor : LicensedProcessorBase
{
    /// <summary>
    /// Kept across payments; Disconnect disposes it and sets it to null so the next payment builds
    /// a fresh one.
    /// </summary>
    private IuteApiClient? _client;
    public IutePaymentProcessor()
    {
    }
    public override bool IsSelectable => true;
    public override string TypeName => "AmPaymentProcessor";
    public override string DisplayTypeName => "IutePaymentProcessor";
    public override bool UsesPaymentType => true;
    public override bool UsesCommunicationSecret => true;
    public override string CommunicationSecretLabel => "ApiKey";
    public override bool UsesLocationId => true;
    public override string LocationIdLabel => "MerchantCode";
    public override bool UsesCommunicationKey => true;
    public override string CommunicationKeyLabel => "SalesmanCode";
    public override bool UsesEndpointUrl => true;
    public override string EndpointUrlLabel => "EndpointUrl";
    public override bool UsesDescription => true;
    public override string Description => "Pagamenti con IutePay.";
    /// <summary>
    /// Returns NotHandled for payments outside this processor. Returns Canceled on user cancel,
    /// communication error, refusal, failure or timeout. Returns Approved only after a status poll
    /// reports Committed.
    /// </summary>
    public override PaymentProcessorResult ProcessPayment(Payment payment)
    {
        // Only unsaved (Id not positive), normal, positive-sign, non-zero payments of a configured
        // type are taken. A number already starting with IUTE: or IuteK: is skipped, but IuteF:
        // matches neither, so a failed payment can be sent again.
        if (payment is null || payment.Id > 0 || payment.Mode != PaymentMode.Normal || payment.Sign <= 0 || Number.IsZero(payment.Quantity) || !((long[])connectParams[PaymentProcessorParameters.PaymentTypes]).Contains(payment.TypeId) || payment.TransactionNumber is not null && (payment.TransactionNumber.StartsWith("IUTE:") || payment.TransactionNumber.StartsWith("IuteK:")))
        {
            return PaymentProcessorResult.NotHandled;
        }
        // When CheckLicense returns true, the payment falls through as not handled before any
        // tracking or UI.
        if (CheckLicense())
        {
            return PaymentProcessorResult.NotHandled;
        }
        BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "Iute");
        if (_client is null)
        {
            _client = new IuteApiClient(connectParams);
        }
        const string phoneNumberOp = "ProcessPayment:Get:PhoneNumber";
        string phoneNumber = null;
        // Any response other than Ok with a non-blank number cancels the payment before any remote
        // call is made.
        using (ChoosePhoneNumber phoneDlg = new ChoosePhoneNumber(new PhoneNumberHelper(), Translator.GetString(phoneNumberOp)))
        {
            if ((int)phoneDlg.Run() == (int)ResponseType.Ok && !string.IsNullOrWhiteSpace(phoneDlg.PhoneNumber))
            {
                phoneNumber = phoneDlg.PhoneNumber;
            }
            else
            {
                BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "ChoosePhoneNumber:Canceled");
                return PaymentProcessorResult.Canceled;
            }
        }


        const string parcelIutePay = "ProcessPayment:Create:IutePayment";
        const string parcelIuteTbt = "ProcessPayment:Tbt";

        // Stays set once the dialog responds; each wait below polls it, which is how a dialog
        // close stops both requests and polling.
        ManualResetEvent ev = new ManualResetEvent(false);
        // checkResult marks that a final status (Committed or Failed) arrived; approved is true
        // only for Committed.
        bool checkResult = false;
        bool approved = false;
        string errorMessage = null;

        using (MessageProgress parcelDlg = new MessageProgress(Translator.GetString(parcelIutePay))
        {
            Message = Translator.GetString(parcelIuteTbt, parcelIuteTbt)
        })
        {
            parcelDlg.Response += (_, _) => { ev.Set(); };
            parcelDlg.Show();

            // The operation id plus a 14-digit local timestamp, e.g. operation 1234 gives "1234-"
            // followed by yyyyMMddHHmmss; the same id is used for every status poll and in the
            // transaction number.
            string orderId = string.Format("{0}-{1:yyyyMMddHHmmss}", payment.OperationId, DateTime.Now);
            IuteOrderRequest request = new IuteOrderRequest
            {
                OrderId = orderId,
                MyIutePhone = phoneNumber,
                TotalAmount = (decimal)payment.Quantity,
                Currency = GetCurrencyCode(),
                Merchant = new IuteMerchant
                {
                    PosIdentifier = (string)connectParams[PaymentProcessorParameters.LocationId],
                    SalesmanIdentifier = (string)connectParams[PaymentProcessorParameters.CommunicationKey]
                }
            };
            if (payment.ParentOperation is Sale sale)
            {
                // Items are sent only when the payment belongs to a Sale, and at most its first 20
                // details; other payments send totals only.
                request.Items = sale.DetailsBase.Take(20)
                    .Select(d => new IuteOrderItem
                    {
                        DisplayName = d.ItemName,
                        Id = d.ItemId.ToString(),
                        Sku = d.ItemCode,
                        UnitPrice = (decimal)d.OriginalPriceOut,
                        Qty = (decimal)d.Quantity
                    })
                    .ToList();
            }
            // A null result is treated as a communication error.
            IuteOrderResponse? result = _client.CreateOrder(request, ev, parcelDlg.PulseCallback);
            if (result is null)
            {
                BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "Iute:CreateOrder:Failed");
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("PaymentProcessorException:CommunicationError"));
                return PaymentProcessorResult.Canceled;
            }
            // The order came back, but the phone number does not belong to a registered customer.
            if (!result.MyIuteCustomer)
            {
                BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "Iute:CreateOrder:NotMyCustomer");
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("IutePhoneNumberNotRegisteredError"), ErrorSeverity.Error);
                return PaymentProcessorResult.Canceled;
            }

            if (result.Status == "Pending" || result.Status == "InProgress")
            {
                // Set before polling, so if the wait is abandoned this payment already carries the
                // order id and a later ProcessPayment on it returns NotHandled.
                payment.TransactionNumber = "IUTE:" + orderId;
                parcelDlg.Message = Translator.GetString("Payment:Iute:WaitingApproval");
                // A first pause of about five seconds, pulsing the dialog every 100 ms; it ends
                // early when the event is set.
                DateTime firstPoll = DateTime.Now.AddSeconds(5);
                do
                {
                    parcelDlg.PulseCallback();
                } while (firstPoll > DateTime.Now && !ev.WaitOne(100));
                // Polls roughly every five seconds for up to 300 seconds. A null status does not
                // end the loop; it just waits for the next poll.
                for (DateTime stopWaiting = DateTime.Now.AddSeconds(300); ; )
                {
                    IuteStatusResponse? status = _client.GetStatus(orderId, ev, parcelDlg.PulseCallback);
                    if (status is not null)
                    {
                        if (status.Status == "Committed")
                        {
                            checkResult = true;
                            approved = true;
                            payment.TransactionNumber = "IuteK:" + orderId;
                            break;
                        }
                        if (status.Status == "Failed")
                        {
                            checkResult = true;
                            payment.TransactionNumber = "IuteF:" + orderId;
                            // Without a server message a translation key is stored, because
                            // errorMessage is later passed through Translator.GetString.
                            errorMessage = status.Message ?? "IutePaymentFailedError";
                            break;
                        }
                        if (status.Status == "InProgress")
                        {
                            parcelDlg.Message = Translator.GetString("Payment:Iute:WaitingClientApproval");
                        }
                        else if (status.Status == "Pending")
                        {
                            parcelDlg.Message = Translator.GetString("Payment:Iute:WaitingSaleApproval");
                        }
                    }
                    DateTime nextPoll = DateTime.Now.AddSeconds(5);
                    do
                    {
                        parcelDlg.PulseCallback();
                    } while (nextPoll > DateTime.Now && !ev.WaitOne(100));
                    // A timeout leaves checkResult false, which leads to the not-completed error
                    // below.
                    if (stopWaiting <= DateTime.Now)
                    {
                        break;
                    }
                    // The inner wait only stops early on the event; this check turns that into
                    // leaving the poll loop.
                    if (ev.WaitOne(100))
                    {
                        break;
                    }
                }
            }
            else
            {
                // The server message if present, otherwise the raw status, e.g. status X gives
                // "Status: X".
                string msg = result.Message ?? "Status: " + result.Status;
                BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "Iute:CreateOrder:Error:" + msg);
                PaymentUIController.Controller.ShowWarningMessage(() => string.Format(Translator.GetString("Warning:PaymentProcessor:RefusedReason"), msg));
                return PaymentProcessorResult.Canceled;
            }
        }

        // The set event is tested first, so a dialog close returns Canceled silently, ahead of any
        // result already gathered.
        if (ev.WaitOne(1))
        {
            BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "Iute:Canceled");
            return PaymentProcessorResult.Canceled;
        }
        if (!checkResult)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "Iute:NotApproved");
            PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("IutePaymentNotCompletedError"), ErrorSeverity.Error);
            return PaymentProcessorResult.Canceled;
        }
        if (!approved)
        {
            BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "Iute:Refused");

            PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(errorMessage), ErrorSeverity.Error);
            return PaymentProcessorResult.Canceled;
        }
        BusinessDomain.FeedbackProvider.TrackEvent("AmPaymentProcessor", "ProcessPayment", "Iute:Approved");
        return PaymentProcessorResult.Approved;
    }
    /// <summary>
    /// The next ProcessPayment then creates a new client from the current connectParams.
    /// </summary>
    public override void Disconnect()
    {
        _client?.Dispose();
        _client = null;
        base.Disconnect();
    }

    /// <summary>
    /// Example: a default currency named "eur" gives "EUR"; a missing currency or blank name falls
    /// back to "EUR".
    /// </summary>
    private string GetCurrencyCode()
    {
        Currency defCurrency = Currency.Default;
        if (defCurrency is not null && !string.IsNullOrWhiteSpace(defCurrency.Name))
        {
            return defCurrency.Name.ToUpperInvariant();
        }
        return "EUR";
    }
}

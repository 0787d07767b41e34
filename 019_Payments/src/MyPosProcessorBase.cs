/*
 * Drives a card sale on a myPOS terminal for the payment pipeline. ProcessPayment filters which
 * payments apply. ProcessSale then creates and configures the terminal, starts a purchase, and
 * pumps the payment UI until the terminal's finished event arrives or time runs out. The event
 * handler and the sale share transactionResult and waitEvent; the sale resets the event before
 * each purchase, and the handler sets it once a purchase result is stored. On success the payment
 * gets a prefixed transaction number, and when a printer reports a line width, a text summary is
 * appended to the parent operation's Payment Details. Derived classes supply the prefix, the
 * prompt choice and the before/after hooks.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Payments.Processors.MyPOS;
using Warehouse.Presentation;

internal abstract class MyPosProcessorBase : LicensedProcessorBase
{
    /// <summary>
    /// Must be non-null before a sale starts, because InitializeTerminal and the data logging calls
    /// use it without a check.
    /// </summary>
    protected DeviceConnector connector;
    private MyPOSTerminal myPOSTerminal;
    private ProcessingResult transactionResult;
    /// <summary>
    /// Marks transaction numbers written by this processor, and ProcessPayment skips any payment
    /// already carrying it.
    /// </summary>
    protected abstract string GetTransactionPrefix();
    protected abstract bool ShouldShowPrompt();
    /// <summary>
    /// Manual reset, so once the handler sets it, every later WaitOne(1) in ProcessSale returns
    /// true until the next Reset.
    /// </summary>
    private readonly ManualResetEvent waitEvent = new ManualResetEvent(false);

    protected MyPosProcessorBase()
    {
    }

    public override bool IsSelectable
    {
        get { return true; }
    }

    public override bool UsesPaymentType
    {
        get { return true; }
    }

    public override bool UsesTerminalId
    {
        get { return true; }
    }

    public override string TerminalIdLabel
    {
        get { return "Merchant ID"; }
    }

    public override bool TerminalIdIsMandatory
    {
        get { return false; }
    }

    protected virtual void InitializeTerminal()
    {
        // A new terminal is built and subscribed on every sale; Disconnect undoes the subscription
        // for the current one.
        myPOSTerminal = new MyPOSTerminal(connector);
        myPOSTerminal.Initialize();
        myPOSTerminal.ProcessingFinished += MyPOSTerminalProcessingFinished;
        myPOSTerminal.SetLanguage(Language.English);
        myPOSTerminal.SetCOMTimeout(3000);
        myPOSTerminal.isFixedPinpad = true;
    }

    /// <summary>
    /// The connector is closed only when it reports a connection, and the terminal is unsubscribed
    /// and disconnected only if a sale has created it.
    /// </summary>
    public override void Disconnect()
    {
        if (connector != null && connector.IsConnected)
            connector.Disconnect();

        base.Disconnect();

        if (myPOSTerminal != null)
        {
            myPOSTerminal.ProcessingFinished -= MyPOSTerminalProcessingFinished;
            myPOSTerminal.Disconnect();
        }
    }

    public override PaymentProcessorResult ProcessPayment(Payment payment)
    {
        // Returns None, leaving the payment untouched, for: null, already stored (Id > 0),
        // non-channel or non-positive payments, zero amounts, types outside the configured
        // PaymentTypeIds, or numbers already carrying this processor's prefix.
        if (payment == null || payment.Id > 0 ||
            payment.Mode != PaymentMode.ChannelPayment || payment.Sign <= 0 ||
            Number.IsZero(payment.Quantity) ||
            !((long[]) this.connectParams[PaymentProcessorParameters.PaymentTypeIds]).Contains(payment.TypeId) ||
            (payment.TransactionNumber?.StartsWith(GetTransactionPrefix()) ?? false))
            return PaymentProcessorResult.None;

        if (CheckLicense())
            return PaymentProcessorResult.Failed;

        // Only sales reach the terminal; any other operation type passes as Success without device
        // contact.
        if (payment.OperationType == OperationType.Sale)
            return ProcessSale(payment);

        return PaymentProcessorResult.Success;
    }

    private PaymentProcessorResult ProcessSale(Payment payment)
    {
        try
        {
            InitializeTerminal();
            connector.StartDataLogging();

            // Both deadlines are taken at the same moment: 20 s to get the purchase accepted, and
            // 120 s overall for the terminal to report back.
            var startTime = DateTime.Now.AddMilliseconds(20000);
            var endTime = DateTime.Now.AddMilliseconds(120000);
            PaymentUIController.Controller.ShowPrompt(payment, ShouldShowPrompt(), false, false, null, BasePaymentType.Card);
            OnBeforePayment();

            // The MerchantId setting is read as a Currencies name; empty or unparsable text falls
            // back to EUR.
            var currValue = (string) this.connectParams[PaymentProcessorParameters.MerchantId];
            if (String.IsNullOrWhiteSpace(currValue) || !Enum.TryParse(currValue, out Currencies currency))
            {
                currency = Currencies.EUR;
            }

            waitEvent.Reset();

            // Retries Purchase while the terminal answers NotInitialized or Busy. For example, a
            // terminal still Busy after 20 s raises the connect timeout, while any other answer
            // ends the loop. The loop also stops if the finished event has already fired.
            while (!waitEvent.WaitOne(1))
            {
                var requestResult = myPOSTerminal.Purchase(payment.Quantity, currency, String.Empty);
                if (requestResult == RequestResult.InvalidParams)
                    throw new Exception("Invalid data for request.");

                if (DateTime.Now > startTime)
                    throw new Exception("Payment terminal connect timeout expired.");

                if (requestResult != RequestResult.NotInitialized && requestResult != RequestResult.Busy)
                    break;

                PaymentUIController.Controller.ProcessUI();
                Thread.Sleep(10);
            }

            // Keeps the UI responsive until the finished event is set or the 120 s deadline
            // passes.
            while (DateTime.Now < endTime && !waitEvent.WaitOne(1))
            {
                PaymentUIController.Controller.ProcessUI();
            }

            if (transactionResult == null)
                throw new Exception("Transaction result has not been received.");

            // Because the event stays set, WaitOne(1) here tells whether the handler fired; a
            // timeout or any status other than ResultOK clears the transaction number and reports
            // failure.
            if (!waitEvent.WaitOne(1) || transactionResult.Status != MyPOSResult.ResultOK)
            {
                payment.TransactionNumber = null;
                BusinessDomain.FeedbackProvider.TrackEvent("Payment", "PaymentProcess", "Failed");
                OnPaymentFinished();
                PaymentUIController.Controller.HidePrompt();
                ErrorHandling.LogError(connector.FinishDataLogging(), ErrorSeverity.Critical);
                // PaymentFinancesError is passed as a callback, so the message is the terminal's
                // status text.
                PaymentUIController.Controller.ShowWarningMessage(PaymentFinancesError,
                    ErrorSeverity.Error);

                return PaymentProcessorResult.Failed;
            }

            BusinessDomain.FeedbackProvider.TrackEvent("Payment", "PaymentProcess", "Success");

            var charsPerLine = 0;
            
            // The width is used only as a gate for the receipt text. The cash receipt printer
            // driver is checked first, then the customer order printer as a receipt printer, then
            // as a kitchen printer.
            if (BusinessDomain.DeviceManager.CashReceiptPrinterDriver != null)
                charsPerLine = BusinessDomain.DeviceManager.CashReceiptPrinterDriver.FiscalTextCharsPerLine;
            else if (BusinessDomain.DeviceManager.CustomerOrderPrinter is ICashReceiptPrinterController printer)
                charsPerLine = printer.FiscalTextCharsPerLine;
            else if (BusinessDomain.DeviceManager.CustomerOrderPrinter is IKitchenPrinterController kitchenPrinter)
                charsPerLine = kitchenPrinter.TextCharsPerLine;

            // authcode
            payment.TransactionNumber = GetTransactionPrefix() +
                transactionResult.TranData?.AuthCode + "-" +
                transactionResult.TranData?.RRN;

            // With a null TranData the number above is just the prefix followed by "-". An example
            // with auth code 123456 and RRN 789 gives prefix + "123456-789".
            if (charsPerLine > 0 && transactionResult.TranData != null)
            {
                var paymancString = new StringBuilder();

                paymancString.AppendFormat("SUMA: {0}\r\n", transactionResult.TranData.Amount);
                paymancString.AppendFormat("Валута: {0}\r\n", transactionResult.TranData.Currency.ToString());
                paymancString.AppendFormat("КОД: {0}\r\n", transactionResult.TranData.AuthCode);
                paymancString.AppendFormat("RRN: {0}\r\n", transactionResult.TranData.RRN);
                paymancString.AppendFormat("Дата: {0}\r\n", transactionResult.TranData.TransactionDate);

                paymancString.AppendFormat("Дата: {0}\r\n", transactionResult.TranData.TransactionDate);
                paymancString.AppendFormat("TID: {0}\r\n", transactionResult.TranData.TerminalID);
                paymancString.AppendFormat("MID: {0}\r\n", transactionResult.TranData.MerchantID);

                paymancString.AppendFormat("{0}\r\n", transactionResult.TranData.MerchantName);

                paymancString.AppendFormat("{0}\r\n", transactionResult.TranData.MerchantAddressLine1);
                paymancString.AppendFormat("{0}\r\n", transactionResult.TranData.MerchantAddressLine2);

                paymancString.AppendFormat("CARD: {0}\r\n", transactionResult.TranData.PANMasked);
                paymancString.AppendFormat("{0}\r\n", transactionResult.TranData.EmbossName);

                paymancString.AppendFormat("AID: {0}\r\n", transactionResult.TranData.AID);
                paymancString.AppendFormat("ApplicationName: {0}\r\n", transactionResult.TranData.AIDName);
                paymancString.AppendFormat("Application preferred name: {0}\r\n",
                    transactionResult.TranData.ApplicationPreferredName);

                paymancString.AppendFormat("STAN: {0}\r\n", transactionResult.TranData.Stan);
                paymancString.AppendFormat("Подпис: {0}\r\n",
                    transactionResult.TranData.SignatureRequired ? "ДА" : "НЕ");

                var ctrlString = paymancString.ToString();

                if (payment.ParentOperation != null && !String.IsNullOrWhiteSpace(ctrlString))
                {
                    // New details are appended to any existing Payment Details text, separated by
                    // a newline.
                    var userpicStr = payment.ParentOperation.GetStringPropertyValue("Payment Details");
                    if (!String.IsNullOrWhiteSpace(userpicStr))
                        userpicStr += "\n";

                    userpicStr += ctrlString;

                    payment.ParentOperation.SetPropertyValue("Payment Details", userpicStr, true);
                }
            }

            // On success the logged device data is finished but not recorded; the failure paths
            // pass it to LogError.
            connector.FinishDataLogging();
            return PaymentProcessorResult.Success;
        }
        catch (Exception ex)
        {
            // Any exception, including both timeouts and invalid parameters, ends here. It logs
            // the device data and the exception and shows a generic translated message.
            OnPaymentFinished();
            BusinessDomain.FeedbackProvider.TrackEvent("Payment", "PaymentProcess", "Failed");
            PaymentUIController.Controller.HidePrompt();
            ErrorHandling.LogError(connector.FinishDataLogging(), ErrorSeverity.Critical);
            ErrorHandling.LogException(ex, severity: ErrorSeverity.Critical);
            PaymentUIController.Controller.ShowWarningMessage(() => { return Translator.GetString("Payment device error."); }, ErrorSeverity.Error);
            return PaymentProcessorResult.Failed;
        }
        finally
        {
            // Runs on every path, so the prompt is hidden and the hook called even after an early
            // return or an exception.
            OnPaymentFinished();
            PaymentUIController.Controller.HidePrompt();
        }
    }

    protected virtual void OnBeforePayment()
    {
    }

    protected virtual void OnPaymentFinished()
    {
    }

    private void MyPOSTerminalProcessingFinished(ProcessingResult result)
    {
        // Only PURCHASE results count; other terminal notifications leave the waiting sale
        // untouched.
        if (result.Method != Method.PURCHASE)
            return;

        // The result is stored before the event is set, so a waiter woken by the event finds it.
        transactionResult = result;
        waitEvent.Set();
    }

    private string PaymentFinancesError()
    {
        return transactionResult.Status.ToString();
    }
}

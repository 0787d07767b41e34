/*
 * Terminal payment processor registered through Mono.Addins that offers printing receipts on the
 * terminal, with that option off by default. After a transaction it receives pad-only and terminal
 * receipt lines. When terminal printing is enabled it prints them through PrintTransaction.
 * Otherwise it prints them as free text on the receipt printer while holding the device manager's
 * finalize lock. The PRINT connection parameter decides which of the two sets are printed.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Data;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class TerminalPaymentProcessor4 : TerminalPaymentProcessor
{
    public TerminalPaymentProcessor4()
    {
    }

    public override string TypeName => ResourceStrings.GetLocalizedString(1533602065);

    public override string DisplayTypeName => ResourceStrings.GetLocalizedString(1533602557);

    public override bool UsesPrintReceiptsOnTerminal => true;

    public override bool DefaultPrintReceiptsOnTerminal => false;

    protected override void ApplyTransactionLines(Payment paymentObject, string[] padOnlyReceipts, string[] terminalReceipts)
    {
        var pad = padOnlyReceipts;
        var terminal = terminalReceipts;

        PaymentProcessorPrintReceipts print = (PaymentProcessorPrintReceipts)connectParams[PaymentProcessorParameters.PRINT];

        if ((bool)connectParams[PaymentProcessorParameters.TERMINAL_PRINT_ENABLED])
        {
            // The default PRINT value passes both the PAD and TERMINAL checks, so both sets print,
            // while PAD or TERMINAL selects only one set; an empty set is skipped.
            if (pad.Length > 0 && print.IsIn(default(PaymentProcessorPrintReceipts), PaymentProcessorPrintReceipts.PAD))
                PrintTransaction(paymentObject, pad);

            if (terminal.Length > 0 && print.IsIn(default(PaymentProcessorPrintReceipts), PaymentProcessorPrintReceipts.TERMINAL))
            {
                PrintTransaction(paymentObject, terminal);
                return;
            }
        }
        else
        {
            ComponentHelper.SafeRepeat(() =>
            {
                // WaitOne(0) does not block. If the lock is already taken, the lambda returns true
                // without printing, and because this return comes before the try, the Release in
                // finally is not reached.
                if (!BusinessDomain.DeviceManager.FinalizeOperationLock.WaitOne(0))
                    return true;
				
                try
                {
                    if (pad.Length > 0 && print.IsIn(default(PaymentProcessorPrintReceipts), PaymentProcessorPrintReceipts.PAD))
                        ReceiptPrinterBase.PrintFreeTextLines(pad, false);

                    if (terminal.Length > 0 && print.IsIn(default(PaymentProcessorPrintReceipts), PaymentProcessorPrintReceipts.TERMINAL))
                        ReceiptPrinterBase.PrintFreeTextLines(terminal, false);
                }
                finally
                {
                    BusinessDomain.DeviceManager.FinalizeOperationLock.Release();
                }
				
                return false;
            }, 1000);
        }
    }
}

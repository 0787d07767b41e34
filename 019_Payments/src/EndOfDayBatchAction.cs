/*
 * Adds an end-of-day step that appears only on manager reports and only while a serial terminal
 * processor is configured. Run goes through those processors in order, reporting progress and then
 * waiting on each one's background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Presentation;

[Mono.Addins.Extension("/Warehouse/EndOfDayReport/Custom")]
internal sealed class EndOfDayBatchAction : ICustomEndOfDayAction
{
    public EndOfDayBatchAction()
    {
    }

    public int Order
    {
        get
        {
            return 0;
        }
    }

    public int Type
    {
        get
        {
            return 1001;
        }
    }

    public bool Available
    {
        get
        {
            // Evaluated on every read, so availability follows the current processor list.
            return BusinessDomain.PaymentProcessors.Any(pp => pp is SerialTerminalPaymentProcessor);
        }
    }

    public bool AvailableForOperatorReport
    {
        get
        {
            return false;
        }
    }

    public bool AvailableForManagerReport
    {
        get
        {
            return true;
        }
    }

    public string ActionLabel
    {
        get
        {
            return Translator.GetString(ResourceStrings.GetLocalizedString(1533573639)) + ResourceStrings.GetLocalizedString(1533550632);
        }
    }

    public string ProgressMessage
    {
        get
        {
            return Translator.GetString(ResourceStrings.GetLocalizedString(1533574089));
        }
    }

    public void Run(long forUserId, Action<double> setProgress)
    {
        List<SerialTerminalPaymentProcessor> all = BusinessDomain.PaymentProcessors.OfType<SerialTerminalPaymentProcessor>().ToList();
        for (int i = 0; i < all.Count; ++i)
        {
            // Progress is reported before each wait, so it runs from 0 to (n-1)/n and never
            // reaches 1 here; with three processors it reports 0, 0.333 and 0.667. With none,
            // nothing is reported.
            setProgress((double)i / all.Count);
            all[i].WaitForBackgroundTask();
        }
    }
}

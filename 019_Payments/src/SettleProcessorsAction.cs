/*
 * End-of-day action registered through Mono.Addins. It is shown only on the manager report, and
 * only while some terminal payment processor is configured. Running it waits on the background
 * work of each terminal processor endpoint in turn.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Payments;
using Warehouse.Presentation;

[Extension("/Warehouse/EndOfDayReport/Custom")]
internal sealed class SettleProcessorsAction : ICustomEndOfDayAction
{
    public SettleProcessorsAction()
    {
    }

    public int Order => 4;

    public int Type => 1009;

    public bool Available => BusinessDomain.PaymentProcessors.Any(x => x is TerminalPaymentProcessor);

    public bool AvailableForOperatorReport => false;

    public bool AvailableForManagerReport => true;

    public string ActionLabel => Warehouse.Business.Translator.GetString(ResourceStrings.GetLocalizedString(1533573639), null) + ResourceStrings.GetLocalizedString(1533592830);

    public string ProgressMessage => Warehouse.Business.Translator.GetString(ResourceStrings.GetLocalizedString(1533574089), null);

    public void Run(long userId, Action<double> progress)
    {
        // Processors that share an endpoint URL form one group, and only the first processor of
        // each group is waited on.
        var processors = BusinessDomain.PaymentProcessors.OfType<TerminalPaymentProcessor>().GroupBy(x => x.GetEndpointUrl()).ToList();

        for (int i = 0; i < processors.Count; i++)
        {
            // Progress is reported before each wait, so with 4 groups the values are 0, 0.25, 0.5
            // and 0.75.
            progress(i / (double)processors.Count);

            processors[i].First().WaitForBackgroundWork();
        }
    }
}

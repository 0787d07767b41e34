using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Presentation;

[Mono.Addins.Extension("/Warehouse/EndOfDayReport/Custom")]
internal sealed class CashmaticEndOfDayAction : ICustomEndOfDayAction
{
    public int Order => 5;
    public int Type => 1005;

    /// <summary>
    /// Offered whenever any serial card processor is configured.
    /// </summary>
    public bool Available => BusinessDomain.PaymentProcessors.Any(processor => processor is SerialCardPaymentProcessor);
    public bool AvailableForOperatorReport => false;
    public bool AvailableForManagerReport => true;

    public string ActionLabel => Translator.GetString("Cashmatic") + "...";
    public string ProgressMessage => Translator.GetString("Running actions...");

    public void Run(long id, Action<double> progress)
    {
        var terminals = BusinessDomain.PaymentProcessors.OfType<SerialCardPaymentProcessor>().ToList();
        for (int i = 0; i < terminals.Count; i++)
        {
            // Progress is reported before each terminal runs, so it goes from 0 up to (n-1)/n and
            // never reaches 1 here.
            progress((double)i / terminals.Count);
            terminals[i].RunPeriodClose();
        }
    }
}

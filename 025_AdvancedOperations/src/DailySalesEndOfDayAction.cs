/*
 * An end-of-day report action, offered on manager reports only, that closes paused operations tied
 * to the report's document. Run starts the close on a background task and keeps the UI responsive
 * by processing events until the task signals an AutoResetEvent. It is available only when a
 * payment processor whose type name is basic_processor is registered.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/EndOfDayReport/Custom")]
internal sealed class DailySalesEndOfDayAction : ICustomEndOfDayAction
{
    public int Order
    {
        get { return 8; }
    }
    public int Type
    {
        get { return 1006; }
    }
    public bool Available
    {
        get { return BusinessDomain.PaymentProcessors.Any(processor => processor.TypeName == "basic_processor"); }
    }
    public bool AvailableForOperatorReport
    {
        get { return false; }
    }
    public bool AvailableForManagerReport
    {
        get { return true; }
    }

    public string ActionLabel
    {
        get { return Translator.GetString("pause_operations.label", StringResolver.ResolveString(-1290989235)); }
    }

    public string ProgressMessage
    {
        get { return Translator.GetString("pause_operations.progress_caption", StringResolver.ResolveString(-1290989235)); }
    }

    public void Run(long operationId, Action<double> progress)
    {
        // Signalled by the worker in its finally block, so the wait loop below ends even when the
        // query or the close throws.
        var locker = new System.Threading.AutoResetEvent(false);
        DataHelper.FireAndForget(() => {
            try {
                var query = ReportProvider.CreateDataQuery();
                // Selects sales whose target document id equals operationId and whose option is
                // Closed; the second filter is joined with AND logic.
                query.Filters.Add(new DataFilter(DataFilterLogic.Equal, DataField.ToDocumentId) { Values = new object[] { operationId } });
                query.Filters.Add(new DataFilter(DataFilterLogic.And, DataField.ToOption) { Values = new object[] { OperationOption.Closed } });
                PaymentProcessorProvider2.ClosePausedOperations(Sale.GetAll(query, OperationType.Unknown, OperationDocumentState.NotSet));
            } finally {
                locker.Set();
            }
        });
        while (!locker.WaitOne(500)) ComponentHelper.ProcessUIEvents();
    }
}

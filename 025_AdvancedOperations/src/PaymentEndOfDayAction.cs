/*
 * End-of-day action for the manager report that sends a location's sales not yet marked as synced
 * to the hotel link, offered only when a payment processor with the Vendus type name is
 * configured. Run starts the send on a background task and keeps the UI responsive by pumping
 * events until that task signals.
 */
using System;
using System.Linq;
using System.Threading;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/EndOfDayReport/Custom")]
sealed class PaymentEndOfDayAction : ICustomEndOfDayAction
{
    public int Order => 9;
    public int Type => 1008;
    public bool Available => BusinessDomain.PaymentProcessors.Any(x => x.TypeName == PaymentProcessorBase.VendusTypeName);
    public bool AvailableForOperatorReport => false;
    public bool AvailableForManagerReport => true;

    public string ActionLabel => Translator.GetString("AccountingClosure", StringResolver.ResolveString(-1290989235));
    public string ProgressMessage => Translator.GetString("EndOfDayMessageTransactionSynchronization", StringResolver.ResolveString(-1290989235));

    public void Run(long locationId, Action<double> progress)
    {
        using (var receivedSignal = new AutoResetEvent(false))
        {
            DataHelper.FireAndForget(() =>
            {
                var query = ReportProvider.CreateDataQuery();

                // Selects operations at this location whose options do not include the
                // HotelLinkSynced flag.
                query.Filters.Add(new DataFilter(DataFilterLogic.ExactMatch, DataField.OperationLocationId) { Values = new object[] { locationId }, IsValid = true });
                query.Filters.Add(new DataFilter(DataFilterLogic.MaskNotMatch, DataField.OperationOptions) { Values = new object[] { OperationOption.HotelLinkSynced }, IsValid = true });

                try
                {
                    ProtelApiHotelLink.SendUnsyncedSales(Sale<SaleDetail>.GetAll(query, OperationType.Any, OperationDocumentState.NotSet));
                }
                finally
                {
                    // The signal is set even if the send throws, so the wait loop below ends.
                    receivedSignal.Set();
                }
            });

            // Blocks the caller but processes pending UI events every 500 ms until the background
            // work sets the signal.
            while (!receivedSignal.WaitOne(500))
                ComponentHelper.ProcessUIEvents();
        }
    }
}

/*
 * Adds an end-of-day step, offered only in the manager report and only when a payment processor
 * with a particular type name is registered. Run loads the sales matching the given sale id that
 * still have the PendingPayment option set. It passes them to the payment processor provider on a
 * background task. Meanwhile the calling thread waits and keeps the UI responsive.
 */
using System;
using System.Linq;
using System.Threading;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/EndOfDayReport/Custom")]
internal sealed class SalesEndOfDayAction : ICustomEndOfDayAction
{
	public int Order
	{
		get { return 7; }
	}

	public int Type
	{
		get { return 1002; }
	}

	public bool Available
	{
		get { return BusinessDomain.PaymentProcessors.Any(o => o.TypeName == StringResolver.ResolveString(-1290989219)); }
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
		get { return Translator.GetString(StringResolver.ResolveString(-1290985821), StringResolver.ResolveString(-1290989235)); }
	}

	public string ProgressMessage
	{
		get { return Translator.GetString(StringResolver.ResolveString(-1290985835), StringResolver.ResolveString(-1290989235)); }
	}

	public void Run(long saleId, Action<double> progress)
	{
		AutoResetEvent completion = new AutoResetEvent(false);
		DataHelper.FireAndForget(() =>
		{
			try
			{
				DataQuery query = ReportProvider.CreateDataQuery(new DataFilter[0]);
				// The first filter matches the sale id exactly. The second keeps only operations
				// whose option flags include PendingPayment.
				DataFilter filter = new DataFilter(DataFilterLogic.ExactMatch, new DbField[] { DataField.OperationId });
				filter.Values = new object[] { saleId };
				query.Filters.Add(filter);
				filter = new DataFilter(DataFilterLogic.HasFlags, new DbField[] { DataField.OperationOptions });
				filter.Values = new object[] { OperationOption.PendingPayment };
				query.Filters.Add(filter);
				PaymentProcessorProvider2.ProcessSales(Sale<SaleDetail>.GetAll(query, OperationType.Any, OperationDocumentState.Any));
			}
			finally
			{
				completion.Set();
			}
		});

		// Waits with no timeout; the background work always signals completion, even when it throws.
		while (!completion.WaitOne(500))
		{
			// Pumps pending UI events every 500 ms while waiting, so the interface keeps
			// redrawing.
			ComponentHelper.ProcessUIEvents();
		}
	}
}

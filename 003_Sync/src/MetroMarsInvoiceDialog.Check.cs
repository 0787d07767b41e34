using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;

/// <summary>
/// The chooser's check thread: finds, for each invoice the grid has drawn, the local operation
/// the invoice was imported into (the operation property that keeps the invoice's id) and whether
/// the invoice was confirmed to METRO (the property's value 1), and has the grid drawn again.
/// </summary>
internal sealed partial class MetroMarsInvoiceDialog
{
	private void CheckThreadMain()
	{
		while (true)
		{
			_checkEvent.WaitOne();
			if (_threadStopped)
				return;

			CacheEntry entry;
			lock (_checkQueue)
			{
				if (_checkQueue.Count == 0)
				{
					_checkEvent.Reset();
					if (_threadStopped)
						return;
					continue;
				}
				entry = _checkQueue.Dequeue();
			}

			OperationProperty property = OperationProperty.GetAll(key: OperationProperty.CONNECTOR_INVOICE_ID, stringValueExact: entry.GetInvoiceId()).FirstOrDefault();
			if (property?.OperationType == null || property.OperationNumber == null)
				continue;

			entry.SetOperationProperty(property);
			entry.SetOperation(Operation.GetById(property.OperationType.Value, property.OperationNumber.Value));
			entry.SetVerified(property.IntValue == 1);
			ComponentHelper.Invoke(() =>
			{
				if (_threadStopped)
					return;
				grid.QueueDraw();
				MetroMarsInvoices_SelectionChanged();
			}, false, false);
		}
	}
}

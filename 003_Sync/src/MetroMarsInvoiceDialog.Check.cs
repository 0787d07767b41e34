using System.Collections.Generic;
using Warehouse.Business.Entities;

/// <summary>
/// The chooser's check thread: finds, for each invoice the grid has drawn, the local operation
/// the invoice was imported into (the operation property that keeps the invoice's id) and whether
/// the invoice was confirmed to METRO (the property's value 1), and has the grid drawn again.
/// </summary>
internal sealed partial class MetroMarsInvoiceDialog
{
	private void CheckThreadMain()
	{
		LookUpImportedOperations(_checkQueue, _checkEvent, () => _threadStopped,
			entry => new KeyValuePair<string, string>(OperationProperty.CONNECTOR_INVOICE_ID, entry.GetInvoiceId()),
			(entry, property, operation) =>
			{
				entry.SetOperationProperty(property);
				entry.SetOperation(operation);
				entry.SetVerified(property.IntValue == 1);
			}, MetroMarsInvoices_SelectionChanged);
	}
}

/*
 * Defines a preview form that loads a MetroMars invoice off the UI thread. The constructor stores
 * the id, adds a loading animation and starts a load with a null invoice. LoadInvoice hides the
 * content and runs the subclass's PreviewBaseForm_ShownHandler in the background. It then queues
 * the partner, total, grid and visibility setup on the GLib main loop. The static
 * LoadInvoiceDetails fetches invoice lines from the configured connector only when the local
 * invoice has none.
 */
using System;
using System.Linq;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Sync.Common.MetroMars;

internal abstract class AsyncPreviewOperation<T, T0> : PreviewOperation<T, T0>
	where T : Operation<T0>
	where T0 : OperationDetail, new()
{
	protected readonly long OperationId;
	
	protected abstract void PreviewBaseForm_ShownHandler(MetroMarsInvoice invoice);
	
	public AsyncPreviewOperation(long connectorId)
	{
		this.OperationId = connectorId;
		InitialLoad();
	}
	
	private void InitialLoad()
	{
		this.algLoading.Add(FormHelper.LoadAnimation(StringResources.GetString(-1678072879)));
		// The first load passes null, so the subclass handler gets a null invoice.
		LoadOperation(null);
	}
	
	public override void LoadOperation(object obj)
	{
		LoadInvoice((MetroMarsInvoice) obj);
	}
	
	private void LoadInvoice(MetroMarsInvoice invoice)
	{
		this.algTop.Visible = false;
		this.vboDetails.Visible = false;
		this.algLoading.ShowAll();
		DataHelper.FireAndForget(()=> {
			this.PreviewBaseForm_ShownHandler(invoice);
			// A zero-delay GLib timeout runs the widget updates on the main loop, and returning
			// false makes it run only once.
			GLib.Timeout.Add(0,delegate {
				this.SetPartner();
				this.SrcLocationVisible =
					this.DstLocationVisible = false;
				this.SetOperationTotalAndEditMode();
				this.InitializeGrid();
				this.BindGrid();
				this.algTop.Visible = true;
				this.vboDetails.Visible = true;
				this.algLoading.Visible = false;
				return false;
			});
		});
	}

	protected override void InitializeSalePriceColumn(ColumnController COL_SALEPRICE)
	{
	}

	public static MetroMarsInvoice LoadInvoiceDetails(MetroMarsInvoice localInvoice, long connectorId, bool saveToLocal)
	{
		if(localInvoice == null)
			return null;
		// An invoice that already has detail lines is returned without calling the connector.
		if(localInvoice.Details != null && localInvoice.Details.Length > 0)
			return localInvoice;
		var connectorSettings = MetroMarsConnectorSettings.GetFromLocalConfig(connectorId);
		var connectorConfig = connectorSettings?.CreateConnector();
		if (connectorConfig == null)
			return localInvoice;
		try
		{
			var invoice = connectorConfig.GetInvoiceById(localInvoice.Id);
			// With saveToLocal set, the fetched lines, supplier data and total are copied onto
			// localInvoice and that object is returned. Otherwise the fetched object is returned
			// as is, and it is null when the connector finds nothing.
			if (invoice != null && saveToLocal)
			{
				localInvoice.Details = invoice.Details;
				localInvoice.SupplierName = invoice.SupplierName;
				localInvoice.SupplierTaxNumber = invoice.SupplierTaxNumber;
				localInvoice.TotalAmount = invoice.TotalAmount;
				invoice = localInvoice;
			}
	
			return invoice;
		}
		catch(Exception ex)
		{
            // The error dialog is shown through ComponentHelper.Invoke, and the caller still gets
            // the unchanged local invoice.
            ComponentHelper.Invoke(() => MessageError.ShowDialog(Translator.GetString("Failed to get invoice from cloud"), severity: Warehouse.Data.ErrorSeverity.Error, ex: ex));
         	return localInvoice;
		}
	}
}

using Mono.Addins;
using Warehouse.Business.Documents;
using Warehouse.Business.Exchange;

namespace Warehouse.Component
{
	/// <summary>
	/// An exchanger that sends an issued invoice on (an e-invoice or waybill service); the invoice
	/// dialogs' print options offer each available one that supports the invoice's type.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Component/InvoiceExchange")]
	public interface IInvoiceExporter : IDataExchanger
	{
		void Export (InvoiceBase invoice);
	}
}

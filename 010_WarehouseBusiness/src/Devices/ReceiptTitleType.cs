namespace Warehouse.Business
{
	/// <summary>The kinds of receipt a printer puts a title on (DeviceManagerBase.GetReceiptTitleString).</summary>
	public enum ReceiptTitleType
	{
		NonFiscal,
		CashReceipt,
		CustomerOrder,
		CustomerOrderNotFiscalizedWithVatCustomerOrder,
		DeliveryNote,
		KitchenOrder,
		KitchenOrderDeletion,
		NewOrder,
		PaymentNote
	}
}

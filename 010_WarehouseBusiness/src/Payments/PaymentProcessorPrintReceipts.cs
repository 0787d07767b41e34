namespace Warehouse.Business.Payments
{
	/// <summary>
	/// Which card slips are printed for a processed payment; the default is all of them. A
	/// processor that prints on a pad or on its terminal names those two by its own names.
	/// </summary>
	public enum PaymentProcessorPrintReceipts
	{
		All,
		Customer,
		Merchant,
		NoPrintReceipt,

		PAD = Customer,
		TERMINAL = Merchant
	}
}

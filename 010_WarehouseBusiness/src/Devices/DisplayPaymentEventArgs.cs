namespace Warehouse.Business
{
	/// <summary>A payment shown on the customer display: the total and the amount received.</summary>
	public class DisplayPaymentEventArgs : EventArgs
	{
		public double Total { get; }
		public double TotalReceived { get; }

		public DisplayPaymentEventArgs (double total, double totalReceived)
		{
			Total = total;
			TotalReceived = totalReceived;
		}
	}
}

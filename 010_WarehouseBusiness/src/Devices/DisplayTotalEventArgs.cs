namespace Warehouse.Business
{
	/// <summary>The total shown on the customer display.</summary>
	public class DisplayTotalEventArgs : EventArgs
	{
		public double Total { get; }

		public DisplayTotalEventArgs (double total)
		{
			Total = total;
		}
	}
}

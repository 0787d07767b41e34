using Warehouse.Business.Operations;

namespace Warehouse.Business
{
	/// <summary>A sale's line shown on the customer display, with the sale and all its lines.</summary>
	public class DisplaySaleDetailEventArgs : EventArgs
	{
		public Operation Operation { get; }
		public List<OperationDetail> AllDetails { get; }
		public OperationDetail Detail { get; }

		public DisplaySaleDetailEventArgs (Operation operation, List<OperationDetail> allDetails, OperationDetail detail)
		{
			Operation = operation;
			AllDetails = allDetails;
			Detail = detail;
		}
	}
}

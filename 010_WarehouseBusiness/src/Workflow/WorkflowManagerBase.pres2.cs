namespace Warehouse.Business
{
	public partial class WorkflowManagerBase
	{
		/// <summary>Whether a sale may be closed without a fiscal receipt, such as with an invoice alone.</summary>
		public virtual bool AllowSaleWithoutReceipt => true;
	}
}

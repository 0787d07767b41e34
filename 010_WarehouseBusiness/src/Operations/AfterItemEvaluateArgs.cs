using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>The item a line took (OperationDetail.AfterItemPopulate, AfterItemEvaluate), in which operation; a handler may give the quantity it evaluated (a weight).</summary>
	public class AfterItemEvaluateArgs : EventArgs
	{
		public AfterItemEvaluateArgs (Item item, ItemEvaluateArgs args)
		{
			Item = item;
			Operation = args.Operation;
			OperationType = args.Operation?.OperationType ?? OperationType.Any;
			CanEvaluateQuantity = args.CanEvaluateQuantity;
		}

		public Item Item { get; }
		public Operation Operation { get; }
		public OperationType OperationType { get; }
		public bool CanEvaluateQuantity { get; }
		public double? EvaluatedQuantity { get; set; }
	}
}

using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>The item a line is about to take (OperationDetail.BeforeItemEvaluate); a handler may put another in its place or refuse it.</summary>
	public class BeforeItemEvaluateArgs : EventArgs
	{
		public BeforeItemEvaluateArgs (Item item)
		{
			Item = item;
		}

		public Item Item { get; set; }
		public bool Cancelled { get; set; }
	}
}

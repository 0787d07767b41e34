using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>Asks whether the item may be used in operations of the type (Item.MatchesOperationTypeRequest).</summary>
	public class ItemMatchesOperationTypeArgs : EventArgs
	{
		public ItemMatchesOperationTypeArgs (Item item, OperationType forOperationType)
		{
			Item = item;
			ForOperationType = forOperationType;
		}

		public Item Item { get; }
		public OperationType ForOperationType { get; }
		public bool Result { get; set; } = true;
	}
}

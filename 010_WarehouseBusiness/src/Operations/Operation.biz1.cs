using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public abstract partial class Operation
	{
		/// <summary>The number of the document this operation belongs to, such as the production of its expenses.</summary>
		public long ReferenceDocumentId { get; set; }

		public string FormattedOperationNumber => GetFormattedOperationNumber ();

		/// <summary>The operation of the type and number with its lines, or null; a type no class here reads is refused.</summary>
		public static Operation GetById (OperationType operationType, long id)
		{
			switch (operationType) {
			case OperationType.Sale: return Sale.GetById (id);
			case OperationType.Purchase: return Purchase.GetById (id);
			case OperationType.Waste: return Waste.GetById (id);
			case OperationType.Transfer: return Transfer.GetById (id);
			case OperationType.Return: return RetSale.GetById (id);
			case OperationType.PurchaseReturn: return RetPurchase.GetById (id);
			case OperationType.StockTaking: return StockTakingOperation.GetById (id);
			case OperationType.RestaurantOrder: return RestaurantOrder.GetById (id);
			default: throw new ArgumentException ("No operation of the type " + operationType + " is read here.", nameof (operationType));
			}
		}

		/// <summary>Whether the operation was changed since it was read or saved.</summary>
		public bool IsDirty { get; set; }

		/// <summary>Checks the operation before it is saved; an operation has no rule of its own, the kinds that do check theirs.</summary>
		public virtual bool Validate (ValidateCallback callback, StateHolder state)
		{
			return true;
		}
	}
}

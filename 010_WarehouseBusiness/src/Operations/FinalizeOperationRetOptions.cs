using Warehouse.Business.Entities;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Operations
{
	/// <summary>A return of a sale handed to the devices to be finished, as FinalizeOperationOptions hands a sale.</summary>
	public class FinalizeOperationRetOptions
	{
		public FinalizeAction Action { get; set; }
		public RetSale RetSale { get; set; }
		public RetSale KitchenRetSale { get; set; }
		public string KitchenTitle { get; set; }
		public bool KitchenShowPrice { get; set; }
		public BindList<Payment> FinalPayments { get; set; } = new BindList<Payment> ();
		public BindList<Payment> EditedAdvancePayments { get; } = new BindList<Payment> ();
	}
}

using Warehouse.Business.Entities;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Operations
{
	public partial class FinalizeOperationOptions
	{
		public bool KitchenShowPrice { get; set; }
		/// <summary>The payments that close the operation, handed to the devices that collect the sale's data.</summary>
		public BindList<Payment> FinalPayments { get; set; } = new BindList<Payment> ();
		/// <summary>The payments made for the operation; CommitDocument saves them with it.</summary>
		public BindList<Payment> EditedAdvancePayments { get; } = new BindList<Payment> ();
	}
}

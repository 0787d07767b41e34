using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Operations
{
	/// <summary>What the devices are to do with a finished operation.</summary>
	[Flags]
	public enum FinalizeAction
	{
		// An invoice's actions, which the invoice dialog combines
		SaveInvoice = 2,
		PrintFiscal = 4,
		// Save the operation with its payments; hand it to the sale-data collectors
		CommitDocument = 8,
		CollectSaleData = 16,
		PrintKitchen = 32,
		PrintCustomerOrder = 64,
		// Print the fiscal receipt of a sale made at the cash desk, as PrintFiscal does
		PrintReceiptFromCashDesk = 128
	}

	/// <summary>
	/// An operation handed to the devices to be finished: the sale and, for a restaurant order,
	/// what of it goes to the kitchen, with the titles of the printouts.
	/// </summary>
	public class FinalizeOperationOptions
	{
		public FinalizeAction Action { get; set; }
		public Sale Sale { get; set; }
		/// <summary>Only what changed in the order since it was last sent.</summary>
		public Sale DeltaSale { get; set; }
		public RestaurantOrder RestaurantOrder { get; set; }
		public Sale KitchenSale { get; set; }
		public Sale KitchenDeltaSale { get; set; }
		public string KitchenTitle { get; set; }
		/// <summary>The kind of the kitchen order, whose title is printed when KitchenTitle gives none.</summary>
		public ReceiptTitleType? KitchenOrderTitle { get; set; }
		/// <summary>The kind of the customer's order, whose title is printed over it.</summary>
		public ReceiptTitleType? CustomerOrderTitle { get; set; }
		public bool KitchenShowPrice { get; set; }
		/// <summary>The payments that close the operation, handed to the devices that collect the sale's data.</summary>
		public BindList<Payment> FinalPayments { get; set; } = new BindList<Payment> ();
		/// <summary>The payments made for the operation; CommitDocument saves them with it.</summary>
		public BindList<Payment> EditedAdvancePayments { get; } = new BindList<Payment> ();
		/// <summary>The sale whose fiscal receipt is printed, when it is not Sale (the sale a return or a credit note is for).</summary>
		public Sale CashReceiptSale { get; set; }
		/// <summary>Printing shows no progress (ReceiptPrintStart and ReceiptPrintEnd are not raised).</summary>
		public bool SilentMode { get; set; }
		/// <summary>The invoice that SaveInvoice saves.</summary>
		public Invoice Invoice { get; set; }
	}
}

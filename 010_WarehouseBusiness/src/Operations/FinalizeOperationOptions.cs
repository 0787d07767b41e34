using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Operations
{
	/// <summary>What the devices are to do with a finished operation.</summary>
	[Flags]
	public enum FinalizeAction
	{
		None = 0,
		// An invoice's actions, which the invoice dialog combines
		SaveInvoice = 2,
		PrintFiscal = 4,
		// Save the operation with its payments; hand it to the sale-data collectors
		CommitDocument = 8,
		CollectSaleData = 16,
		PrintKitchen = 32,
		PrintCustomerOrder = 64,
		// Print the fiscal receipt of a sale made at the cash desk, as PrintFiscal does
		PrintReceiptFromCashDesk = 128,
		// The touch-screen page's own steps: save the operation's state (a restaurant order sent
		// on), save the restaurant order, ask for the payment (also on save and print), take the
		// payments already made, the proforma receipt, open the cash drawer
		StateCommitted = 256,
		ForceCreateRestaurantOrder = 512,
		ForcePayment = 1024,
		ForcePaymentEvenOnSaveAndPrint = 2048,
		IncludePayments = 4096,
		IncludeProformaReceipt = 8192,
		ForceOpenCashDrawer = 16384,
		// A cash expense of the cash paid back on a return: with the credit note's receipt, with
		// the receipt of the sale it is for, or without a receipt; the last two check the session
		CashExpenseWithReceiptForCreditNote = 32768,
		CashExpenseWithReceiptWithSessionCheck = 65536,
		CashExpenseWithoutReceiptWithSessionCheck = 131072,
		// The copy of a sale charged to a hotel room, printed as the customer's order
		TransferToHotel = PrintCustomerOrder,
		/// <summary>The document is only shown (printed again); nothing is saved.</summary>
		Preview = 262144,
		/// <summary>The document is printed twice.</summary>
		PrintTwice = 524288,
		/// <summary>The cash receipt of an invoice or credit note is printed on the customer order printer; "IfNotPrintedByDefault" where the operation already has one.</summary>
		PrintCashReceiptOnInvoiceAlways = 1048576,
		PrintCashReceiptOnInvoiceIfNotPrintedByDefault = 2097152,
		PrintCashReceiptOnCreditNoteAlways = 4194304,
		PrintCashReceiptOnCreditNoteIfNotPrintedByDefault = 8388608,
		// Send the users of the sale's access-control lines (their cards scanned) to the access controllers
		SendUsersToCardReader = 16777216,
		// Print the fiscal receipt of a sale another program hands in
		SaveAndPrint = PrintFiscal
	}

	public static class FinalizeActionExtensions
	{
		/// <summary>Whether the actions hold every one of <paramref name="actions"/>.</summary>
		public static bool Includes (this FinalizeAction action, FinalizeAction actions)
		{
			return (action & actions) == actions;
		}
	}

	/// <summary>
	/// An operation handed to the devices to be finished: the sale and, for a restaurant order,
	/// what of it goes to the kitchen, with the titles of the printouts.
	/// </summary>
	public class FinalizeOperationOptions : ICloneable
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
		/// <summary>The document saved with the operation (a credit note's).</summary>
		public InvoiceBase Document { get; set; }
		/// <summary>The operation saved, when it is not Sale; CommitOperation saves it with its payments.</summary>
		public Operation Operation { get; set; }
		public Action CommitOperation { get; set; }
		/// <summary>Run before and after the sale is saved.</summary>
		public Action BeforeSaleCommitted { get; set; }
		public Action AfterSaleCommitted { get; set; }
		/// <summary>The payment type most of the payments are made in.</summary>
		public long PrimaryPaymentTypeId { get; set; }
		public Partner Partner { get; set; }
		/// <summary>The partner an invoice-receipt is made out to, and the copies of the invoice printed.</summary>
		public Partner InvoiceReceiptPartner { get; set; }
		public bool PrintInvoiceCopy { get; set; }
		public int InvoiceCopyCount { get; set; }
		/// <summary>The sale and the change of it since it was last sent, printed on the customer's order, in the language named.</summary>
		public Sale CustomerOrderSale { get; set; }
		public Sale CustomerOrderDeltaSale { get; set; }
		public string LocalizedCustomerOrderLocale { get; set; }
		/// <summary>The location whose stock the restaurant order's lines take, and whether it is checked.</summary>
		public long RestaurantOrderMainLocation { get; set; }
		public bool RestaurantOrderCheckAvailability { get; set; }
		/// <summary>Finishes again without printing, after a printer error.</summary>
		public bool RetryWithoutPrint { get; set; }
		/// <summary>The operation is saved without locking it.</summary>
		public bool NoLock { get; set; }
		/// <summary>The cash paid back, with its note, and the credit note whose receipt it is printed on.</summary>
		public double CashExpenseAmount { get; set; }
		public string CashExpenseNote { get; set; }
		public InvoiceBase CashReceiptCreditNote { get; set; }
		/// <summary>The invoice or credit note whose cash receipt goes to the customer order printer, and the one it is printed for.</summary>
		public Invoice CashReceiptInvoice { get; set; }
		public Invoice CustomerOrderInvoice { get; set; }
		public InvoiceBase CustomerOrderCreditNote { get; set; }

		/// <summary>A copy of the options, sharing the operations and payments they name.</summary>
		public object Clone ()
		{
			return MemberwiseClone ();
		}
	}
}

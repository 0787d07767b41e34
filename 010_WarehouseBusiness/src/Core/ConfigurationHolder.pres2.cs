namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		/// <summary>Whether saving an item asks before a sale price lower than its purchase price.</summary>
		[ConfigurationMember ("true", DbKey = "WarnPricesSaleLowerThanPurchase")]
		public bool WarnPricesSaleLowerThanPurchase { get; set; }

		/// <summary>Whether documents such as invoices are printed on a document printer.</summary>
		[ConfigurationMember ("false", DbKey = "DocumentPrinterEnabled")]
		public bool DocumentPrinterEnabled { get; set; }

		/// <summary>Whether a fiscal printer is in use.</summary>
		[ConfigurationMember ("false", DbKey = "FiscalPrinterEnabled")]
		public bool FiscalPrinterEnabled { get; set; }

		/// <summary>What an issued invoice is printed as, as the invoice dialog was last left: the original, copies and how many, a fiscal receipt.</summary>
		[ConfigurationMember ("true", DbKey = "InvoicePrintOriginal")]
		public bool InvoicePrintOriginal { get; set; }

		[ConfigurationMember ("false", DbKey = "InvoicePrintCopy")]
		public bool InvoicePrintCopy { get; set; }

		[ConfigurationMember ("1", DbKey = "InvoicePrintCopyNumber")]
		public int InvoicePrintCopyNumber { get; set; }

		[ConfigurationMember ("false", DbKey = "InvoicePrintFiscal")]
		public bool InvoicePrintFiscal { get; set; }
	}
}

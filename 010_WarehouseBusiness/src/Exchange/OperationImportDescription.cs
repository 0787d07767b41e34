using System;

namespace Warehouse.Business.Exchange
{
	/// <summary>
	/// One line of a document that an importer brings from an outside service (a waybill, an
	/// invoice, a shared document), to be added to the operation the user edits: the item by its
	/// code, barcode or name, with its quantity and price.
	/// </summary>
	public class OperationImportDescription
	{
		public string Code { get; set; }
		public string Barcode { get; set; }
		public string ItemName { get; set; }
		public string MUnit { get; set; }
		public string VATGroupName { get; set; }
		/// <summary>The line's price; null leaves the item's own.</summary>
		public double? Price { get; set; }
		public double Quantity { get; set; }
		public double Discount { get; set; }
		public string Lot { get; set; }
		public DateTime ExpirationDate { get; set; }
	}
}

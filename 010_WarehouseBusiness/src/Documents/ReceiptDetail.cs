using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Documents
{
	/// <summary>A line of a printed document: the item, its quantity and price, the discount and the line's total.</summary>
	public class ReceiptDetail
	{
		public ReceiptDetail ()
		{
		}

		/// <summary>
		/// The line of an operation at its purchase or sale price, in the currency the operation is
		/// set to (<paramref name="currencyId"/>); in another language (<paramref name="localization"/>)
		/// the item shows its second name.
		/// </summary>
		public ReceiptDetail (OperationDetail detail, bool usePriceIn, long currencyId, string localization, long locationId)
		{
			CurrencyId = currencyId;
			ItemCode = detail.ItemCode;
			ItemName = localization == null ? detail.ItemName : detail.ItemName2;
			MUnit = detail.MUnitName;
			Quantity = detail.Quantity;
			Price = usePriceIn ? detail.PriceIn : detail.PriceOut;
			Discount = detail.Discount;
			Lot = detail.Lot;
			Note = detail.Note;
			Total = Currency.Round (Quantity * Price * (100 - Discount) / 100, usePriceIn ? PriceType.PurchaseTotal : PriceType.SaleTotal);
		}

		/// <summary>The currency the line's prices are in.</summary>
		public long CurrencyId { get; set; }

		[FormMemberMapping ("detailNumber")]
		public int Number { get; set; }
		[FormMemberMapping ("detailItemCode")]
		public string ItemCode { get; set; }
		[FormMemberMapping ("detailItemName")]
		public string ItemName { get; set; }
		[FormMemberMapping ("detailMUnit")]
		public string MUnit { get; set; }
		[FormMemberMapping ("detailQuantity")]
		public double Quantity { get; set; }
		[FormMemberMapping ("detailPrice")]
		public double Price { get; set; }
		[FormMemberMapping ("detailDiscount")]
		public double Discount { get; set; }
		[FormMemberMapping ("detailLot")]
		public string Lot { get; set; }
		[FormMemberMapping ("detailNote")]
		public string Note { get; set; }
		[FormMemberMapping ("detailTotal")]
		public double Total { get; set; }

		// What a document printer's receipt (021's CashReceiptPrinterDriver3) shows beside a line:
		// the discount as text, the labels between its numbers, its VAT group, and for a changed
		// order the quantity and modifiers before the change.
		public string DiscountValueLabel { get; set; }

		public string Multiply { get; set; }

		public string Equal { get; set; }

		public string VATGroupCode { get; set; }

		public List<string> Modifiers { get; } = new List<string> ();

		public double OldQuantity { get; set; }

		public List<string> OldModifiers { get; } = new List<string> ();

		public string OldModLabel { get; set; }

		public string NewModLabel { get; set; }
	}
}

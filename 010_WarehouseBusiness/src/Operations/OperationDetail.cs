using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// One line of an operation: a quantity of an item at a price, with its VAT and discount.
	/// </summary>
	public class OperationDetail
	{
		public long Id { get; set; } = -1;
		public long ItemId { get; set; } = -1;
		public double Quantity { get; set; }
		public double PriceIn { get; set; }
		public double PriceOut { get; set; }
		/// <summary>The VAT of one unit at the purchase price.</summary>
		public double VATIn { get; set; }
		/// <summary>The VAT of one unit at the sale price.</summary>
		public double VATOut { get; set; }
		/// <summary>The discount in percent.</summary>
		public double Discount { get; set; }
		public string Lot { get; set; } = "NA";
		public long LotId { get; set; } = 1;
		public string Note { get; set; }

		public Item Item => Item.Cache.GetById (ItemId);

		public string ItemName => Item?.Name;

		/// <summary>
		/// The price the operation is valued at: the sale price, or the purchase price in a purchase.
		/// </summary>
		public virtual double Price => PriceOut;

		public virtual double VAT => VATOut;

		public virtual PriceType TotalsPriceType => PriceType.SaleTotal;

		public double Total => Currency.Round (Quantity * Price, TotalsPriceType);

		public double TotalVAT => Currency.Round (Quantity * VAT, TotalsPriceType);

		public double TotalPlusVAT => Total + TotalVAT;

		/// <summary>
		/// Takes the item's prices and the VAT of its group for this line.
		/// </summary>
		public void ItemEvaluate (Item item)
		{
			ItemId = item.Id;
			PriceIn = item.Cost;
			PriceOut = item.RetailPrice;
			double rate = (item.GetVATGroup ()?.VatValue ?? 0) / 100;
			VATIn = Currency.Round (PriceIn * rate, PriceType.Purchase);
			VATOut = Currency.Round (PriceOut * rate, PriceType.Sale);
		}
	}
}

using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// One line of an operation: a quantity of an item at a price, with its VAT and discount.
	/// </summary>
	public partial class OperationDetail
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
		public OperationOption Options { get; set; }

		private Item item;
		private string itemName;
		private VATGroup vatGroup;
		private bool usePriceIn;

		public Item Item
		{
			get { return item ?? Item.Cache.GetById (ItemId); }
			set { item = value; }
		}

		public string ItemName
		{
			get { return itemName ?? Item?.Name; }
			set { itemName = value; }
		}

		public VATGroup VatGroup
		{
			get { return vatGroup ?? Item?.GetVATGroup (); }
			set { vatGroup = value; }
		}

		public long ItemGroupId { get; set; } = 1;
		/// <summary>The purchase price the line was first given.</summary>
		public double OriginalPriceIn { get; set; }
		/// <summary>The prices the line had before it was edited.</summary>
		public double OldPriceIn { get; set; }
		public double OldPriceOut { get; set; }

		/// <summary>
		/// The price the operation is valued at: the sale price, or the purchase price in a purchase
		/// and in a line set to use it.
		/// </summary>
		public virtual double Price => usePriceIn ? PriceIn : PriceOut;

		public virtual double VAT => usePriceIn ? VATIn : VATOut;

		/// <summary>Values the line at its purchase price, as goods that leave without a sale are.</summary>
		public void SetUsePriceIn (bool value)
		{
			usePriceIn = value;
		}

		/// <summary>Puts the lot on the line.</summary>
		public void LotEvaluate (Lot lot)
		{
			LotId = lot.ID;
			Lot = lot.Name;
		}

		/// <summary>The price the line takes the item in at: its cost.</summary>
		public double GetItemPriceIn (Item item)
		{
			return item.Cost;
		}

		/// <summary>The VAT of one unit at the sale price, by the line's VAT group.</summary>
		public void VATEvaluate ()
		{
			VATOut = Currency.Round (PriceOut * (VatGroup?.VatValue ?? 0) / 100, PriceType.Sale);
		}

		/// <summary>The VAT of one unit at the purchase price, by the line's VAT group.</summary>
		public void PriceInEvaluate ()
		{
			VATIn = Currency.Round (PriceIn * (VatGroup?.VatValue ?? 0) / 100, PriceType.Purchase);
		}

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

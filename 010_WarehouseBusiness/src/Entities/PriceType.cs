namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Which kind of price an amount is, for its rounding.
	/// </summary>
	public enum PriceType
	{
		Sale,
		Purchase,
		SaleTotal,
		PurchaseTotal,
		/// <summary>An amount of no known kind (a card slip's total): rounded as a sale price.</summary>
		Unknown,
		/// <summary>The purchase price under the name the cost recalculation gives it.</summary>
		PriceIn = Purchase,
		/// <summary>The sale and purchase prices under the names the operation property editors give them.</summary>
		PriceOut = Sale,
		/// <summary>The location's own sale price (the booking location chooser).</summary>
		Own = Sale,
		In = Purchase,
		/// <summary>The sale price under the name the write-offs give it.</summary>
		Retail = Sale,
		/// <summary>The purchase price under the name the write-offs' documents give it.</summary>
		PurchasePrice = Purchase,
		SalePrice = Sale,
		/// <summary>The sale price of an item under the name a booking profile's packages give it.</summary>
		Item = Sale,
		/// <summary>The sale price without VAT, under the name the fiscal printers' drivers give it.</summary>
		SellingExcludingTax = Sale,
		/// <summary>The sale price under the name the receipt printers' layouts give it.</summary>
		Wholesale = Sale,
		/// <summary>A receipt's running total, under the name the receipt printers' layouts give it.</summary>
		Intermediate = SaleTotal,
		/// <summary>A receipt's total after its discounts, under the name the receipt printers' layouts give it.</summary>
		Discount = SaleTotal,
		/// <summary>The sale and purchase prices under the names the sales overview gives them (PriceBasic: an amount in the base currency).</summary>
		PriceBasic = Sale,
		PriceSale = Sale,
		PricePurchase = Purchase,
		/// <summary>The sale price with VAT, under the name the price labels give it.</summary>
		SaleVAT = Sale,
		RetailPrice = Sale,
		Final = SaleTotal,
		/// <summary>A price an item has at a location, under the name the item's locations page gives it.</summary>
		PriceSource = Sale,
		/// <summary>The price an item has with a partner, under the name the item's partners page gives it.</summary>
		Reference = Sale,
		/// <summary>An account's balance, under the name the cash book gives it.</summary>
		Accounting = SaleTotal,
		/// <summary>A balance of money, under the name the period closing gives it.</summary>
		BalanceAmount = SaleTotal,
		/// <summary>An amount counted in the cash book, under the name its money audit gives it.</summary>
		Common = Sale,
		/// <summary>An amount as the cash book shows it, under the name its money audit gives it.</summary>
		Presentation = SaleTotal,
		/// <summary>The money paid in and out, under the names the cash book gives it.</summary>
		Income = SaleTotal,
		Expense = SaleTotal,
		/// <summary>A line's price and a payment's amount, under the names the change history gives them.</summary>
		Default = Sale,
		Out = SaleTotal,
		/// <summary>A value of no price type, as the booking page parses an expression.</summary>
		None = Unknown
	}
}

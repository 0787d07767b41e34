namespace Warehouse.Business.Entities
{
	public partial class Currency
	{
		/// <summary>The currency the partners' balances are shown in: the default currency.</summary>
		public static Currency DefaultForPartnersBalance => Default ?? new Currency { ExchangeRate = 1 };

		/// <summary>An amount of the base currency written in this currency (divided by its exchange rate).</summary>
		public string ToStringFromBaseCurrency (double value, PriceType priceType)
		{
			return ToString (ExchangeRate == 0 ? value : value / ExchangeRate, priceType);
		}
	}
}

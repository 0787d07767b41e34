namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The money amounts are kept in: rounds them to the precision the settings give each kind of price.
	/// </summary>
	public class Currency
	{
		public static int GetPrecision (PriceType priceType)
		{
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			return priceType == PriceType.Purchase || priceType == PriceType.PurchaseTotal ?
				config.PurchaseCurrencyPrecision : config.CurrencyPrecision;
		}

		public static double Round (double value, PriceType priceType)
		{
			return Math.Round (value, GetPrecision (priceType), MidpointRounding.AwayFromZero);
		}

		/// <summary>The amount rounded and written with the precision of its kind of price.</summary>
		public static string ToString (double value, PriceType priceType)
		{
			return Round (value, priceType).ToString ("N" + GetPrecision (priceType));
		}
	}
}

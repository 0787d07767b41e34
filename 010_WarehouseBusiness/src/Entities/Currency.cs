namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A currency money is counted in, with the rate of one unit in the base currency; the class
	/// also rounds amounts to the precision the settings give each kind of price.
	/// </summary>
	public partial class Currency : ICacheableEntity<Currency>
	{
		private static readonly EntityTable<Currency> table = new EntityTable<Currency> ("currencies",
			"Code", "Name", "ExchangeRate");

		public long Id { get; set; } = -1;
		public string Code { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		/// <summary>How many base units one unit of this currency is worth; the base currency has 1.</summary>
		public double ExchangeRate { get; set; } = 1;

		public static CacheEntityCollection<Currency> Cache { get; } = new CacheEntityCollection<Currency> ();

		/// <summary>The base currency: the one at rate 1, or else the first.</summary>
		public static Currency Default => GetAll ().OrderBy (c => Math.Abs (c.ExchangeRate - 1) < 0.0000001 ? 0 : 1).FirstOrDefault ();

		public Currency CommitChanges ()
		{
			table.Save (this);
			Cache.Set (this);
			return this;
		}

		public static List<Currency> GetAll ()
		{
			return table.GetAll ();
		}

		public static Currency GetById (long id)
		{
			return table.GetById (id);
		}

		public override string ToString ()
		{
			return Name;
		}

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
			return ToString (value, priceType, null);
		}

		/// <summary>The amount written with <paramref name="numberOfDecimals"/> decimals, or the precision of its kind of price when null.</summary>
		public static string ToString (double value, PriceType priceType, int? numberOfDecimals)
		{
			int decimals = numberOfDecimals ?? GetPrecision (priceType);
			return Math.Round (value, decimals, MidpointRounding.AwayFromZero).ToString ("N" + decimals);
		}
	}
}

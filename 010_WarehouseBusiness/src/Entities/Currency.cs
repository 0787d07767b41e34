namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A currency money is counted in, with the rate of one unit in the base currency; the class
	/// also rounds amounts to the precision the settings give each kind of price.
	/// </summary>
	public partial class Currency : ICacheableEntity<Currency>
	{
		private static readonly EntityTable<Currency> table = new EntityTable<Currency> ("currencies",
			"Code", "Name", "ExchangeRate", "Description", "SymbolFormat", "UnitName", "MinorUnitName", "MinorUnitDigits");

		public long Id { get; set; } = -1;
		public string Code { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		/// <summary>How many base units one unit of this currency is worth; the base currency has 1.</summary>
		public double ExchangeRate { get; set; } = 1;
		public string Description { get; set; } = string.Empty;
		/// <summary>How an amount is written with the currency's symbol, such as "{0} €".</summary>
		public string SymbolFormat { get; set; } = string.Empty;
		/// <summary>The names of the currency's unit and minor unit (euro, cent), as amounts in words use them.</summary>
		public string UnitName { get; set; } = string.Empty;
		public string MinorUnitName { get; set; } = string.Empty;
		public int MinorUnitDigits { get; set; } = 2;

		/// <summary>The currency's symbol: its symbol format without the amount, such as "€" for "{0} €".</summary>
		public string LocalizedSymbol => string.Format (SymbolFormat, string.Empty).Trim ();

		public static CacheEntityCollection<Currency> Cache { get; } = new CacheEntityCollection<Currency> ();

		/// <summary>The base currency: the one at rate 1, or else the first.</summary>
		public static Currency Default => GetAll ().OrderBy (c => Math.Abs (c.ExchangeRate - 1) < 0.0000001 ? 0 : 1).FirstOrDefault ();

		/// <summary>The second currency, the one the base currency (the one with id 1) is compared with.</summary>
		public static Currency Secondary => GetAll ().Where (c => c.Id != 1).OrderBy (c => c.Id).FirstOrDefault ();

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

		/// <summary>A sale amount rounded to the sale precision.</summary>
		public static double Round (double value)
		{
			return Round (value, PriceType.Sale);
		}

		/// <summary>The amount without a currency sign, as <see cref="ToString(double, PriceType)"/> writes every amount.</summary>
		public static string ToStringNoSymbols (double value, PriceType priceType)
		{
			return ToString (value, priceType);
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

		/// <summary>The amount written with <paramref name="numberOfDecimals"/> decimals in the currency's symbol format.</summary>
		public static string ToString (double value, int numberOfDecimals, Currency currency)
		{
			string amount = ToString (value, PriceType.Sale, numberOfDecimals);
			return string.IsNullOrEmpty (currency?.SymbolFormat) ? amount : string.Format (currency.SymbolFormat, amount);
		}

		/// <summary>The amount as it is typed in: rounded to its kind of price, without group separators.</summary>
		/// <summary>A sale price as it is typed.</summary>
		public static string ToEditString (double value) => ToEditString (value, PriceType.Sale);

		public static string ToEditString (double value, PriceType priceType)
		{
			return Round (value, priceType).ToString ("0." + new string ('#', Math.Max (GetPrecision (priceType), 0)));
		}

		/// <summary>
		/// The amount that <paramref name="expression"/> works out to, such as "10*1.2", rounded
		/// to its kind of price; 0 for an empty or invalid one.
		/// </summary>
		public static double ParseExpression (string expression) => ParseExpression (expression, PriceType.Sale);

		public static double ParseExpression (string expression, PriceType priceType)
		{
			double value;
			return Quantity.TryEvaluate (expression, out value) ? Round (value, priceType) : 0;
		}

		/// <summary>
		/// Works out the amount of <paramref name="expression"/>, rounded to its kind of price;
		/// false when it is not an amount.
		/// </summary>
		public static bool TryParseExpression (string expression, out double value, PriceType priceType = PriceType.Sale)
		{
			if (!Quantity.TryEvaluate (expression, out value))
				return false;
			value = Round (value, priceType);
			return true;
		}

		/// <summary>Whether <paramref name="expression"/> is empty or works out to an amount.</summary>
		public static bool IsValidExpression (string expression)
		{
			double value;
			return Quantity.TryEvaluate (expression, out value);
		}

		/// <summary>The name the user knows the price group by.</summary>
		public static string GetPriceGroupName (PriceGroup priceGroup)
		{
			return GetAllSalePriceGroups ().FirstOrDefault (g => g.Key == (int) priceGroup).Value;
		}

		/// <summary>The prices an item sells at, by their PriceGroup, with the names the user knows them by.</summary>
		public static List<KeyValuePair<int, string>> GetAllSalePriceGroups ()
		{
			return new List<KeyValuePair<int, string>> {
				new KeyValuePair<int, string> ((int) PriceGroup.WholesalePrice, Translator.GetString ("Wholesale price")),
				new KeyValuePair<int, string> ((int) PriceGroup.RetailPrice, Translator.GetString ("Retail price")),
				new KeyValuePair<int, string> ((int) PriceGroup.PriceGroup1, Translator.GetString ("Price group 1")),
				new KeyValuePair<int, string> ((int) PriceGroup.PriceGroup2, Translator.GetString ("Price group 2")),
				new KeyValuePair<int, string> ((int) PriceGroup.PriceGroup3, Translator.GetString ("Price group 3")),
				new KeyValuePair<int, string> ((int) PriceGroup.PriceGroup4, Translator.GetString ("Price group 4")),
				new KeyValuePair<int, string> ((int) PriceGroup.PriceGroup5, Translator.GetString ("Price group 5")),
				new KeyValuePair<int, string> ((int) PriceGroup.PriceGroup6, Translator.GetString ("Price group 6")),
				new KeyValuePair<int, string> ((int) PriceGroup.PriceGroup7, Translator.GetString ("Price group 7")),
				new KeyValuePair<int, string> ((int) PriceGroup.PriceGroup8, Translator.GetString ("Price group 8"))
			};
		}

		/// <summary>The prices an item sells at, for a report's filter.</summary>
		public static KeyValuePair<int, string> [] GetAllPriceGroupFilters ()
		{
			return GetAllSalePriceGroups ().ToArray ();
		}

		/// <summary>The currency the partners' balances are shown in: the default currency.</summary>
		public static Currency DefaultForPartnersBalance => Default ?? new Currency { ExchangeRate = 1 };

		/// <summary>An amount of the base currency written in this currency (divided by its exchange rate).</summary>
		public string ToStringFromBaseCurrency (double value, PriceType priceType)
		{
			return ToString (ExchangeRate == 0 ? value : value / ExchangeRate, priceType);
		}

		/// <summary>An amount of the base currency as it is edited in this currency (divided by its exchange rate).</summary>
		public string ToEditStringFromBaseCurrency (double value, PriceType priceType)
		{
			return ToEditString (ExchangeRate == 0 ? value : value / ExchangeRate, priceType);
		}

		/// <summary>A sale amount, written with <paramref name="numberOfDecimals"/> decimals, or the sale precision when null.</summary>
		public static string ToString (double value, int? numberOfDecimals = null)
		{
			return ToString (value, PriceType.Sale, numberOfDecimals);
		}
	}
}

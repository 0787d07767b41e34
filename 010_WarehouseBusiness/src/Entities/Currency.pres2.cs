
namespace Warehouse.Business.Entities
{
	public partial class Currency
	{
		/// <summary>The amount as it is typed in: rounded to its kind of price, without group separators.</summary>
		public static string ToEditString (double value, PriceType priceType)
		{
			return Round (value, priceType).ToString ("0." + new string ('#', Math.Max (GetPrecision (priceType), 0)));
		}

		/// <summary>
		/// The amount that <paramref name="expression"/> works out to, such as "10*1.2", rounded
		/// to its kind of price; 0 for an empty or invalid one.
		/// </summary>
		public static double ParseExpression (string expression, PriceType priceType)
		{
			double value;
			return Quantity.TryEvaluate (expression, out value) ? Round (value, priceType) : 0;
		}

		/// <summary>
		/// Works out the amount of <paramref name="expression"/>, rounded to its kind of price;
		/// false when it is not an amount.
		/// </summary>
		public static bool TryParseExpression (string expression, out double value, PriceType priceType)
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
	}
}

namespace Warehouse.Exchange.Properties
{
	/// <summary>
	/// The names the 1C 7.7 exchange recognizes in the program's data: the measures (lower case, as
	/// they are looked for in a measure's name), the currencies and the "no VAT" rate.
	/// </summary>
	static class ModelStrings
	{
		public const string mUnitKgLowLev = "кг";
		public const string mUnitKw = "квт";
		public const string mUnitRulon = "рулон";
		public const string currency_uah = "Гривня";
		public const string currency_usd = "Долар США";
		public const string withoutVatGroup = "Без НДС";
	}
}

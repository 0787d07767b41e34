namespace Warehouse.Exchange.Accounting.To1C.v7
{
	/// <summary>
	/// The names of the 1C 7.7 object types the exchange file refers to; each is the type's own
	/// name in the 1C configuration.
	/// </summary>
	static class Type1C
	{
		public const string Валюта = "Валюта";
		public const string Контрагент = "Контрагент";
		public const string ПодразделениеОрганизаций = "ПодразделениеОрганизаций";
		public const string СтавкаНДС = "СтавкаНДС";
		public const string ВидНДС = "ВидНДС";
		public const string ЕдиницаИзмерения = "ЕдиницаИзмерения";
		public const string ВидЦен = "ВидЦен";
		public const string Номенклатура = "Номенклатура";
		public const string Счет = "Счет";
	}
}

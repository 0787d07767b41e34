namespace Warehouse.Exchange.Accounting.To1C.v7
{
	/// <summary>The fixed codes the 1C 7.7 exchange file gives its default objects.</summary>
	static class ModelCodes
	{
		/// <summary>The code of the one price type, and of the one VAT calculation mode.</summary>
		public const string DEFAULT_PRICE_CODE = "1";
		/// <summary>The code of the "no VAT" rate written after the real ones.</summary>
		public const string NO_VAT_CODE = "0";
		/// <summary>Put before the id of a record that has no code of its own.</summary>
		public const string ZERO = "0";
		public const string UAH_CURENCY_CODE = "980";
		public const string UAH_CURENCY_NAME = "грн.";
		public const string UAH_CURENCY_FULL_NAME = "Українська гривня";
	}
}

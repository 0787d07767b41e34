namespace Warehouse.Exchange.Exchangers
{
	/// <summary>The formats the e-invoice export writes amounts, quantities and VAT rates in: two decimals.</summary>
	static class CurrencyFormatter
	{
		public const string NumberFormat = "F2";
		public const string PercentFormat = "F2";
	}
}

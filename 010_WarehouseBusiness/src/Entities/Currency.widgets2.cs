namespace Warehouse.Business.Entities
{
	public partial class Currency
	{
		/// <summary>A sale amount, rounded and written with the sale precision.</summary>
		public static string ToString (double value)
		{
			return ToString (value, PriceType.Sale);
		}
	}
}

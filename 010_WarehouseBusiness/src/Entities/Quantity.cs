namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Quantities as the program writes them.
	/// </summary>
	public static class Quantity
	{
		/// <summary>The quantity rounded to the quantity precision, without trailing zeros.</summary>
		public static string ToString (double value)
		{
			return Math.Round (value, BusinessDomain.AppConfiguration.QuantityPrecision, MidpointRounding.AwayFromZero).ToString ("0.############");
		}
	}
}

namespace Warehouse.Business.Entities
{
	/// <summary>Quantities as the program shows them.</summary>
	public static partial class Quantity
	{
		/// <summary>The quantity rounded to the configured precision, without trailing zeros.</summary>
		public static string ToString (double value)
		{
			int precision = BusinessDomain.AppConfiguration.QuantityPrecision;
			return Math.Round (value, precision, MidpointRounding.AwayFromZero).ToString ("0." + new string ('#', precision));
		}
	}
}
